namespace de.dordato.winforms
{
	/// <summary>
	/// Designer of the FlexProgressBar (design time only).
	/// </summary>
	public class FlexProgressBarDesigner : System.Windows.Forms.Design.ControlDesigner
	{
	}
}
