namespace de.dordato.interfaces
{
/// <summary>
/// A control or page that attaches to its data source on Connect and detaches on Disconnect.
/// </summary>
public interface ISupportConnectable
{
   void Connect();
   void Disconnect();
}

}
