/*
 * Defines a matrix button with no behavior beyond its base class, hidden from the designer
 * toolbox.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Toolbox Bitmap  
	/// </summary>
	[ToolboxBitmap(typeof(MatrixButton))]
	[ToolboxItem(false)]
	public class MatrixButton : de.dordato.winforms.FlexButton
	{
		public MatrixButton()
		{
		}
	}
}
