namespace de.dordato.framework.matrix
{
	/// <summary>
	/// The fields of the main window's header; FormMain fills them, MatrixHeader shows them.
	/// </summary>
	public interface Header
	{
		string User { get; set; }
		string DateTime { get; set; }
		string NavigationPosition { get; set; }
		string MachineType { get; set; }
		string SerialNr { get; set; }
		string MatrixLicenceId { get; set; }
		string CurrentType { get; set; }
		System.Drawing.Image Logo { get; set; }
	}
}
