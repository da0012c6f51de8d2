namespace de.dordato.interfaces
{
/// <summary>
/// Marker: a control implementing this interface is left as it is by the translation of forms;
/// it translates its texts itself or shows them untranslated.
/// </summary>
public interface NonTranslatable
{
}

}
