namespace de.dordato.winforms
{
	/// <summary>
	/// Handles the insert and remove events of the overlays of a FlexImage.
	/// </summary>
	public delegate void FlexImageOverlayEventHandler(object sender, FlexImageOverlayEventArgs e);
}
