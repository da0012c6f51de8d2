namespace de.dordato.interfaces
{
/// <summary>
/// Receiver of texts to translate: it is told when the language changed, names the translate
/// service it prefers and lists the items it shows.
/// </summary>
public interface TranslateClient
{
   void TranslateLanguageChanged(TranslateService translateService);
   string GetPreferredTranslateServiceName();
   TranslateItem[] GetTranslateItems();
}

}
