/*
 * A WinForms control that paints an elliptical tag. On each resize its window region is clipped to
 * an ellipse filling its bounds. On each paint it draws a background image chosen by ColorStyle
 * from the assembly's embedded resources, then draws Text centered, shrinking the font until the
 * text fits vertically. Loaded images are cached per resource name and disposed with the control,
 * together with the foreground brush, which is rebuilt whenever ForeColor changes. A separate
 * static helper renders a string black on white into a scratch bitmap and scans its pixels for the
 * first inked column or row from each side, caching the result per text, font, area and format
 * flags.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace de.dordato.winforms {

	#region class FlexTag

	/// <summary>
	/// Zusammenfassung für FlexTag.
	/// </summary>
	public class FlexTag : System.Windows.Forms.Control {
		private System.ComponentModel.IContainer components = null;

		private bool _WordWrap = true;
		private int _ColorStyle = 0;
		private StringFormat stringFormat = new StringFormat();
		/// <summary>
		/// Starts black whatever ForeColor is; it only follows ForeColor once OnForeColorChanged
		/// has run.
		/// </summary>
		private Brush _ForeBrush = new SolidBrush(Color.Black);
		/// <summary>
		/// Keyed by resource name such as "FlexTag03.png". A missing resource is stored as a 1x1
		/// bitmap, so the assembly's resources are searched once per style rather than on every
		/// paint.
		/// </summary>
		private Dictionary<string, Image> htImages = new Dictionary<string, Image>();

		/// <summary>
		/// Konstruktor
		/// </summary>
		public FlexTag() {
			try {
				// User painting done entirely in WM_PAINT with double buffering, plus ResizeRedraw
				// below, makes every size change repaint the whole control in one pass.
				SetStyle(ControlStyles.DoubleBuffer, true);
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.UserPaint, true);
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				SetStyle(ControlStyles.StandardDoubleClick, false);
				SetStyle(ControlStyles.Selectable, true);

				ResizeRedraw = true;
			} catch {}
		}

		/// <summary>
		/// Dispose für die benutzten Resourcen
		/// </summary>
		protected override void Dispose(bool disposing) {
			// The brush and every cached image, including 1x1 placeholders, are released only on
			// an explicit dispose.
			if (disposing) {
				if (_ForeBrush != null) _ForeBrush.Dispose();
				foreach (Image img in htImages.Values) {
					if (img != null) img.Dispose();
				}
				htImages.Clear();
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent() {
			// 
			// FlexTag
			// 
			this.Name = "FlexTag";
			this.Size = new System.Drawing.Size(144, 136);
		}
		#endregion

		[Category("Appearance"), DefaultValue(true)]
		public bool WordWrap {
			get {
				return _WordWrap;
			}
			set {
				if (value != _WordWrap) {
					_WordWrap = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance"), DefaultValue(true)]
		public int ColorStyle {
			get {
				return _ColorStyle;
			}
			set {
				// Only invalidates; the image for the new style is looked up lazily at the next
				// paint.
				if (value != _ColorStyle) {
					_ColorStyle = value;
					Invalidate();
				}
			}
		}

		protected virtual Brush ForeBrush {
			get {
				return _ForeBrush;
			}
		}

		/// <summary>
		/// Wird aufgerufen, wenn sich die ForeColor Eigenschaft ändert.
		/// </summary>
		protected override void OnForeColorChanged(EventArgs e) {
			if (_ForeBrush != null) _ForeBrush.Dispose();
			_ForeBrush = new SolidBrush(ForeColor);
			base.OnForeColorChanged(e);
		}

		/// <summary>
		/// Wird aufgerufen, wenn sich die Size Eigenschaft ändert.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Form die neue Größe an.
			GraphicsPath p = new GraphicsPath();
			// The ellipse is inscribed in the full bounds, so the corners outside it are neither
			// painted nor part of the control's window region.
			p.AddEllipse(0, 0, Width, Height);
			Region = new Region(p);
		}

		/// <summary>
		/// Handled das OnPaint-Event und zeichnet den Hintergrund mittels des zum
		/// ColorStyle passenden Hintergrund-Images.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			string strResName;
			Graphics cv = e.Graphics;

			// Hintergrung zeichen
			strResName = "FlexTag" + ColorStyle.ToString("00") + ".png";
			Image imgBack;
			htImages.TryGetValue(strResName, out imgBack);
			if (imgBack == null) {
				Assembly a = GetType().Assembly;
				foreach (string strResFullName in a.GetManifestResourceNames()) {
					string strExpName = strResFullName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
					string strResName2 = strResName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
					// Manifest names are namespace-qualified, so the match is case-insensitive on
					// the end of the name. The name must be matched whole or be preceded by a dot,
					// so "x.FlexTag03.png" matches but "MyFlexTag03.png" does not.
					if (strExpName.EndsWith(strResName2)) {
						if (strExpName.Length == strResName2.Length || strExpName[strExpName.Length - strResName2.Length - 1] == '.') {
							Stream s = a.GetManifestResourceStream(strResFullName);
							if (s != null) {
								imgBack = Image.FromStream(s, true);
								if (imgBack != null) break;
							}
						}
					}
				}
				if (imgBack == null) {
					// The placeholder is cached so later paints skip the resource search.
					imgBack = new Bitmap(1, 1);
				}
				htImages[strResName] = imgBack;
			}
			if (imgBack != null) {
				cv.DrawImage(imgBack, ClientRectangle);
			}

			// Text zeichnen
			Font font = Font;
			Rectangle textArea = new Rectangle(Point.Empty, Size);
			SizeF sz = new SizeF();
			stringFormat.SetDigitSubstitution(System.Globalization.CultureInfo.InstalledUICulture.LCID, StringDigitSubstitute.Traditional);
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;
			if (WordWrap) {
				stringFormat.FormatFlags = 0;
			} else {
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;
			}
			stringFormat.Alignment = StringAlignment.Center;
			// Measures with wrapping limited to the control width. While the text is taller than
			// the control, it retries with a font one size unit smaller, stopping once it fits or
			// the size drops below 6. For example, with a height of 40, 12-size text measuring 48
			// tries 11, then 10, and so on. Intermediate fonts are disposed, but the control's own
			// Font is not.
			while (true) {
				sz = cv.MeasureString(Text, font, textArea.Width, stringFormat);
				if (font.Size < 6f) {
					break;
				} else if ((int)sz.Height > textArea.Height) {
					if (font != null && font != Font) font.Dispose();
					font = new Font(font.FontFamily, font.Size - 1, font.Style);
				} else {
					break;
				}
			}
			// Centers vertically: a height of 136 with h = 40 gives Y = 48 and Height = 40. Text
			// taller than the area keeps the full area and is trimmed with an ellipsis.
			int h = (int)Math.Round(sz.Height);
			if (h < textArea.Height) {
				textArea.Y += (textArea.Height - h) / 2;
				textArea.Height = h;
			}
			if (Enabled) {
				cv.DrawString(Text, font, _ForeBrush, textArea, stringFormat);
			} else {
				// The disabled look is derived from BackColor instead of the foreground brush.
				ControlPaint.DrawStringDisabled(cv, Text, font, BackColor, textArea, stringFormat);
			}
		}
	}

	#endregion

	#region class FontMetrics

	public class FontMetrics {
		private static Hashtable htCalcBorderMargins = new Hashtable();

		public FontMetrics() {
		}

		public static FontBorderMargins CalculateFontBorderMargins(Graphics g, string strText, Font textFont, Size textAreaSize, StringFormat stringFormat) {

			// Alignment, trimming and other StringFormat settings are not part of the key, so
			// formats that differ only in those share one cached result.
			string strCachKey = strText + ";" + textFont.Name + ";" + textFont.SizeInPoints.ToString() + ";" + textFont.Style.ToString()
					+ ";" + textAreaSize.ToString() + ";" + stringFormat.FormatFlags.ToString();
			if (htCalcBorderMargins.ContainsKey(strCachKey)) {
				return (FontBorderMargins)htCalcBorderMargins[strCachKey];
			}

			Font textFontTmp = null;
			Bitmap testBitmap = null;
			Graphics testGraph = null;
			try {
				// The underline is removed with XOR so its stroke is not counted as ink in the
				// scans.
				if ((textFont.Style & FontStyle.Underline) == FontStyle.Underline) {
					FontStyle fs = textFont.Style ^ FontStyle.Underline;
					textFontTmp = new Font(textFont.FontFamily, textFont.Size, fs);
				} else {
					textFontTmp = new Font(textFont.FontFamily, textFont.Size, textFont.Style);
				}
				StringBuilder sbTest = new StringBuilder(strText, strText.Length);
				// Descender letters become 'e' and umlauts become plain capitals. The bottom scan
				// therefore finds the baseline rather than descender tips, and the top scan
				// ignores diaeresis dots.
				sbTest.Replace("q", "e");
				sbTest.Replace("p", "e");
				sbTest.Replace("g", "e");
				sbTest.Replace("j", "e");
				sbTest.Replace("y", "e");
				sbTest.Replace("Ä", "A");
				sbTest.Replace("Ö", "O");
				sbTest.Replace("Ü", "U");
				// The bitmap is sized from the original text and font, not from the substituted
				// string.
				Size testAreaSize = g.MeasureString(strText, textFont, textAreaSize, stringFormat).ToSize();
				testBitmap = new Bitmap(testAreaSize.Width, testAreaSize.Height);
				testGraph = Graphics.FromImage(testBitmap);
				testGraph.Clear(Color.FromKnownColor(KnownColor.White));
				testGraph.DrawString(sbTest.ToString(), textFontTmp, Brushes.Black
					  , new Rectangle(new Point(0, 0), testAreaSize), stringFormat);
				int nMarginLeft = 0;
				bool blnBrak = false;
				// Columns are scanned left to right. The result is the index of the first column
				// holding a pixel whose red value is not 255, plus one: ink first found in column
				// 3 gives 4. It stays 0 if no ink is found.
				for (int i = 0; i < testBitmap.Width && !blnBrak; ++i) {
					for (int j = 0; j < testBitmap.Height && !blnBrak; ++j) {
						if (testBitmap.GetPixel(i, j).R != 255) {
							nMarginLeft = i + 1;
							blnBrak = true;
						}
					}
				}
				int nMarginRight = 0;
				blnBrak = false;
				// Columns are scanned from the right, giving the last inked column plus one.
				for (int i = testBitmap.Width - 1; i != 0 && !blnBrak; --i) {
					for (int j = testBitmap.Height - 1; j != 0 && !blnBrak; --j) {
						if (testBitmap.GetPixel(i, j).R != 255) {
							nMarginRight = i + 1;
							blnBrak = true;
						}
					}
				}
				int nMarginTop = 0;
				blnBrak = false;
				// Rows are scanned top down, giving the first inked row plus one.
				for (int i = 0; i < testBitmap.Height && !blnBrak; ++i) {
					for (int j = 0; j < testBitmap.Width && !blnBrak; ++j) {
						if (testBitmap.GetPixel(j, i).R != 255) {
							nMarginTop = i + 1;
							blnBrak = true;
						}
					}
				}
				int nMarginAscentBottom = 0;
				blnBrak = false;
				// Rows are scanned bottom up; after the substitutions this finds the baseline row
				// plus one.
				for (int i = testBitmap.Height - 1; i != 0 && !blnBrak; --i) {
					for (int j = 0; j < testBitmap.Width && !blnBrak; ++j) {
						if (testBitmap.GetPixel(j, i).R != 255) {
							nMarginAscentBottom = i + 1;
							blnBrak = true;
						}
					}
				}
				// Reported as the measured height of the whole text block.
				int nFontHeight = testBitmap.Height;
				htCalcBorderMargins[strCachKey] = new FontBorderMargins(nMarginTop, nMarginLeft, nMarginAscentBottom, nMarginRight, nFontHeight);
			} finally {
				if (textFontTmp != null) {
					textFontTmp.Dispose();
				}
				if (testBitmap != null) {
					testBitmap.Dispose();
				}
				if (testGraph != null) {
					testGraph.Dispose();
				}
			}
			return (FontBorderMargins)htCalcBorderMargins[strCachKey];
		}

	}

	#endregion

	#region struct FontBorderMargins

	/// <summary>
	/// Holds pixel positions as index plus one, with 0 meaning no ink was found. The constructor
	/// takes them in the order top, left, bottom, right, height, which differs from the field
	/// order.
	/// </summary>
	public struct FontBorderMargins {
		public int nMarginTop;
		public int nMarginAscentBottom;
		public int nMarginLeft;
		public int nMarginRight;
		public int nFontHeight;

		public FontBorderMargins(int nMarginTop, int nMarginLeft, int nMarginAscentBottom, int nMarginRight, int nFontHeight) {
			this.nMarginTop = nMarginTop;
			this.nMarginLeft = nMarginLeft;
			this.nMarginAscentBottom = nMarginAscentBottom;
			this.nMarginRight = nMarginRight;
			this.nFontHeight = nFontHeight;
		}
	}

	#endregion
}
