namespace de.dordato.tl
{
    using System;
    using System.Collections;
    using System.Data;

    /// <summary>
    /// Look-ups in a TlxPackage that TlxTranslator and TlxEdit share.
    /// </summary>
    public class TlxPackageHelper
    {
        /// <summary>
        /// All classified texts whose native text is sNative, in package order. The native text of
        /// a classified text is its own Native column; when that is null, the Native of its sem
        /// is used (the same rule as TlxEdit's list).
        /// </summary>
        public static TlxPackage.ClassifiedTextsRow[] GetClassifiedTexts(TlxPackage tlxPackage, string sNative)
        {
            ArrayList list = new ArrayList();
            foreach (TlxPackage.ClassifiedTextsRow row in tlxPackage.ClassifiedTexts.Rows)
            {
                // Deleted rows stay in Rows until AcceptChanges, and their values can't be read.
                if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                {
                    continue;
                }
                string sRowNative;
                if (!row.IsNativeNull())
                {
                    sRowNative = row.Native;
                }
                else
                {
                    TlxPackage.TlSemsRow tlSemsRow = row.TlSemsRow;
                    if (tlSemsRow == null || tlSemsRow.IsNativeNull())
                    {
                        continue;
                    }
                    sRowNative = tlSemsRow.Native;
                }
                if (sRowNative == sNative)
                {
                    list.Add(row);
                }
            }
            return (TlxPackage.ClassifiedTextsRow[]) list.ToArray(typeof(TlxPackage.ClassifiedTextsRow));
        }

        /// <summary>
        /// The names of the TlTextStatus values, ordered by value, so that the index of a name is
        /// the stored status number.
        /// </summary>
        public static string[] GetTlTextStatusValues()
        {
            // Enum.GetNames returns the names sorted by their values.
            return Enum.GetNames(typeof(TlTextStatus));
        }

        /// <summary>
        /// The text of the sem in the locale of sVerboseLocale ("en English" or just "en"); null
        /// if the sem has no text in that locale.
        /// </summary>
        public static TlxPackage.TlTextsRow GetTlText(TlxPackage.TlSemsRow tlSemsRow, string sVerboseLocale)
        {
            string sLocale = GetLocaleFromVerboseLocale(sVerboseLocale);
            foreach (TlxPackage.TlTextsRow tlTextsRow in tlSemsRow.GetTlTextsRows())
            {
                if (tlTextsRow.Locale == sLocale)
                {
                    return tlTextsRow;
                }
            }
            return null;
        }

        /// <summary>
        /// The text of the sem in the first of the (verbose) locales that has one; null if none
        /// has.
        /// </summary>
        public static TlxPackage.TlTextsRow GetTlText(TlxPackage.TlSemsRow tlSemsRow, string[] saVerboseLocales)
        {
            foreach (string sVerboseLocale in saVerboseLocales)
            {
                TlxPackage.TlTextsRow tlTextsRow = GetTlText(tlSemsRow, sVerboseLocale);
                if (tlTextsRow != null)
                {
                    return tlTextsRow;
                }
            }
            return null;
        }

        /// <summary>
        /// The locale of a verbose locale: the text up to the first white space ("en English"
        /// gives "en"); a plain locale comes back unchanged.
        /// </summary>
        public static string GetLocaleFromVerboseLocale(string sVerboseLocale)
        {
            int i = 0;
            while (i < sVerboseLocale.Length && !Char.IsWhiteSpace(sVerboseLocale, i)) i++;
            return sVerboseLocale.Substring(0, i);
        }

        /// <summary>
        /// The UID of the sem of sNative in project sProjectID: "ProjectID.Native". The same
        /// project and native text always give the same UID.
        /// </summary>
        public static string CreateTlSemUID(string sProjectID, string sNative)
        {
            return sProjectID + "." + sNative;
        }
    }
}
