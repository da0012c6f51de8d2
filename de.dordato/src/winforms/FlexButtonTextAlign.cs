/*
 * Paints a button whose image sits in a left column and whose text fills the remaining space,
 * shrunk until it fits and placed by TextAlign. OnPaint calls DividePaintAreas to split the client
 * area into bounds, image, text and submenu-icon rectangles, then paints background, image, text,
 * icons and hot key in that order. PaintText reuses one StringFormat field across paints and can
 * shift the text by pixel margins from calculateFontBorderMargins. Those margins come from drawing
 * the text black on a white bitmap and scanning for its first non-white pixels, and are cached in
 * a static table shared by all instances.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace de.dordato.winforms
{
	/// <summary>
	/// Summary description for FlexButtonTextAlign.
	/// </summary>
	[ToolboxBitmap(typeof(de.dordato.winforms.FlexButtonTextAlign))]
	[ToolboxItem(true)]
	public class FlexButtonTextAlign : FlexButton
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Used by every PaintText call on this control; Trimming and FormatFlags are set at the
		/// start of each paint and Alignment in the TextAlign switch, before the format is used for
		/// drawing.
		/// </summary>
		private StringFormat stringFormat = new StringFormat();

		/// <summary>
		/// Any value other than enNone makes PaintText render and scan a bitmap of the text (or hit
		/// the cache) on every paint.
		/// </summary>
		private FlexButtonRemoveFontBorders _RemoveFontBorders = FlexButtonRemoveFontBorders.enNone;

		/// <summary>
		/// Pixel gap between image, text and submenu icon; it is also taken twice from the bounds
		/// height when sizing the image.
		/// </summary>
		private int _ItemSpacing = 5;

		public FlexButtonTextAlign()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is false on the finalizer path, where other managed objects must not be
			// touched.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Properties

		[Category("Appearance")]
		[DefaultValue(FlexButtonRemoveFontBorders.enNone)]
		public FlexButtonRemoveFontBorders RemoveFontBorders
		{
			get { return _RemoveFontBorders; }
			set 
			{
				// Invalidate only on a real change, so assigning the current value does not cause
				// a repaint.
				if (_RemoveFontBorders != value)
				{
					_RemoveFontBorders = value; 
					this.Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(5)]
		public int ItemSpacing
		{
			get { return _ItemSpacing; }
			set 
			{
				// ItemSpacing feeds both the image size and the text offset in DividePaintAreas,
				// so a change needs a full repaint.
				if (_ItemSpacing != value)
				{
					_ItemSpacing = value; 
					this.Invalidate();
				}
			}
		}

		#endregion

		protected override void DividePaintAreas(out Rectangle rectBounds, out Rectangle rectImage, out Rectangle rectText, out Rectangle rectSubMenuIcon, out Rectangle rectPopDownMenuIcon)
		{

			// borders is read as left, top, right and bottom insets, in that order, when building
			// rectBounds below.
			int[] borders = de.dordato.util.Parsing.GetFieldWidthsFromConstraints2(this.Bounds.Width, 4, ButtonSpacing);


			rectBounds = new Rectangle(
				this.ClientRectangle.X + borders[0],
				this.ClientRectangle.Y + borders[1],
				this.ClientRectangle.Width - borders[0] - borders[2],
				this.ClientRectangle.Height - borders[1] - borders[3]);

			rectSubMenuIcon = Rectangle.Empty;
			// The submenu arrow is reserved only for a NavNode whose parent has a non-empty NavId
			// and which has visible children; in every other case it stays Empty, with zero width.
			if (this.Tag is NavNode)
			{
				NavNode node = (NavNode)this.Tag;
				if (node.ParentNode != null && 
					node.ParentNode.NavId != null && 
					node.ParentNode.NavId.Equals("") == false &&
					node.VisibleChildNodes.Length != 0)
				{
					// Example: bounds height 40 gives size 20, so the icon is 10 wide and 20 high,
					// starts at Right-14 and Top+10, and ends 4 pixels before the right edge.
					int size = rectBounds.Height / 2;
					rectSubMenuIcon = new Rectangle(
						rectBounds.Right - 4 - size/2,
						rectBounds.Top + (rectBounds.Height - size) / 2,
						size / 2,
						size);
				}
			}

			rectPopDownMenuIcon = Rectangle.Empty;

			rectImage = Rectangle.Empty;

			// A square image cell is reserved when there is an image or when UseImageAreaForText
			// is false, so in the second case the text stays indented even with no image.
			if (Image != null || UseImageAreaForText == false)
			{
				// Example: height 30 and spacing 5 give a 20x20 cell; height 60 would give 50,
				// which is capped at 32.
				if (rectBounds.Height - ItemSpacing*2 > 32)
				{
					rectImage.Size = new Size(32, 32);
				}
				else
				{
					rectImage.Size = new Size(rectBounds.Height-ItemSpacing*2, rectBounds.Height-ItemSpacing*2);
				}
			}

			// Without an image the cell keeps location 0,0; only its width is used, to offset the
			// text.
			if (Image != null)
			{
				// Only the left-column alignments are honoured; any other ImageAlign falls to the
				// default and is placed top-left.
				switch (ImageAlign)
				{
					case ContentAlignment.TopLeft:
						rectImage.Location = new Point(rectBounds.Left, rectBounds.Top);
						break;
					case ContentAlignment.MiddleLeft:
						rectImage.Location = new Point(rectBounds.Left, rectBounds.Top + (rectBounds.Height - rectImage.Height) / 2);
						break;
					case ContentAlignment.BottomLeft:
						rectImage.Location = new Point(rectBounds.Left, rectBounds.Top + rectBounds.Height - rectImage.Height);
						break;
					default:
						rectImage.Location = new Point(rectBounds.Left, rectBounds.Top);
						break;
				}
			}

			// Example: bounds width 200, image 20, icon 10, spacing 5 give text starting at
			// Left+25 with width 200-20-10-5-5 = 160.
			rectText = new Rectangle(
				rectBounds.Left + rectImage.Width + 
					(rectImage.Width > 0 ? ItemSpacing : 0), 
				rectBounds.Top, 
				rectBounds.Width - rectImage.Width - 
					rectSubMenuIcon.Width - 
					(rectImage.Width > 0 ? ItemSpacing : 0) - 
					(rectSubMenuIcon.Width > 0 ? ItemSpacing : 0), 
				rectBounds.Height);
			
		}

		protected override void PaintText(Graphics graphics, Rectangle rectText)
		{
			// The working copy has the control font's family and size but regular style; it is
			// replaced while shrinking and disposed at the end.
			Font textFont = new Font(Font.FontFamily, Font.Size);

			Rectangle rectString = new Rectangle(rectText.Location, rectText.Size);
			
			SizeF sizTest = new SizeF();

			// reset trimming to default
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;

			if (WordWrap)
			{
				stringFormat.FormatFlags = 0;
			}
			else
			{
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			}

			// Shrinks one point per pass until the measured height fits. The size check follows
			// the measurement, so the font can end below 6: starting at 9 with text that never
			// fits gives 8, 7, 6, then 5, where the loop stops.
			while(true)
			{
				sizTest = graphics.MeasureString(Text, textFont, rectString.Width, stringFormat);

				// minimum font size reached => give up
				if (textFont.Size < 6) 
				{
					break;
				}

				// The height is truncated, so a measured 30.7 counts as fitting a 30-pixel area.
				if ((int)sizTest.Height > rectText.Height)
				{
					#region Font Resizing
					if (textFont != null) textFont.Dispose();
					
					// text too high, so make the font smaller
					textFont = new Font(textFont.FontFamily, textFont.Size-1, textFont.Style);
					#endregion
				}
				else
				{
					break;
				}
			}

			// rectString shrinks to the rounded-up measured text size, which lets the switch below
			// place it inside rectText.
			rectString.Size = new Size((int)Math.Ceiling(sizTest.Width), (int)Math.Ceiling(sizTest.Height));
			
			// Example: rectText 100x30 at 0,0 and text 60x14 with MiddleCenter place the string at
			// (20, 8).
			switch(TextAlign)
			{
				case ContentAlignment.TopLeft:
					stringFormat.Alignment = StringAlignment.Near;
					rectString.Location = new Point(rectText.Left, rectText.Top);
					break;
				case ContentAlignment.TopCenter:
					stringFormat.Alignment = StringAlignment.Center;
					rectString.Location = new Point(rectText.Left + (rectText.Width-rectString.Width) / 2, rectText.Top);
					break;
				case ContentAlignment.TopRight:
					stringFormat.Alignment = StringAlignment.Far;
					rectString.Location = new Point(rectText.Left + rectText.Width-rectString.Width, rectText.Top);
					break;
				case ContentAlignment.MiddleLeft:
					stringFormat.Alignment = StringAlignment.Near;
					rectString.Location = new Point(rectText.Left, rectText.Top + (rectText.Height-rectString.Height) / 2);
					break;
				case ContentAlignment.MiddleCenter:
					stringFormat.Alignment = StringAlignment.Center;
					rectString.Location = new Point(rectText.Left + (rectText.Width-rectString.Width) / 2, rectText.Top + (rectText.Height-rectString.Height) / 2);
					break;
				case ContentAlignment.MiddleRight:
					stringFormat.Alignment = StringAlignment.Far;
					rectString.Location = new Point(rectText.Left + rectText.Width-rectString.Width, rectText.Top + (rectText.Height-rectString.Height) / 2);
					break;
				case ContentAlignment.BottomLeft:
					stringFormat.Alignment = StringAlignment.Near;
					rectString.Location = new Point(rectText.Left, rectText.Top + rectText.Height-rectString.Height);
					break;
				case ContentAlignment.BottomCenter:
					stringFormat.Alignment = StringAlignment.Center;
					rectString.Location = new Point(rectText.Left + (rectText.Width-rectString.Width) / 2, rectText.Top + rectText.Height-rectString.Height);
					break;
				case ContentAlignment.BottomRight:
					stringFormat.Alignment = StringAlignment.Far;
					rectString.Location = new Point(rectText.Left + rectText.Width-rectString.Width, rectText.Top + rectText.Height-rectString.Height);
					break;
			}

			if (_RemoveFontBorders != FlexButtonRemoveFontBorders.enNone)
			{
				// Margins are measured for the final shrunken font and the text's own size, so
				// they describe ink positions inside rectString.
				FontBorderMargins rtmFbm = calculateFontBorderMargins(graphics, this.Text, textFont, rectString.Size, stringFormat);

				switch (_RemoveFontBorders)
				{
					// Margins are 1-based pixel positions. Example: first ink in column 3 gives
					// nMarginLeft 4, so X moves left by 3; width 60 with last ink in column 55
					// gives nMarginRight 56, so X moves right by 4. Centre alignments are left
					// unchanged.
					case FlexButtonRemoveFontBorders.enLeftOrRight:
						if (TextAlign == ContentAlignment.TopLeft || 
							TextAlign == ContentAlignment.MiddleLeft ||
							TextAlign == ContentAlignment.BottomLeft)
						{
							// get exact left side
							rectString.X -= rtmFbm.nMarginLeft-1;
						}
						else if (TextAlign == ContentAlignment.TopRight || 
							TextAlign == ContentAlignment.MiddleRight ||
							TextAlign == ContentAlignment.BottomRight)
						{
							// get exact right side
							rectString.X += rectString.Width - rtmFbm.nMarginRight;
						}
						break;
					// Same rule vertically: the top shift removes the blank rows above the ink,
					// and the bottom shift moves the lowest inked row, measured without
					// descenders, down to the bottom edge.
					case FlexButtonRemoveFontBorders.enTopOrBottom:
						if (TextAlign == ContentAlignment.TopLeft || 
							TextAlign == ContentAlignment.TopCenter ||
							TextAlign == ContentAlignment.TopRight)
						{
							// get exact top side
							rectString.Y -= rtmFbm.nMarginTop-1;
						}
						else if (TextAlign == ContentAlignment.BottomLeft || 
							TextAlign == ContentAlignment.BottomCenter ||
							TextAlign == ContentAlignment.BottomRight)
						{
							// get exact bottom side
							rectString.Y += rectString.Height - rtmFbm.nMarginAscentBottom;
						}
						break;			
				}

			}
			// Pressed or selected buttons use the selected brush; a disabled button is drawn by
			// ControlPaint in its disabled style against BackColor.
			if (Enabled)
			{
				bool bActive = ButtonPressed || ButtonSelected;
				graphics.DrawString(Text, textFont, bActive ? this.SelectedForeBrush : this.ForeBrush, rectString, stringFormat);
			}
			else
			{
				ControlPaint.DrawStringDisabled(graphics, 
					Text,
					textFont,
					BackColor,
					(RectangleF)rectString,
					stringFormat);	
			}

			// Frees the working font, which is either the initial copy or the last shrunken one.
			if (textFont != null) textFont.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Graphics g = e.Graphics;

				Rectangle rectBounds;
				Rectangle rectImage, rectText, rectSubMenuIcon, rectPopDownMenuIcon;

				// The areas must be computed before painting, and the background is painted first
				// so image, text and icons land on top of it.
				DividePaintAreas(out rectBounds, out rectImage, out rectText, out rectSubMenuIcon, out rectPopDownMenuIcon);
				PaintBorderAndBackground(g, this.ClientRectangle);
				PaintImage(g, rectImage);
				PaintText(g, rectText);
				PaintSubMenuIcon(g, rectSubMenuIcon);
				this.PaintPopDownMenuIcon(g, rectPopDownMenuIcon);
				this.PaintHotKey(g, rectBounds);
			}
			catch (Exception ex)
			{
				// Any paint exception is only written to debug output, so the control may be left
				// partly drawn but no error reaches the caller.
				System.Diagnostics.Debug.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Static cache of measured margins keyed by text, font and layout; every instance shares
		/// it, and one entry is added per distinct key.
		/// </summary>
		private static Hashtable htCalcBorderMargins = new Hashtable();

		/// <summary>
		/// Holds the results of one bitmap scan: the position plus one of the first inked column or
		/// row from each side, with nFontHeight set to the bitmap height.
		/// </summary>
		private struct FontBorderMargins
		{
			public int nMarginTop;
			public int nMarginAscentBottom;
			public int nMarginLeft;
			public int nMarginRight;
			public int nFontHeight;
		
			public FontBorderMargins(int nMarginTop, int nMarginLeft, int nMarginAscentBottom, int nMarginRight, int nFontHeight)
			{
				this.nMarginTop = nMarginTop;
				this.nMarginLeft = nMarginLeft;
				this.nMarginAscentBottom = nMarginAscentBottom;
				this.nMarginRight = nMarginRight;
				this.nFontHeight = nFontHeight;
			}
		}

		/// <summary>
		/// Calcualtes the offset of margins from the outer border for a specific string
		/// </summary>
		/// <param name="g">Graphics handle</param>
		/// <param name="strText">the string for calculation</param>
		/// <param name="textFont">teh font to be used for drawing</param>
		/// <param name="textAreaSize">the size of the area into which the text will be drawn</param>
		/// <param name="stringFormat">the format of the text</param>
		private static FontBorderMargins calculateFontBorderMargins(Graphics g, string strText, Font textFont, Size textAreaSize, StringFormat stringFormat)
		{
			// Every input that changes the rendered pixels in this method except Alignment is part
			// of the key, so a repeat call with the same text and font skips the bitmap work.
			string strKey = strText + ";" + textFont.Name + ";" + textFont.SizeInPoints.ToString() + ";" + textFont.Style.ToString() + ";" + textAreaSize.ToString() + ";" + stringFormat.FormatFlags.ToString();
			
			if (htCalcBorderMargins.ContainsKey(strKey))
			{
				return (FontBorderMargins)htCalcBorderMargins[strKey];
			}
			
			Font font2 = null;
			Bitmap bmp = null;
			Graphics g2 = null;

			try
			{
				// The underline bit is known to be set here, so XOR clears it and keeps the other
				// style bits.
				if ((textFont.Style & FontStyle.Underline) == FontStyle.Underline)
				{
					// remove the underline, which interferes with the border calculation
					FontStyle newFontStyle = textFont.Style ^ FontStyle.Underline;
					font2 = new Font(textFont.FontFamily, textFont.Size, newFontStyle);
				}
				else
				{
					font2 = new Font(textFont.FontFamily, textFont.Size, textFont.Style);
				}

				// replaces characters for better border calculation
				StringBuilder strbuildTextCalc = new StringBuilder(strText, strText.Length);
			
				// Descender letters become e and umlauts lose their dots, so the scans find the
				// baseline and the body of the capitals rather than descenders or diacritics.
				strbuildTextCalc.Replace("q", "e");
				strbuildTextCalc.Replace("p", "e");
				strbuildTextCalc.Replace("g", "e");
				strbuildTextCalc.Replace("j", "e");
				strbuildTextCalc.Replace("y", "e");
				strbuildTextCalc.Replace("Ä", "A");
				strbuildTextCalc.Replace("Ö", "O");
				strbuildTextCalc.Replace("Ü", "U");
			
				// The bitmap is sized from the original text, while the substituted text is what
				// gets drawn into it.
				Size sizBitmap = g.MeasureString(strText, textFont, textAreaSize, stringFormat).ToSize();

				// Math.Max keeps the bitmap at least 1x1, since a Bitmap cannot have zero width or
				// height, as with empty text.
				bmp = new Bitmap(Math.Max(1, sizBitmap.Width), Math.Max(1, sizBitmap.Height));
				g2 = Graphics.FromImage(bmp);
				g2.Clear(Color.White);

				// Black on white means any pixel whose red channel is below 255, including
				// anti-aliased edges, counts as ink in the scans below.
				g2.DrawString(strbuildTextCalc.ToString(), font2, Brushes.Black, new Rectangle(new Point(0,0), sizBitmap), stringFormat);

				int nMarginLeft = 0;
				bool bPixelFoundNonWhite = false;
				// Scans column by column from the left; if no ink is found the margin stays 0.
				for (int x = 0; x < bmp.Width && bPixelFoundNonWhite == false; x++)
				{
					for (int y = 0; y < bmp.Height && bPixelFoundNonWhite == false; y++)
					{
						if (bmp.GetPixel(x,y).R!=255)
						{
							nMarginLeft = x+1;
							bPixelFoundNonWhite = true;
						}
					}
				}	
			
				int nMarginRight = 0;
				bPixelFoundNonWhite = false;
				// Scans from the right edge inward; both loops stop before index 0, so column 0
				// and row 0 are not checked here.
				for (int x = bmp.Width-1; x != 0 && bPixelFoundNonWhite == false; x--)
				{
					for (int y = bmp.Height-1; y != 0 && bPixelFoundNonWhite == false; y--)
					{
						if (bmp.GetPixel(x,y).R!=255)
						{
							nMarginRight = x + 1;
							bPixelFoundNonWhite = true;
						}
					}
				}	
			
				int nMarginTop = 0;
				bPixelFoundNonWhite = false;
				// Row-by-row scan from the top for the first inked row.
				for (int y = 0; y < bmp.Height && bPixelFoundNonWhite == false; y++)
				{
					for (int x = 0; x < bmp.Width && bPixelFoundNonWhite == false; x++)
					{
						if (bmp.GetPixel(x,y).R!=255)
						{
							nMarginTop = y + 1; 
							bPixelFoundNonWhite = true;
						}
					}
				}	

				int nMarginAscentBottom = 0;
				bPixelFoundNonWhite = false;
				// Scans rows upward from the bottom; thanks to the substitutions this finds the
				// baseline of the text.
				for (int y = bmp.Height-1; y != 0 && bPixelFoundNonWhite == false; y--)
				{
					for (int x = 0; x < bmp.Width && bPixelFoundNonWhite == false; x++)
					{
						if (bmp.GetPixel(x,y).R!=255)
						{
							nMarginAscentBottom = y + 1; 
							bPixelFoundNonWhite = true;
						}
					}
				}
				// The result is stored before the finally block runs, so it outlives the bitmap
				// and font that are disposed there.
				int nFontHeight = bmp.Height;
				htCalcBorderMargins[strKey] = new FontBorderMargins(nMarginTop, nMarginLeft, nMarginAscentBottom, nMarginRight, nFontHeight);
			}
			finally
			{
				// The bitmap, its Graphics and the temporary font are freed whether or not drawing
				// or scanning threw.
				if (bmp != null) bmp.Dispose();
				if (g2 != null) g2.Dispose();
				if (font2 != null) font2.Dispose();		
			}
			// Reading back from the cache returns the same value that a later cache hit would
			// return.
			return (FontBorderMargins)htCalcBorderMargins[strKey];

		}
		
	}
}
