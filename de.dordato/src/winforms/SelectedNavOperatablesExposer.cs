namespace de.dordato.winforms
{
	/// <summary>
	/// A control whose selectable fields are not its child controls offers them to the arrow-key
	/// field selection of the NavigationController through this interface.
	/// </summary>
	public interface SelectedNavOperatablesExposer
	{
		System.Windows.Forms.Control[] GetExposedNavOperatables();
	}
}
