/*
 * Holds a function call as a name with a list of string arguments and writes it as
 * name(arg1,arg2). Instances are built directly or from parsed text: FromString and
 * GetFunctionsFromStringFilteredByName take the rows from Parsing.GetFunctionsWithArgsFromString,
 * whose first entry is the name and the rest the arguments. The static helpers treat a list of
 * calls as one comma-separated string and add or remove a call by matching its ToString text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace de.dordato.util
{
	public class Function {
        string			sName				= "";
        List<string>	lArguments			= new List<string>();

        /// <summary>
        /// Every other constructor forwards here, so all of them go through the name check and
        /// newline encoding in Load.
        /// </summary>
        public Function(string sFunctionName, string []saFunctionArguments) {
			Load(sFunctionName, saFunctionArguments);
        }
        public Function(string sFunctionName) : this(sFunctionName, new string[] {}) 
        {
        }
        public Function(string sFunctionName, string sArgument1) : this(sFunctionName, new string[] { sArgument1 })
        {
        }
        public Function(string sFunctionName, string sArgument1, string sArgument2) : this(sFunctionName, new string[] { sArgument1, sArgument2 })
        {
        }
        public Function(string sFunctionName, string sArgument1, string sArgument2, string sArgument3) : this(sFunctionName, new string[] { sArgument1, sArgument2, sArgument3 })
        {
        }
        public Function(string sFunctionName, string sArgument1, string sArgument2, string sArgument3, string sArgument4) : this(sFunctionName, new string[] { sArgument1, sArgument2, sArgument3, sArgument4 })
        {
        }

        public void Load(string sFunctionName, string []saFunctionArguments) {
			// ToString writes the name unquoted, so a name containing a separator or quote
			// character is rejected with an exception.
			if(sFunctionName.IndexOfAny(new char[] { ',', '(', ')', '"', '\'' }) >= 0)
			{
				throw new ApplicationException("Illegal character in function name '" + sFunctionName + "'.");
			}
			sName = sFunctionName;
			lArguments.Clear();
			for(int i = 0; i < saFunctionArguments.Length; i++)
			{
				lArguments.Add(EncodeCRLF(saFunctionArguments[i]));
			}
        }

		/// <summary>
		/// Turns each line feed into the two characters backslash and n, and drops every carriage
		/// return. For example "a\r\nb" becomes a, backslash, n, b, so a stored argument never
		/// spans lines.
		/// </summary>
		private string EncodeCRLF(string sString)
		{
			int j = 0;
			StringBuilder sbRes = new StringBuilder("", sString.Length);

			while(j < sString.Length) 
			{
				char c = sString[j];
				j ++;
				if(c == '\n')
				{
					sbRes.Append("\\n");
				}
				else if(c == '\r')
				{
				}
				else
				{
					sbRes.Append(c);
				}
			}
			return sbRes.ToString();
		}


		public static bool IsArgumentToBeEscaped(string sArgument)
		{
			return (sArgument.IndexOfAny(new char[] { ',', '(', ')', '\\', '\"' }) >= 0);
		}

        public override string ToString() {
			string rtn = sName + "(";
            foreach(string a in lArguments) {
				// An argument holding a comma, parenthesis, backslash or double quote goes through
				// Parsing.getQuotedString, and any other argument is written as it is.
				if(IsArgumentToBeEscaped(a)) {
					rtn += de.dordato.util.Parsing.getQuotedString(a) + ",";
				} else {
					rtn += a + ",";
				}
			}
			// Strips the trailing comma left by the loop; with no arguments there is none, and the
			// result is name().
			if(rtn.EndsWith(",")) {
				rtn = rtn.Substring(0, rtn.Length - 1);
			}
			rtn += ")";
			return rtn;
        }

		public static Function FromString(string sFunction)
		{
			if(sFunction == null)
			{
				return null;
			}
			if(sFunction == "")
			{
				// The empty string yields a call with an empty name and one empty argument. Its
				// ToString is "()", because the empty argument adds only a comma, which is then
				// stripped.
				return new Function("", "");
			}
			else
			{
				// Only the first parsed call is used and any further calls in the text are
				// ignored; text that parses to no call gives null.
				string[][] fWithAs = Parsing.GetFunctionsWithArgsFromString(sFunction);
				if(fWithAs.Length == 0)
				{
					return null;
				}
				string fct = fWithAs[0][0];
				string[] arg = new string[fWithAs[0].Length - 1];
				for(int z = 0; z < arg.Length; z++)
				{
					 arg[z] = fWithAs[0][z + 1];
				}
				Function f = new Function(fct, arg);
				return f;
			}
		}

        /// <summary>
        /// Returns the internal list itself, so a caller that changes it changes this instance.
        /// </summary>
        public List<string> Arguments {
            get {
                return lArguments;
            }
        }

        public string ArgumentsCSL
        {
            get 
            {
                // Arguments are joined as stored, without the quoting that ToString applies.
                string sRetval = "";
                 for ( int i = 0; i < lArguments.Count; i++)
                {
                    sRetval += lArguments[i] + ",";
                }
                if (sRetval.EndsWith(","))
                {
				    sRetval = sRetval.Substring( 0, sRetval.Length - 1 );
			    }
                return sRetval;
            }
        }


        public string Name {
            get {
                return sName;
            }
        }

        public int IndexOf(string sArgument) {
			return lArguments.IndexOf(sArgument);
		}

		public void RemoveArgument(string sArgument)
		{
			lArguments.Remove(sArgument);
		}

		public void AddArgument(string sArgument)
		{
            // Stored as given, without the newline encoding that Load applies.
            lArguments.Add(sArgument);
		}

		/// <summary>
        /// gets all Functions from the given string
		/// </summary>
        /// <param name="sName">the name of the functions to get, if empty all function are returned</param>
		/// <param name="bUseRegExp">interpret the method name as a regular expression</param>
		public static Function[] GetFunctionsFromStringFilteredByName(string sFunctions, string sName, bool bUseRegExp)
		{
			// A null input gives an empty array.
			List<Function> l = new List<Function>();
			if ( sFunctions != null )
			{
				// Quotes are stripped only when the string both starts and ends with one.
				if( sFunctions.StartsWith( "\"" ) && sFunctions.EndsWith( "\"" ))
				{
					// remove optional quotation marks
					sFunctions = sFunctions.Substring( 1, sFunctions.Length - 2 );
				}
                string[][] asFunctions = Parsing.GetFunctionsWithArgsFromString(sFunctions);
				// The name is used as the regular expression itself. The match is not anchored, so
				// it finds the name anywhere inside f.Name.

                foreach (string[] function in asFunctions)
				{
					// this may be cumbersome but it does the job
					string[] args = new string[function.Length - 1];
                    for ( int i = 0; i < args.Length; i++ )
                        args[i] = function[i + 1];

                    Function f = new Function( function[0], args );
				
					// An empty name keeps every call. With bUseRegExp a null name also keeps every
					// call; without it the name must equal f.Name exactly.
					if(sName == "")
					{ 
						l.Add(f);
					}
					else 
					{
						if(bUseRegExp)
						{
							if( ( sName == null ) || 
								( Regex.IsMatch( f.Name, sName ) ) )
							{
								l.Add(f);
							}
						} 
						else 
						{
							if(sName == f.Name)
							{
								l.Add(f);
							}
						}
					}
				}
			}
			return l.ToArray();

        }

        /// <summary>
        /// Joins the calls' ToString texts with commas. For an empty array the builder stays empty,
        /// iLen stays 0, and the result is "".
        /// </summary>
        public static string WriteFunctionsToString( Function[] aFunctions )
		{
			StringBuilder sbRetVal = new StringBuilder();
			
            for ( int i = 0; i < aFunctions.Length; i++ )
			{
				sbRetVal.Append( aFunctions[i].ToString() + "," );
			}
			int iLen = 0;
			if ( sbRetVal.Length > 0 )
			{
				iLen = sbRetVal.Length - 1;
			}
			string sResult = sbRetVal.ToString( 0, iLen );

			return( sResult );
		}

		/// <summary>
		/// For example, adding c() to "a(),b(x)" finds no ",c()," in ",a(),b(x),", so the result is
		/// "a(),b(x),c()". Adding to "" gives ",c()", and RemoveUnnecessaryComma strips its leading
		/// comma.
		/// </summary>
		public static string AddFunctionToString( Function function, string sFunctions )
		{
			string sFunction = function.ToString();
			// The search is bounded by commas, so a function that appears inside a longer one does
			// not count as present.
			int iPos = ( "," + sFunctions + "," ).IndexOf( "," + sFunction + "," );

			if ( iPos < 0 )
			{
				sFunctions = sFunctions + "," + sFunction;
			}
			sFunctions = RemoveUnnecessaryComma(sFunctions);
			return sFunctions;
		}

		/// <summary>
		/// Collapses only the first double comma into one, then drops a single leading comma and a
		/// single trailing comma.
		/// </summary>
		private static string RemoveUnnecessaryComma(string sFunctions)
		{
			int iPos = sFunctions.IndexOf( ",," );

			if ( iPos >= 0 )
			{
				sFunctions = sFunctions.Remove( iPos, 1 );
			}
			if ( sFunctions.EndsWith( "," ) )
			{
				sFunctions = sFunctions.Substring( 0, sFunctions.Length - 1 );
			}
			if ( sFunctions.StartsWith( "," ) )
			{
				sFunctions = sFunctions.Substring( 1, sFunctions.Length - 1 );
			}
			return sFunctions;
		}

		public static string RemoveFunctionFromString( Function function, string sFunctions )
		{
			string sFunction = function.ToString();
			// Bounded by commas as in AddFunctionToString; the leading comma shifts the position
			// by one, so iPos is where the function starts in sFunctions.
			int iPos = ( "," + sFunctions + "," ).IndexOf( "," + sFunction + "," );

			if ( iPos >= 0 )
			{
				// For example, removing b() from "a(),b()" finds ",b()," at index 4 in
				// ",a(),b(),". Removing three characters from index 4 leaves "a(),", which
				// RemoveUnnecessaryComma turns into "a()".
				sFunctions = sFunctions.Remove( iPos, sFunction.Length);
			}
			sFunctions = RemoveUnnecessaryComma(sFunctions);
			return sFunctions;
		}
	}
}
