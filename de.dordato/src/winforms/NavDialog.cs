namespace de.dordato.winforms
{
	/// <summary>
	/// Interface for dialog that can be navigated by <see cref="NavOperator"/>.
	/// </summary>
	public interface NavDialog
	{
		/// <summary>
		/// ShowDialog is a must implement method otherwise the <see cref="NavOperator"/>
		/// can't display the dialog.
		/// </summary>
		void ShowDialog(DialogResultHandler dialogResultHandler);

		/// <summary>
		/// Lets the navigator forward a key to the dialog once it is shown.
		/// </summary>
		void SendKey(System.Windows.Forms.Keys key);
	}
}
