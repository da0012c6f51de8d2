namespace de.dordato.winforms
{
	/// <summary>
	/// This method will be called by a NavOperator resp. FlexWizard to determine a new state in the current state machine.
	/// </summary>
	/// <param name="sender">the owner of <see cref="NavOperator"/>, usually a <see cref="FlexWizard"/>.</param> 
	/// <param name="e">holds the oldstate and the current state</param>
	public delegate void NavNodeEventHandler(object sender, NavNodeEventArgs e);
}
