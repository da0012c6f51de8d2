/*
 * Draws a panel that shows an LED-like shape next to optional text. Each appearance setter stores
 * its value and calls Invalidate only when the value changes. OnPaint then calls DividePaintAreas
 * to split the client area, using the Spacing insets. It paints the frame and background, fills
 * the shape from GetLedShape in the color chosen by LedState, and finally fits and draws the text.
 * The control owns its two brushes: they are replaced when BackColor or ForeColor change and
 * disposed with the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Diagnostics;

using de.dordato.util;

namespace de.dordato.winforms
{
	[ToolboxBitmap(typeof(FlexLed))]
	public class FlexLed : System.Windows.Forms.Panel
	{
		#region Private components

		private System.ComponentModel.IContainer components = null;

		#endregion

		#region Locals

		// Layout 
		string _Spacing = "";
		/// <summary>
		/// Left, top, right and bottom insets in pixels, in the order DividePaintAreas applies
		/// them; all zero until Spacing is set.
		/// </summary>
		int[] nSpacingValues = new int[4];
		bool _FullSizeImage = false;
		bool _WordWrap = false;
		StringAlignment _TextAlign = StringAlignment.Near;
		Border3DStyle _Border3DStyleFrame = Border3DStyle.Adjust;
		Border3DStyle _Border3DStyleLed = Border3DStyle.Flat;
		/// <summary>
		/// True puts the LED on the left with the text to its right; false puts the text on the
		/// left.
		/// </summary>
		bool bHorizontalSwap = true;
		// LED
		enLedShape _LedShape = enLedShape.Circle;
		/// <summary>
		/// Used only when LedShape is Custom; GetLedShape scales its points by the LED width and
		/// height, so they are meant to lie in the unit square.
		/// </summary>
		GraphicsPath _UserLedShape = null;
		bool bHatching = false;
		/// <summary>
		/// Angle in degrees given to Matrix.RotateAt, applied around the centre of the LED
		/// rectangle.
		/// </summary>
		int nRotation = 0;
		/// <summary>
		/// Indexed by the resolved LED state; its length defines LedStateCount.
		/// </summary>
		Color[] _LedColors = new Color[] {Color.Red, Color.LightGreen}; 
		/// <summary>
		/// In Integer mode an index into LedColors, in Bit mode a bit field tested at BitOffset.
		/// </summary>
		int		_LedState = 0;
		enLedValueType _LedValueType = enLedValueType.Integer;
		int _BitOffset = 0;

		/// <summary>
		/// Shared by every PaintText call and reconfigured there on each paint.
		/// </summary>
		StringFormat stringFormat = new StringFormat();

		Brush _BackBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Control));
		Brush _ForeBrush = new SolidBrush(Color.Black);

		#endregion

		
		public FlexLed()
		{
			// ResizeRedraw repaints on every size change, which reruns DividePaintAreas because
			// all areas derive from the current size.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.ContainerControl, true);
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				} 
				if (_BackBrush != null)
				{
					_BackBrush.Dispose(); 
				} 
				if (_ForeBrush != null)
				{
					_ForeBrush.Dispose(); 
				} 
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Data Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FlexLedControl
			// 
			this.Size = new System.Drawing.Size(120, 24);
			this.ResumeLayout(false);

		}
		#endregion

		#region Text
		[Browsable(true)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set 
			{
				// Skipping equal values means TextChanged, and the repaint it triggers, only fire
				// on a real change.
				if (value != base.Text)
				{
					base.Text = value;
				} 
			}
		}
		#endregion

		#region Layout

		[System.ComponentModel.Category("Appearance"),
		System.ComponentModel.DefaultValue(""),
		System.ComponentModel.Description("Margins between LED frame and inner elements. Zero or more absolute or relative (% appendix) size values separated by semicolons.")]
		public string Spacing 
		{
			get
			{
				return _Spacing;
			}
			set
			{
				if (_Spacing != value)
				{
					_Spacing = value;
					// The insets are computed from the width at the moment Spacing changes;
					// nothing else in this class recalculates them, so a later resize keeps these
					// pixel values.
					nSpacingValues = Parsing.GetFieldWidthsFromConstraints2(Bounds.Width, 4, _Spacing);
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Use full size for the LED.")]
		public bool FullSizeImage
		{
			get
			{
				return _FullSizeImage;
			}
			set
			{
				if (value != _FullSizeImage)
				{
					_FullSizeImage = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[Description("If true, the text is broken into multiple line at word boundaries if necessary.")]
		[DefaultValue(false)]
		public bool WordWrap
		{
			get
			{
				return _WordWrap;
			}
			set
			{
				if (value != _WordWrap)
				{
					_WordWrap = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[Description("Text alignment.")]
		[DefaultValue("Near")]
		public StringAlignment TextAlign
		{
			get
			{
				return _TextAlign;
			}
			set
			{
				if(value != _TextAlign)
				{
					_TextAlign = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Border3DStyle), "Adjust")]
		[Description("3D Borderstyle for the frame rectangle.")]
		public Border3DStyle Border3DStyleFrame
		{
			get
			{
				return _Border3DStyleFrame;
			}
			set
			{
				if(_Border3DStyleFrame != value)
				{
					_Border3DStyleFrame = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Border3DStyle), "Flat")]
		[Description("3D Borderstyle for the LED shape.")]
		public Border3DStyle Border3DStyleLed
		{
			get
			{
				return _Border3DStyleLed;
			}
			set
			{
				if(_Border3DStyleLed != value)
				{
					_Border3DStyleLed = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(true)]
		[Description("Horizontal layout: LED left or right.")]
		public bool HorizontalSwap
		{
			get
			{
				return bHorizontalSwap;
			}
			set
			{
				if(bHorizontalSwap != value)
				{
					bHorizontalSwap = value;
					Invalidate();
				}
			}
		}

		#endregion

		#region LED

		[Category("Appearance")]
		[DefaultValue(typeof(enLedShape), "Circle")]
		[Description("The shape of the LED.")]
		public enLedShape LedShape
		{
			get
			{
				return _LedShape;
			}
			set
			{
				if(_LedShape != value)
				{
					_LedShape = value;
					Invalidate();
				}
			}
		}

		[Browsable(false)]
		public GraphicsPath UserLedShape
		{
			get
			{
				return _UserLedShape;
			}
			set
			{
				if (_UserLedShape != value)
				{
					_UserLedShape = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Activates or deactivates hatching.")]
		public bool Hatching
		{
			get
			{
				return bHatching;
			}
			set
			{
				if(bHatching != value)
				{
					bHatching = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(0)]
		[Description("Rotation of LED shape.")]
		public int Rotation
		{
			get
			{
				return nRotation;
			}
			set
			{
				if(nRotation != value)
				{
					nRotation = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(0)]
		[Description("Colors for LED states.")]
		public Color[] LedColors
		{
			get
			{
				return _LedColors;
			}
			set
			{
				if(_LedColors != value)
				{
					_LedColors = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(0)]
		[Description("Data type (Bit value or Integer value). If Integer value, LedState must be in the range 0..LedStateCount-1.")]
		public int LedState
		{
			get
			{
				return _LedState;
			}
			set
			{
				if(value != _LedState)
				{
					_LedState = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Follows the LedColors array, so replacing the colors changes the valid range for Integer
		/// mode.
		/// </summary>
		public int LedStateCount
		{
			get
			{
				return LedColors.Length;
			}
		}

		[DefaultValue(typeof(enLedValueType), "Integer")]
		[Description("Data type for LED.")]
		public enLedValueType LedValueType
		{
			get
			{
				return _LedValueType;
			}
			set
			{
				if(_LedValueType != value)
				{
					_LedValueType = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(0)]
		[Description("Bit offset (0-30) if LedValueType=Integer")]
		public int BitOffset
		{
			get
			{
				return _BitOffset;
			}
			set
			{
				if(_BitOffset != value)
				{
					// The cap at 30 keeps 1 << BitOffset positive; at 31 the mask would be the
					// sign bit, and the > 0 test in PaintImage could never pass. Values outside
					// 0..30 are ignored.
					if(value <= 30 && value >= 0)
					{
						_BitOffset = value;
						Invalidate();
					} 
				}
			}
		}
		#endregion

		#region Paint

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged (e);
			// The layout depends on whether Text is empty, so every text change has to repaint.
			Invalidate();
		}

		virtual protected Brush BackBrush 
		{
			get
			{
				return _BackBrush;
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			if (_BackBrush != null)
			{
				_BackBrush.Dispose(); 
			} 
			// The old brush is disposed first and the base call comes last, so BackColorChanged
			// handlers already see the new brush.
			_BackBrush = new SolidBrush(BackColor);
			base.OnBackColorChanged (e);
		}

		virtual protected Brush ForeBrush 
		{
			get
			{
				return _ForeBrush;
			}
		}
 
		protected override void OnForeColorChanged(EventArgs e)
		{
			if (_ForeBrush != null)
			{
				_ForeBrush.Dispose(); 
			} 
			// Same replacement order as for the background brush.
			_ForeBrush = new SolidBrush(ForeColor);
			base.OnForeColorChanged (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Graphics graphics = e.Graphics;

				// Bereich für eine etwaige LED und für den Text definieren 
				// bzw. Client-Fläche aufteilen
				Rectangle rectBounds, rectImage, rectText;
				DividePaintAreas(out rectBounds, out rectImage, out rectText);

				// Hintergrund zeichnen
				PaintBorderAndBackground(graphics, rectBounds);

				// Image zeichnen
				PaintImage(graphics, rectImage);

				// Text zeichnen
				PaintText(graphics, rectText);

				// Called after the control's own drawing, so Paint event handlers draw on top of
				// the LED and text.
				base.OnPaint (e);
			}
			catch (Exception ex)
			{
				// Painting errors only reach the debug output; whatever was drawn before the
				// exception stays on screen.
				Debug.WriteLine(ex.ToString());
			}
		}


		/// <summary>
		/// Computes the three rectangles from the current size, Spacing, Text and FullSizeImage;
		/// rectBounds is the whole client area and is used for frame and background.
		/// </summary>
		virtual protected void DividePaintAreas(out Rectangle rectBounds, out Rectangle rectImage, out Rectangle rectText)
		{
			rectBounds = ClientRectangle;
			Rectangle rectClient = new Rectangle(
				rectBounds.X + nSpacingValues[0],
				rectBounds.Y + nSpacingValues[1],
				rectBounds.Width - nSpacingValues[0] - nSpacingValues[2],
				rectBounds.Height - nSpacingValues[1] - nSpacingValues[3]);

			int nImageTextMargin = 4;
			rectImage = Rectangle.Empty;
			// Margin removed from the height, rounded to an even number. For Height 24: 24/3 = 8,
			// +1 = 9, /2 = 4, *2 = 8, giving a 16 x 16 LED.
			int nSize = (Height/3 + 1) / 2 * 2;
			// With text and no full size, the LED is a square sized from the height, whatever the
			// width.
			if (!Text.Equals("") && !FullSizeImage)
			{
				rectImage.Size = new Size(Height - nSize, Height - nSize);
			}
			else
			{
				if(Height <= Width)
				{
					if(!FullSizeImage)
					{
						rectImage.Size = new Size(Height - nSize, Height - nSize);
					}
					else
					{
						// Full size takes the whole control size, not the client area reduced by
						// Spacing.
						rectImage.Size = new Size(Width, Height);
					}
				}
				else
				{
					if(!FullSizeImage)
					{
						// Taller than wide, so the square is sized from the width. For Width 20:
						// 20/4 = 5, +1 = 6, /2 = 3, *2 = 6, giving 14 x 14.
						nSize = (Width/4 + 1) / 2 * 2;
						rectImage.Size = new Size(Width - nSize, Width - nSize);
					}
					else
					{
						rectImage.Size = new Size(Width, Height);
					}
				}
			}

			// Vertical offset that centres the LED in the client area.
			int nHeightSpace = (rectClient.Height - rectImage.Size.Height) / 2;
			if(Text.Equals(""))
			{
				// Without text the margin becomes half the free width, which centres the LED; a
				// client width of 100 and an LED of 16 give 42.
				nImageTextMargin = (rectClient.Width - rectImage.Size.Width) / 2;
			}
			if(bHorizontalSwap)
			{
				rectImage.Location = new Point(rectClient.Left + nImageTextMargin, rectClient.Top + nHeightSpace);
			}
			else
			{
				rectImage.Location = new Point(rectClient.Right - rectImage.Right - nImageTextMargin, rectClient.Top + nHeightSpace);
			}

			// Text positionieren
			if(bHorizontalSwap)
			{
				// The text starts past the LED's right edge plus one margin, and its width loses
				// the LED extent and two margins.
				rectText = new Rectangle(rectClient.Left + rectImage.Right + nImageTextMargin, rectClient.Top,
					rectClient.Width - (rectImage.Right + nImageTextMargin * 2), rectClient.Height);
			}
			else
			{
				rectText = new Rectangle(rectClient.Left + nImageTextMargin, rectClient.Top,
					rectClient.Width - (rectImage.Width + nImageTextMargin * 3), rectClient.Height);
			}
		}

		virtual protected void PaintBorderAndBackground(Graphics graphics, Rectangle rectBounds)
		{
			FlexControlPaint.DrawBorderAndBackground(graphics, rectBounds, BackColor, _BackBrush,
				BackgroundImage, BackgroundImageLayout,
				_Border3DStyleFrame, false);
		}

		virtual protected void PaintImage(Graphics graphics, Rectangle rectImage)
		{
			// First resolve the index into LedColors, then draw.
			int nLedState = 0;
			if(LedValueType == enLedValueType.Integer)
			{
				if(LedState > LedStateCount -1)
				{
					// Out-of-range values are clamped and written back through the LedState
					// setter, so the stored state changes too; with two colors, LedState 7 becomes
					// 1.
					LedState = LedStateCount - 1;
				}
				if(LedState < 0)
				{
					LedState = 0;
				}
				nLedState = LedState;
			}
			else if (LedValueType == enLedValueType.Bit)
			{
				// Only the bit at BitOffset counts. LedState 5 (binary 101) with BitOffset 2 masks
				// 4 and gives state 1; with BitOffset 1 it gives 0.
				if((LedState & (1 << BitOffset)) > 0)
				{
					nLedState = 1;
				}
				else
				{
					nLedState = 0;
				}
				// With a single color, state 1 is clamped to 0.
				if(nLedState > LedStateCount -1)
				{
					nLedState = LedStateCount -1;
				}
			}

			if(rectImage != Rectangle.Empty)
			{
				// A disabled control draws the LED gray whatever its state. The dark gray pen
				// outlines the shape in both fill modes and also supplies the hatch line color.
				using (Pen penLedHatching = new Pen(Color.DarkGray))
				using (HatchBrush brushLedHatching = new HatchBrush(HatchStyle.DiagonalCross,
										 penLedHatching.Color, Enabled ? _LedColors[nLedState] : Color.Gray))
				using (SolidBrush brushLed = new SolidBrush(Enabled ? _LedColors[nLedState] : Color.Gray))
				{
					Rectangle rectLed = rectImage;
					// A non-flat LED border takes 2 pixels on each side, so a 20 x 20 area leaves
					// a 16 x 16 shape at offset 2,2.
					if(_Border3DStyleLed != Border3DStyle.Flat)
					{
						FlexControlPaint.DrawBorder3D(graphics, rectImage, BackColor, Border3DStyleLed);
						rectLed.X = rectImage.X+2;
						rectLed.Y = rectImage.Y+2;
						rectLed.Width = rectImage.Width - 4;
						rectLed.Height = rectImage.Height - 4;
					}				

					GraphicsPath gpLed = GetLedShape(rectLed);
					Matrix matrix = new Matrix();
					// The rotation pivot is the centre of rectImage, which is also the centre of
					// the inset rectLed.
					matrix.RotateAt(nRotation, new PointF(rectImage.X + rectImage.Width / 2, rectImage.Y + rectImage.Height / 2));
					gpLed.Transform(matrix);

					if(Hatching)
						graphics.FillPath(brushLedHatching, gpLed);
					else
						graphics.FillPath(brushLed, gpLed);
					graphics.DrawPath(penLedHatching, gpLed);
				}
			}
		}
		
		/// <summary>
		/// Builds the outline for the current LedShape inside rectImage as a new path. A shape not
		/// listed below, or Custom without UserLedShape, gives an empty path.
		/// </summary>
		private GraphicsPath GetLedShape(Rectangle rectImage)
		{
			// Alle Grafiken werden im Quadrat rectImage gezeichnet
			GraphicsPath gp1 = new GraphicsPath();
			gp1.AddRectangle(rectImage);
			RectangleF rectDraw = rectImage;
			if(FullSizeImage)
			{
				// Vergrößertes Rectangle für die Shape berechnen, um die Rotation zu simulieren. 
				// Allerdings:
				// - Rundung beachten
				// - Ecken leicht rausstehend, daher bei geneigten Refekten (Dreieck, Rechteck 2) nur 
				//   in Verbindung mit hatching / dunkle Farben zu gebrauchen
				Matrix matrix1 = new Matrix();
				matrix1.RotateAt(nRotation, new PointF(rectImage.X + rectImage.Width / 2, rectImage.Y + rectImage.Height / 2));
				// With FullSizeImage the drawing rectangle becomes the bounds of rectImage rotated
				// by Rotation, so the shape grows to cover the rotated square; a 10 x 10 square at
				// 45 degrees gives about 14.1 x 14.1. PaintImage later rotates the path itself as
				// well.
				rectDraw = gp1.GetBounds(matrix1);
			}

			GraphicsPath gpLed = new GraphicsPath();

			// 1. Pfeil aufwärts
			if(_LedShape == enLedShape.Arrow)
			{
				// Seven points: tip at top centre, out to the right edge at mid height, down a
				// shaft between one and two thirds of the width, and back out to the left edge.
				PointF[] pointsPfeilUp = new PointF[7];
				pointsPfeilUp[0].X = rectDraw.X + rectDraw.Width/2;
				pointsPfeilUp[0].Y = rectDraw .Y;
				pointsPfeilUp[1].X = rectDraw.X + rectDraw.Width;
				pointsPfeilUp[1].Y = rectDraw.Y + rectDraw.Height/2;
				pointsPfeilUp[2].X = rectDraw.X + rectDraw.Width*2/3;
				pointsPfeilUp[2].Y = rectDraw.Y + rectDraw.Height/2;
				pointsPfeilUp[3].X = rectDraw.X + rectDraw.Width*2/3;
				pointsPfeilUp[3].Y = rectDraw.Y + rectDraw.Height;
				pointsPfeilUp[4].X = rectDraw.X + rectDraw.Width/3;
				pointsPfeilUp[4].Y = rectDraw.Y + rectDraw.Height;
				pointsPfeilUp[5].X = rectDraw.X + rectDraw.Width/3;
				pointsPfeilUp[5].Y = rectDraw.Y + rectDraw.Height/2;
				pointsPfeilUp[6].X = rectDraw.X;
				pointsPfeilUp[6].Y = rectDraw.Y + rectDraw.Height/2;

				gpLed.AddPolygon(pointsPfeilUp);
			}
			// 2. Circle (Kreis, Ellipse, Ellipse)
			else if(_LedShape == enLedShape.Circle)
			{
				gpLed.AddEllipse(rectDraw);
			}
			// 3. Rectangle1 (Rechteck1)
			else if(_LedShape == enLedShape.Rectangle1)
			{
				PointF[] pointsRack1 = new PointF[4];
				// Bar over the middle half of the width at full height.
				pointsRack1[0].X = rectDraw.X + rectDraw.Width/4;
				pointsRack1[0].Y = rectDraw.Y;
				pointsRack1[1].X = rectDraw.X + rectDraw.Width/4*3;
				pointsRack1[1].Y = rectDraw.Y;
				pointsRack1[2].X = rectDraw.X + rectDraw.Width/4*3;
				pointsRack1[2].Y = rectDraw.Y + rectDraw.Height;
				pointsRack1[3].X = rectDraw.X + rectDraw.Width/4;
				pointsRack1[3].Y = rectDraw.Y + rectDraw.Height;

				gpLed.AddPolygon(pointsRack1);
			}
			// 4. Rectangle2 (Rechteck2)
			else if(_LedShape == enLedShape.Rectangle2)
			{
				PointF[] pointsRack2 = new PointF[4];
				// Narrower bar over the middle quarter, from 3/8 to 5/8 of the width.
				pointsRack2[0].X = rectDraw.X + rectDraw.Width/8*3;
				pointsRack2[0].Y = rectDraw.Y;
				pointsRack2[1].X = rectDraw.X + rectDraw.Width/8*5;
				pointsRack2[1].Y = rectDraw.Y;
				pointsRack2[2].X = rectDraw.X + rectDraw.Width/8*5;
				pointsRack2[2].Y = rectDraw.Y + rectDraw.Height;
				pointsRack2[3].X = rectDraw.X + rectDraw.Width/8*3;
				pointsRack2[3].Y = rectDraw.Y + rectDraw.Height;

				gpLed.AddPolygon(pointsRack2);
			}
			// 5. Square (Quadrat)
			else if(_LedShape == enLedShape.Square)
			{
				gpLed.AddRectangle(rectDraw);
			}
			// 6. Triangle1 (Dreieck 1)
			else if(_LedShape == enLedShape.Triangle1)
			{
				PointF[] pointsTri1 = new PointF[3];
				// Upward triangle: apex at top centre, base along the bottom edge.
				pointsTri1[0].X = rectDraw.X + rectDraw.Width/2;
				pointsTri1[0].Y = rectDraw.Y;
				pointsTri1[1].X = rectDraw.X + rectDraw.Width;
				pointsTri1[1].Y = rectDraw.Y + rectDraw.Height;
				pointsTri1[2].X = rectDraw.X;
				pointsTri1[2].Y = rectDraw.Y + rectDraw.Height;

				gpLed.AddPolygon(pointsTri1);
			}
			// 7. Triangle2 (Dreieck 2)
			else if(_LedShape == enLedShape.Triangle2)
			{
				PointF[] pointsTri2 = new PointF[3];
				// Right triangle with its right angle at the top left corner.
				pointsTri2[0].X = rectDraw.X;
				pointsTri2[0].Y = rectDraw.Y;
				pointsTri2[1].X = rectDraw.X + rectDraw.Width;
				pointsTri2[1].Y = rectDraw.Y;
				pointsTri2[2].X = rectDraw.X;
				pointsTri2[2].Y = rectDraw.Y + rectDraw.Height;

				gpLed.AddPolygon(pointsTri2);
			}
			// 8. User defined shape
			else if (_LedShape == enLedShape.Custom)
			{
				if (_UserLedShape != null)
				{
					RectangleF r = _UserLedShape.GetBounds();
					// The user path is scaled by the drawing size and moved to the drawing corner,
					// so a point at (1,1) lands on the bottom right of rectDraw and (0,0) on its
					// top left.
					float sx = (float)rectDraw.Width / 1; // +/-1 willkürlich gewählt.
					float sy = (float)rectDraw.Height / 1;
					float tx = rectDraw.X - 0; 
					float ty = rectDraw.Y - 0;
					// mit der Matrix lassen sich geome Transformationen an Grafikobjekten
					// (im Prinzip auch Text, aber der dreht sich nur an Position) vornehmen:
					Matrix matrix = new Matrix(); // erstell mit Einheitsmatrix
					matrix.Scale(sx,sy);
					matrix.Translate(tx, ty, MatrixOrder.Append);
					// Only the point coordinates are copied, as one polygon, so curves or separate
					// figures in UserLedShape become straight segments of a single figure.
					gpLed.AddPolygon(_UserLedShape.PathPoints);
					gpLed.Transform(matrix);
				} 
			}


			return gpLed;
		}


		virtual protected void PaintText(Graphics graphics, Rectangle rectText)
		{
			Font font = Font;
			Rectangle rect = new Rectangle(rectText.Location, rectText.Size);
			SizeF sizeText = new SizeF(0, 0);
			// Text formatieren
			stringFormat.SetDigitSubstitution(System.Globalization.CultureInfo.InstalledUICulture.LCID, StringDigitSubstitute.Traditional);
			// Text that still overflows after shrinking is cut with an ellipsis.
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			if(WordWrap)
			{
				stringFormat.FormatFlags = 0;
			}
			else
			{
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			}
			stringFormat.Alignment = TextAlign;

			// Wenn Text zu groß
			while (true)
			{
				// Shrinks the font one point per pass until the measured height fits rectText.
				// Once the size is below 6 the loop stops, so an 8.25 point font ends at 5.25 at
				// the smallest.
				sizeText = graphics.MeasureString(Text, font, rect.Width, stringFormat);
				if(font.Size < 6)
				{
					// Minimale Schriftgröße erreicht
					break;
				}
				else if((int)sizeText.Height > rectText.Height)
				{
					// Only fonts created by this loop are disposed here; the control's own Font is
					// left alone.
					if (font != null && font != Font)
					{
						font.Dispose();
					} 
					// Neuer Font
					font = new Font(font.FontFamily, font.Size-1, font.Style);
				}
				else
				{
					// Kein Text zu groß
					break;
				}
			}

			// Text-String positionieren
			int nTextHeight = (int)System.Math.Round(sizeText.Height);
			// Centres the text vertically by moving the rectangle down and shrinking it to the
			// text height; a height of 24 with text 14 high moves it down 5.
			if(nTextHeight < rectText.Height)
			{
				rect.Y += (rectText.Height - nTextHeight) / 2;
				rect.Height = nTextHeight;
			}

			// Text-String zeichnen
			if(this.Enabled)
			{
				graphics.DrawString(Text, font, _ForeBrush, rect, stringFormat);
			}
			else
			{
				// Disabled text is drawn in the disabled style derived from BackColor instead of
				// with the foreground brush.
				ControlPaint.DrawStringDisabled(graphics, Text, font, this.BackColor, rect, stringFormat);
			}
		}
		#endregion
	}
}
