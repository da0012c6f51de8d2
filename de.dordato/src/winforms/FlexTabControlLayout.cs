namespace de.dordato.winforms
{
    /// <summary>	
    /// Possible layouts for <see cref="FlexTabControl"/> and <see cref="FlexButtonGroup"/>.
    /// </summary>
    public enum FlexTabControlLayout
    {
	    /// <summary>
	    /// Tab and/or buttons are on top left.
	    /// </summary>
	    TopLeft,
	    /// <summary>
	    /// Tab and/or buttons are on top right.
	    /// </summary>
	    TopRight,
	    /// <summary>
	    /// Tab and/or buttons are on bottom left.
	    /// </summary>
	    BottomLeft,
	    /// <summary>
	    /// Tab and/or buttons are on bottom right.
	    /// </summary>
	    BottomRight,
	    /// <summary>
	    /// Tab and/or buttons are on left top.
	    /// </summary>
	    LeftTop,
	    /// <summary>
	    /// Tab and/or buttons are on left bottom.
	    /// </summary>
	    LeftBottom,
	    /// <summary>
	    /// Tab and/or buttons are on right top.
	    /// </summary>
	    RightTop,
	    /// <summary>
	    /// Tab and/or buttons are on right bottom.
	    /// </summary>
	    RightBottom,
	    /// <summary>
	    /// Tab is on top right
	    /// Buttons are on bottom left if there is a tab visible or top left.
	    /// </summary>
	    RightTopInside
    }
}
