/*
 * Shows a row of LED buttons, one per displayed data row, each hosted in its own panel inside
 * panelEditFields. InitControl builds the buttons and reads the Items and ItemLedStates
 * properties. ReceiveNewValue then maps each incoming row value to a LED state and a caption.
 * Depending on ChangeValueOnClick, a click either toggles the row value between 0 and 1 or is
 * forwarded as this control's Click event. processGotFocus and the Nav methods share
 * nIdxNavigation to track and highlight the selected button.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PmLedButton.
	/// </summary>
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(System.Windows.Forms.Button))]
	[DefaultEvent("Click")]
	public class PmLedButton : PmControlBase
	{
		#region Fields & Constants

		/// <summary>
		/// Starts empty, so the resize, color and navigation loops do nothing until InitControl has
		/// built the buttons.
		/// </summary>
		protected de.dordato.winforms.FlexLedButton[] editFields = new de.dordato.winforms.FlexLedButton[0];

		/// <summary>
		/// Captions indexed by row value; while empty, ReceiveNewValue leaves the button text
		/// untouched.
		/// </summary>
		protected string[] textItems = new string[0];
		/// <summary>
		/// Maps a row value to a LED state; while empty, the row value itself is used as the state.
		/// </summary>
		protected int[] ledStateItems = new int[0];
		/// <summary>
		/// Used as left, top, right and bottom margins rather than as a rectangle: OnResize uses X
		/// and Y as offsets and subtracts Width and Height from the panel size.
		/// </summary>
		private System.Drawing.Rectangle _DockPaddingEdit = new System.Drawing.Rectangle(2, 2, 2, 2);
		private bool _ChangeValueOnClick = false;
		/// <summary>
		/// Set only while NavSelect moves focus; the guard at the top of NavSelect checks it.
		/// </summary>
		private bool bNavSelectActive = false;

		#endregion

		#region Constructors & Destructor

		/// <summary>
		/// 
		/// </summary>
		public PmLedButton()
		{
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Add code specific to a control here
		/// </summary>
		protected override void InitControl()
		{
			base.InitControl();
			
			string sValue;
			
			// Clearing first lets InitControl run again without leaving the previous panels and
			// buttons on screen.
			panelEditFields.Controls.Clear();
			// One button per displayed row; button i shows data row PmRowsOffset + i.
			editFields = new de.dordato.winforms.FlexLedButton[this.PmRowsDisplayed];
			
			for (int i = 0; i < editFields.Length; ++i)
			{
				editFields[i] = new de.dordato.winforms.FlexLedButton();
				editFields[i].UseImageAreaForText = true;
				editFields[i].WordWrap = true;
				// In the designer the buttons stay disabled and get no handlers, so clicks and
				// focus do nothing there.
				if (this.DesignMode)
				{
					editFields[i].Enabled = false;
				}
				else
				{
					editFields[i].Click += new EventHandler(EditFields_Click);
					editFields[i].GotFocus += new EventHandler(processGotFocus);
					editFields[i].KeyDown += new System.Windows.Forms.KeyEventHandler(processKeyDown);
				}
			}
			for (int i = 0; i < editFields.Length; ++i)
			{
				System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
				// Any panel size change re-runs OnResize, which refits the button inside its
				// padding.
				panel.SizeChanged += new EventHandler(panel_SizeChanged);
				// The panel holding the last button is added first, so panelEditFields.Controls
				// holds the panels in reverse index order.
				panel.Controls.Add(editFields[editFields.Length-1-i]);
				panelEditFields.Controls.Add(panel);
			}

			// Failures are swallowed, and an empty property value leaves the item array as it was.
			try
			{
				sValue = GetProperty("Items");
				if (sValue.Length > 0)
				{
					this.textItems = de.dordato.util.Parsing.getStringsFromTokenString(sValue, ';');
					foreach (string sItem in this.textItems)
					{
						// Each caption is tagged with the category "PmItem " followed by this
						// control's PmId.
						SetTlTextAttribute(sItem, "Category", "PmItem " + PmId);
					}
				}
			}
			catch (Exception)
			{
			}
			try
			{
				sValue = GetProperty("ItemLedStates");
				if (sValue.Length > 0)
				{
					// For example, a value parsed to {0, 2, 1} makes row value 1 show LED state 2.
					this.ledStateItems = de.dordato.pm.core.PmConversion.ToIntArray(sValue);
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void panel_SizeChanged(object sender, EventArgs e)
		{
			OnResize(EventArgs.Empty);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="pmDataItem"></param>
		public override void ReceiveNewValue(de.dordato.pm.core.PmDataItem pmDataItem)
		{
			// Only data for this control's own PmId is applied; anything else is reported as an
			// error below.
			if (pmDataItem.PmId.Equals(this.PmId))
			{
				// call base class implementation
				base.ReceiveNewValue(pmDataItem);
				
				// perform specific tasks
				for (int i = 0; i < this.editFields.Length; ++i)
				{
					try
					{
						de.dordato.winforms.FlexLedButton editField = this.editFields[i];
						// A failure for one row is raised, and the loop continues with the next
						// button.
						int nValue = pmDataItem.GetValueInt(this.PmRowsOffset + i);
						if (this.ledStateItems.Length < 1)
						{
							this.editFields[i].LedState = nValue;
						}
						else
						{
							// An out-of-range value gets state -1: with three mapped states,
							// values 0 to 2 go through the table, while 5 or -1 both give -1.
							if (nValue >= 0 && nValue < this.ledStateItems.Length)
							{
								this.editFields[i].LedState = this.ledStateItems[nValue];
							}
							else
							{
								this.editFields[i].LedState = -1;
							}
						}
						if (this.textItems.Length != 0)
						{
							string sFormatted = "";
							// An out-of-range value clears the text instead of keeping the old
							// caption. With an integer data type the caption goes through
							// Translate; otherwise it is shown as stored.
							if (nValue >= 0 && nValue < this.textItems.Length)
							{
								if (IsDataTypeInt())
								{
									sFormatted = Translate(this.textItems[nValue]);
								}
								else
								{
									sFormatted = this.textItems[nValue];
								}
							}
							this.editFields[i].Text = sFormatted;
						}
					}
					catch (Exception ex)
					{
						de.dordato.util.ErrorHandling.Raise(ex);
					}
				}
			}
			else
			{
				de.dordato.util.ErrorHandling.Raise(de.dordato.util.ErrorHandling.Level.Error, "PmLedButton(" + this.PmId + ").ReceiveNewValue() called with PmId='" + pmDataItem.PmId + "'");
			}
		}

		#region event handling
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void EditFields_Click(object source, EventArgs e)
		{
			// With ChangeValueOnClick, the clicked button's row value is toggled and no Click
			// event is raised; otherwise the click is forwarded through OnClick.
			if (this.ChangeValueOnClick)
			{
				int nIndex = 0;
				// If the sender is not found, nIndex stays 0 and the first row is used.
				for (int i = 0; i < editFields.Length; ++i)
				{
					if (editFields[i] == source)
					{
						nIndex = i;
						break;
					}
				}
				int nValue = de.dordato.pm.core.PmConversion.ToInt(GetValue(PmRowsOffset + nIndex));
				// Any non-zero value becomes 0 and 0 becomes 1, so 3 turns into 0.
				int nValueNew = nValue != 0 ? 0 : 1;
				// The value is written only when RequestAccess grants it; a refusal leaves it
				// unchanged.
				if (this.RequestAccess())
				{
					this.SetValue(this.PmRowsOffset + nIndex, nValueNew.ToString());
				}
			}
			else
			{
				OnClick(e);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void processGotFocus(object source, EventArgs e)
		{
			// Records which button got focus so that NavEnter and NavDeSelect act on it.
			for (int i = 0; i < this.editFields.Length; ++i)
			{
				if (source == this.editFields[i])
				{
					this.nIdxNavigation = i;
					break;
				}
			}
			if (this.NavOperator != null)
			{
				this.NavOperator.NavControlWasSelected(this);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void processKeyDown(object source, System.Windows.Forms.KeyEventArgs e)
		{
			// Forwards a button's key presses to this control's own OnKeyDown handling.
			this.OnKeyDown(e);
		}

		#endregion event handling

		#endregion

		#region Public Methods

		/// <summary>
		/// deselect the selected field and select the indexed one instead
		/// </summary>
		/// <param name="nIdx"></param>
		public override void NavSelect(int nIdx)
		{
			// Under Mono, Focus() and Select() below raise GotFocus of the button again, which
			// comes back here through the NavOperator; the nested call is skipped, else it recurses.
			if (this.bNavSelectActive) return;
			// The base is called before the index check, so a negative index still reaches the
			// base before the exception is thrown.
			base.NavSelect(nIdx);
			if (nIdx < 0)
			{
				throw new Exception("No field selected.");
			}

			this.nIdxNavigation = nIdx;

			// Resets every other panel before highlighting the chosen one, so only one panel is
			// colored at a time.
			for (int i = 0; i < this.editFields.Length; ++i)
			{
				if (i != this.nIdxNavigation)
				{
					this.editFields[i].Parent.BackColor = this.BackColor;
				}
			}
			this.editFields[this.nIdxNavigation].Parent.BackColor = de.dordato.winforms.NavigationController.BackColorEditSelected;
			this.bNavSelectActive = true;
			// The finally block clears the guard even if focusing throws, so later NavSelect calls
			// are not blocked.
			try
			{
				editFields[this.nIdxNavigation].Focus();
				editFields[this.nIdxNavigation].Select();
				base.Select();
			}
			finally
			{
				this.bNavSelectActive = false;
			}
			this.bPmTouchSelected = true;
		}

		/// <summary>
		/// 
		/// </summary>
		public override void NavDeSelect()
		{
			base.NavDeSelect();
			if (this.editFields != null)
			{
				// With a valid index only that panel is reset; otherwise every panel is reset.
				if (this.nIdxNavigation >= 0 && this.nIdxNavigation < this.editFields.Length)
				{
					this.editFields[this.nIdxNavigation].Parent.BackColor = this.BackColor;
				}
				else
				{
					for (int i = 0; i < this.editFields.Length; ++i)
					{
						editFields[i].Parent.BackColor = this.BackColor;
					}
				}
				// Length is one past the last index and marks that no field is selected; NavEnter
				// then throws until NavSelect picks a field again.
				this.nIdxNavigation = this.editFields.Length;
			}
			this.bPmTouchSelected = false;
		}

		/// <summary>
		/// override to enter the selected field
		/// </summary>
		public override void NavEnter()
		{
			if (this.nIdxNavigation < 0 || !(this.nIdxNavigation < this.editFields.Length))
			{
				throw new Exception("No field selected.");
			}
			// The click is simulated only for a writable row, and it goes through EditFields_Click
			// like a real click.
			if (this.IsWritable(this.PmRowsOffset + this.nIdxNavigation))
			{
				editFields[this.nIdxNavigation].PerformClick();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nIdx"></param>
		/// <returns></returns>
		public override System.Windows.Forms.Control NavEditField(int nIdx)
		{
			try
			{
				// An out-of-range index is turned into null by catching the exception.
				return this.editFields[nIdx];
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion Public Methods

		#region Overridden Methods

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);

			for (int i = 0; i < editFields.Length; i++)
			{
				// The enabled state is refreshed from NavIsWritable on every resize. For example,
				// a 100 x 40 panel with padding (2, 2, 2, 2) gives the button the bounds (2, 2,
				// 96, 36).
				this.editFields[i].Enabled = this.NavIsWritable(i);
				System.Windows.Forms.Panel panel = (System.Windows.Forms.Panel)this.editFields[i].Parent;
				this.editFields[i].Bounds = new System.Drawing.Rectangle(
					this.DockPaddingEdit.Left,
					this.DockPaddingEdit.Top,
					panel.Width - this.DockPaddingEdit.Left - this.DockPaddingEdit.Width,
					panel.Height - this.DockPaddingEdit.Top - this.DockPaddingEdit.Height
				);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnParentBackColorChanged(System.EventArgs e)
		{
			base.OnParentBackColorChanged(e);
			// Resets every panel to this control's BackColor, which also drops the highlight of a
			// selected button.
			for (int i = 0; i < this.editFields.Length; ++i)
			{
				System.Windows.Forms.Panel panel = (System.Windows.Forms.Panel)this.editFields[i].Parent;
				panel.BackColor = this.BackColor;
			}
		}

		#endregion

		#region RaiseEvent

		/// <summary>
		/// 
		/// </summary>
		public event System.EventHandler Click;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClick(EventArgs e)
		{
			// Raises only this class's own Click event; base.OnClick is not called.
			if (this.Click != null)
			{
				this.Click(this, e);
			}
		}
		#endregion

		#region Properties

		[Description("The margins around the individual CheckBoxes. X, Y, Width and Height are the left, top, right and bottom margins respectively.")]
		[Category("Appearance")]
		public System.Drawing.Rectangle DockPaddingEdit
		{
			get { return _DockPaddingEdit; }
			set
			{
				// Only a real change stores the value and calls InvalidateResize.
				if (! _DockPaddingEdit.Equals(value))
				{
					_DockPaddingEdit = value;
					InvalidateResize();
				}
			}
		}

		[Description("If true, a click leads to a value change; if false, the value is not manipulated by this control.")]
		[DefaultValue(false)]
		public bool ChangeValueOnClick
		{
			get { return _ChangeValueOnClick; }
			set { _ChangeValueOnClick = value; }
		}

		#endregion

		#region Method to be removed in future release

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nIdx"></param>
		/// <param name="nValue"></param>
		public void SetLed2State(int nIdx, int nValue)
		{
			// Sets the second LED of button nIdx directly; an index outside the array throws
			// IndexOutOfRangeException.
			this.editFields[nIdx].Led2State = nValue;
		}

		#endregion
	}
}
