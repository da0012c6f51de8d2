/*
 * Pairs an arbitrary object with a text supplied at construction; both are read-only afterwards
 * because only getters are exposed.
 */
namespace de.dordato.interfaces
{
public class TranslateItem
{
   private object _Item = null;
   private string _NativeText = "";

   public TranslateItem(object item, string sNativeText)
   {
      _Item = item;
      _NativeText = sNativeText;
   }

   public object Item { get { return _Item; } }
   public string NativeText { get { return _NativeText; } }
}

}
