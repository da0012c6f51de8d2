using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Text alignment of the edit fields of a PmEdit. Auto decides by the data type.
	/// </summary>
	public enum EditFieldAlignment
	{
		Auto,
		Left,
		Centered,
		Right
	}
}
