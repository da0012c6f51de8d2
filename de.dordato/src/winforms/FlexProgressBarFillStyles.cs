namespace de.dordato.winforms
{
    /// <summary>	
    /// Fill styles of a <see cref="FlexProgressBar"/>.
    /// </summary>
    public enum FlexProgressBarFillStyles
    {
	    /// <summary>
	    /// Solid like in win95..xp.
	    /// </summary>
	    Solid,
	    /// <summary>
	    /// Dashed fill style using a dashed brush (just one pixel high).
	    /// </summary>
	    Dashed,

    }
}
