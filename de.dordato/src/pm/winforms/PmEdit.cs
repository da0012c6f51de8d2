/*
 * Shows one value, or a run of array elements starting at PmRowsOffset, as a column of TextBoxes
 * that the user can select, edit and commit. InitControl builds the boxes, reusing them from a
 * pool, and adds optional special-editor buttons. It also decides from Items and ItemValues
 * whether the control acts as a combo box. ReceiveNewValue fills the boxes from incoming data
 * items. Editing is driven by nEditState: NavEnter starts and commits an edit, NavEscape restores
 * the old text, and EditFields_LostFocus writes the text back through SetValue or the PmDataView.
 * Click, focus and key handlers feed NavSelect and NavDeSelect, and guard flags stop the nested
 * calls that the focus changes trigger.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.pm.core;
using de.dordato.util;
using de.dordato.util.Win32;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// The toolbox attributes let the control be placed from the designer; at design time
	/// InitControl disables its boxes and wires no handlers.
	/// </summary>
	[ToolboxBitmap(typeof (PmEdit))]
	[ToolboxItem(true)]
	public class PmEdit : PmControlBase
	{
		/// <summary>
		/// If this flag is true the edit field's content is selected when editing starts.
		/// </summary>
		public static bool SelectAllOnGotFocus = true;

		#region CONSTRUCTOR
		public PmEdit()
		{
		}
		#endregion

		#region DISPOSE
		/// <summary>
		/// Only pooled TextBoxes beyond editFields.Length are disposed and removed here, e.g. a
		/// pool of 5 with 3 rows shown frees entries 3 and 4; the boxes still in editFields are not
		/// disposed by this method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				for (int i = editFields.Length; i < alEditFields.Count; i++)
				{
					WinFormUtils.DisposeControlSafely((Control)alEditFields[i]);
				}
				try
				{
					if (alEditFields.Count > editFields.Length)
					{
						alEditFields.RemoveRange(editFields.Length, alEditFields.Count - editFields.Length);
					}
				}
				catch
				{
				}
				// The popup list is created for the form that FindForm returns rather than as a
				// child of this control, so it is removed from that form's Controls before
				// disposal; any failure is swallowed so base.Dispose still runs.
				if (comboListBox != null)
				{
					try
					{
						Form oForm = FindForm();
						if (oForm != null)
						{
							oForm.Controls.Remove(comboListBox);
						}
						WinFormUtils.DisposeControlSafely(comboListBox);
					}
					catch
					{
					}
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region PROPERTIES
		/// <summary>
		/// True when InitControl found any item values; in that mode every box is read-only and
		/// values are picked from the popup list.
		/// </summary>
		[Browsable(false)]
		public bool IsComboBox
		{
			get { return isComboBox; }
		}

		/// <summary>
		/// Set by InitControl; when true, item texts go through Translate before they are shown or
		/// offered in the list.
		/// </summary>
		[Browsable(false)]
		protected bool IsItemTranslatable
		{
			get { return _IsItemTranslatable; }
		}
		#endregion

		#region OnPaint
		/// <summary>
		/// Signature used to marshal ReceiveNewValue onto the control's thread with Invoke.
		/// </summary>
		private delegate void ReceiveNewValueFunction(PmDataItem pmDataItem);

		/// <summary>
		/// Refreshes the boxes' back colors before every base paint, with layout suspended while
		/// they change.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			SuspendLayout();
			UpdatePmEditAppearence();
			base.OnPaint(e);
			ResumeLayout();
		}
		#endregion

		#region OnResize
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}
		#endregion

		#region UpdatePmEditAppearence
		/// <summary>
		/// Does nothing while initializeDepth is above zero. Each row gets the normal or read-only
		/// back color from NavIsWritable, except the row the navigation reports as selected, so its
		/// selection or editing color survives repaints. Errors raised while doing this are
		/// swallowed.
		/// </summary>
		private void UpdatePmEditAppearence()
		{
			if (initializeDepth <= 0)
			{
				try
				{
					//Workaround for BackColorProperty not changing automatically
					for (int i = 0; i < editFields.Length; i++)
					{
						if (NavGetSelectedIndex() == PmRowsOffset + i)
							continue;
						if (NavIsWritable(i))
						{
							editFields[i].BackColor = NavigationController.BackColorEditNormal;
						}
						else
						{
							editFields[i].BackColor = NavigationController.BackColorEditReadOnly;
						}
					}
				}
				catch
				{
				}
			}
		}
		#endregion

		#region InitControl
		/// <summary>
		/// Can run many times on the same instance: boxes are reused from alEditFields by position,
		/// and every event handler is detached before it is attached, so each box ends up wired
		/// once.
		/// </summary>
		protected override void InitControl()
		{
			base.InitControl();

			//Build up the editFields and optional special editor buttons.
			panelEditFields.Controls.Clear();
			editFields = new TextBox[PmRowsDisplayed];
			// Buttons exist only for dialog editors that show one; none and
			// UserDialogWithoutButton leave the array empty, and the layout below then skips the
			// per-row panels.
			if (this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.none
				|| this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
			{
				//Show no specialEditorButtons
				if (specialEditorButtons.Length != 0)
				{
					specialEditorButtons = new FlexButton[0];
				}
			}
			else
			{
				specialEditorButtons = new FlexButton[PmRowsDisplayed];
			}

			bool bItemsAreDynamicallySpecified = false;

			// DynamicItems wins when it is non-empty; otherwise the Items property is split at
			// semicolons, e.g. "Off;On" gives {"Off","On"}. Only items taken from the property can
			// be translated.
			if (_DynamicItems == null || _DynamicItems.Length == 0)
			{
				string sItems = GetProperty("Items");
				items = sItems.Equals("") ? new string[0] : Parsing.getStringsFromTokenString(sItems, ';');
			}
			else
			{
				items = _DynamicItems;
				bItemsAreDynamicallySpecified = true;
			}
			if (_DynamicItemValues == null || _DynamicItemValues.Length == 0)
			{
				string sItemValues = GetProperty("ItemValues");
				itemValues = sItemValues.Equals("") ? new string[0] : Parsing.getStringsFromTokenString(sItemValues, ';');
			}
			else
			{
				itemValues = _DynamicItemValues;
			}
			// When there are items but no values: integer data gets the indices as values, e.g.
			// {"Off","On"} gives {"0","1"}; other data types use each item as its own value, and
			// such items are never translated.
			if (items.Length != 0 && itemValues.Length == 0)
			{
				if (IsDataTypeInt())
				{
					itemValues = new string[items.Length];
					for (int i = 0; i < itemValues.Length; i++) itemValues[i] = i + "";
					// Case-insensitive compare, so "TRUE" or "True" also turns translation off.
					if (String.Compare(GetProperty("DontTranslateItems"), "true", true) == 0)
					{
						_IsItemTranslatable = false;
					}
					else
					{
						_IsItemTranslatable = !bItemsAreDynamicallySpecified;
					}
				}
				else
				{
					itemValues = items;
					_IsItemTranslatable = false;
				}
			}
			else
			{
				if (String.Compare(GetProperty("DontTranslateItems"), "true", true) == 0)
				{
					_IsItemTranslatable = false;
				}
				else
				{
					_IsItemTranslatable = !bItemsAreDynamicallySpecified;
				}
			}

			// Combo mode depends only on item values; numeric alignment and disabling the IME
			// apply only outside combo mode.
			isComboBox = (itemValues.Length != 0);
			bool bIsNumeric = (!isComboBox && IsDataTypeNumeric());
			string password = GetProperty("PasswordChar");

			// Registers each item text for translation under a category made from this control's
			// PmId.
			if (_IsItemTranslatable)
			{
				foreach (string sItem in items)
				{
					SetTlTextAttribute(sItem, "Category", "PmItem " + PmId);
				}
			}

			// Boxes are taken from the pool by position and created only when the pool is shorter
			// than the row count; the pool never shrinks here, and the surplus boxes are freed
			// only in Dispose.
			for (int nCnt = 0; nCnt < editFields.Length; nCnt++)
			{
				TextBox oTb;
				if (alEditFields.Count > nCnt)
				{
					oTb = (TextBox)alEditFields[nCnt];
				}
				else
				{
					oTb = new TextBox();
					alEditFields.Add(oTb);
				}
				editFields[nCnt] = oTb;

				// A new FlexButton is made on every run. Its image fills the button only when
				// UserDialogButtonImage is set; otherwise the image is null.
				if (this.SpecialEditor != de.dordato.pm.winforms.SpecialEditor.none
					&& this.SpecialEditor != de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
				{
					specialEditorButtons[nCnt] = new FlexButton();
					specialEditorButtons[nCnt].Click += SpecialEditorButtons_Click;
					if (_UserDialogButtonImage != null)
					{
						specialEditorButtons[nCnt].FullSizeImage = true;
					}
					else
					{
						specialEditorButtons[nCnt].FullSizeImage = false;
					}
					specialEditorButtons[nCnt].Image = _UserDialogButtonImage;
				}

				oTb.TabIndex = nCnt;

				// The input method editor is disabled for numeric and password fields.
				if (!bIsNumeric && password.Length == 0)
				{
					oTb.ImeMode = ImeMode.Inherit;
				}
				else
				{
					oTb.ImeMode = ImeMode.Disable;
				}
				oTb.BorderStyle = EditFieldBorderStyle;
				oTb.Font = EditFieldFont;
				// Only the first character of the PasswordChar property is used; (char)0 means the
				// text is not masked.
				oTb.PasswordChar = password.Length > 0 ? password[0] : (char)0;

				if (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Auto)
				{
					oTb.TextAlign = bIsNumeric ? HorizontalAlignment.Right : HorizontalAlignment.Left;
				}
				else
				{
					oTb.TextAlign = (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Centered) ?
						HorizontalAlignment.Center : (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Right) ?
							HorizontalAlignment.Right : HorizontalAlignment.Left;
				}

				// Combo boxes and non-writable rows start read-only. Writable text rows are left
				// as they are here; NavEnter unlocks them and NavSelect locks them again.
				if (isComboBox)
				{
					oTb.ReadOnly = true;
				}
				else if (!IsWritable(PmRowsOffset + nCnt))
				{
					oTb.ReadOnly = true;
				}
				oTb.BackColor = NavigationController.BackColorEditNormal;

				// In the designer the boxes are disabled and get no handlers. At run time each
				// handler is removed before it is added, so repeated InitControl calls do not
				// stack duplicate subscriptions.
				if (DesignMode)
				{
					oTb.Enabled = false;
				}
				else
				{
					oTb.DoubleClick -= EditFields_DoubleClick;
					oTb.DoubleClick += EditFields_DoubleClick;
					oTb.Click -= EditFields_Click;
					oTb.Click += EditFields_Click;
					oTb.KeyDown -= EditFields_KeyDown;
					oTb.KeyDown += EditFields_KeyDown;
					oTb.GotFocus -= EditFields_GotFocus;
					oTb.GotFocus += EditFields_GotFocus;
					oTb.LostFocus -= EditFields_LostFocus;
					oTb.LostFocus += EditFields_LostFocus;
				}
			}

			// Rows are added to the panel from the last to the first, reading editFields from its
			// end.
			SuspendLayout();
			for (int i = 0; i < editFields.Length; i++)
			{
				if (this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.none
					|| this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
				{
					//Show no specialEditorButtons
					TextBox tb = editFields[editFields.Length - 1 - i];
					tb.Dock = DockStyle.Fill;
					panelEditFields.Controls.Add(tb);
				}
				else
				{
					// With a button, each row becomes a Panel holding its box and its button. The
					// panel's Tag points to the box and the box's Tag to its button, which is how
					// the two SizeChanged handlers find each other's partner.
					Panel p = new Panel();
					TextBox tb = editFields[editFields.Length - 1 - i];
					p.Tag = tb;
					FlexButton fb = specialEditorButtons[editFields.Length - 1 - i];
					tb.Tag = fb;

					tb.SizeChanged -= textBox_SizeChanged;
					tb.SizeChanged += textBox_SizeChanged;
					p.Controls.Add(tb);
					p.Controls.Add(fb);
					p.SizeChanged -= panel_SizeChanged;
					p.SizeChanged += panel_SizeChanged;
					panelEditFields.Controls.Add(p);
				}
			}
			ResumeLayout(false);
		}
		#endregion

		#region ReceiveNewValue
		/// <summary>
		/// Safe to call from another thread: Invoke runs the update synchronously on the control's
		/// thread before any TextBox is touched.
		/// </summary>
		public override void ReceiveNewValue(PmDataItem pmDataItem)
		{
			if (InvokeRequired)
			{
				Invoke(new ReceiveNewValueFunction(ReceiveNewValueInternal), new object[] {pmDataItem});
			}
			else
			{
				ReceiveNewValueInternal(pmDataItem);
			}
		}

		/// <summary>
		/// Ignores null. An item with a different qualified id is reported as an error and not
		/// shown. Only rows that exist both in the item and on screen are written: nCnt =
		/// min(boxes, ArraySize - offset), e.g. 4 boxes, ArraySize 10 and offset 8 give rows 8 and
		/// 9; a zero or negative result writes nothing.
		/// </summary>
		private void ReceiveNewValueInternal(PmDataItem pmDataItem)
		{
			if (pmDataItem != null)
			{
				if (pmDataItem.QualifiedPmId.Equals(QualifiedPmId))
				{
					base.ReceiveNewValue(pmDataItem);
					int nCnt = Math.Min(editFields.Length, pmDataItem.ArraySize - PmRowsOffset);
					for (int i = 0; i < nCnt; i++)
					{
						// In combo mode the box shows the item text whose value matches the data,
						// translated if allowed; a value that matches no item blanks the box.
						if (isComboBox)
						{
							string sVal = pmDataItem.GetValue(PmRowsOffset + i);
							int nIndex = Parsing.getIndexOf(sVal, itemValues);
							if (nIndex >= 0 && nIndex < items.Length)
							{
								if (IsItemTranslatable)
								{
									editFields[i].Text = Translate(items[nIndex]);
								}
								else
								{
									editFields[i].Text = items[nIndex];
								}
							}
							else
							{
								editFields[i].Text = "";
							}
						}
						else
						{
							// Without a data view the static converter formats the raw value. With
							// one, the view's converter is used, and a conversion error is
							// reported and then shown as a marker text.
							if (pmDataView == null)
							{
								string sVal = pmDataItem.GetValue(PmRowsOffset + i);
								editFields[i].Text = PmConversion.ToFormattedStringStatic(sVal
								                                                          , PmRowsOffset + i
								                                                          ,
								                                                          GetProperties());
							}
							else
							{
								try
								{
									editFields[i].Text =
										PmDataView.PmConversion.ToFormattedString(
											pmDataItem.GetValue(PmRowsOffset + i)
											, PmRowsOffset + i
											, GetProperties());
								}
								catch (Exception ex)
								{
									ErrorHandling.Raise(ex);
									editFields[i].Text = "!!illegal value!!";
								}
							}
						}
					}
				}
				else
				{
					ErrorHandling.Raise(ErrorHandling.Level.Error
					                    , "PmEdit(" + PmId + ").ReceiveNewValue() called with PmId='" + pmDataItem.PmId +
					                      "'");
				}
			}
		}
		#endregion

		#region SetMarked
		/// <summary>
		/// Overrides the base with nothing, so marking a row has no visible effect on this control.
		/// </summary>
		public override void SetMarked(int nIdx, bool bMarked)
		{
		}
		#endregion

		#region SetRowEnabled
		protected override void SetRowEnabled(int nRow, bool bEnabled)
		{
		}
		#endregion

		#region DynamicItems
		/// <summary>
		/// A non-empty array replaces the Items property as the item source when InitControl next
		/// runs; null or empty falls back to Items. Both invalidations run even if the same array
		/// is assigned again.
		/// </summary>
		[Description("Dynamically set items for ComboBox style display.")]
		[Category("Data")]
		[DefaultValue(null)]
		public string[] DynamicItems
		{
			get { return _DynamicItems; }
			set
			{
				_DynamicItems = value;
				InvalidateReconnect();
				InvalidateResize();
			}
		}
		#endregion

		#region DynamicItemValues
		/// <summary>
		/// Pairs with DynamicItems by index; when empty, values come from ItemValues or are derived
		/// as in InitControl.
		/// </summary>
		[Description("Dynamically set item values for ComboBox style display.")]
		[Category("Data")]
		[DefaultValue(null)]
		public string[] DynamicItemValues
		{
			get { return _DynamicItemValues; }
			set
			{
				_DynamicItemValues = value;
				InvalidateReconnect();
				InvalidateResize();
			}
		}
		#endregion

		#region EditFields
		/// <summary>
		/// Returns the live array, not a copy, so changes made through it act on the shown boxes; a
		/// later InitControl replaces the array.
		/// </summary>
		[Description("The internally used edit fields. Don't change in the design editor. Handle carefully.")]
		[Browsable(false)]
		[DefaultValue(null)]
		public TextBox[] EditFields
		{
			get { return editFields; }
		}
		#endregion

		#region SpecialEditor
		/// <summary>
		/// Only a real change requests a resize; the buttons and panels themselves are built in
		/// InitControl.
		/// </summary>
		[Description("Optional special editor.")]
		[DefaultValue(de.dordato.pm.winforms.SpecialEditor.none)]
		public SpecialEditor SpecialEditor
		{
			get { return _SpecialEditor; }
			set
			{
				if (value != _SpecialEditor)
				{
					_SpecialEditor = value;
					InvalidateResize();
				}
			}
		}
		#endregion

		#region UserDialog
		[Description("Optional user defined special editor.")]
		[DefaultValue(null)]
		public ISpecialEditor UserDialog
		{
			get { return _UserDialog; }
			set
			{
				if (value != _UserDialog)
				{
					_UserDialog = value;
					InvalidateResize();
				}
			}
		}
		#endregion

		#region UserDialogButtonImage
		[Description("Optional button image if special 'UserDialogWithButton' is selected.")]
		[DefaultValue(null)]
		public Image UserDialogButtonImage
		{
			get { return _UserDialogButtonImage; }
			set
			{
				if (value != _UserDialogButtonImage)
				{
					_UserDialogButtonImage = value;
					InvalidateResize();
				}
			}
		}
		#endregion

		#region EditFieldAlignment
		/// <summary>
		/// Pushes the new alignment to the existing boxes at once, using the same rule as
		/// InitControl: Auto gives right alignment only for numeric data outside combo mode. Errors
		/// during the update are swallowed, but the new value stays stored.
		/// </summary>
		[Description("Text alignment of the edit fields. If Auto, the aligment is Right for numeric data types and Left otherwise.")]
		[Category("Appearance")]
		[DefaultValue(EditFieldAlignment.Auto)]
		public EditFieldAlignment EditFieldAlignment
		{
			get { return _EditFieldAlignment; }
			set
			{
				if (value != _EditFieldAlignment)
				{
					_EditFieldAlignment = value;
					try
					{
						bool bIsNumeric = (!isComboBox && IsDataTypeNumeric());
						for (int i = 0; i < editFields.Length; i++)
						{
							if (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Auto)
							{
								editFields[i].TextAlign = bIsNumeric ? HorizontalAlignment.Right : HorizontalAlignment.Left;
							}
							else
							{
								editFields[i].TextAlign = (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Centered) ?
									HorizontalAlignment.Center : (EditFieldAlignment == de.dordato.pm.winforms.EditFieldAlignment.Right) ?
										HorizontalAlignment.Right : HorizontalAlignment.Left;
							}
						}
					}
					catch
					{
					}
				}
			}
		}
		#endregion

		#region EditFieldBorderStyle
		/// <summary>
		/// Only a changed value is pushed to the existing boxes; boxes built later read the
		/// property in InitControl.
		/// </summary>
		[Description("Border style of the edit fields.")]
		[Category("Appearance")]
		[DefaultValue(BorderStyle.Fixed3D)]
		public BorderStyle EditFieldBorderStyle
		{
			get { return _EditFieldBorderStyle; }
			set
			{
				if (value != _EditFieldBorderStyle)
				{
					_EditFieldBorderStyle = value;
					for (int i = 0; i < editFields.Length; i++)
					{
						editFields[i].BorderStyle = EditFieldBorderStyle;
					}
				}
			}
		}
		#endregion

		#region EditFieldFont
		/// <summary>
		/// A null font is pushed to the boxes as well, which makes each TextBox fall back to its
		/// ambient font.
		/// </summary>
		[Description("Font of the edit fields.")]
		[Category("Appearance")]
		[DefaultValue(null)]
		public Font EditFieldFont
		{
			get { return _EditFieldFont; }
			set
			{
				if (value != _EditFieldFont)
				{
					_EditFieldFont = value;
					for (int i = 0; i < editFields.Length; i++)
					{
						editFields[i].Font = EditFieldFont;
					}
				}
			}
		}
		#endregion

		#region SpecialEditorInstance
		/// <summary>
		/// Set only while ShowSpecialEditor runs one of the built-in dialogs, so
		/// SpecialEditorActivating handlers can adjust it; it is null for UserDialog editors and
		/// after the dialog closes.
		/// </summary>
		[Browsable(false)]
		public object SpecialEditorInstance
		{
			get { return _SpecialEditorInstance; }
		}
		#endregion

		#region Event PmEditingCompleted
		/// <summary>
		/// Raised after a combo pick, or after a NavEnter commit that validation did not cancel,
		/// even when applying the value then failed.
		/// </summary>
		public event EventHandler PmEditingCompleted = null;

		protected virtual void OnPmEditingCompleted(EventArgs e)
		{
			if (PmEditingCompleted != null) PmEditingCompleted(this, e);
		}
		#endregion

		#region Event PmEditingCancelled
		/// <summary>
		/// Raised when the popup list is cancelled, or when NavEscape abandons a text edit.
		/// </summary>
		public event EventHandler PmEditingCancelled = null;

		protected virtual void OnPmEditingCancelled(EventArgs e)
		{
			if (PmEditingCancelled != null) PmEditingCancelled(this, e);
		}
		#endregion

		#region Event PmEditingStarted
		/// <summary>
		/// Raised when NavEnter opens the popup list or unlocks a box for typing.
		/// </summary>
		public event EventHandler PmEditingStarted = null;

		protected virtual void OnPmEditingStarted(EventArgs e)
		{
			if (PmEditingStarted != null) PmEditingStarted(this, e);
		}
		#endregion

		#region Event SpecialEditorActivating
		/// <summary>
		/// Raised just before a dialog editor opens; for the built-in dialogs SpecialEditorInstance
		/// already holds the dialog at that point.
		/// </summary>
		public event EventHandler SpecialEditorActivating = null;

		protected virtual void OnSpecialEditorActivating(EventArgs e)
		{
			if (SpecialEditorActivating != null) SpecialEditorActivating(this, e);
		}
		#endregion

		#region Event SpecialEditorCompleted
		/// <summary>
		/// Completed follows an OK result; Cancelled follows any other result, including the case
		/// where no dialog opened because UserDialog was null.
		/// </summary>
		public event EventHandler SpecialEditorCompleted = null;

		protected virtual void OnSpecialEditorCompleted(EventArgs e)
		{
			if (SpecialEditorCompleted != null) SpecialEditorCompleted(this, e);
		}
		#endregion

		#region Event SpecialEditorCancelled
		public event EventHandler SpecialEditorCancelled = null;

		protected virtual void OnSpecialEditorCancelled(EventArgs e)
		{
			if (SpecialEditorCancelled != null) SpecialEditorCancelled(this, e);
		}
		#endregion

		#region ComboListBox_ValueSelected
		/// <summary>
		/// Puts the chosen translated text into the box that opened the list, then commits it by
		/// calling EditFields_LostFocus directly, which maps the text back to an item value; an
		/// index outside translatedItems leaves the text unchanged. The tick stamp lets
		/// EditFields_Click ignore taps made within 500 ms of this.
		/// </summary>
		private void ComboListBox_ValueSelected(object source, EventArgs e)
		{
			ComboListBox clb = (ComboListBox)source;
			TextBox tbTarget = clb.TextBoxParent;
			int nIndex = clb.GetSelectedIndex();
			if (nIndex >= 0 && nIndex < translatedItems.Length)
			{
				tbTarget.Text = translatedItems[nIndex];
			}
			tbTarget.SelectionStart = 0;
			tbTarget.SelectionLength = 0;
			tbTarget.BackColor = NavigationController.BackColorEditSelected;
			EditFields_LostFocus(tbTarget, e);
			tbTarget.Focus();
			nMsTicksAtRecentEditEnd = Environment.TickCount;
			nEditState = 0;

			OnPmEditingCompleted(EventArgs.Empty);
		}
		#endregion

		#region ComboListBox_Cancelled
		/// <summary>
		/// Focus and the selection color go back to the target box only when it is still the
		/// navigated row; the state returns to idle either way.
		/// </summary>
		private void ComboListBox_Cancelled(object source, EventArgs e)
		{
			ComboListBox clb = (ComboListBox)source;
			TextBox tbTarget = clb.TextBoxParent;
			tbTarget.SelectionStart = 0;
			tbTarget.SelectionLength = 0;
			if (nIdxNavigation >= 0 && nIdxNavigation < editFields.Length)
			{
				if (tbTarget == editFields[nIdxNavigation])
				{
					tbTarget.BackColor = NavigationController.BackColorEditSelected;
					tbTarget.Focus();
				}
			}
			nMsTicksAtRecentEditEnd = Environment.TickCount;
			nEditState = 0;

			OnPmEditingCancelled(EventArgs.Empty);
		}
		#endregion

		#region PmMiniTouchKeyboardActive

		private bool _PmMiniTouchKeyboardActive = false;
		/// <summary>
		/// Row that received the last qualifying tap while already selected; a later tap on the
		/// same row opens editing. -1 at start, and NavDeSelect parks it one past the last row.
		/// </summary>
		private int nIdxClickedEditField = -1;
		/// <summary>
		/// Environment.TickCount when an edit last ended through the popup list; 0 means that has
		/// not happened yet.
		/// </summary>
		private int nMsTicksAtRecentEditEnd = 0;

		[Description("Fired if the user enters edit mode by clicking or double clicking.")]
		public event EventHandler PmMiniTouchKeyboardRequested;

		[Description("Fired if a PmMiniTouchKeyboard is opened or closed for this PmEdit.")]
		public event EventHandler PmMiniTouchKeyboardActiveChanged;

		/// <summary>
		/// The change event fires only on an actual change. While this is true,
		/// EditFields_LostFocus writes text only when NavEnter is committing, so half-typed input
		/// is not sent.
		/// </summary>
		[Browsable(false)]
		public bool PmMiniTouchKeyboardActive
		{
			get
			{
				return _PmMiniTouchKeyboardActive;
			}
			set
			{
				if (value != _PmMiniTouchKeyboardActive)
				{
					_PmMiniTouchKeyboardActive = value;

					if (PmMiniTouchKeyboardActiveChanged != null)
					{
						PmMiniTouchKeyboardActiveChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion

		#region EditFields_DoubleClick
		/// <summary>
		/// Only the first box matching the sender counts. For a writable row it opens the user
		/// dialog editor; failing that it raises PmMiniTouchKeyboardRequested; and with no
		/// subscriber it sends a Return key-down message straight to the box to act like Enter.
		/// </summary>
		private void EditFields_DoubleClick(object source, EventArgs e)
		{
			for (int i = 0; i < editFields.Length; i++)
			{
				if (editFields[i] == source)
				{
					if (NavIsWritable(i))
					{
						if (SpecialEditor == de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
						{
							ShowSpecialEditor(i);
						}
						else if (PmMiniTouchKeyboardRequested != null)
						{
							PmMiniTouchKeyboardRequested(this, EventArgs.Empty);
						}
						else
						{
							ApiCalls.SendMessage(editFields[i].Handle, (int)ApiCalls.WM.KEYDOWN,
												 new IntPtr((int)Keys.Return), IntPtr.Zero);
						}
					}
					break;
				}
			}
		}
		#endregion

		#region EditFields_Click
		/// <summary>
		/// Emulates a double click on touch screens. The row must be writable, touch-selected and
		/// the navigated row, and must already be recorded in nIdxClickedEditField; no edit may be
		/// running; and more than 500 ms must have passed since the last popup edit ended, or none
		/// has ended yet. The first qualifying tap only records the row, and a later tap on the
		/// same row calls EditFields_DoubleClick instead of processClick.
		/// </summary>
		private void EditFields_Click(object source, EventArgs e)
		{
			if (!DesignMode)
			{
				// Double click emulation on touch screens
				for (int i = 0; i < editFields.Length; i++)
				{
					if (editFields[i] == source)
					{
						if (NavIsWritable(i))
						{
							if (this.bPmTouchSelected && i == nIdxNavigation)
							{
								if (nIdxNavigation == nIdxClickedEditField)
								{
									if (nEditState == 0)
									{
										int nTicksSinceRecentEditEnd = Environment.TickCount - nMsTicksAtRecentEditEnd;
										if (nTicksSinceRecentEditEnd > 500 || nMsTicksAtRecentEditEnd == 0)
										{
											this.EditFields_DoubleClick(source, e);
											return;
										}
									}
								}
								else
								{
									nIdxClickedEditField = nIdxNavigation;
								}
							}
						}
						break;
					}
				}

				processClick(source, e);
			}
		}
		#endregion

		#region EditFields_KeyDown
		private void EditFields_KeyDown(object source, KeyEventArgs e)
		{
			processKeyDown(source, e);
		}
		#endregion

		#region EditFields_GotFocus
		private void EditFields_GotFocus(object source, EventArgs e)
		{
			processGotFocus(source, e);
		}
		#endregion

		#region EditFields_LostFocus
		/// <summary>
		/// Commits the text of the box that lost focus. It returns at once while a dialog editor is
		/// open or while a commit is already running, because the Focus and Select calls below
		/// raise LostFocus again. Combo rows map their text back to an item value; text rows
		/// convert the text and write it with SetValue or into the PmDataView. Any error is
		/// reported, and the guard is cleared in finally.
		/// </summary>
		private void EditFields_LostFocus(object source, EventArgs e)
		{
			if (this.bSpecialEditorActive) return;


			if (_LostFocusIsActive) return;
			try
			{
				_LostFocusIsActive = true;

				Control c = (Control)source;
				for (int i = 0; i < editFields.Length; i++)
				{
					if (c == editFields[i])
					{
						if (isComboBox)
						{
							TextBox tbSource = (TextBox)c;
							string sText = tbSource.Text;
							// Text is mapped only while translatedItems matches items one to one,
							// i.e. after NavEnter has built it. Example: items {"Off","On"},
							// values {"0","1"} and text "On" give index 1, so the new value is
							// "1".
							if (translatedItems != null && translatedItems.Length == items.Length)
							{
								int nIndex = Parsing.getIndexOf(sText, translatedItems);
								if (nIndex >= 0)
								{
									string sNewVal = itemValues[nIndex];
									string sOldVal = GetValue(PmRowsOffset + i);

									int nOldIndex = Parsing.getIndexOf(sOldVal, itemValues);
									try
									{
										if (!sNewVal.Equals(sOldVal))
										{
											PmDataChangingEventArgs dce = new PmDataChangingEventArgs(
												QualifiedPmId
												, PmRowsOffset + i
												, sNewVal
												);

											OnPmValidating(dce);

											// On cancel the box is refilled from the current data
											// item, with bDontFireValueChangedEvent set only for
											// that refresh, and then shown in the error color.
											if (dce.Cancel)
											{
												bDontFireValueChangedEvent = true;
												ReceiveNewValue(PmDataItem);
												bDontFireValueChangedEvent = false;

												tbSource.BackColor = NavigationController.BackColorEditError;
											}
											else
											{
												SetValue(PmRowsOffset + i, sNewVal);

												OnPmValidated(new PmDataEventArgs(new PmDataItem[] { PmDataItem }));
											}
										}
									}
									catch (Exception ex)
									{
										// On failure the previous item text is put back and focus
										// stays in the box.
										tbSource.Text = items[nOldIndex];
										editFields[i].Focus();
										ErrorHandling.Raise(ex);
									}
								}
							}
							if (NavOperator == null)
							{
								if (!editFields[i].Focused) NavDeSelect();
							}
							break;
						}
						else
						{
							// Send text only to PLC if the user clicked on <ENTER> on the mini touch keyboard
							// or moves to another control without using a PmMiniTouchKeyboard.
							// This avoids ugly values sent to the PLC accidentally while typing on the keyboard eg "Maximu"
							if (!PmMiniTouchKeyboardActive || bNavEnterCallsLostFocus)
							{
								TextBox tbSource = (TextBox)c;
								string sText = tbSource.Text;
								// Without a data view the formatted text is converted to a raw
								// value and compared with the stored one; only a different value
								// is written. If conversion throws, the outer catch puts the
								// stored text back and refocuses the box.
								if (pmDataView == null)
								{
									string sVal = GetValue(PmRowsOffset + i);
									try
									{
										string sVal4 = sText;
										string sVal2 = PmConversion.FromFormattedStringStatic(sVal4
										                                                      , PmRowsOffset + i
										                                                      ,
										                                                      PmNodeDataItem.GetProperties
										                                                      ());
										if (!sVal2.Equals(sVal))
										{
											PmDataChangingEventArgs dce = new PmDataChangingEventArgs(
												QualifiedPmId
												, PmRowsOffset + i
												, sVal2
												);

											try
											{
												string sVal3 =
													PmConversion.FromFormattedStringStatic(sText
													                                       , PmRowsOffset + i
													                                       , pmNodeDataItem.GetProperties());
											}
											catch (Exception)
											{
												dce.Cancel = true;
											}

											if (dce.Cancel)
											{
												tbSource.BackColor = NavigationController.BackColorEditError;
												editFields[i].Text = sVal;
												editFields[i].Focus();
											}
											else
											{
												SetValue(PmRowsOffset + i, sVal2);
												// An edit cancelled later restores the value written here.
												sValBeforeEdit = editFields[i].Text;

												// When NavEnter drives this call it raises
												// PmValidated itself afterwards, so here it is
												// raised only for a plain focus change.
												if (!bNavEnterCallsLostFocus)
												{
													OnPmValidated(new PmDataEventArgs(new PmDataItem[] { PmDataItem }));
												}
											}
										}
									}
									catch (Exception)
									{
										editFields[i].Text = sVal;
										editFields[i].Focus();
									}
								}
								else
								{
									// With a data view, the view's current value is formatted and
									// compared with the box text, and only differing text is
									// converted. A conversion error puts the view's text back;
									// otherwise the value is validated and written to the view.
									// Validating and Validated are skipped when NavEnter drives
									// the call, because NavEnter validates the same value itself.
									if (PmDataItem != null)
									{
										string sDataViewValue =
											PmDataView.PmConversion.ToFormattedString(
												PmDataView.GetValue(PmDataItem.QualifiedPmId.ToString(), PmRowsOffset + i)
												, PmRowsOffset + i
												, GetProperties());
										if (!sText.Equals(sDataViewValue))
										{
											bool bSynchronousOperationSucceeded = true;
											string sTryToSet = sText;
											string sTryToSet3 = sTryToSet;
											if (pmDataView != null)
											{
												try
												{
													sTryToSet3 = pmDataView.PmConversion.FromFormattedString(sTryToSet, PmRowsOffset + i, this.GetProperties());
												}
												catch
												{
													editFields[i].Text = sDataViewValue;
													editFields[i].Focus();
													bSynchronousOperationSucceeded = false;
												}
											}
											if (bSynchronousOperationSucceeded)
											{
												PmDataChangingEventArgs dce = new PmDataChangingEventArgs(
													QualifiedPmId,
													PmRowsOffset + i,
													sTryToSet3);

												if (!bNavEnterCallsLostFocus)
												{
													try
													{
														OnPmValidating(dce);
													}
													catch (Exception ex)
													{
														ErrorHandling.Raise(ex);
													}
												}

												if (dce.Cancel)
												{
													tbSource.BackColor = NavigationController.BackColorEditError;
												}
												else
												{
													pmDataView.SetValue(PmDataItem.QualifiedPmId.ToString(), PmRowsOffset + i, sTryToSet3);

													if (!bNavEnterCallsLostFocus)
													{
														try
														{
															OnPmValidated(new PmDataEventArgs(new PmDataItem[] { PmDataItem }));
														}
														catch (Exception ex)
														{
															ErrorHandling.Raise(ex);
														}
													}
												}
											}
										}
									}
								}
								// Without a NavOperator the row is deselected once its box no
								// longer has focus.
								if (NavOperator == null)
								{
									if (!editFields[i].Focused) NavDeSelect();
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.Raise(ex);
			}
			finally
			{
				_LostFocusIsActive = false;
			}
		}
		#endregion

		#region EditFields_ButtonClick
		private void EditFields_ButtonClick(object source, EventArgs e)
		{
		}
		#endregion

		#region processClick
		/// <summary>
		/// Handles writable rows only. If the control is not selected and a different row is
		/// navigated, it sets the row and hands selection to the NavOperator or NavSelect. If the
		/// control is selected on another row, it moves the selection. If the row is navigated but
		/// not selected, it selects it again. A click on the row that is already selected changes
		/// nothing.
		/// </summary>
		private void processClick(object source, EventArgs e)
		{
			if (this.bSpecialEditorActive) return;

			for (int i = 0; i < editFields.Length; i++)
			{
				if (editFields[i] == source)
				{
					if (NavIsWritable(i))
					{
						if (!bPmTouchSelected && !(i == nIdxNavigation))
						{
							//Control is not selected at all
							SetIdxNavigation(i);
							if (NavOperator != null)
							{
								NavOperator.NavControlWasSelected(this);
							}
							else
							{
								NavSelect(nIdxNavigation);
							}
						}
						else if (!(i == nIdxNavigation))
						{
							//Control is selected, but another line
							NavDeSelect();
							SetIdxNavigation(i);
							NavSelect(i);
							if (NavOperator != null)
							{
								NavOperator.NavControlSelectedIndexChanged(this);
							}
						}
						else if (!bPmTouchSelected)
						{
							if (NavOperator != null)
							{
								NavOperator.NavControlWasSelected(this);
							}
							else
							{
								NavSelect(nIdxNavigation);
							}
						}
					}
					break;
				}
			}
		}
		#endregion

		#region ProcessCmdKey
		/// <summary>
		/// Handles nothing, returning false, while a dialog editor is open. While idle, Home, End,
		/// paging, arrow and Return messages are reported through OnSpecialKeyPressed, and Return
		/// and the arrows go to the NavOperator, whose result decides whether the key is consumed.
		/// An active touch keyboard consumes Return in every state.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (this.bSpecialEditorActive) return false;

			if (nEditState == 0)
			{
				bool bKeyDown = (msg.Msg == (int)ApiCalls.WM.KEYDOWN);
				bool bKeyUp = (msg.Msg == (int)ApiCalls.WM.KEYUP);
				if (bKeyDown || bKeyUp)
				{
					switch (keyData)
					{
						case Keys.Return:
						case Keys.Home:
						case Keys.End:
						case Keys.PageDown:
						case Keys.PageUp:
						case Keys.Left:
						case Keys.Right:
						case Keys.Up:
						case Keys.Down:
							{
								OnSpecialKeyPressed(new KeyEventArgs(keyData));
							}
							break;
					}

					// (char)(int)keyData turns Keys.Return, value 13, into the carriage-return
					// character that the touch keyboard processes.
					if (keyData == Keys.Return
						&& PmMiniTouchKeyboardController.PmMiniTouchKeyboard.Active)
					{
						PmMiniTouchKeyboardController.PmMiniTouchKeyboard.ProcessKeyPress(
							new KeyPressEventArgs((char)(int)keyData));
						return true;
					}

					switch (keyData)
					{
						case Keys.Return:
						case Keys.Left:
						case Keys.Right:
						case Keys.Up:
						case Keys.Down:
							{
								//Navigation keys.
								if (NavOperator != null) return NavOperator.NavKeyDown(this, keyData);
							}
							break;
					}
				}
			}
			else
			{
				if (keyData == Keys.Return
					&& PmMiniTouchKeyboardController.PmMiniTouchKeyboard.Active)
				{
					PmMiniTouchKeyboardController.PmMiniTouchKeyboard.ProcessKeyPress(
						new KeyPressEventArgs((char)(int)keyData));
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion

		#region OnGotFocus
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
		}
		#endregion

		#region processGotFocus
		private void processGotFocus(object source, EventArgs e)
		{
			if (!DesignMode)
			{
				if (editFields != null)
				{
					// Set the textboxes to readonly when they are unwritable.
					// This is necessary to select and copy the text of unwritable nodes too.
					for (int i = 0; i < editFields.Length; i++)
					{
						if (!IsWritable(PmRowsOffset + i))
						{
							editFields[i].ReadOnly = true;
						}
					}
				}

				// Focus is then handled like a click, so tabbing into a box selects its row.
				processClick(source, e);
			}
		}
		#endregion

		#region processKeyDown
		/// <summary>
		/// Does nothing while a dialog editor is open. With a NavOperator, typing a character into
		/// a writable, idle text row starts editing at once so the key lands in the box; other keys
		/// go to an active touch keyboard unless Alt or Ctrl is held. Without one, on a writable
		/// row Return starts or commits an edit, a character starts one when idle, and Escape
		/// cancels it.
		/// </summary>
		private void processKeyDown(object source, KeyEventArgs e)
		{
			if (this.bSpecialEditorActive) return;

			if (NavOperator != null)
			{
				if (NavigationController.IsInputCharacter(e))
				{
					if (!IsComboBox
					    && NavIsWritable(NavGetSelectedIndex())
					    && !NavIsEditing())
					{
						//Directly input a character without previous enter (if not a ComboBox)
						if (SpecialEditor != de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
						{
							NavEnter();
						}
					}
				}
				else
				{
					if (PmMiniTouchKeyboardController.PmMiniTouchKeyboard.Active)
					{
						if (!e.Alt && !e.Control)
							PmMiniTouchKeyboardController.PmMiniTouchKeyboard.ProcessKeyPress(
								new KeyPressEventArgs((char)(int)e.KeyData));
					}
				}
			}
			else
			{
				if (NavIsWritable(NavGetSelectedIndex()))
				{
					if (e.KeyData == Keys.Return
						|| e.KeyData == Keys.Return
						|| (NavigationController.IsInputCharacter(e)
							&& !NavIsEditing()))
					{
						//Directly input a character without previous enter (if not a ComboBox)
						if (SpecialEditor != de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
						{
							NavEnter();
						}
					}
					else if (e.KeyData == Keys.Escape)
					{
						NavEscape();
					}
				}
			}
		}
		#endregion

		#region panel_SizeChanged
		/// <summary>
		/// Keeps the box at the panel's full height and leaves a square as wide as that height on
		/// the right for the button, never letting the box drop below 4 pixels. Example: a 200×24
		/// panel gives a 176×24 box at (0,0).
		/// </summary>
		private void panel_SizeChanged(object sender, EventArgs e)
		{
			if (this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.none
				|| this.SpecialEditor == de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
			{
				//No specialEditorButtons
			}
			else
			{
				Panel pa = (Panel)sender;
				TextBox tb = (TextBox)pa.Tag;
				tb.Height = pa.Height;
				tb.Width = Math.Max(4, pa.Width - pa.Height);
				tb.Location = new Point(0, 0);
			}
		}
		#endregion

		#region textBox_SizeChanged
		/// <summary>
		/// Makes the button a square of the box height, places it at the box's right edge, then
		/// narrows the box to leave room: with panel width 200 and height 24 the button is 24×24
		/// and the box 176 wide. Narrowing the box raises SizeChanged again, and that nested pass
		/// moves the button to the new edge.
		/// </summary>
		private void textBox_SizeChanged(object sender, EventArgs e)
		{
			TextBox tb = (TextBox)sender;
			Panel pa = tb.Parent as Panel;
			if (pa != null)
			{
				FlexButton fb = (FlexButton)tb.Tag;
				fb.Height = tb.Height;
				fb.Width = fb.Height;
				fb.Location = new Point(tb.Width, 0);
				tb.Width = pa.Width - fb.Width;
			}
		}
		#endregion

		#region SpecialEditorButtons_Click
		/// <summary>
		/// Opens the editor for the row whose button was clicked, if the row is writable and access
		/// is granted; ShowSpecialEditor then asks for access again itself.
		/// </summary>
		private void SpecialEditorButtons_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < editFields.Length; i++)
			{
				if (specialEditorButtons[i] == sender)
				{
					if (NavIsWritable(i))
					{
						if (RequestAccess())
						{
							ShowSpecialEditor(i);
						}
					}
				}
			}
		}
		#endregion

		#region NavSelect
		/// <summary>
		/// Cancels any open popup list, gives the other rows their normal color and the navigated
		/// row the selection color, focuses it and puts the caret at the start. Text rows are
		/// locked until NavEnter. An active touch keyboard that does not auto-hide is disconnected
		/// and, for text rows, requested again for this control. Errors are swallowed, and
		/// bPmTouchSelected ends true even after one.
		/// </summary>
		public override void NavSelect(int nIdx)
		{
			// Under Mono, Focus() and Select() below raise GotFocus of the edit field again, which
			// comes back here through processClick; the nested call is skipped, else it recurses.
			if (bNavSelectActive) return;
			bNavSelectActive = true;
			try
			{
				base.NavSelect(nIdx);
				if (comboListBox != null)
				{
					comboListBox.Cancel();
				}
				for (int i = 0; i < editFields.Length; i++)
				{
					if (i == nIdxNavigation) continue;
					editFields[i].BackColor = GetBackColorEdit(PmRowsOffset + i);
				}
				editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditSelected;
				editFields[nIdxNavigation].Focus();
				editFields[nIdxNavigation].Select();
				Select();
				editFields[nIdxNavigation].SelectionStart = 0;
				editFields[nIdxNavigation].SelectionLength = 0;
				if (!isComboBox) editFields[nIdxNavigation].ReadOnly = true;

				if (PmMiniTouchKeyboardController.PmMiniTouchKeyboard.Active)
				{
					if (!PmMiniTouchKeyboardController.PmMiniTouchKeyboard.AutoHideOnLeave)
					{
						PmMiniTouchKeyboardController.PmMiniTouchKeyboard.Disconnect();
						if (!this.isComboBox)
						{
							if (PmMiniTouchKeyboardRequested != null)
							{
								PmMiniTouchKeyboardRequested(this, EventArgs.Empty);
							}
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				bNavSelectActive = false;
			}
			bPmTouchSelected = true;
		}
		#endregion

		#region NavDeSelect
		/// <summary>
		/// Abandons a running edit through NavEscape and restores the row colors. It then parks the
		/// navigation index at editFields.Length, one past the last row (3 for three rows), meaning
		/// no row is selected. nIdxClickedEditField follows it, so a new tap must be recorded again
		/// before it opens editing.
		/// </summary>
		public override void NavDeSelect()
		{
			try
			{
				base.NavDeSelect();
				if (editFields != null)
				{
					// If selected: Deselect the selected one even if this nIdxNavigation
					// is undefined (if the navigation operator did it manually).

					if (nIdxNavigation >= 0 && nIdxNavigation < editFields.Length)
					{
						if (nEditState > 0) NavEscape();

						editFields[nIdxNavigation].BackColor = GetBackColorEdit(PmRowsOffset + nIdxNavigation);
					}
					else
					{
						for (int i = 0; i < editFields.Length; i++)
						{
							editFields[i].BackColor = GetBackColorEdit(PmRowsOffset + i);
						}
					}

					SetIdxNavigation(editFields.Length);
					nIdxClickedEditField = nIdxNavigation;
				}
				nEditState = 0;
				if (comboListBox != null)
				{
					comboListBox.Cancel();
				}
			}
			catch
			{
			}
			bPmTouchSelected = false;
		}
		#endregion

		#region NavEnter
		public override void NavEnter()
		{
			// An out-of-range row index is reset to row 0 before anything else.
			if (nIdxNavigation < 0 || !(nIdxNavigation < editFields.Length))
			{
				SetIdxNavigation(0);
			}

			// Combo rows: the first Enter builds translatedItems afresh, finds the current value's
			// position in itemValues and pops up the list there. The list is created once, for the
			// form, with its events wired once. dcEnter is triggered when the list opens; a later
			// Enter sends the list to the back only once dcEnter no longer reports Triggered.
			if (isComboBox)
			{
				if (nEditState == 0)
				{
					if (IsWritable(PmRowsOffset + nIdxNavigation))
					{
						if (RequestAccess())
						{
							translatedItems = new string[items.Length];
							for (int i = 0; i < translatedItems.Length; i++)
							{
								if (IsItemTranslatable)
								{
									translatedItems[i] = Translate(items[i]);
								}
								else
								{
									translatedItems[i] = items[i];
								}
							}
							string sVal = PmDataItem.GetValue(PmRowsOffset + nIdxNavigation);
							int nViPos = Parsing.getIndexOf(sVal, itemValues);				//Index based on the itemValues
							if (nViPos < translatedItems.Length)
							{
								TextBox tbTarget = editFields[nIdxNavigation];
								tbTarget.BackColor = NavigationController.BackColorEditEditing;
								if (comboListBox == null)
								{
									Form oForm = FindForm();
									// Without a form no list can be shown, so NavEnter returns and
									// nEditState stays 0.
									if (oForm == null) return;
									comboListBox = new ComboListBox(oForm);
									comboListBox.ValueSelected += ComboListBox_ValueSelected;
									comboListBox.Cancelled += ComboListBox_Cancelled;
								}
								comboListBox.Popup(tbTarget, translatedItems, nViPos);
								dcEnter.Trigger();
								nEditState = 1;

								OnPmEditingStarted(EventArgs.Empty);
							}
						}
					}
				}
				else
				{
					try
					{
						if (!dcEnter.Triggered)
							comboListBox.SendToBack();
					}
					catch
					{
					}
					Select();
				}
			}
			else
			{
				// Text rows, idle: either opens the dialog editor, or remembers the current text
				// in sValBeforeEdit (taken from the data view when one exists), colors the box,
				// applies SelectAllOnGotFocus, unlocks the box and moves to state 2.
				if (nEditState == 0)
				{
					try
					{
						if (IsWritable(PmRowsOffset + nIdxNavigation))
						{
							if (RequestAccess())
							{
								if (SpecialEditor == de.dordato.pm.winforms.SpecialEditor.UserDialogWithoutButton)
								{
									ShowSpecialEditor(nIdxNavigation);
								}
								else
								{
									string sText;
									if (pmDataView == null)
									{
										sText = sValBeforeEdit = editFields[nIdxNavigation].Text;
									}
									else
									{
										sText = sValBeforeEdit = PmDataView.PmConversion.ToFormattedString(
											PmDataView.GetValue(QualifiedPmId.ToString(), PmRowsOffset + nIdxNavigation)
											, PmRowsOffset + nIdxNavigation
											, GetProperties());
									}
									editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditEditing;
									if (SelectAllOnGotFocus)
									{
										editFields[nIdxNavigation].SelectionStart = 0;
										editFields[nIdxNavigation].SelectionLength = sText.Length;
									}
									else
									{
										editFields[nIdxNavigation].SelectionStart = sText.Length;
										editFields[nIdxNavigation].SelectionLength = 0;
									}
									editFields[nIdxNavigation].ReadOnly = false;
									nEditState = 2;
									OnPmEditingStarted(EventArgs.Empty);
								}
							}
						}
					}
					catch (Exception ex)
					{
						ErrorHandling.Raise(ex);
					}
				}
				else
				{
					// Text rows, editing: Enter commits. The text is converted first; PmValidating
					// runs only if conversion succeeded and the value differs from the stored one.
					// A failed conversion skips validation and, in the else branch, takes the
					// error path that puts sValBeforeEdit back.
					int nIdx = nIdxNavigation;
					string sNewVal = editFields[nIdxNavigation].Text;
					string sNewVal2 = sNewVal;
					bool bConversionFailed = false;
					try
					{
						if (pmDataView != null)
						{
							sNewVal2 = PmDataView.PmConversion.FromFormattedString(sNewVal, PmRowsOffset + nIdx, GetProperties());
						}
						else
						{
							sNewVal2 = PmConversion.FromFormattedStringStatic(sNewVal, PmRowsOffset + nIdx, GetProperties());
						}
					}
					catch
					{
						bConversionFailed = true;
					}

					//The text is converted before OnPmValidating() is called.
					//Only if the conversion succeeded and the value changed it will be validated.
					bool bDataModification = !sNewVal2.Equals(GetValue(PmRowsOffset + nIdx));

					PmDataChangingEventArgs dce = new PmDataChangingEventArgs(
						QualifiedPmId,
						PmRowsOffset + nIdx,
						sNewVal2);

					if (!bConversionFailed && bDataModification)
					{
						OnPmValidating(dce);
					}

					// Cancelled validation puts back the text from before the edit, shows the
					// error color, locks the box, returns to idle, and then runs
					// EditFields_LostFocus on the restored text.
					if (dce.Cancel)
					{
						editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditError;
						editFields[nIdxNavigation].Text = sValBeforeEdit;
						editFields[nIdxNavigation].Select();
						Select();
						editFields[nIdxNavigation].SelectionStart = 0;
						editFields[nIdxNavigation].SelectionLength = 0;
						editFields[nIdxNavigation].ReadOnly = true;
						nEditState = 0;

						EditFields_LostFocus(editFields[nIdxNavigation], EventArgs.Empty);
					}
					else
					{
						bool bSyncPmDataViewReportedError;
						if (bConversionFailed)
						{
							bSyncPmDataViewReportedError = true;
						}
						else
						{
							//Flash error if PLC rejected values
							bSyncPmDataViewReportedError = doApply(nIdxNavigation, true);
						}

						// Re-applies the row captured before validating and applying, since the
						// events raised above run outside code.
						SetIdxNavigation(nIdx);

						if (bSyncPmDataViewReportedError)
						{
							editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditError;
							editFields[nIdxNavigation].Text = sValBeforeEdit;
							editFields[nIdxNavigation].Select();
							Select();
							editFields[nIdxNavigation].SelectionStart = 0;
							editFields[nIdxNavigation].SelectionLength = 0;
							editFields[nIdxNavigation].ReadOnly = true;
							nEditState = 0;

							EditFields_LostFocus(editFields[nIdxNavigation], EventArgs.Empty);
						}
						else
						{
							editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditSelected;
							// Set before Select(): under Mono it takes the focus from the box, and
							// the LostFocus it raises then commits as NavEnter's own call below.
							bNavEnterCallsLostFocus = true;
							editFields[nIdxNavigation].Select();
							Select();
							editFields[nIdxNavigation].SelectionStart = 0;
							editFields[nIdxNavigation].SelectionLength = 0;
							editFields[nIdxNavigation].ReadOnly = true;
							nEditState = 0;

							try
							{
								// When a Format property is set and a view exists, the box is
								// reformatted from the raw value so the display matches the stored
								// form.
								if (GetProperty("Format") != "" && pmDataView != null)
								{
									editFields[nIdxNavigation].Text = PmDataView.PmConversion.ToFormattedString(sNewVal2,
										PmRowsOffset + nIdxNavigation,
										GetProperties());
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}

							// The commit goes through EditFields_LostFocus with
							// bNavEnterCallsLostFocus set. That makes it write even while the
							// touch keyboard is active and leaves validation events to this
							// method, which raises PmValidated only for a real change.
							EditFields_LostFocus(editFields[nIdxNavigation], EventArgs.Empty);
							bNavEnterCallsLostFocus = false;

							if (bDataModification)
							{
								OnPmValidated(new PmDataEventArgs(new PmDataItem[] { PmDataItem }));
							}
						}
						OnPmEditingCompleted(EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		#region NavEscape
		/// <summary>
		/// Returns true only when a text edit was abandoned; combo rows and idle rows report false,
		/// and combo rows only clear their selection. With a data view, sValBeforeEdit is first
		/// refreshed from the view's current value before the box is reset to it. The box is then
		/// locked and recolored, and the state returns to idle.
		/// </summary>
		public override bool NavEscape()
		{
			if (nIdxNavigation < 0 || !(nIdxNavigation < editFields.Length))
				return false;

			if (isComboBox)
			{
				editFields[nIdxNavigation].SelectionStart = 0;
				editFields[nIdxNavigation].SelectionLength = 0;
				return false;
			}
			else
			{
				if (nEditState > 0)
				{
					string sNewVal;

					if (pmDataView == null)
					{
						sNewVal = sValBeforeEdit;
					}
					else
					{
						sNewVal = sValBeforeEdit = PmDataView.PmConversion.ToFormattedString(
							PmDataView.GetValue(QualifiedPmId.ToString(), PmRowsOffset + nIdxNavigation)
							, PmRowsOffset + nIdxNavigation
							, GetProperties());
					}
					if (sValBeforeEdit.Equals(sNewVal))
					{
						editFields[nIdxNavigation].Text = sValBeforeEdit;
					}
					else
					{
						pmDataView.SetValue(
							PmDataItem.QualifiedPmId.ToString()
							, PmRowsOffset + nIdxNavigation
							, PmDataView.PmConversion.FromFormattedString(
								sValBeforeEdit, PmRowsOffset + nIdxNavigation, GetProperties())
							);
					}
					editFields[nIdxNavigation].BackColor = NavigationController.BackColorEditSelected;
					editFields[nIdxNavigation].SelectionStart = 0;
					editFields[nIdxNavigation].SelectionLength = 0;
					editFields[nIdxNavigation].ReadOnly = true;
					nEditState = 0;

					OnPmEditingCancelled(EventArgs.Empty);
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		#endregion

		#region NavIsEditing
		public override bool NavIsEditing()
		{
			return nEditState > 0;
		}
		#endregion

		#region NavEditField
		/// <summary>
		/// Returns null for any index outside the rows, and also when editFields is null.
		/// </summary>
		public override Control NavEditField(int nIdx)
		{
			if (nIdx >= 0 && editFields != null && nIdx < editFields.Length)
			{
				return editFields[nIdx];
			}
			else
			{
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Depth counter for doApply; calls nested inside a running doApply write nothing and
		/// return false.
		/// </summary>
		private int nDoApplyRecursionCnt = 0;

		#region doApply
		/// <summary>
		/// Writes the row's text into the PmDataView and returns true only when the conversion or
		/// the write throws, after showing the error color. Combo rows, rows without a view and
		/// nested calls return false without writing. The counter is decremented in finally, so
		/// every exit keeps it balanced.
		/// </summary>
		private bool doApply(int a_nIdx, bool a_bFromUser)
		{
			nDoApplyRecursionCnt++;
			try
			{
				if (nDoApplyRecursionCnt < 2)
				{
					// Using dataview.
					if (isComboBox)
					{
						return false;
					}
					else
					{
						TextBox tb = editFields[a_nIdx];
						string sNewVal = tb.Text;
						if (pmDataView == null) return false;

						try
						{
							pmDataView.SetValue(PmDataItem.QualifiedPmId.ToString()
							                    , PmRowsOffset + a_nIdx
							                    , PmDataView.PmConversion.FromFormattedString(
								sNewVal, PmRowsOffset + a_nIdx, GetProperties())
							);
							return false;
						}
						catch (Exception)
						{
							tb.BackColor = NavigationController.BackColorEditError;
							return true;
						}
					}
				}
				return false;
			}
			finally
			{
				nDoApplyRecursionCnt--;
			}
		}
		#endregion

		#region ShowSpecialEditor
		/// <summary>
		/// True while a dialog editor is open; the click, key, command-key and LostFocus handlers
		/// return early while it is set, and ShowSpecialEditor cannot open a second dialog.
		/// </summary>
		private bool bSpecialEditorActive = false;

		/// <summary>
		/// Runs the dialog chosen by SpecialEditor modally for one row: it reads the current value
		/// first and writes the result with SetValue only on OK. The flag is cleared in finally
		/// before the Completed or Cancelled event is raised, so handlers of those events can open
		/// an editor again.
		/// </summary>
		private void ShowSpecialEditor(int nEditFieldIndex)
		{
			if (!bSpecialEditorActive)
			{
				if (RequestAccess())
				{
					DialogResult dlgResult = DialogResult.None;

					bSpecialEditorActive = true;
					try
					{
						string sOldVal = GetValue(PmRowsOffset + nEditFieldIndex);

						if (this.SpecialEditor == SpecialEditor.UserDialogWithButton
							|| this.SpecialEditor == SpecialEditor.UserDialogWithoutButton)
						{
							if (UserDialog != null)
							{
								OnSpecialEditorActivating(EventArgs.Empty);

								string sNewVal;
								dlgResult = UserDialog.ShowDialog(this, nEditFieldIndex, sOldVal, out sNewVal);
								if (dlgResult == DialogResult.OK)
								{
									SetValue(PmRowsOffset + nEditFieldIndex, sNewVal);
								}
							}
						}
						else if (SpecialEditor == SpecialEditor.ColorDialog)
						{
							ColorDialog dlg = new ColorDialog();
							// The stored value is turned into a Color and back with the
							// WinFormUtils helpers, so the data holds those helpers' string form
							// of a color.
							dlg.Color = WinFormUtils.GetColorFromString(sOldVal);

							_SpecialEditorInstance = dlg;

							OnSpecialEditorActivating(EventArgs.Empty);

							dlgResult = dlg.ShowDialog();
							if (dlgResult == DialogResult.OK)
							{
								SetValue(PmRowsOffset + nEditFieldIndex, WinFormUtils.GetStringFromColor(dlg.Color));
							}
						}
						else if (SpecialEditor == SpecialEditor.DirectoryDialog)
						{
							FolderBrowserDialog dlg = new FolderBrowserDialog();
							dlg.Description = GetLabelText() + ": " + GetDescription();
							try
							{
								// GetFullPath throws for an invalid path; the dialog then keeps
								// its default start folder.
								dlg.SelectedPath = System.IO.Path.GetFullPath(sOldVal);
							}
							catch (Exception)
							{
							}
							try
							{
								_SpecialEditorInstance = dlg;

								OnSpecialEditorActivating(EventArgs.Empty);

								dlgResult = dlg.ShowDialog();
								if (dlgResult == DialogResult.OK)
								{
									SetValue(PmRowsOffset + nEditFieldIndex, dlg.SelectedPath);
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}
						}
						else if (SpecialEditor == SpecialEditor.FileDialog)
						{
							OpenFileDialog dlg = new OpenFileDialog();
							try
							{
								// A path to an existing file is used as the initial directory as
								// it stands; otherwise the dialog starts in ApplicationRootPath,
								// or in the startup path when that is null.
								if (System.IO.File.Exists(sOldVal))
								{
									dlg.InitialDirectory = sOldVal;
								}
								else
								{
									if (PmControlBase.ApplicationRootPath == null)
									{
										dlg.InitialDirectory = Application.StartupPath;
									}
									else
									{
										dlg.InitialDirectory = PmControlBase.ApplicationRootPath;
									}
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}
							try
							{
								_SpecialEditorInstance = dlg;

								OnSpecialEditorActivating(EventArgs.Empty);

								dlgResult = dlg.ShowDialog();
								if (dlgResult == DialogResult.OK)
								{
									SetValue(PmRowsOffset + nEditFieldIndex, dlg.FileName);
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}
						}
						else if (SpecialEditor == SpecialEditor.SaveFileDialog)
						{
							SaveFileDialog dlg = new SaveFileDialog();
							try
							{
								// The old value is read as a path, and its parent folder becomes
								// the start folder when that folder exists; if the path cannot be
								// parsed, fi stays null and the root or startup path is used.
								System.IO.DirectoryInfo fi = null;
								try
								{
									fi = new System.IO.DirectoryInfo(sOldVal);
								}
								catch
								{
								}
								if (fi != null && fi.Parent.Exists)
								{
									dlg.InitialDirectory = fi.Parent.FullName;
								}
								else
								{
									if (PmControlBase.ApplicationRootPath == null)
									{
										dlg.InitialDirectory = Application.StartupPath;
									}
									else
									{
										dlg.InitialDirectory = PmControlBase.ApplicationRootPath;
									}
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}
							try
							{
								_SpecialEditorInstance = dlg;

								OnSpecialEditorActivating(EventArgs.Empty);

								dlgResult = dlg.ShowDialog();
								if (dlgResult == DialogResult.OK)
								{
									SetValue(PmRowsOffset + nEditFieldIndex, dlg.FileName);
								}
							}
							catch (Exception ex)
							{
								ErrorHandling.Raise(ex);
							}
						}
					}
					finally
					{
						bSpecialEditorActive = false;
					}

					if (dlgResult == DialogResult.OK)
					{
						OnSpecialEditorCompleted(EventArgs.Empty);
					}
					else
					{
						OnSpecialEditorCancelled(EventArgs.Empty);
					}

					_SpecialEditorInstance = null;
				}
			}
		}
		#endregion

		#region OnPmRowsOffsetChanged
		/// <summary>
		/// The rows now show different array elements, so each box's back color is worked out again
		/// for its new element index.
		/// </summary>
		protected override void OnPmRowsOffsetChanged(EventArgs e)
		{
			base.OnPmRowsOffsetChanged(e);

			for (int i = 0; i < editFields.Length; i++)
			{
				editFields[i].BackColor = GetBackColorEdit(PmRowsOffset + i);
			}
		}
		#endregion

		#region VARIABLES
		/// <summary>
		/// Boxes on screen; box i shows element PmRowsOffset + i, and after InitControl the length
		/// equals PmRowsDisplayed.
		/// </summary>
		protected TextBox[] editFields = new TextBox[0];
		/// <summary>
		/// Matches editFields by index when a dialog editor with a button is set; otherwise it is
		/// empty.
		/// </summary>
		protected FlexButton[] specialEditorButtons = new FlexButton[0];
		/// <summary>
		/// Stored values, matched by index to items in combo mode; the shown text is looked up
		/// through this array.
		/// </summary>
		protected string[] itemValues = null;
		protected string[] items = null;
		/// <summary>
		/// Display texts built by NavEnter each time the list opens; EditFields_LostFocus uses it
		/// to map the chosen text back to itemValues.
		/// </summary>
		protected string[] translatedItems = null;
		/// <summary>
		/// Text at the start of the current edit, or after the last write from a focus change;
		/// cancel and error paths put it back.
		/// </summary>
		private string sValBeforeEdit = null;
		/// <summary>
		/// 0 is idle, 1 means the popup list is open and 2 means text editing; NavIsEditing is true
		/// for any value above 0.
		/// </summary>
		private int nEditState = (int)0;
		/// <summary>
		/// Created on the first combo NavEnter and reused afterwards.
		/// </summary>
		private ComboListBox comboListBox = null;
		private bool isComboBox = false;
		private DelayedCallback dcEnter = new DelayedCallback();
		/// <summary>
		/// Every TextBox this control has created, in row order; InitControl reuses them by
		/// position and Dispose frees those beyond the current row count.
		/// </summary>
		private ArrayList alEditFields = new ArrayList();

		private bool _IsItemTranslatable = false;

		private string[] _DynamicItems = null;
		private string[] _DynamicItemValues = null;

		private SpecialEditor _SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;

		private ISpecialEditor _UserDialog = null;

		private Image _UserDialogButtonImage = null;

		private EditFieldAlignment _EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;

		private BorderStyle _EditFieldBorderStyle = BorderStyle.Fixed3D;

		private Font _EditFieldFont = null;

		private object _SpecialEditorInstance = null;

		/// <summary>
		/// Guards EditFields_LostFocus against itself while its own focus changes raise LostFocus
		/// again.
		/// </summary>
		private bool _LostFocusIsActive = false;

		/// <summary>
		/// True only during NavEnter's commit, which changes how EditFields_LostFocus handles the
		/// touch keyboard and the validation events.
		/// </summary>
		private bool bNavEnterCallsLostFocus = false;

		private bool bNavSelectActive = false;
		#endregion
	}
}
