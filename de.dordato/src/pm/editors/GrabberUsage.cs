namespace de.dordato.pm.editors
{
	/// <summary>
	/// What moving a grabber does: move the figure (locate), resize it (scale), turn it about an
	/// axis (rotate), switch the processing mode of the figure it covers (switcher), or move one
	/// point of the figure (point).
	/// </summary>
	public enum GrabberUsage
	{
		enLocate,
		enScale,
		enRotate,
		enSwitcher,
		enPoint
	}
}
