/*
 * A CheckBox that paints its own box for three check states, taking its appearance, image list and
 * navigation handling from the owning PmCheckBox. In Button appearance, painting is left to the
 * base class. Otherwise it draws a square box sized from the client area and placed by CheckAlign,
 * then fills it with an image from the owner's ImageList or with a drawn tick. Tick pens are
 * cached, recreated when the needed width changes, and released in Dispose. Return and arrow keys
 * go to the owner's NavOperator when one is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
#region class MyCheckBox

	/// <summary>
	/// A check box control with 3 display states.
	/// </summary>
	internal class MyCheckBox : CheckBox
	{
		/// <summary>
		/// Owner control, dereferenced without a null check in both OnPaint and ProcessCmdKey.
		/// </summary>
		private PmCheckBox pmCheckBox;
		/// <summary>
		/// Lazily created in OnPaint with width s3 and kept across paints.
		/// </summary>
		private Pen blackPen = null;
		private Pen grayPen = null;

#region MyCheckBox :

		public MyCheckBox(PmCheckBox pmCheckBox)
		{
			this.pmCheckBox = pmCheckBox;
			this.TextAlign = ContentAlignment.MiddleCenter;
		}
#endregion
		
#region Dispose :

		protected override void Dispose( bool disposing )
		{
			if( blackPen != null ) blackPen.Dispose();
			if( grayPen != null ) grayPen.Dispose();
			base.Dispose(disposing);
		}
#endregion

#region OnPaint :

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Graphics g = e.Graphics;
				// Maps Unchecked, Checked and Indeterminate to 0, 1 and 2; the same value is used
				// as the ImageList index.
				int imageIndex = (CheckState == CheckState.Unchecked ? 0 :
					(CheckState == CheckState.Checked ? 1 : 2));
				if( pmCheckBox.Appearance.Equals( System.Windows.Forms.Appearance.Button ) )
				{
					base.OnPaint( e );
				}
				else
				{
					base.OnPaintBackground( e );
					// Box side is the smaller client dimension minus 4, so a 20x16 client gives
					// 12.
					int boxSize = (int) Math.Min( this.ClientSize.Width, this.ClientSize.Height) - 4;
					Rectangle boxRectangle;
					// Horizontal offset is 0, half the slack, or the slack minus 1 for left,
					// center and right, and the vertical offset follows the same rule for top,
					// middle and bottom. For width 20 and box 12, centered x is +4 and right x is
					// +7. The final else handles BottomRight and any other value.
					if( CheckAlign == ContentAlignment.TopLeft )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.TopCenter )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize) / 2, this.ClientRectangle.Y,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.TopRight )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize - 1), this.ClientRectangle.Y,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.MiddleLeft )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y + (this.ClientSize.Height - boxSize) / 2,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.MiddleCenter )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize) / 2, this.ClientRectangle.Y + (this.ClientSize.Height - boxSize) / 2,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.MiddleRight )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize - 1), this.ClientRectangle.Y + (this.ClientSize.Height - boxSize) / 2,
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.BottomLeft )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y + (this.ClientSize.Height - boxSize - 1),
							boxSize, boxSize);
					}
					else if( CheckAlign == ContentAlignment.BottomCenter )
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize) / 2, this.ClientRectangle.Y + (this.ClientSize.Height - boxSize - 1),
							boxSize, boxSize);
					}
					else
					{
						boxRectangle = new Rectangle(this.ClientRectangle.X + (this.ClientSize.Width - boxSize - 1), this.ClientRectangle.Y + (this.ClientSize.Height - boxSize - 1),
							boxSize, boxSize);
					}
					g.FillRectangle(this.Enabled ? Brushes.White : Brushes.LightGray, boxRectangle);
					g.DrawRectangle(Pens.DarkGray, boxRectangle);
					if( pmCheckBox.ImageList == null )
					{
						// Inset and pen width are one eighth of the box side, but at least 2: a
						// box of 12 gives 2, a box of 32 gives 4.
						int s3 = Math.Max( 2, boxRectangle.Width / 8 );
						int left = boxRectangle.Left + s3;
						int right = boxRectangle.Right - s3;
						int top = boxRectangle.Top + s3;
						int bottom = boxRectangle.Bottom - s3;
						if( imageIndex == 0 )
						{
							// nothing to do
						}
						else if( imageIndex == 1 )
						{
							if( blackPen == null ) blackPen = new Pen( Color.Black, s3 ); else
								if( blackPen.Width != s3 )
							{
								blackPen.Dispose();
								blackPen = new Pen( Color.Black, s3 );
							}
							// The tick runs from the left at mid-height, down to one third across
							// at the bottom, then up to the top right. For a box at (0,0) of size
							// 24: s3=3, so the points are (3,12), (9,21) and (21,3).
							g.DrawLines( blackPen, new Point[] { new Point(left, ( top + bottom ) / 2), new Point( ( 2 * left + right ) / 3, bottom), new Point( right, top ) } );
						}
						else
						{
							// The indeterminate state draws the same tick shape in gray.
							if( grayPen == null ) grayPen = new Pen( Color.Gray, s3 ); else 
								if( grayPen.Width != s3 )
							{
								grayPen.Dispose();
								grayPen = new Pen( Color.Gray, s3 );
							}
							g.DrawLines( grayPen, new Point[] { new Point(left, ( top + bottom ) / 2), new Point( ( 2 * left + right ) / 3, bottom), new Point( right, top ) } );
						}
					}
					else
					{
						// An image list with fewer images than imageIndex throws here; the empty
						// catch below swallows it, leaving only the filled and outlined box.
						Image icon = this.pmCheckBox.ImageList.Images[imageIndex];
						g.DrawImage(icon, boxRectangle);
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Handles keys in cases where the key event gets stuck in this control.
		/// E.g. on first form display the Enter key triggered a DownNavigation
		/// event because the OnKeyDwn event of the text box got stuck in the
		/// text box control.
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			bool bKeyDown = ( msg.Msg == 0x100 );
			bool bKeyUp = ( msg.Msg == 0x101 );

			// A key that carries modifiers, such as Shift+Down, does not match the comparisons
			// below and goes to base processing.
			if( bKeyDown || bKeyUp )
			{
				if( keyData == Keys.Return || keyData == Keys.Left || keyData == Keys.Right || keyData == Keys.Up ||
					keyData == Keys.Down )
				{
					if( pmCheckBox.NavOperator != null )
					{
						// The NavOperator's return value decides whether the key counts as
						// handled; without a NavOperator, the key falls through to base
						// processing.
						return pmCheckBox.NavOperator.NavKeyDown( this, keyData );
					}
				}
			}
			return base.ProcessCmdKey( ref msg, keyData );
		}
#endregion
	}
}
#endregion
