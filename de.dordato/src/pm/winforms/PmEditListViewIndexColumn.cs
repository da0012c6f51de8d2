using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// What the index column of a PmEditListView shows: row numbers or the selector values.
	/// </summary>
	public enum PmEditListViewIndexColumn
	{
		NumericalIndices,
		Selectorvalues
	}
}
