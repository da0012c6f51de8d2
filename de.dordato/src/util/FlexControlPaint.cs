using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace de.dordato.util {
	public class FlexControlPaint
	{
		/// <summary>
		/// Draws a 3D border.
		/// </summary>
		/// <param name="graphics">Graphics object on which the border is drawn.</param>
		/// <param name="rec">Drawing rectangle.</param>
		/// <param name="backColor">Background color to which the border color is calculated.</param>
		/// <param name="borderStyle">Desired border style.</param>
		public static void DrawBorder3D(System.Drawing.Graphics graphics, System.Drawing.Rectangle rec, System.Drawing.Color backColor, Border3DStyle borderStyle) {
			DrawBorder3D(graphics, rec, backColor, borderStyle, false);
		}
        /// <summary>
        /// Draws a 3D border.
        /// </summary>
        /// <param name="graphics">Graphics object on which the border is drawn.</param>
        /// <param name="rec">Drawing rectangle.</param>
        /// <param name="backColor">Background color to which the border color is calculated.</param>
        /// <param name="borderStyle">Desired border style.</param>
        /// <param name="bButtonPressed">if true draw as a pressed button otherwise draw like Border3DStyle specifies</param>
		public static void DrawBorder3D( System.Drawing.Graphics graphics, System.Drawing.Rectangle rec, System.Drawing.Color backColor, Border3DStyle borderStyle, bool bButtonPressed )
		{
			// Line colors in a percentage view
			System.Drawing.Pen[] pens = new Pen[4];
			// Each entry is a percent change applied to the back color: index 0 is 30% darker, 1
			// is 50% darker, 2 is the back color itself and 3 is 25% lighter.
			int[] lineColors = new int[] {-30, -50, 0, 25};

            int red;
            int green;
            int blue;
            for (int i = 0; i < pens.Length; i++)
            {
                if (lineColors[i] == 0)
                {
                    pens[i] = new Pen(backColor);
                }
                else
                {
                    // Example: a channel of 200 with +25 gives 200 * 125 / 100 = 250, and 220
                    // would give 275, which is clamped to 255 below. Darkening can never go below
                    // zero, so only the upper clamp ever applies.
                    int perc = (100 + lineColors[i]);
                    red = (backColor.R * perc / 100);
                    green = (backColor.G * perc / 100);
                    blue = (backColor.B * perc / 100);
                    pens[i] = new Pen(Color.FromArgb(
                        (red > 255 ? 255 : (red < 0 ? 0 : red)),
                        (green > 255 ? 255 : (green < 0 ? 0 : green)),
                        (blue > 255 ? 255 : (blue < 0 ? 0 : blue))));
                }
            }

            // A pressed button always draws as Sunken, whatever borderStyle asks for.
            Border3DStyle selBorderStyle = borderStyle;
            if (bButtonPressed )
            {
                // Draw a border like a pressed button
                selBorderStyle = Border3DStyle.Sunken;
            }
			
			// Now draw the border
			switch (selBorderStyle)
			{
				// See description of .NET System.Windows.Forms.Border3DStyle
				case Border3DStyle.Adjust:
					// Adjust grows the rectangle by 2 pixels on every side and then draws the
					// Raised pattern, so the border lies outside the given rectangle.
					rec = new Rectangle(rec.Left - 2, rec.Top - 2, rec.Width + 4, rec.Height + 4);
					graphics.DrawLine(pens[2], rec.Left, rec.Top, rec.Left+rec.Width - 2, rec.Top);
					graphics.DrawLine(pens[2], rec.Left, rec.Top, rec.Left, rec.Top + rec.Height - 2);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+rec.Width-2, rec.Top+1);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+1, rec.Top+rec.Height-3);
					graphics.DrawLine(pens[0], rec.Left+1, rec.Top+rec.Height-2, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[0], rec.Left+rec.Width-2, rec.Top+1, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[1], rec.Left, rec.Top+rec.Height-1, rec.Left+rec.Width-2, rec.Top + rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left+rec.Width-1, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top);
					break;
				case Border3DStyle.Bump:
					// The outer rectangle in the darkest pen, then a back-colored rectangle one
					// pixel smaller overdraws its top and left edges, which leaves dark only at
					// the bottom and right.
					graphics.DrawRectangle(pens[1], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left+1, rec.Top+1, rec.Left+rec.Width-3, rec.Top+1);
					graphics.DrawLine(pens[1], rec.Left+1, rec.Top+1, rec.Left+1, rec.Top+rec.Height-3);
					graphics.DrawRectangle(pens[2], rec.Left, rec.Top, rec.Width-2, rec.Height-2);
					break;
				case Border3DStyle.Etched:
					// Same pattern as Bump with the light and dark pens swapped.
					graphics.DrawRectangle(pens[3], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+rec.Width-3, rec.Top+1);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+1, rec.Top+rec.Height-3);
					graphics.DrawRectangle(pens[0], rec.Left, rec.Top, rec.Width-2, rec.Height-2);
					break;
				case Border3DStyle.Flat:
					graphics.DrawRectangle(pens[0], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawRectangle(pens[2], rec.Left+1, rec.Top+1, rec.Width-3, rec.Height-3);
					break;
				case Border3DStyle.Raised:
					// Light top and left edges, dark bottom and right edges; the outer lines use
					// the back color and the darkest pen, the inner lines the lighter and the 30%
					// darker pen.
					graphics.DrawLine(pens[2], rec.Left, rec.Top, rec.Left+rec.Width - 2, rec.Top);
					graphics.DrawLine(pens[2], rec.Left, rec.Top, rec.Left, rec.Top + rec.Height - 2);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+rec.Width-2, rec.Top+1);
					graphics.DrawLine(pens[3], rec.Left+1, rec.Top+1, rec.Left+1, rec.Top+rec.Height-3);
					graphics.DrawLine(pens[0], rec.Left+1, rec.Top+rec.Height-2, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[0], rec.Left+rec.Width-2, rec.Top+1, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[1], rec.Left, rec.Top+rec.Height-1, rec.Left+rec.Width-2, rec.Top + rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left+rec.Width-1, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top);
					break;
				case Border3DStyle.RaisedInner:
					// DrawRectangle takes a width and height, so Width-1 and Height-1 are
					// passed here; the same holds for RaisedOuter, SunkenInner and SunkenOuter.
					graphics.DrawRectangle(pens[3], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[0], rec.Left, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top + rec.Height-1);
					graphics.DrawLine(pens[0], rec.Left+rec.Width-1, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top);
					break;
				case Border3DStyle.RaisedOuter:
					graphics.DrawRectangle(pens[2], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top + rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left+rec.Width-1, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top);
					break;
				case Border3DStyle.Sunken:
					// The mirror of Raised: dark top and left edges, light bottom and right edges.
					graphics.DrawLine(pens[0], rec.Left, rec.Top, rec.Left+rec.Width - 2, rec.Top);
					graphics.DrawLine(pens[0], rec.Left, rec.Top, rec.Left, rec.Top + rec.Height - 2);
					graphics.DrawLine(pens[1], rec.Left+1, rec.Top+1, rec.Left+rec.Width-2, rec.Top+1);
					graphics.DrawLine(pens[1], rec.Left+1, rec.Top+1, rec.Left+1, rec.Top+rec.Height-3);
					graphics.DrawLine(pens[2], rec.Left+1, rec.Top+rec.Height-2, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[2], rec.Left+rec.Width-2, rec.Top+1, rec.Left+rec.Width-2, rec.Top + rec.Height-2);
					graphics.DrawLine(pens[3], rec.Left, rec.Top+rec.Height-1, rec.Left+rec.Width-2, rec.Top + rec.Height-1);
					graphics.DrawLine(pens[3], rec.Left+rec.Width-1, rec.Top+rec.Height-1, rec.Left+rec.Width-1, rec.Top);
					break;
				case Border3DStyle.SunkenInner:
					graphics.DrawRectangle(pens[2], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[1], rec.Left, rec.Top, rec.Left+rec.Width-2, rec.Top);
					graphics.DrawLine(pens[1], rec.Left, rec.Top, rec.Left, rec.Top + rec.Height - 2);
					break;
				case Border3DStyle.SunkenOuter:
					graphics.DrawRectangle(pens[3], rec.Left, rec.Top, rec.Width-1, rec.Height-1);
					graphics.DrawLine(pens[0], rec.Left, rec.Top, rec.Left+rec.Width - 2, rec.Top);
					graphics.DrawLine(pens[0], rec.Left, rec.Top, rec.Left, rec.Top + rec.Height - 2);
					break;
			}
            
			// Free pens
            foreach(Pen pen in pens)
            {
                // Each Pen holds a GDI+ handle, so all four are released once painting ends.
                pen.Dispose();                
            }
		}
        /// <summary>
        /// Draws a 3d border and the background with the background image with the given image layout
        /// </summary>
        /// <param name="graphics">Graphics object on which the border is drawn.</param>
        /// <param name="rec">Drawing rectangle.</param>
        /// <param name="backColor">Background color to which the border color is calculated.</param>
        /// <param name="backBrush">Brush used to fill the background.</param>
        /// <param name="image">Background image or null if none should be drawn</param>
        /// <param name="imageLayout">layout specifier of the background image. Different as in System.Windows.Forms.ImageLayout unsupported values are skipped</param>
        /// <param name="borderStyle">Border style to draw inside dialog</param>
        /// <param name="bButtonPressed">if true draw a pressed border (down border style) otherwise draw like borderStyle specifies</param>
		public static void DrawBorderAndBackground(System.Drawing.Graphics graphics, System.Drawing.Rectangle rec, System.Drawing.Color backColor, System.Drawing.Brush backBrush, System.Drawing.Image image, ImageLayout imageLayout, Border3DStyle borderStyle, bool bButtonPressed )
		{
            // The background is filled first, then the image, then the border, so the border
            // always ends up on top.
            graphics.FillRectangle(backBrush, rec);
			// A zero-sized image is skipped; the Zoom branch divides by its width and height.
			if (image != null &&
				image.Width     > 0 &&
				image.Height    > 0)
			{
				// Only Stretch, Zoom and Center are drawn; Tile and None draw no image at all.
				if (imageLayout == ImageLayout.Stretch)
				{
					graphics.DrawImage(image, rec);
				}
				else if (imageLayout == ImageLayout.Zoom)
				{
					float fZoom;
					// The image is scaled along the axis that limits it, which keeps its aspect
					// ratio. Example: a 100x50 image in a 200x200 rect has a ratio of 0.5 against
					// 1.0, so the zoom is 200/100 = 2 and the image is drawn at 200x100 at y
					// offset 50. An empty rect makes this division by zero.
					if ((float)image.Height / image.Width > (float)rec.Height / rec.Width)
					{
						fZoom = (float)rec.Height / (float)image.Height;
					}
					else
					{
						fZoom = (float)rec.Width / (float)image.Width;
					}
					Rectangle draw = new Rectangle(rec.X + (int)(0.5f * (rec.Width  - image.Width  * fZoom)),
												      rec.Y + (int)(0.5f * (rec.Height - image.Height * fZoom)),
													  (int)(image.Width  * fZoom),
													  (int)(image.Height * fZoom));
					graphics.DrawImage(image, draw);
				}
				else if (imageLayout == ImageLayout.Center)
				{
					// The image keeps its own size. If it is larger than rec, the offset goes
					// negative and the image overflows on every side.
					Rectangle draw = new Rectangle(rec.X + (int)(0.5f * (rec.Width  - image.Width)),
												    rec.Y + (int)(0.5f * (rec.Height - image.Height)),
													image.Width,
													image.Height);
					graphics.DrawImage(image, draw);
				}
			}

            // The border is painted last, so the image cannot cover it.
            DrawBorder3D( graphics, rec, backColor, borderStyle, bButtonPressed );
			
		}

        /// <summary>
        /// Draws a line with an etched border style.
        /// </summary>
        /// <param name="graphics">The graphics object.</param>
        /// <param name="ptStart">Start position.</param>
        /// <param name="ptEnd">End position.</param>
        /// <param name="backColor">Background color to which the border color is calculated.</param>
        public static void DrawEtchedLine(Graphics graphics, Point ptStart, Point ptEnd, Color backColor)
        {
            // Line colors in a percentage view
            int[] lineColors = new int[] { -30, 25 };
            // Pen 0 is 30% darker than the back color and pen 1 is 25% lighter; they are computed
            // and clamped the same way as in DrawBorder3D.
            Pen[] pens = new Pen[lineColors.Length];
            
            int red;
            int green;
            int blue;
            for (int i = 0; i < pens.Length; i++)
            {
                int perc = (100 + lineColors[i]);
                red = (backColor.R * perc / 100);
                green = (backColor.G * perc / 100);
                blue = (backColor.B * perc / 100);
                pens[i] = new Pen(Color.FromArgb(
                    (red   > 255 ? 255 : (red   < 0 ? 0 : red)),
                    (green > 255 ? 255 : (green < 0 ? 0 : green)),
                    (blue  > 255 ? 255 : (blue  < 0 ? 0 : blue))));
            }

            // Draw the border
            graphics.DrawLine(pens[0], ptStart.X, ptStart.Y, ptEnd.X - 1, ptEnd.Y);
            // The light line sits one pixel below and to the right of the dark line, which gives
            // the etched look. This offset only reads well for horizontal lines.
            graphics.DrawLine(pens[1], ptStart.X + 1, ptStart.Y + 1, ptEnd.X, ptEnd.Y + 1);

            // Free pens
            foreach(Pen pen in pens)
            {
                pen.Dispose();                
            }
        }

        /// <summary>
        /// Fills rect with backBrush except for a triangle cut from the top-right corner, which is
        /// filled with the parent's brush. The legs of that triangle are Height/2; for example, a
        /// height of 20 gives a 10-pixel cut. backColor and backColorParent are not used.
        /// </summary>
        public static void DrawBoxHeader(Graphics graphics, Rectangle rect, Color backColor, Brush backBrush, Color backColorParent, Brush backBrushParent)
        {
            // Neither GraphicsPath is disposed here.
            GraphicsPath gpathCorner = new GraphicsPath();
            gpathCorner.AddPolygon(new Point[] 
                                        { 
                                        new Point(rect.X, rect.Y), 
                                        new Point(rect.X + rect.Width - rect.Height / 2, rect.Y), 
                                        new Point(rect.X + rect.Width, rect.Y + rect.Height / 2), 
                                        new Point(rect.X + rect.Width, rect.Y + rect.Height), 
                                        new Point(rect.X, rect.Y + rect.Height) 
                                        });
            graphics.FillPath(backBrush, gpathCorner);

            GraphicsPath gpathCornerParent = new GraphicsPath();
            gpathCornerParent.AddPolygon(new Point[] 
                                        { 
                                        new Point(rect.X + rect.Width - rect.Height / 2, rect.Y), 
                                        new Point(rect.X + rect.Width, rect.Y), 
                                        new Point(rect.X + rect.Width, rect.Y + rect.Height / 2) 
                                        });
            graphics.FillPath(backBrushParent, gpathCornerParent);
        }

	}
}
