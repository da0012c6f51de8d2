using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// Panel framed by a 3D border with a caption (Text) in its top edge, like a GroupBox. The
	/// caption interrupts the top border line; HeaderTextAlignment places it left, right or
	/// centred.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.GroupBox))]
	public class FlexBox : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Distance of the caption from the left or right end of the frame.
		/// </summary>
		private const int HeaderIndent = 8;

		private Font _HeaderFont = null;
		private HeaderAlignment _HeaderTextAlignment = HeaderAlignment.Left;
		private Border3DStyle _Border3DStyle = Border3DStyle.Etched;
		private StringFormat stringFormat = new StringFormat();

		public FlexBox()
		{
			// The frame and caption are laid out from the current size.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// The Text property is the caption. Parent implementation made browsable.
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override string Text
		{
			get { return base.Text; }
			set
			{
				if (value != base.Text)
				{
					base.Text = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(null)]
		[Description("Font for the header text (caption).")]
		public Font HeaderFont
		{
			get { return _HeaderFont; }
			set
			{
				if (value != _HeaderFont)
				{
					_HeaderFont = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(HeaderAlignment.Left)]
		public HeaderAlignment HeaderTextAlignment
		{
			get { return _HeaderTextAlignment; }
			set
			{
				if (value != _HeaderTextAlignment)
				{
					_HeaderTextAlignment = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Border3DStyle), "Etched")]
		[Description("3D Borderstyle for the frame.")]
		public Border3DStyle Border3DStyle
		{
			get { return _Border3DStyle; }
			set
			{
				if (value != _Border3DStyle)
				{
					_Border3DStyle = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// A null HeaderFont falls back to the control's own Font.
		/// </summary>
		private Font getHeaderFont()
		{
			return (_HeaderFont == null) ? Font : _HeaderFont;
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Font font = getHeaderFont();
			using (Brush backBrush = new SolidBrush(BackColor))
			{
				g.FillRectangle(backBrush, ClientRectangle);

				// The frame's top line runs through the middle of the caption.
				int nHeaderHeight = font.Height;
				Rectangle rectFrame = new Rectangle(0, nHeaderHeight / 2, Width, Height - nHeaderHeight / 2);
				FlexControlPaint.DrawBorder3D(g, rectFrame, BackColor, Border3DStyle);

				if (Text != null && Text.Length > 0)
				{
					stringFormat.Trimming = StringTrimming.EllipsisCharacter;
					stringFormat.FormatFlags = StringFormatFlags.NoWrap;
					int nMaxWidth = Math.Max(0, Width - 2 * HeaderIndent);
					SizeF size = g.MeasureString(Text, font, nMaxWidth, stringFormat);
					int nTextWidth = Math.Min(nMaxWidth, (int)Math.Ceiling(size.Width));
					int nX;
					switch (HeaderTextAlignment)
					{
						case HeaderAlignment.Right:
							nX = Width - HeaderIndent - nTextWidth;
							break;
						case HeaderAlignment.Centered:
							nX = (Width - nTextWidth) / 2;
							break;
						default:
							nX = HeaderIndent;
							break;
					}
					// The caption's background covers the frame line behind it.
					Rectangle rectCaption = new Rectangle(nX, 0, nTextWidth, nHeaderHeight);
					g.FillRectangle(backBrush, rectCaption);
					if (Enabled)
					{
						using (Brush foreBrush = new SolidBrush(ForeColor))
						{
							g.DrawString(Text, font, foreBrush, rectCaption, stringFormat);
						}
					}
					else
					{
						ControlPaint.DrawStringDisabled(g, Text, font, BackColor, (RectangleF)rectCaption, stringFormat);
					}
				}
			}
			base.OnPaint(e);
		}
	}
}
