using de.dordato.util;

namespace de.dordato.interfaces
{
/// <summary>
/// A named service that translates native texts into the current locales and tells its clients
/// when the language changed.
/// </summary>
public interface TranslateService : Service
{
   string ID { get; set; }

   string Translate(string nativeText);
   string Translate(string nativeText, NameValueList nvlReplacements);

   string[] AvailableLocales { get; }
   string[] AvailableDisplayNames { get; }
   string[] AvailableNativeNames { get; }
   string[] CurrentLocales { get; set; }

   string GetAttributes(string nativeText);

   void AddTranslateClient(TranslateClient value);
   void RemoveTranslateClient(TranslateClient value);
   TranslateClient[] TranslateClients { get; }
   void FireTranslateLanguageChanged();
}

}
