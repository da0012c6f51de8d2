namespace de.dordato.winforms
{
    /// <summary>	
    /// Possible orientations for <see cref="FlexButtonGroup"/>, <see cref="FlexProgressBar"/>
    /// and <see cref="FlexTrackBar"/>.
    /// </summary>
    public enum FlexOrientations
    {
	    /// <summary>
	    /// Horizontal orientation.
	    /// </summary>
	    Horizontal,
	    /// <summary>
	    /// Vertical orientation.
	    /// </summary>
	    Vertical,
	    /// <summary>
	    /// Horizontal orientation with reversed paint values: orientation right to left.
	    /// </summary>
	    HorizontalReversed,
	    /// <summary>
	    /// Vertical orientation with reversed paint values: orientation bottom to top.
	    /// </summary>
	    VerticalReversed,
    }
}
