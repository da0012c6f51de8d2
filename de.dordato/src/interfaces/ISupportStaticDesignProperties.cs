namespace de.dordato.interfaces
{
/// <summary>
/// A control whose look follows static (shared) design properties; it is told when one of them
/// changed so that it can take over the new values.
/// </summary>
public interface ISupportStaticDesignProperties
{
   void NotifyStaticDesignPropertyChanged();
}

}
