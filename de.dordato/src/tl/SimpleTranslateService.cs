/*
 * Forwards every lookup and locale setting to a single replaceable Translator, which is a
 * NullTranslator until another is set. Clients are kept in a plain list with no locking and no
 * duplicate check, and language-change notices are delivered synchronously on the calling thread.
 * No global placeholders are filled in.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using de.dordato.interfaces;
using de.dordato.util;

namespace de.dordato.tl {
	public class SimpleTranslateService : TranslateService, Service {
    #region Service-interface
    public void Initialize() {}
    public void Start() {}
    public void Stop() {}
    public void DeInitialize()  {}
    #endregion

		#region Variablen
		protected ArrayList translateClients = new ArrayList();
		/// <summary>
		/// The locale settings live in the translator itself. Assigning a different translator
		/// therefore also switches to that translator's locales.
		/// </summary>
		protected Translator _Translator = new NullTranslator();
		private string sId = "";
		#endregion

    public SimpleTranslateService() {}
    
		public Translator Translator
		{
			get
			{
				return _Translator;
			}
			set
			{
				_Translator = value;
			}
		}

		public void AddTranslateClient(TranslateClient value) 
		{
			// A client added twice is notified twice. Remove takes out only the first occurrence.
			translateClients.Add(value);
		}
		public void RemoveTranslateClient(TranslateClient value) 
		{
			translateClients.Remove(value);
		}
		public TranslateClient[] TranslateClients 
		{
			get {
				TranslateClient[] tclArray = new TranslateClient[translateClients.Count];
				translateClients.CopyTo(tclArray);
				return tclArray;
			}
		}
		/// <summary>
		/// The live list is enumerated, so a client must not add or remove clients from inside
		/// TranslateLanguageChanged.
		/// </summary>
		public void FireTranslateLanguageChanged() 
		{
			foreach(TranslateClient tc in translateClients) 
			{
				tc.TranslateLanguageChanged(this);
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
		public string GetBestTranslation( string nativeText, string nativeLocale, string nativeComment, string attributes) 
		{
			// Passes the translator's own creation flag, so a missing entry can be created within
			// this same call. The lookup uses the first current locale.
			return Translator.GetBestTranslation(nativeText,nativeLocale,nativeComment, attributes, this.CurrentLocales[0], this.Translator.CreateNewEntryIfNotFound);
		}
		public string Translate(string nativeText) 
		{
			return Translator.Translate(nativeText);
		}
		public string Translate(string nativeText, string sLocale) 
		{
			return Translator.Translate(nativeText,sLocale);
		}
		/// <summary>
		/// Unlike the combined service, each replacement value is itself translated before it is
		/// inserted. The text is looked up only through Translator.Translate(nativeText), with no
		/// walk over the locales.
		/// </summary>
		public string Translate(string nativeText, NameValueList nvlReplacements) 
		{
			string result = Translator.Translate(nativeText);
			foreach(string replacementkey in nvlReplacements.AllKeys) 
			{
				string replacementVal = Translate(nvlReplacements[replacementkey]);
				result = result.Replace(replacementkey, replacementVal);
			}
			return result;
		}
		public string TranslateOrFail(string nativeText) 
		{
			return Translator.TranslateOrFail(nativeText);
		}
		public System.Globalization.CultureInfo[] AvailableCultures 
		{
			get
			{
				return Translator.AvailableCultures;
			}
		}
		public string[] AvailableLocales 
		{
			get
			{
				return Translator.AvailableLocales;
			}
		}
		public string[] AvailableDisplayNames 
		{
			get
			{
				return Translator.AvailableDisplayNames;
			}
		}
		public string[] AvailableNativeNames 
		{
			get
			{
				return Translator.AvailableNativeNames;
			}
		}
		public string[] CurrentLocales 
		{
			get
			{
				// Reads from the current translator, so the value changes when the Translator
				// property is replaced.
				return Translator.CurrentLocales;
			}
			set
			{
				Translator.CurrentLocales = value;
			}
		}
		public string NativeLocale 
		{
			get
			{
				return Translator.NativeLocale;
			}
			set
			{
				Translator.NativeLocale = value;
			}
		}
		public string GetAttributes(string nativeText) 
		{
			return Translator.GetAttributes(nativeText, this.NativeLocale);
		}
	}
}
