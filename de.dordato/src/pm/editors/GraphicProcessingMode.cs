namespace de.dordato.pm.editors
{
	/// <summary>
	/// Processing mode of a figure; the switcher grabber steps through the values in order.
	/// The grabbers act the same in every mode (GrabberController.switchToMode).
	/// </summary>
	public enum GraphicProcessingMode
	{
		enNone
	}
}
