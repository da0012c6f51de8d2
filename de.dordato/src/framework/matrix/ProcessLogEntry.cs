namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Receives one log line split into its time stamp, its header and its body (UctlLogListView.ProcessEntries).
	/// </summary>
	public delegate void ProcessLogEntry(string sTimeStamp, string sHeader, string sBody);
}
