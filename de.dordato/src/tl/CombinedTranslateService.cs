/*
 * Combines several Translator objects behind one TranslateService. Lookups walk the translators in
 * the order they were added and take the first usable answer. Locale settings made on the service
 * are pushed to every registered translator, both when they are set and when a translator is added
 * later. Registered TranslateClients hear about language changes through
 * FireTranslateLanguageChanged, which goes through BeginInvoke for WinForms controls that need it.
 * Non-null results of the Translate overloads pass through FillInPlaceHolders, which swaps global
 * placeholders for their own translated values and uses a per-thread set to stop runaway
 * recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using de.dordato.interfaces;
using de.dordato.util;

namespace de.dordato.tl {
    [DebuggerDisplay("{ID}")]
    public class CombinedTranslateService : TranslateService, Service {
        /// <summary>
        /// Has the same signature as TranslateClient.TranslateLanguageChanged, so that method can
        /// be wrapped and queued through Control.BeginInvoke.
        /// </summary>
        private delegate void TranslateLanguageChangedMethod(TranslateService ts);

        #region Service-interface
        /// <summary>
        /// The Service lifecycle methods do nothing; the service can be used as soon as it is
        /// constructed.
        /// </summary>
        public void Initialize() {}
        public void Start() {}
        public void Stop() {}
        public void DeInitialize()  {}
        #endregion

        #region Variablen
        /// <summary>
        /// Every client method locks this list's SyncRoot. The translator list is never locked.
        /// </summary>
        protected ArrayList translateClients = new ArrayList();
        protected ArrayList alTranslators = new ArrayList();
        private string sId = "";
        /// <summary>
        /// Ordered preference list. Translate(nativeText, replacements) tries each locale in this
        /// order.
        /// </summary>
        private string[] currentLocales = new string[] { "de" };
        protected string nativeLocale = "de";
        #endregion
        /// <summary>
        /// Maps a placeholder string to native text. That text is translated each time a
        /// placeholder is filled in.
        /// </summary>
        private readonly Dictionary<string, string> GlobalReplacements = new Dictionary<string, string>();
        /// <summary>
        /// Each thread gets its own set, which starts out null on every thread. FillInPlaceHolders
        /// creates it on first use instead of relying on a field initializer.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> activePlaceHolders;
     
        public CombinedTranslateService()
        {}
        /// <summary>
        /// A duplicate add is ignored. A new translator is handed the service's current locales and
        /// native locale, so it matches the translators added before it.
        /// </summary>
        public void AddTranslator(Translator translator) 
        {
            if(!alTranslators.Contains(translator)) 
            {
                alTranslators.Add(translator);
                translator.CurrentLocales = this.CurrentLocales;
                translator.NativeLocale = this.NativeLocale;
            }
        }
        /// <summary>
        /// Removing a translator leaves the locale settings it was given in place.
        /// </summary>
        public void RemoveTranslator(Translator translator) 
        {
            alTranslators.Remove(translator);
        }
        /// <summary>
        /// Returns a new array each time, so changing the array does not change which translators
        /// are registered.
        /// </summary>
        public Translator[] Translators 
        {
            get 
            {
                Translator[] tex = new Translator[alTranslators.Count];
                alTranslators.CopyTo(tex);
                return tex;
            }
        }
        /// <summary>
        /// Gathers the items of all clients in registration order while holding the client lock.
        /// Items reported by more than one client appear more than once.
        /// </summary>
        public TranslateItem[] GetTranslateItems()
        {
            ArrayList alItems = new ArrayList();
            TranslateItem[] itemArray;
            
            lock(translateClients.SyncRoot)
            {
                foreach(TranslateClient tc in translateClients) 
                {
                    foreach(TranslateItem ti in tc.GetTranslateItems()) 
                    {
                        alItems.Add(ti);
                    }
                }
            }
            
            itemArray = new TranslateItem[alItems.Count];
            alItems.CopyTo(itemArray);
            return itemArray;
        }
        /// <summary>
        /// Adding a client that is already registered has no effect.
        /// </summary>
        public void AddTranslateClient(TranslateClient value)
        {
            lock(translateClients.SyncRoot) 
            {
                if(!translateClients.Contains(value)) 
                {
                    translateClients.Add(value);
                }
            }
        }
        public void RemoveTranslateClient(TranslateClient value)
        {
            lock(translateClients.SyncRoot) 
            {
                translateClients.Remove(value);
            }
        }
        /// <summary>
        /// The copy is taken under the lock, so callers can iterate it while other threads add or
        /// remove clients.
        /// </summary>
        public TranslateClient[] TranslateClients 
        {
            get
            {
                lock(translateClients.SyncRoot)
                {
                    TranslateClient[] tclArray = new TranslateClient[translateClients.Count];
                    translateClients.CopyTo(tclArray);
                    return tclArray;
                }
            }
        }
        /// <summary>
        /// Iterates a snapshot from TranslateClients while holding the lock. That property takes
        /// the same lock again, which works because Monitor locks are reentrant on one thread. A
        /// control that needs InvokeRequired gets the call queued with BeginInvoke, so this method
        /// can return before that control has reacted. All other clients are called synchronously.
        /// </summary>
        public void FireTranslateLanguageChanged()
        {
            lock(translateClients.SyncRoot)
            {		
                foreach(TranslateClient tc in this.TranslateClients) 
                {
                    if(tc is Control) 
                    {
                        Control c = (Control) tc;
                        if(c.InvokeRequired) 
                        {
                            c.BeginInvoke(new TranslateLanguageChangedMethod(tc.TranslateLanguageChanged),new object[] {this});
                        } else 
                        {
                            tc.TranslateLanguageChanged(this);
                        }
                    } else 
                    {
                        tc.TranslateLanguageChanged(this);
                    }
                }
            }
        }
        public string ID 
        {
            get 
            {
                return this.sId;
            }
            set 
            {
                this.sId = value;
            }
        }
        /// <summary>
        /// Works in two passes. The first asks each translator for its first current locale without
        /// creating anything and returns the first non-null answer. Only when every translator
        /// misses does the second pass ask the translators that have CreateNewEntryIfNotFound set
        /// to create an entry. Their answers are discarded and null is returned. Each translator's
        /// CurrentLocales must hold at least one entry. Placeholders are not filled in here.
        /// </summary>
        public string GetBestTranslation(string nativeText, string nativeLocale, string nativeComment, string attributes) 
        {
            foreach(Translator tor in this.alTranslators) 
            {
                string result = tor.GetBestTranslation(nativeText, nativeLocale, nativeComment, attributes, tor.CurrentLocales[0], false);
                if(result != null) 
                {
                    return result;
                }
            }
            foreach(Translator tor in this.alTranslators) 
            {
                if(tor.CreateNewEntryIfNotFound) 
                {
                    tor.GetBestTranslation(nativeText, nativeLocale, nativeComment, attributes, tor.CurrentLocales[0], true);
                }
            }
            return null;
        }
        /// <summary>
        /// The locale goes straight to each translator. Only a non-null result is passed to
        /// FillInPlaceHolders. This overload never creates missing entries.
        /// </summary>
        public string Translate(string nativeText, string sTranslatedLocale) 
        {
            string result = null;
            // Returns null when no translator matches.
            foreach(Translator tor in this.alTranslators) 
            {
                result = tor.Translate(nativeText, sTranslatedLocale);
                if(result != null) {
                    return FillInPlaceHolders(result);
                }
            }
            return result;
        }
        /// <summary>
        /// Uses an empty replacement list, so it follows the full locale search, entry creation and
        /// fallback below.
        /// </summary>
        public string Translate(string nativeText) 
        {
            return Translate(nativeText, new NameValueList());
        }
        /// <summary>
        /// The locale loop is the outer one. With CurrentLocales {"en","fr"} and translators A and
        /// B, the order is A/en, B/en, A/fr, B/fr. An empty string counts as a miss. The
        /// replacement values are inserted literally, without being translated, before the
        /// placeholders are filled in.
        /// </summary>
        public string Translate(string nativeText, NameValueList nvlReplacements) 
        {
            string result;
            foreach(string locale in this.CurrentLocales) 
            {
                foreach(Translator tor in this.alTranslators) 
                {
                    result = tor.GetBestTranslation(nativeText, tor.NativeLocale, "", "", locale, false);
                    if(result != null && !result.Equals("")) 
                    {
                        foreach(string key in nvlReplacements.AllKeys) 
                        {
                            string val = (string)nvlReplacements[key];
                            result = result.Replace(key, val);
                        }
                        return FillInPlaceHolders(result);
                    }
                }
            }
            // Texts of length 0 or 1 never cause new entries to be created.
            if(nativeText.Length > 1) 
            {
                foreach(Translator tor in this.alTranslators) 
                {
                    if(tor.CreateNewEntryIfNotFound) 
                    {
                        // The entry is created for the translator's own first current locale. The
                        // return value is ignored.
                        tor.GetBestTranslation(nativeText, tor.NativeLocale, "", "", tor.CurrentLocales[0], true);
                    }
                }
            }
            // If nothing was found, the native text gets the same replacements and placeholder
            // handling. So for non-null input this overload always returns a string.
            result = nativeText;
            foreach(string key in nvlReplacements.AllKeys) 
            {
                string val = (string)nvlReplacements[key];
                result = result.Replace(key, val);
            }
            return FillInPlaceHolders(result);
        }
        /// <summary>
        /// An exception from a translator is swallowed and the next one is tried. If none succeeds,
        /// null is returned. A NullTranslator throws every time, so it never answers here. The
        /// result is not passed through FillInPlaceHolders.
        /// </summary>
        public string TranslateOrFail(string nativeText) 
        {
            foreach(Translator tor in this.alTranslators) 
            {
                try 
                {
                    string result = tor.TranslateOrFail(nativeText);
                    if(result != null) 
                    {
                        return result;
                    }
                } catch(Exception) 
                {}
            }
            return null;
        }
        /// <summary>
        /// Builds the union of all translators' cultures in order of first appearance. Duplicates
        /// are detected with ArrayList.Contains, which uses CultureInfo.Equals.
        /// </summary>
        public System.Globalization.CultureInfo[] AvailableCultures 
        {
            get 
            {
                ArrayList al = new ArrayList();
                foreach(Translator tor in this.alTranslators) 
                {
                    foreach(System.Globalization.CultureInfo ci in tor.AvailableCultures) 
                    {
                        if(!al.Contains(ci)) 
                        {
                            al.Add(ci);
                        }
                    }
                }
                System.Globalization.CultureInfo[] result = (System.Globalization.CultureInfo[])al.ToArray(typeof(System.Globalization.CultureInfo));
                return result;
            }
        }
        /// <summary>
        /// This list and the display-name and native-name lists are each de-duplicated on their
        /// own. Position i in one list therefore need not match position i in another.
        /// </summary>
        public string[] AvailableLocales 
        {
            get 
            {
                ArrayList al = new ArrayList();
                foreach(Translator tor in this.alTranslators) 
                {
                    foreach(string str in tor.AvailableLocales) 
                    {
                        if(!al.Contains(str)) 
                        {
                            al.Add(str);
                        }
                    }
                }
                string[] result = (string[])al.ToArray(typeof(string));
                return result;
            }
        }
        public string[] AvailableDisplayNames 
        {
            get 
            {
                ArrayList al = new ArrayList();
                foreach(Translator tor in this.alTranslators) 
                {
                    foreach(string str in tor.AvailableDisplayNames) 
                    {
                        if(!al.Contains(str)) 
                        {
                            al.Add(str);
                        }
                    }
                }
                string[] result = (string[])al.ToArray(typeof(string));
                return result;
            }
        }
        public string[] AvailableNativeNames 
        {
            get 
            {
                ArrayList al = new ArrayList();
                foreach(Translator tor in this.alTranslators) 
                {
                    foreach(string str in tor.AvailableNativeNames) 
                    {
                        if(!al.Contains(str)) 
                        {
                            al.Add(str);
                        }
                    }
                }
                string[] result = (string[])al.ToArray(typeof(string));
                return result;
            }
        }
        /// <summary>
        /// Setting the value pushes the same array to every translator registered at that moment.
        /// </summary>
        public string[] CurrentLocales 
        {
            get 
            {
                return this.currentLocales;
            }
            set 
            {
                this.currentLocales = value;
                foreach(Translator tor in this.alTranslators) 
                {
                    tor.CurrentLocales = this.currentLocales;
                }
            }
        }
        public string NativeLocale 
        {
            get 
            {
                return this.nativeLocale;
            }
            set 
            {
                this.nativeLocale = value;
                foreach(Translator tor in this.alTranslators) 
                {
                    tor.NativeLocale = this.nativeLocale;
                }
            }
        }
        /// <summary>
        /// Returns the first attribute string that is not empty. The test is != "", so a null from
        /// a translator ends the search and null is returned.
        /// </summary>
        public string GetAttributes(string nativeText) 
        {
            foreach(Translator tor in this.alTranslators) 
            {
                string result = tor.GetAttributes(nativeText,this.NativeLocale);
                if(result != "") 
                {
                    return result;
                }
            }
            return "";
        }

        /// <summary>
        /// Setting the same placeholder again replaces its earlier replacement text.
        /// </summary>
        public void SetGlobalReplacement(string sPlaceHolder, string sNativeReplacement)
        {
            if (GlobalReplacements.ContainsKey(sPlaceHolder))
                GlobalReplacements[sPlaceHolder] = sNativeReplacement;
            else
                GlobalReplacements.Add(sPlaceHolder, sNativeReplacement);
        }

        /// <summary>
        /// Each placeholder value is translated through Translate, which calls FillInPlaceHolders
        /// again. A placeholder that is already being filled in is left as it is in the nested call.
        /// </summary>
        protected string FillInPlaceHolders(string sTranslatedText)
        {
            var result = sTranslatedText;
            if (activePlaceHolders == null)
                activePlaceHolders = new HashSet<string>();
            foreach (var key in GlobalReplacements.Keys)
            {
                // Example: with {"%APP%" -> "Editor"}, the text "Open %APP%" becomes "Open " plus
                // Translate("Editor"). If that translation contains "%APP%" again, the nested call
                // sees the key as active and leaves it as it is.
                if (result.Contains(key) && !activePlaceHolders.Contains(key))
                {
                    activePlaceHolders.Add(key);
                    // The finally block removes the key even if Translate throws. Without it, the
                    // key would stay blocked for all later calls on this thread.
                    try { result = result.Replace(key, Translate(GlobalReplacements[key])); }
                    finally { activePlaceHolders.Remove(key); }
                }
            }
            return result;
        }
    }
}
