using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms
{
	/// <summary>
	/// Context menu with owner-drawn items of a fixed Height (large enough to touch) in its own
	/// font and colours. Items added at any time are switched to owner draw when the menu pops
	/// up. A selected (highlighted) item is drawn in the selected colours; a disabled one in
	/// GrayedForeColor, framed by GrayedBackColor while highlighted.
	/// </summary>
	[ToolboxItem(true)]
	public class FlexMenu : System.Windows.Forms.ContextMenu
	{
		private Color _BackColor = SystemColors.Menu;
		private Color _ForeColor = SystemColors.MenuText;
		private Color _GrayedBackColor = SystemColors.GrayText;
		private Color _GrayedForeColor = SystemColors.GrayText;
		private Color _SelectedBackColor = SystemColors.Highlight;
		private Color _SelectedForeColor = SystemColors.HighlightText;
		private Font _Font = SystemInformation.MenuFont;
		private int _Height = 35;

		public FlexMenu()
		{
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Menu")]
		public Color BackColor
		{
			get { return _BackColor; }
			set { _BackColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "MenuText")]
		public Color ForeColor
		{
			get { return _ForeColor; }
			set { _ForeColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "GrayText")]
		public Color GrayedBackColor
		{
			get { return _GrayedBackColor; }
			set { _GrayedBackColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "GrayText")]
		public Color GrayedForeColor
		{
			get { return _GrayedForeColor; }
			set { _GrayedForeColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Highlight")]
		public Color SelectedBackColor
		{
			get { return _SelectedBackColor; }
			set { _SelectedBackColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "HighlightText")]
		public Color SelectedForeColor
		{
			get { return _SelectedForeColor; }
			set { _SelectedForeColor = value; }
		}

		[Category("Appearance")]
		public Font Font
		{
			get { return _Font; }
			set { _Font = (value != null) ? value : SystemInformation.MenuFont; }
		}

		/// <summary>
		/// Height of each item in pixels.
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(35)]
		public int Height
		{
			get { return _Height; }
			set { _Height = value; }
		}

		protected override void OnPopup(EventArgs e)
		{
			// Popup handlers may still add or change items, so owner draw is set up afterwards.
			base.OnPopup(e);
			setOwnerDraw(MenuItems);
		}

		private void setOwnerDraw(Menu.MenuItemCollection menuItems)
		{
			foreach (MenuItem menuItem in menuItems)
			{
				if (!menuItem.OwnerDraw)
				{
					menuItem.OwnerDraw = true;
					menuItem.MeasureItem += new MeasureItemEventHandler(menuItem_MeasureItem);
					menuItem.DrawItem += new DrawItemEventHandler(menuItem_DrawItem);
				}
				setOwnerDraw(menuItem.MenuItems);
			}
		}

		/// <summary>
		/// Left of the text: room for the check mark, a square of the item height.
		/// </summary>
		private int TextIndent
		{
			get { return Height; }
		}

		private void menuItem_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			SizeF size = e.Graphics.MeasureString(menuItem.Text, Font);
			e.ItemHeight = menuItem.Text == "-" ? Height / 4 : Height;
			// Room for the check mark left and for the submenu arrow right.
			e.ItemWidth = TextIndent + (int)Math.Ceiling(size.Width) + Height / 2;
		}

		private void menuItem_DrawItem(object sender, DrawItemEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			Graphics g = e.Graphics;
			Rectangle rect = e.Bounds;
			bool bSelected = (e.State & DrawItemState.Selected) != 0;
			bool bGrayed = !menuItem.Enabled || (e.State & (DrawItemState.Grayed | DrawItemState.Disabled)) != 0;

			Color backColor = (bSelected && !bGrayed) ? SelectedBackColor : BackColor;
			Color foreColor = bGrayed ? GrayedForeColor : (bSelected ? SelectedForeColor : ForeColor);

			using (Brush backBrush = new SolidBrush(backColor))
			{
				g.FillRectangle(backBrush, rect);
			}
			if (bSelected && bGrayed)
			{
				using (Pen pen = new Pen(GrayedBackColor))
				{
					g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
				}
			}

			if (menuItem.Text == "-")
			{
				ControlPaint.DrawBorder3D(g, rect.X + 2, rect.Y + rect.Height / 2 - 1, rect.Width - 4, 2, Border3DStyle.Etched, Border3DSide.Top);
				return;
			}

			using (Brush foreBrush = new SolidBrush(foreColor))
			{
				if (menuItem.Checked)
				{
					// A check mark in the square left of the text.
					int nSize = rect.Height / 3;
					int nX = rect.X + (TextIndent - nSize) / 2;
					int nY = rect.Y + (rect.Height - nSize) / 2;
					using (Pen pen = new Pen(foreColor, 2))
					{
						g.DrawLines(pen, new Point[] {
							new Point(nX, nY + nSize / 2),
							new Point(nX + nSize / 3, nY + nSize),
							new Point(nX + nSize, nY) });
					}
				}

				StringFormat stringFormat = new StringFormat();
				stringFormat.LineAlignment = StringAlignment.Center;
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;
				stringFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
				Rectangle rectText = new Rectangle(rect.X + TextIndent, rect.Y, Math.Max(0, rect.Width - TextIndent), rect.Height);
				g.DrawString(menuItem.Text, Font, foreBrush, rectText, stringFormat);
				stringFormat.Dispose();

				if (menuItem.IsParent)
				{
					// The submenu arrow at the right end.
					int nSize = rect.Height / 4;
					int nX = rect.Right - nSize - 4;
					int nY = rect.Y + rect.Height / 2;
					g.FillPolygon(foreBrush, new Point[] {
						new Point(nX, nY - nSize),
						new Point(nX + nSize, nY),
						new Point(nX, nY + nSize) });
				}
			}
		}
	}
}
