namespace de.dordato.interfaces
{
	/// <summary>
	/// Marker: WinFormUtils.GetAllControls does not collect the inner controls of a container
	/// that implements it (the container itself is collected).
	/// </summary>
	public interface InnerControlsNonCollectable
	{
	}
}
