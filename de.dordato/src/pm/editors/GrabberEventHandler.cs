namespace de.dordato.pm.editors
{
	/// <summary>
	/// Handles the events of a Grabber and the ones the GrabberController and the
	/// GraphicElementController re-raise (GotFocus, LostFocus, Moving, SwitchMode, Select,
	/// Deselect).
	/// </summary>
	public delegate void GrabberEventHandler(object sender, GrabberEventArgs e);
}
