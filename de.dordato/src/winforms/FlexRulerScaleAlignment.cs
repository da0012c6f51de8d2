namespace de.dordato.winforms
{
	/// <summary>
	/// Defines the alignment values for the tick of a <see cref="FlexRuler"/>.
	/// </summary>
	public enum FlexRulerScaleAlignment
	{
		/// <summary>
		/// The tick is only visible on top/left.
		/// </summary>
		saTopOrLeft = 1,
		/// <summary>
		/// The tick is only visible on bottom/right.
		/// </summary>
		saBottomOrRight = 2,
	}
}
