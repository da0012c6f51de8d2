using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// Summary description for FlexLabel.
	/// </summary>
	[ToolboxBitmap(typeof(Label))]
	public class FlexLabel : System.Windows.Forms.Label
	{
		private System.ComponentModel.Container components = null;

		public FlexLabel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Measure the control in the given context and return the measured height.
		/// </summary>
		/// <returns>The minimum height required to fit the content.</returns>
		public float GetRequiredHeight()
		{
			using (Graphics g = CreateGraphics())
			{
				StringFormat sf = new StringFormat();
				// With no NoWrap flag, the text wraps at the width given.
				sf.FormatFlags = 0;
				sf.Alignment = StringAlignment.Near;
				// The wrap width excludes horizontal padding. Example: width 200 with padding 5 on
				// each side gives 190.
				SizeF size = g.MeasureString(Text, Font, ClientSize.Width-Padding.Left-Padding.Right, sf);
				// Vertical padding is added. Example: text 32 high with padding 4 top and bottom
				// gives 40.
				return size.Height + (float)(Padding.Top+Padding.Bottom);
			}
		}
	}
}
