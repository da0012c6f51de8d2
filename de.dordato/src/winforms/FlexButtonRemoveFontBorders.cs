namespace de.dordato.winforms
{
	/// <summary>
	/// Which empty font margins FlexButtonTextAlign removes, so the glyphs touch the aligned edge.
	/// </summary>
	public enum FlexButtonRemoveFontBorders
	{
		enNone,
		enLeftOrRight,
		enTopOrBottom
	}
}
