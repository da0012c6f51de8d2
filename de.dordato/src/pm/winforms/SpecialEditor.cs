using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// The dialog a PmEdit opens to edit its value. The user dialogs are given by
	/// PmEdit.UserDialog (<see cref="ISpecialEditor"/>), with or without a button next to the
	/// edit field.
	/// </summary>
	public enum SpecialEditor
	{
		none,
		FileDialog,
		SaveFileDialog,
		DirectoryDialog,
		ColorDialog,
		UserDialogWithButton,
		UserDialogWithoutButton
	}
}
