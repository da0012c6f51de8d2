using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Layout of a composite PM control: where the label sits relative to the edit fields and how
	/// its text is aligned (see PmControlBase).
	/// Horizontal_*: label left of the fields; Top/Middle/Bottom is the vertical text alignment,
	/// Left/Center the horizontal one (Center puts the text next to the fields).
	/// Horizontal_*_Reverse: label right of the fields, without colon.
	/// Vertical_*: label above the fields; Left/Center/Right is the text alignment.
	/// </summary>
	public enum CompositeAlignment
	{
		Horizontal_Top_Left,
		Horizontal_Top_Center,
		Horizontal_Top_Reverse,
		Horizontal_Middle_Left,
		Horizontal_Middle_Center,
		Horizontal_Middle_Reverse,
		Horizontal_Bottom_Left,
		Horizontal_Bottom_Center,
		Horizontal_Bottom_Reverse,
		Vertical_Top_Left,
		Vertical_Top_Center,
		Vertical_Top_Right,
		Vertical_Middle_Left,
		Vertical_Middle_Center,
		Vertical_Middle_Right,
		Vertical_Bottom_Left,
		Vertical_Bottom_Center,
		Vertical_Bottom_Right
	}
}
