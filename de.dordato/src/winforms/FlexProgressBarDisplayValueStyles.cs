namespace de.dordato.winforms
{
    /// <summary>	
    /// Display values of a <see cref="FlexProgressBar"/>.
    /// </summary>
    public enum FlexProgressBarDisplayValueStyles
    {
	    /// <summary>
	    /// No display values.
	    /// </summary>
	    None,
	    /// <summary>
	    /// Displays numeric values.
	    /// </summary>
	    Numeric,
	    /// <summary>
	    /// Displays percentage.
	    /// </summary>
	    Percentage,
    }
}
