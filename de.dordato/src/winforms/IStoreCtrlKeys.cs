/*
 * Contract for types that store a Windows Forms Keys value.
 */
namespace de.dordato.winforms
{
	public interface IStoreCtrlKeys
	{
		void StoreCtrlKeys(System.Windows.Forms.Keys keys);
	}
}
