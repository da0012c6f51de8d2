using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Scroll steps of a PmEditListView.
	/// </summary>
	public enum PmEditListViewScrollMode
	{
		Up,
		Down,
		Left,
		Right,
		PageUp,
		PageDown,
		Home,
		End
	}
}
