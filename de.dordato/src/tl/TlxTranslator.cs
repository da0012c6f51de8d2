/*
 * Looks up translations in a TlxPackage data set. A native text leads to its classified-text rows,
 * then to their distinct TlSems rows, then to the TlTexts child rows of those, which are matched
 * by locale. Translate and TranslateOrFail use the CurrentLocales preference list, and
 * GetBestTranslation uses one explicit locale. When CreateNewEntryIfNotFound is on, a text with no
 * TlSems at all is recorded once as an UnclassifiedTexts row and Dirty becomes true. The locale
 * lists come from the first TlProject row, and attributes are name=value strings kept on TlSems
 * rows.
 */
namespace de.dordato.tl 
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Collections;
    using System.Xml.Serialization;
    using de.dordato.interfaces;
    using de.dordato.tl;
    using de.dordato.util;
    
    
    [System.Diagnostics.DebuggerDisplay("{ID}")]
    public class TlxTranslator : Translator
    {
        /// <summary>
        /// Starts as an empty package. Every lookup reads it. AvailableLocales and the creation of
        /// new entries both read TlProject.Rows[0], so the package needs at least one TlProject row
        /// before they are used.
        /// </summary>
        private TlxPackage tlxPackage = new TlxPackage();
        
        public TlxTranslator()
        {
        }
        
        public TlxPackage TlxPackage
        {
            get { return tlxPackage; }
        }
        
        ///<summary>
        /// Create a new entry for texts that have no translation yet
        ///</summary>
        protected bool createNewEntryIfNotFound = false;
        public bool CreateNewEntryIfNotFound 
		{
			get { return createNewEntryIfNotFound; }
			set { createNewEntryIfNotFound = value; }
		}

        ///<summary>
        /// Native locale
        ///</summary>
        protected string nativeLocale = "de";
        public string NativeLocale 
		{
			get { return nativeLocale; }
			set { nativeLocale = value; }
		}

        ///<summary>
        /// ID
        ///</summary>
        private string sId = "";
        public string ID 
		{
			get { return sId; }
			set { sId = value; }
		}

        ///<summary>
        /// Dirty
        ///</summary>
        protected bool dirty = false;
        /// <summary>
        /// Becomes true only when GetBestTranslation adds an UnclassifiedTexts row. Nothing in this
        /// class resets it, and SetAttribute changes rows without setting it.
        /// </summary>
        public bool Dirty 
		{
			get { return dirty; }
		}

        #region Translation related
        ///<summary>
        /// Get the translations matching nativeText from the current TlxPackage.
        ///</summary>
        public TlxPackage.TlSemsRow[] GetTlSems(string nativeText)
        {
            // Several classified texts can point to the same TlSems row. Contains keeps each row
            // once, in first-seen order. A text with no match gives an empty array.
            ArrayList list = new ArrayList();
            TlxPackage.ClassifiedTextsRow[] classifieds = 
                TlxPackageHelper.GetClassifiedTexts(tlxPackage, nativeText);
            foreach (TlxPackage.ClassifiedTextsRow classified in classifieds)
            {
                TlxPackage.TlSemsRow tlSems = classified.TlSemsRow;
                if (!list.Contains(tlSems))
                {
                    list.Add(tlSems);
                }
            }
            return (TlxPackage.TlSemsRow[]) list.ToArray(typeof(TlxPackage.TlSemsRow));
        }

        ///<summary>
        /// Current locales, in order of preference
        ///</summary>
        private string[] currentLocales = new string[] {"de"}; 

        ///<summary>
        /// Get a matching translation from the specified TlSems.
        ///</summary>
        protected string GetTranslationFromTlSems(TlxPackage.TlSemsRow[] tlSemsRows)
        {
            // Sems form the outer loop and locales the inner one, so the first sem with any usable
            // locale wins. With locales {"de","en"}, if sem A has only "en" and sem B has "de",
            // A's "en" text is returned. Null and whitespace-only texts are skipped, and the
            // untrimmed text is returned.
            foreach (TlxPackage.TlSemsRow tlSems in tlSemsRows)
            {
                DataRow[] tlTextsRows = tlSems.GetChildRows("TlSemsTlTexts");
                foreach (string sLocale in currentLocales)
                {
                    foreach (TlxPackage.TlTextsRow tlTexts in tlTextsRows)
                    {
                        if (tlTexts.Locale.Equals(sLocale) && !tlTexts.IsTextNull())
                        {
                            string sNotWSOnly = tlTexts.Text.Trim();
                            if (!sNotWSOnly.Equals(""))
                            {
                                return tlTexts.Text;
                            }
                        }
                    }
                }
            }
            // Also reached for an empty array and when no row matches any current locale.
            return null;
        }
        
        ///<summary>
        /// Get a matching translation from the specified TlSems.
        ///</summary>
        protected string GetTranslationFromTlSems(TlxPackage.TlSemsRow[] tlSemsRows, string sLocale)
        {
            // Unlike the overload above, any text with the exact locale is returned, even an empty
            // one; a row without text gives null.
            foreach (TlxPackage.TlSemsRow tlSems in tlSemsRows)
            {
                DataRow[] tlTextsRows = tlSems.GetChildRows("TlSemsTlTexts");
                // The first row whose Locale matches exactly decides the result, sem by sem, so a
                // null text there stops the search.
                foreach (TlxPackage.TlTextsRow tlTexts in tlTextsRows)
                {
                    if (tlTexts.Locale.Equals(sLocale))
                    {
                        return tlTexts.IsTextNull() ? null : tlTexts.Text;
                    }
                }
            }
            return null;
        }
        
        ///<summary>
        /// Get best translation or create new entry.
        /// nativeText > sem > translatedText
        /// <param name="nativeText">Untranslated Text.</param>
        /// <param name="nativeLocale">Locale of nativeText.</param>
        /// <param name="nativeComment">Untranslated Comment.</param>
        /// <param name="attributes">Name=Value attributes: class, TranslationStatus, TLXElementPath, ControlMap.</param>
        /// <param name="translatedLocale">Best translation matching this locale.</param>
        /// <param name="createIfNoneExists">Create entry if none exists.</param>
        ///</summary>
        public string GetBestTranslation(string nativeText, string nativeLocale, string nativeComment, 
            string attributes, string translatedLocale, bool createIfNoneExists)
        {
            // When any sem exists, only the lookup for translatedLocale runs, which may give null,
            // and nothing is created even if createIfNoneExists is true. The nativeLocale
            // parameter hides the field of the same name.
            TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
            if (sems.Length>0)
            {
                string translatedText = GetTranslationFromTlSems(sems, translatedLocale);
                return translatedText;
            }
            else
            {
                if (createIfNoneExists)
                {
                    bool bFound = false;
                    // The duplicate scan and the insert run under one lock on the package, so
                    // callers that both use this path cannot add the same row twice.
                    lock (tlxPackage)
                    {
                        // A row counts as existing only if text, locale, comment and attributes
                        // are all equal. Differing attributes therefore give a second row for the
                        // same text.
                        foreach (TlxPackage.UnclassifiedTextsRow row in tlxPackage.UnclassifiedTexts.Rows)
                        {
                            if (row.Text.Equals(nativeText) && 
                                row.Locale.Equals(nativeLocale) && 
                                row.Comment.Equals(nativeComment) &&
                                row.Attributes.Equals(attributes))
                            {
                                // Do we have that UnclassifiedText already?
                                bFound = true;
                            }
                        }

                        if (!bFound)
                        {
                            // Add an entry to UnclassifiedText for the text which should be translated
                            TlxPackage.UnclassifiedTextsRow utRow = 
                                tlxPackage.UnclassifiedTexts.NewUnclassifiedTextsRow();
                        
                            utRow.Text = nativeText;
                            utRow.Locale = nativeLocale; 
                            utRow.Comment = nativeComment; 
                            utRow.Attributes = attributes;
                            // Each new unclassified text is attached to the first project row.
                            utRow.TlProjectRow = (TlxPackage.TlProjectRow) 
                                tlxPackage.TlProject.Rows[0];
                            tlxPackage.UnclassifiedTexts.AddUnclassifiedTextsRow(utRow);
                            dirty = true;
                        }
                    }
                }
                // The result is null whether a row was added or already existed.
                return null;
            }
        }
        
        /// <summary>
        /// Returns the best text over CurrentLocales, or the native text itself, so an untranslated
        /// text looks the same as one translated identically. A text that has sems but no usable
        /// text calls GetBestTranslation, which finds the sems and creates nothing. Only unknown
        /// texts get a new entry.
        /// </summary>
        public string Translate(string nativeText)
        {
            TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
            string translatedText = GetTranslationFromTlSems(sems);
            if (translatedText != null)
            {
                return translatedText;
            }
            else
            {
                if (CreateNewEntryIfNotFound)
                {
                    GetBestTranslation(nativeText, NativeLocale, "", "", CurrentLocales[0], true);
                }
                return nativeText;
            }
        }
        /// <summary>
        /// Uses exactly one locale. A known text with no row for that locale, or with a null text
        /// there, returns "" rather than the native text. For example, a text with sems but no "fr"
        /// row gives "" for "fr". Only unknown texts fall back to nativeText and may create an
        /// entry.
        /// </summary>
        public string Translate(string nativeText, string sTranslatedLocale)
        {
            TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
            string translatedText = GetTranslationFromTlSems(sems, sTranslatedLocale);
            if (sems.Length>0 && translatedText==null)
            {
                translatedText = "";
            }
            if (translatedText != null)
            {
                return translatedText;
            }
            else
            {
                if (CreateNewEntryIfNotFound)
                {
                    GetBestTranslation(nativeText, NativeLocale, "", "", CurrentLocales[0], true);
                }
                return nativeText;
            }
        }
        /// <summary>
        /// Returns null for an unknown text or for one with no row in the first current locale.
        /// There is no fallback to other locales and no entry is created. An empty stored text
        /// comes back as "".
        /// </summary>
        public string TranslateOrFail(string nativeText)
        {
            TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
            string translatedText = GetTranslationFromTlSems(sems, currentLocales[0]);
            return translatedText;
        }
        
        /// <summary>
        /// Gives one culture per AvailableLocales entry, in the same order. A name that CultureInfo
        /// rejects becomes InvariantCulture, so the indexes stay aligned. AvailableLocales is
        /// parsed again on each access.
        /// </summary>
        public CultureInfo[] AvailableCultures
        {
            get
            {
                CultureInfo[] cis = new CultureInfo[AvailableLocales.Length];
                for (int i=0; i<cis.Length; i++)
                {
                    try
                    {
                        cis[i] = new CultureInfo(AvailableLocales[i]);
                    }
                    catch
                    {
                        cis[i] = CultureInfo.InvariantCulture;
                    }
                }
                return cis;
            }
        }
        
        public string[] AvailableLocales
        {
            get
            {
                // TranslatedLocales is a ';'-separated list in the first project row.
                string sLocales = ((TlxPackage.TlProjectRow) tlxPackage.TlProject.Rows[0]).TranslatedLocales;
                string[] locales = Parsing.getStringsFromTokenString(sLocales, ';');
                return locales;
            }
        }
        
        public string[] AvailableLocalesWithEnglishNames
        {
            get
            {
                string[] locales = AvailableLocales;
                ArrayList list = new ArrayList();
                foreach (string locale in locales)
                {
                    try
                    {
                        CultureInfo ci = new CultureInfo(locale);
                        // For example, "de" becomes "de German". Names that CultureInfo rejects
                        // are kept bare. Because the code is followed by a space, the
                        // CurrentLocales setter can take these strings back as they are.
                        list.Add(locale+" "+ci.EnglishName);
                    }
                    catch
                    {
                        list.Add(locale);
                    }
                }
                string[] names = new string[list.Count];
                list.CopyTo(names);
                return names;
            }
        }
        
        public string[] AvailableDisplayNames
        {
            get
            {
                CultureInfo[] cis = AvailableCultures;
                string[] names = new string[cis.Length];
                for(int i = 0;i < names.Length;i ++)
                {
                    // A locale name that could not be parsed shows the invariant culture's name
                    // here.
                    names[i] = cis[i].DisplayName;
                }
                return names;
            }
        }
        
        public string[] AvailableNativeNames
        {
            get
            {
                CultureInfo[] cis = AvailableCultures;
                string[] names = new string[cis.Length];
                for(int i = 0;i < names.Length;i ++)
                {
                    // Same order and invariant fallback as AvailableDisplayNames, but each
                    // culture's own-language name.
                    names[i] = cis[i].NativeName;
                }
                return names;
            }
        }

        
        public string[] CurrentLocales
        {
            get
            {
                return currentLocales;
            }
            set
            {
                // only use the spefied strings up to the first white space character
                string[] locales = new string[value.Length];
                // For example, "en English" becomes "en", and a name with leading whitespace
                // becomes "". A null array throws.
                for (int i = 0; i < locales.Length; i++)
                {
                    int j = 0;
                    while (j < value[i].Length && !Char.IsWhiteSpace(value[i], j)) j++;
                    locales[i] = value[i].Substring(0, j);
                }
                currentLocales = locales;
            }
        }

        
        #endregion Translation related
        
        #region Attributes
        /// <summary>
        /// Returns the attributes of the first sem whose native locale equals nativeLocale, or ""
        /// if there is none.
        /// </summary>
        public string GetAttributes(string nativeText, string nativeLocale)
        {
            TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
            foreach(TlxPackage.TlSemsRow row in sems)
            {
                if (row.NativeLocale == nativeLocale)
                {
                    return row.Attributes;
                }
            }
            return "";
        }


        /// <summary>
        /// Rewrites the attributes of every matching sem, not just the first, through
        /// NameValueList. An empty nativeText is ignored.
        /// </summary>
        public void SetAttribute(string nativeText, string nativeLocale, string sAttributeName, string sAttributeValue)
        {
            if (nativeText != "")
            {
                TlxPackage.TlSemsRow[] sems = GetTlSems(nativeText);
                foreach(TlxPackage.TlSemsRow row in sems)
                {
                    if (row.NativeLocale == nativeLocale)
                    {
                        NameValueList attrs = new NameValueList(row.Attributes);
                        attrs[sAttributeName] = sAttributeValue;
                        row.Attributes = attrs.ToString();
                    }
                }
            }
        }
                #endregion Attributes
    }
}
