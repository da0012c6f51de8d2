using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace de.dordato.util
{
    /// <summary>
    /// Small helpers for arrays, sorted lists, embedded resources, XML attributes and deep copies.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Assemblies searched by GetResourceStream, collected on first use; null until then and
        /// again after InvalidateEmbeddedResourceAssemblies.
        /// </summary>
        private static List<Assembly> alEmbeddedResourceAssemblies = null;
        private static object lockEmbeddedResourceAssemblies = new object();

        #region Arrays

        /// <summary>
        /// True when saArray holds sValue (ordinal comparison). A null array holds nothing.
        /// </summary>
        public static bool StringArrayContains(string[] saArray, string sValue)
        {
            if (saArray == null)
            {
                return false;
            }
            return Array.IndexOf(saArray, sValue) >= 0;
        }

        /// <summary>
        /// True when the list holds a string equal to sValue.
        /// </summary>
        public static bool StringArrayListContains(IList alList, string sValue)
        {
            foreach (object o in alList)
            {
                if (o is string && (string)o == sValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when both arrays have the same length and equal strings at every position, or
        /// when both are null.
        /// </summary>
        public static bool ArraysEquals(string[] saA, string[] saB)
        {
            if (saA == null || saB == null)
            {
                return saA == saB;
            }
            if (saA.Length != saB.Length)
            {
                return false;
            }
            for (int i = 0; i < saA.Length; i++)
            {
                if (saA[i] != saB[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts in place: values that are numbers come first in numeric order, the others follow
        /// in alphabetic (ordinal) order. "2" comes before "10", and "10" before "a".
        /// </summary>
        public static void SortNumericOrAlphabetic(string[] saValues)
        {
            Array.Sort(saValues, CompareNumericOrAlphabetic);
        }

        private static int CompareNumericOrAlphabetic(string sA, string sB)
        {
            double dA = 0;
            double dB = 0;
            bool bANumeric = sA != null && double.TryParse(sA, NumberStyles.Float, CultureInfo.InvariantCulture, out dA);
            bool bBNumeric = sB != null && double.TryParse(sB, NumberStyles.Float, CultureInfo.InvariantCulture, out dB);
            if (bANumeric && bBNumeric)
            {
                int nResult = dA.CompareTo(dB);
                return nResult != 0 ? nResult : String.CompareOrdinal(sA, sB);
            }
            if (bANumeric)
            {
                return -1;
            }
            if (bBNumeric)
            {
                return 1;
            }
            return String.CompareOrdinal(sA, sB);
        }

        #endregion

        #region Sorted lists

        /// <summary>
        /// Inserts the items of aSource into the sorted list lTarget, keeping it sorted; equal items
        /// go after those already there, so arrival order is kept.
        /// </summary>
        public static int MergeSorted<T>(T[] aSource, List<T> lTarget) where T : IComparable
        {
            return MergeSorted<T>(aSource, lTarget, 0);
        }

        /// <summary>
        /// As MergeSorted(aSource, lTarget), starting the search at nStartPosition, which is
        /// usually the value a previous call returned: items that come in time order are then
        /// found near the end without a search from the start. An unsuitable start position is
        /// corrected, so the result is sorted in any case. Returns the position after the last
        /// inserted item.
        /// </summary>
        public static int MergeSorted<T>(T[] aSource, List<T> lTarget, int nStartPosition) where T : IComparable
        {
            int nPos = Math.Max(0, Math.Min(nStartPosition, lTarget.Count));
            foreach (T item in aSource)
            {
                // Go back when the item belongs before the start position.
                while (nPos > 0 && lTarget[nPos - 1].CompareTo(item) > 0)
                {
                    nPos--;
                }
                while (nPos < lTarget.Count && lTarget[nPos].CompareTo(item) <= 0)
                {
                    nPos++;
                }
                lTarget.Insert(nPos, item);
                nPos++;
            }
            return nPos;
        }

        #endregion

        #region Embedded resources

        /// <summary>
        /// Opens the first embedded resource, in any loaded assembly, whose name is sName or ends
        /// with "." + sName (case ignored): "PmDataModel.xml" finds "Matrix.resources.PmDataModel.xml".
        /// Returns null when there is none.
        /// </summary>
        public static Stream GetResourceStream(string sName)
        {
            string sLoweredName = sName.ToLower(CultureInfo.InvariantCulture);
            foreach (Assembly assembly in GetEmbeddedResourceAssemblies())
            {
                string[] saResourceNames;
                try
                {
                    saResourceNames = assembly.GetManifestResourceNames();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (string sResourceName in saResourceNames)
                {
                    string sLoweredResourceName = sResourceName.ToLower(CultureInfo.InvariantCulture);
                    if (sLoweredResourceName == sLoweredName || sLoweredResourceName.EndsWith("." + sLoweredName))
                    {
                        Stream stream = assembly.GetManifestResourceStream(sResourceName);
                        if (stream != null)
                        {
                            return stream;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Forgets the assemblies collected for GetResourceStream, so that the next call also sees
        /// assemblies loaded since.
        /// </summary>
        public static void InvalidateEmbeddedResourceAssemblies()
        {
            lock (lockEmbeddedResourceAssemblies)
            {
                alEmbeddedResourceAssemblies = null;
            }
        }

        private static List<Assembly> GetEmbeddedResourceAssemblies()
        {
            lock (lockEmbeddedResourceAssemblies)
            {
                if (alEmbeddedResourceAssemblies == null)
                {
                    alEmbeddedResourceAssemblies = new List<Assembly>();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Dynamic assemblies have no manifest resources to read.
                        if (!assembly.IsDynamic)
                        {
                            alEmbeddedResourceAssemblies.Add(assembly);
                        }
                    }
                }
                return alEmbeddedResourceAssemblies;
            }
        }

        #endregion

        #region XML

        /// <summary>
        /// Sets the attribute, creating it when the element does not have it yet.
        /// </summary>
        public static void SetXmlAttribute(XmlElement xmlElement, string sName, string sValue)
        {
            xmlElement.SetAttribute(sName, sValue);
        }

        #endregion

        #region Copies

        /// <summary>
        /// A deep copy made by binary serialization; o and everything it refers to must be
        /// serializable.
        /// </summary>
        public static object CloneBySerializing(object o)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                formatter.Serialize(ms, o);
                ms.Position = 0;
                return formatter.Deserialize(ms);
            }
        }

        #endregion
    }
}
