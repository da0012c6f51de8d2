using System;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// A user defined editor for a PmEdit (SpecialEditor.UserDialogWithButton or
	/// UserDialogWithoutButton).
	/// </summary>
	public interface ISpecialEditor
	{
		/// <summary>
		/// Shows the editor for one edit field of the PmEdit. On DialogResult.OK the PmEdit takes
		/// sNewValue as its new value; on any other result it keeps sValue.
		/// </summary>
		DialogResult ShowDialog(PmEdit pmEdit, int nEditFieldIndex, string sValue, out string sNewValue);
	}
}
