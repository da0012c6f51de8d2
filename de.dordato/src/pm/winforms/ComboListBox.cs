/*
 * Shows a list box just below a text box inside its parent form, so the user can pick one of a set
 * of strings. Popup fills, styles and places it; a click or Enter raises ValueSelected, Escape
 * first restores the initial index, and losing focus otherwise raises Cancelled. The box is hidden
 * with SendToBack and stays in the form's Controls until disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
	class ComboListBox : ListBox
	{
		Form parentForm;
		TextBox textBoxParent;
		int nInitialIndex;
		/// <summary>
		/// True only while ValueSelected handlers run, so focus lost during them does not also
		/// raise Cancelled.
		/// </summary>
		bool bInOnValueSelected = false;

		public ComboListBox(Form parentForm)
		{
			this.parentForm = parentForm;
			this.parentForm.Controls.Add(this);
		}

		public void Popup(TextBox textBoxParent, string[] items, int nInitialIndex)
		{
			this.textBoxParent = textBoxParent;
			Items.Clear();
			Items.AddRange(items);
			this.nInitialIndex = nInitialIndex;
			
			SuspendLayout();
			BackColor = this.textBoxParent.BackColor;
			ForeColor = this.textBoxParent.ForeColor;
			Font = this.textBoxParent.Font;
			SelectedIndex = nInitialIndex;
			ResumeLayout(true);

			// calculate the bounds
			int IH = Math.Max(textBoxParent.Font.Height, ItemHeight);
			// Rough height, e.g. 3 items at font height 13 give (13+5)*3+20 = 74 pixels, then
			// capped to the form's client height.
			int Height = (textBoxParent.Font.Height + 5) * items.Length + 20;
			Point point = parentForm.PointToClient(this.textBoxParent.PointToScreen(new Point(0, this.textBoxParent.Height)));
			Rectangle clientRect = parentForm.ClientRectangle;
			Height = Math.Min(Height, clientRect.Height);
			// Moves the box up so its bottom stays inside the form's client area.
			point.Y = Math.Min(point.Y, clientRect.Height - Height);

			this.Location = point;
			this.Width = textBoxParent.Width;
			this.Height = Height;

			PerformLayout();
			Focus();
			BringToFront();

			// Trims the box so it ends at the last item's bottom; any error here is ignored.
			if (Visible) {
				try {
					Rectangle rect = GetItemRectangle(Items.Count-1);
					int deltaHeight = ClientSize.Height - rect.Bottom;
					if (deltaHeight > 0) {
						this.Height -= deltaHeight;
					}
				} catch {
				}
			}

		}

		public TextBox TextBoxParent {
			get { return textBoxParent; }
		}

		protected override void Dispose(bool disposing)
		{
			parentForm.Controls.Remove(this);
			base.Dispose(disposing);
		}

		public int GetSelectedIndex()
		{
			return SelectedIndex;
		}

		public void Cancel()
		{
			// Goes through the focus-loss path, so it raises Cancelled unless a ValueSelected
			// handler is running.
			OnLostFocus(EventArgs.Empty);
		}

		public event EventHandler ValueSelected;

		protected virtual void OnValueSelected(EventArgs e)
		{
			bInOnValueSelected = true;
			try {
				if (ValueSelected != null) {
					ValueSelected(this, e);
				}
			} finally {
				bInOnValueSelected = false;
			}
		}

		public event EventHandler Cancelled;

		protected virtual void OnCancelled(EventArgs e)
		{
			if (Cancelled != null) {
				Cancelled(this, e);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			try {
				SendToBack();
				OnValueSelected(EventArgs.Empty);
			} catch {
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter || e.KeyData == Keys.Escape) {
				e.Handled = true;
				try {
					if (e.KeyData == Keys.Escape) {
						// Escape puts back the index given to Popup, so listeners get the initial
						// value.
						SelectedIndex = nInitialIndex;
					}
					SendToBack();
					OnValueSelected(EventArgs.Empty);
				} catch {
				}
			}
			base.OnKeyDown(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			if (!bInOnValueSelected) {
				SendToBack();
				OnCancelled(EventArgs.Empty);
			}
		}
	}
}
