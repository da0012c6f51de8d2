/*
 * Translator that translates nothing: the lookup methods return their input unchanged,
 * TranslateOrFail always throws, and it reports fixed lists for two locales.
 */
using System;
using System.Globalization;

using de.dordato.interfaces;
using de.dordato.tl;

namespace de.dordato.tl
{
    public class NullTranslator : Translator
    {
        #region Variablen
        /// <summary>
        /// These three arrays are parallel: index i in each one describes the same locale.
        /// </summary>
        private string[] availableLocales = new string[] { "de", "en" };
        private string[] availableDisplayNames = new string[] { "Deutsch", "Englisch" };
        private string[] availableNativeNames = new string[] { "Deutsch", "English" };
        private string[] currentLocales = new string[] { "de" };
        protected string nativeLocale = "de";
        /// <summary>
        /// Because this starts out false, CombinedTranslateService never asks this translator to
        /// create entries unless the flag is set.
        /// </summary>
        protected bool createNewEntryIfNotFound = false;
        #endregion


        /// <summary>
        /// Every argument except nativeText is ignored, and createIfNoneExists has no effect.
        /// </summary>
        public string GetBestTranslation(string nativeText, string nativeLocale, string nativeComment, string attributes, string translatedLocale, bool createIfNoneExists)
        {
          return nativeText;
        }

        public string Translate(string sString)
        {
          return sString;
        }

        public string Translate(string sString, string sLocale)
        {
          return sString;
        }

        /// <summary>
        /// Always throws. CombinedTranslateService.TranslateOrFail swallows this and moves on,
        /// while SimpleTranslateService passes it to its caller.
        /// </summary>
        public string TranslateOrFail(string sString)
        {
          throw new ApplicationException("TranslateOrFail(" + sString + ") called on NullTranslator.");
        }

        /// <summary>
        /// Builds new CultureInfo objects from the locale codes on every call.
        /// </summary>
        public CultureInfo[] AvailableCultures
        {
          get 
          {
            CultureInfo[] cults = new CultureInfo[this.availableLocales.Length];
            for(int i = 0; i < cults.Length; i++) 
            {
                cults[i] = new CultureInfo(this.availableLocales[i]);
            }
            return cults;
          }
        }

        public string[] AvailableLocales
        {
          get { return this.availableLocales; }
        }

        public string[] AvailableDisplayNames
        {
          get { return this.availableDisplayNames; }
        }

        public string[] AvailableNativeNames
        {
          get { return this.availableNativeNames; }
        }

        public string[] CurrentLocales
        {
          get { return this.currentLocales; }
          set { this.currentLocales = value; }
        }

        public string NativeLocale
        {
          get { return this.nativeLocale; }
          set { this.nativeLocale = value; }
        }

        public bool CreateNewEntryIfNotFound
        {
            get { return this.createNewEntryIfNotFound; }
            set { this.createNewEntryIfNotFound = value; }
        }

        /// <summary>
        /// An empty string makes CombinedTranslateService.GetAttributes move on to the next
        /// translator.
        /// </summary>
        public string GetAttributes(string nativeText, string nativeLocale)
        {
            return "";
        }
    }
}
