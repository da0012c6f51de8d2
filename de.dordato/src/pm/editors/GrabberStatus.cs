namespace de.dordato.pm.editors
{
	/// <summary>
	/// State of a grabber: not touched, under the pointer (focused), or picked to be moved
	/// (selected).
	/// </summary>
	public enum GrabberStatus
	{
		enNone,
		enFocused,
		enSelected
	}
}
