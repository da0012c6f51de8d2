namespace de.dordato.pm.editors
{
	/// <summary>
	/// Where a grabber sits relative to the bounds of its figure: one of the nine places around
	/// and in the bounds, or free (placed by its own location).
	/// </summary>
	public enum GrabberPositioning
	{
		enFree,
		enTopLeft,
		enTopCenter,
		enTopRight,
		enMiddleLeft,
		enMiddleCenter,
		enMiddleRight,
		enBottomLeft,
		enBottomCenter,
		enBottomRight
	}
}
