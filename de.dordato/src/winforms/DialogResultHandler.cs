using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// Receives the result of a dialog that NavigationController.ShowDialogBegin showed.
	/// </summary>
	public delegate void DialogResultHandler(DialogResult dialogResult);
}
