namespace de.dordato.winforms
{
	/// <summary>
	/// Represents the method that handles the <see cref="PropertySpec_Changed"/> and
	/// <see cref="PropertySpec_DrawItem"/> events of a <see cref="Simulation_PropertySpec"/>.
	/// </summary>
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
