using System.Globalization;

namespace de.dordato.interfaces
{
/// <summary>
/// One source of translations (e.g. a .tlx package). Texts are looked up by their native text;
/// a translator may create a new entry for a text it does not know.
/// </summary>
public interface Translator
{
   string GetBestTranslation(string nativeText, string nativeLocale, string nativeComment, string attributes, string translatedLocale, bool createIfNoneExists);
   string Translate(string nativeText);
   string Translate(string nativeText, string sTranslatedLocale);
   string TranslateOrFail(string nativeText);

   CultureInfo[] AvailableCultures { get; }
   string[] AvailableLocales { get; }
   string[] AvailableDisplayNames { get; }
   string[] AvailableNativeNames { get; }
   string[] CurrentLocales { get; set; }
   string NativeLocale { get; set; }
   bool CreateNewEntryIfNotFound { get; }

   string GetAttributes(string nativeText, string nativeLocale);
}

}
