/*
 * Keeps an ordered list of Function calls that may hold several calls with the same name; name
 * lookups return the first match. FromString parses a comma-separated string of calls through
 * Function.GetFunctionsFromStringFilteredByName with an empty filter. ToString writes the list
 * back in the same comma-separated form, with each call written by Function.ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace de.dordato.util
{
	/// <summary>
	/// Queue of functions as used by the intellimatrix.
	/// </summary>
	public class FunctionList
	{
		/// <summary>
		/// Insertion order is kept and duplicates are allowed. The field is readonly, but its
		/// contents change through the add and remove methods.
		/// </summary>
		readonly List<Function>	Functions	= new List<Function>();

        #region Constructors

        /// <summary>
        /// Creates an empty <see cref="FunctionList"/>.
        /// </summary>
        public FunctionList()
        {
        }
        /// <summary>
        /// Create a new <see cref="FunctionList"/> instance containing specified <see cref="Function"/>s.
        /// </summary>
        /// <param name="functions">Functions to add to new instance.</param>
        public FunctionList(Function[] functions)
        {
            this.Functions.AddRange(functions);
        }
        /// <summary>
        /// Create a new <see cref="FunctionList"/> instance containing specified <see cref="Function"/>s.
        /// </summary>
        /// <param name="function">Function to add to new instance.</param>
        public FunctionList(Function function)
        {
            this.Functions.Add(function);
        }
        #endregion

        public static FunctionList FromString(string sFunctionList)
        {
            // The empty name filter keeps every parsed call, and a null string gives an empty
            // list.
            FunctionList fl = new FunctionList(Function.GetFunctionsFromStringFilteredByName(sFunctionList, "", false));
            return fl;
        }

        #region adding, removing and getting functions
        public void AddFunction(Function f)
        {
            Functions.Add(f);            
        }

        public void AddFunctionRange(Function[] functions)
        {
            Functions.AddRange(functions);
        }

        public void RemoveFunction(Function f)
        {
            // Function does not override Equals, so Contains and Remove match this exact instance,
            // not another Function with the same name and arguments.
            if (Functions.Contains(f))
                Functions.Remove(f);
            
        }
        public void RemoveFunction( string sFunctionName )
        {
            // Only the first call with this name is removed; later calls with the same name stay.
            Function f = this[sFunctionName];
            if (f != null)
            {
                Functions.Remove(f);
            }
        }

        public int Count
        {
            get
            {
                return Functions.Count;
            }
        }

        public Function this[int nIndex]
        {
            get
            {
                return Functions[nIndex];
            }
        }

        public Function this[string sFunctionName]
        {
            get
            {
                // The name comparison is exact and case-sensitive. With no match the result is
                // null, whereas the int indexer throws for an index out of range.
                foreach (Function f in Functions)
                    if (f.Name == sFunctionName)
                        return f;

                return null;
            }
        }

        public int IndexOf( string sFunctionName )
        {

            for ( int i = 0; i < Functions.Count; i++ )
            {
                if ( Functions[i].Name == sFunctionName )
                {
                    return i;
                }
            }
            return -1;
        }

        public int LastIndexOf( string sFunctionName )
        {

            // Searches from the end, so for calls a, b, a the result for a is 2, while IndexOf
            // gives 0.
            for ( int i = Functions.Count - 1; i >= 0; i-- )
            {
                if ( Functions[i].Name == sFunctionName )
                {
                    return i;
                }
            }
            return -1;
        }
        public bool Contains( string sFunctionName )
        {
            foreach ( Function f in Functions )
                if ( f.Name == sFunctionName )
                    return true;
            return false;
        }

        public Function[] GetFunctionsByName(string sFunctionName)
        {
            List<Function> functions = new List<Function>();
            
            foreach (Function f in Functions)
                if (f.Name == sFunctionName)
                    functions.Add(f);
            
            return functions.ToArray();
        }
        #endregion
        #region ToArray(), ToString()
        public Function[] ToArray()
        {
            return Functions.ToArray();
        }

        public override string ToString()
        {
            StringBuilder sbRetVal = new StringBuilder();
            // The flag puts a comma before every call except the first, so there is no trailing
            // comma to remove; an empty list gives "".
            bool bFirstInBatch = true;
            foreach (Function f in Functions)
            {
                if (bFirstInBatch)
                    bFirstInBatch = false;
                else
                    sbRetVal.Append(',');

                sbRetVal.Append(f.ToString());
            }
            return sbRetVal.ToString();

        }
    #endregion


        /// <summary>
        /// Returns first argument of the first encountered function or <paramref name="sDefaultValue"/>.
        /// </summary>
        public string GetFirstArgument(string sFunctionName, string sDefaultValue)
        {
            // For example, for the list a(x),a(y) and the name a, the result is x, taken from the
            // first call. A missing name gives sDefaultValue, while a call that is present with no
            // arguments gives null, not the default.
            Function f = this[sFunctionName];
            if (f == null)
            {
                return sDefaultValue;
            }
            else if (f.Arguments.Count < 1)
            {
                return null;
            }
            else
            {
                return f.Arguments[0];
            }
        }
    }
}
