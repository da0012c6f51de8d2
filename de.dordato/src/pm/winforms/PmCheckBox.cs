/*
 * Shows one data item's rows as a column of checkboxes, one box per displayed row, and keeps them
 * in step with the item's integer values in both directions. InitControl builds or reuses the
 * boxes and loads texts and colors; ReceiveNewValue writes stored values into the boxes;
 * EditFields_CheckStateChanged writes user changes back through an access and validation step. The
 * bReceivingNewValue flag, shared by these two paths, keeps a programmatic state change from being
 * stored again. Navigation methods track the selected row in nIdxNavigation, and each paint pushes
 * layout and style settings down to the boxes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.winforms;

namespace de.dordato.pm.winforms {
  [ToolboxBitmap(typeof(PmCheckBox))]
  [ToolboxItem(true)]
  public class PmCheckBox : PmControlBase {
    /// <summary>
    /// Set while ReceiveNewValue updates the boxes, so the CheckStateChanged handler ignores those
    /// changes instead of storing them as user edits.
    /// </summary>
    bool bReceivingNewValue = false;
    bool bNavSelectActive = false;
    /// <summary>
    /// Pool of every box created so far; boxes are reused across InitControl calls, and editFields
    /// holds only the first PmRowsDisplayed of them.
    /// </summary>
    private ArrayList alEditFields = new ArrayList();
    /// <summary>
    /// Active boxes, where index n shows row PmRowsOffset + n of the data item.
    /// </summary>
    protected CheckBox[] editFields = new MyCheckBox[0];
    /// <summary>
    /// Item texts indexed by row value, e.g. value 1 shows textItems[1]; only used in Button
    /// appearance.
    /// </summary>
    protected string[] textItems = new string[0];
    protected Color[] backColorItems = new Color[0];
    protected Color[] foreColorItems = new Color[0];
    private Color selectedBackColor = Color.Empty;
    private Color selectedForeColor = Color.Empty;
    private Color buttonBackColor = Color.Empty;
    private Color buttonForeColor = Color.Empty;

    private bool _IsItemTranslatable = false;
    /// <summary>
    /// True if items of the normal navigation model can be translated, false otherwise.
    /// </summary>
    [Browsable(false)]
    protected bool IsItemTranslatable { get { return _IsItemTranslatable; } }

    private string[] _DynamicItems = null;
    /// <summary>
    /// Dynamically defined items for button checkboxes.
    /// </summary>
    [Description("Dynamically set items for Buttom style display.")]
    [DefaultValue(null)]
    [Category("Data")]
    public string[] DynamicItems {
      get { return _DynamicItems; }
      // Setting this rebuilds textItems at once; null or an empty array falls back to the "Items"
      // property.
      set {
        _DynamicItems = value;
        UpdateItems();
      }
    }

    private bool _ThreeState = false;
    /// <summary>
    /// True for 3 states, false for two states.
    /// </summary>
    [Description("If true, the values are 0 (unchecked), 1 (checked) and 2 (indeterminate). If false, values are 0 and 1.")]
    [DefaultValue(false)]
    [Category("Behavior")]
    public bool ThreeState {
      get { return _ThreeState; }
      // Each layout setter below calls InvalidateResize only when the value really changes; the
      // boxes take the new value on the next paint.
      set {
        if (_ThreeState != value) {
          _ThreeState = value;
          InvalidateResize();
        }
      }
    }

    private Appearance _Appearance = Appearance.Normal;
    /// <summary>
    /// Appearance: Normal or Button.
    /// </summary>
    [Description("The appearance of the individual CheckBoxes.")]
    [DefaultValue(Appearance.Normal)]
    [Category("Appearance")]
    public Appearance Appearance {
      get { return _Appearance; }
      set {
        if (!_Appearance.Equals(value)) {
          _Appearance = value;
          InvalidateResize();
        }
      }
    }

    private ContentAlignment _CheckAlign = ContentAlignment.MiddleCenter;
    /// <summary>
    /// The alignment of the inner content.
    /// </summary>
    [Description("The alignment of the individual CheckBoxes.")]
    [DefaultValue(ContentAlignment.MiddleCenter)]
    [Category("Appearance")]
    public ContentAlignment CheckAlign {
      get { return _CheckAlign; }
      set {
        if (!_CheckAlign.Equals(value)) {
          _CheckAlign = value;
          InvalidateResize();
        }
      }
    }

    private ImageList _ImageList = null;
    /// <summary>
    /// The imagelist for the normal appearance of the items.
    /// </summary>
    [Description("An image list to be used in normal appearance mode. If null, a check sign is used instead.")]
    [DefaultValue(null)]
    [Category("Appearance")]
    public ImageList ImageList {
      get { return _ImageList; }
      set {
        if (_ImageList != value) {
          _ImageList = value;
          InvalidateResize();
        }
      }
    }

    /// <summary>
    /// Holds four margins rather than a rectangle: X is the left, Y the top, Width the right and
    /// Height the bottom margin.
    /// </summary>
    private Rectangle _DockPaddingEdit = new Rectangle(2, 2, 2, 2);
    /// <summary>
    /// The margins around the individual CheckBoxes.
    /// </summary>
    [Description("The margins around the individual CheckBoxes. X, Y, Width and Height are the left, top, right and bottom margins respectively.")]
    [Category("Appearance")]
    public Rectangle DockPaddingEdit {
      get { return _DockPaddingEdit; }
      set {
        if (!_DockPaddingEdit.Equals(value)) {
          _DockPaddingEdit = value;
          InvalidateResize();
        }
      }
    }

    /// <summary>
    /// The selected backcolor. Color has only effect, if appearance is button or if
    /// no default values for ItemBackColors are defined in the datamodel.
    /// </summary>
    [DefaultValue(KnownColor.Control)]
    [Description("The selected backcolor. Color has only effect, if appearance is button and if no ItemBackColors are defined in the datamodel.")]
    public Color SelectedBackColor {
      get { return selectedBackColor; }
      // Each color setter re-reads the current data item, because ReceiveNewValue is where button
      // colors are chosen from the row values.
      set {
        if (value != selectedBackColor) {
          selectedBackColor = value;
          ReceiveNewValue(PmDataItem);
          Invalidate();
        }
      }
    }

    /// <summary>
    /// The selected forecolor. Color has only effect, if appearance is button or if
    /// no default values for ItemForeColors are defined in the datamodel.
    /// </summary>
    [DefaultValue(KnownColor.Control)]
    [Description("The selected forecolor. Color has only effect, if appearance is button and if no ItemForeColors are defined in the datamodel.")]
    public Color SelectedForeColor {
      get { return selectedForeColor; }
      set {
        if (value != selectedForeColor) {
          selectedForeColor = value;
          ReceiveNewValue(PmDataItem);
          Invalidate();
        }
      }
    }

    /// <summary>
    /// The button backcolor. Color has only effect, if appearance is button or if
    /// no default values for ItemBackColors are defined in the datamodel.
    /// </summary>
    [DefaultValue(KnownColor.Control)]
    [Description("The button backcolor. Color has only effect, if appearance is button and if no ItemBackColors are defined in the datamodel.")]
    public Color ButtonBackColor {
      get { return buttonBackColor; }
      set {
        if (value != buttonBackColor) {
          buttonBackColor = value;
          ReceiveNewValue(PmDataItem);
          Invalidate();
        }
      }
    }

    /// <summary>
    /// The button forecolor. Color has only effect, if appearance is button or if
    /// no default values for ItemForeColors are defined in the datamodel.
    /// </summary>
    [DefaultValue(KnownColor.Control)]
    [Description("The button forecolor. Color has only effect, if appearance is button and if no ItemForeColors are defined in the datamodel.")]
    public Color ButtonForeColor {
      get { return buttonForeColor; }
      set {
        if (value != buttonForeColor) {
          buttonForeColor = value;
          ReceiveNewValue(PmDataItem);
          Invalidate();
        }
      }
    }

    public PmCheckBox() {
    }

    /// <summary>
    /// Only pooled boxes from index editFields.Length on are disposed and dropped here; the active
    /// boxes sit inside the panels of panelEditFields.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        // Destroy ALL items, not just the active ones
        for (int n = editFields.Length; n < alEditFields.Count; n++) {
          try {
            WinFormUtils.DisposeControlSafely((Control)alEditFields[n]);
          } catch { }
        }
        try {
          if (alEditFields.Count > editFields.Length) {
            alEditFields.RemoveRange(editFields.Length,
              alEditFields.Count - editFields.Length);
          }
        } catch { }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Must run before values arrive: it sizes editFields to PmRowsDisplayed, and ReceiveNewValue
    /// and navigation index into that array.
    /// </summary>
    protected override void InitControl() {
      base.InitControl();

      // Create the edit fields
      panelEditFields.Controls.Clear();
      // Boxes at indexes below alEditFields.Count are reused; only the missing ones are created
      // and added to the pool.
      editFields = new MyCheckBox[PmRowsDisplayed];
      for (int n = 0; n < editFields.Length; n++) {
        MyCheckBox edit;
        if (alEditFields.Count > n) {
          edit = (MyCheckBox)alEditFields[n];
        } else {
          edit = new MyCheckBox(this);
          alEditFields.Add(edit);
        }
        editFields[n] = edit;

        // Removing the handler before adding it keeps a reused box from getting the same handler
        // twice when InitControl runs again.
        editFields[n].CheckStateChanged -= new System.EventHandler(EditFields_CheckStateChanged);
        editFields[n].CheckStateChanged += new System.EventHandler(EditFields_CheckStateChanged);
        editFields[n].GotFocus -= new System.EventHandler(processGotFocus);
        editFields[n].GotFocus += new System.EventHandler(processGotFocus);
        editFields[n].KeyDown -= new KeyEventHandler(processKeyDown);
        editFields[n].KeyDown += new KeyEventHandler(processKeyDown);
      }
      // Each box gets its own Panel, whose BackColor marks the navigation selection; panels are
      // added in reverse order, so the last box's panel comes first in Controls.
      for (int n = 0; n < editFields.Length; n++) {
        Panel panelEditField = new Panel();
        panelEditField.Controls.Add(editFields[editFields.Length - 1 - n]);
        panelEditFields.Controls.Add(panelEditField);
      }

      // Get the items and translate them
      UpdateItems();

      // ItemBackColors and ItemForeColors
      try {
        // Colors come from a ';'-separated list indexed by row value, e.g. a list of three colors
        // gives values 0, 1 and 2 a color each; parse errors leave the previous colors in place.
        string items = this.GetProperty("ItemBackColors");
        if (items.Length > 0) {
          string[] itemsNative = de.dordato.util.Parsing.getStringsFromTokenString(items, ';');
          backColorItems = new Color[itemsNative.Length];
          for (int n = 0; n < itemsNative.Length; n++) {
            backColorItems[n] = WinFormUtils.GetColorFromString(itemsNative[n]);
          }
        }
      } catch (Exception) { }
      try {
        string items = this.GetProperty("ItemForeColors");
        if (items.Length > 0) {
          string[] itemsNative = de.dordato.util.Parsing.getStringsFromTokenString(items, ';');
          foreColorItems = new Color[itemsNative.Length];
          for (int n = 0; n < itemsNative.Length; n++) {
            foreColorItems[n] = WinFormUtils.GetColorFromString(itemsNative[n]);
          }
        }
      } catch (Exception) { }
    }

    /// <summary>
    /// Dynamic items win over the "Items" property; e.g. Items "No;Yes" gives textItems ["No",
    /// "Yes"], so a row value of 1 shows "Yes".
    /// </summary>
    private void UpdateItems() {
      bool bDynamic = false;
      try {
        if ((_DynamicItems == null) || (_DynamicItems.Length == 0)) {
          string items = this.GetProperty("Items");
          textItems = items.Equals("") ? new string[0] : de.dordato.util.Parsing.getStringsFromTokenString(items, ';');
        } else {
          textItems = _DynamicItems;
          bDynamic = true;
        }

        // Only items from the property count as translatable; dynamic items are shown as given.
        _IsItemTranslatable = !bDynamic;
        if (_IsItemTranslatable) {
          if (!DesignMode) {
            foreach (string item in textItems) {
              // Each item text is registered with a category built from PmId, so it can be grouped
              // with this control's other texts.
              SetTlTextAttribute(item, "Category", "PmItem " + PmId);
            }
          }
        }

        // In design mode no data item is read; the boxes keep their current state.
        if (!DesignMode) {
          ReceiveNewValue(PmDataItem);
        }
      } catch (Exception) { }
    }

    /// <summary>
    /// A data item with another PmId is reported as an error and changes nothing.
    /// </summary>
    public override void ReceiveNewValue(PmDataItem pmDataItem) {
      if (pmDataItem.PmId.Equals(PmId)) {
        bReceivingNewValue = true;
        try {
          // Beware: Call to base.ReceiveNewValue must come first!
          base.ReceiveNewValue(pmDataItem);

          // Each row is handled alone: a failing row is reported and shows Indeterminate, and the
          // other rows still update.
          for (int n = 0; n < editFields.Length; n++) {
            try {
              int value = pmDataItem.GetValueInt(PmRowsOffset + n);
              // In Button appearance only 1 gives Checked; 0, 2 and any other value show
              // Unchecked, and the value instead picks the text and colors.
              if (Appearance.Equals(Appearance.Button)) {
                editFields[n].CheckState =
                  value == 1 ? CheckState.Checked : CheckState.Unchecked;

                // An out-of-range value shows an empty text; translation also needs an integer
                // data type.
                if (textItems.Length > 0) {
                  string text = "";
                  if ((value >= 0) && (value < textItems.Length)) {
                    if (IsDataTypeInt() && _IsItemTranslatable) {
                      text = Translate(textItems[value]);
                    } else {
                      text = textItems[value];
                    }
                  }
                  editFields[n].Text = text;
                }

                // The color list wins when present, with Control as the color for values outside
                // it.
                if (backColorItems.Length > 0) {
                  Color color = Color.FromKnownColor(KnownColor.Control);
                  if ((value >= 0) && (value < backColorItems.Length)) {
                    color = backColorItems[value];
                  }
                  editFields[n].BackColor = color;
                } else {
                  // Without a list, 0 uses ButtonBackColor, or this control's BackColor if that is
                  // unset; a positive value uses selectedBackColor; a negative one uses Control.
                  Color color = Color.FromKnownColor(KnownColor.Control);
                  if (value == 0) {
                    if (ButtonBackColor == Color.Empty) {
                      color = this.BackColor;
                    } else {
                      color = ButtonBackColor;
                    }
                  } else if (value > 0) {
                    color = selectedBackColor;
                  }
                  editFields[n].BackColor = color;
                }
                if (foreColorItems.Length > 0) {
                  Color color = Color.FromKnownColor(KnownColor.Control);
                  if ((value >= 0) && (value < foreColorItems.Length)) {
                    color = foreColorItems[value];
                  }
                  editFields[n].ForeColor = color;
                } else {
                  // Same rule as for the back color, using ButtonForeColor, this control's
                  // ForeColor and selectedForeColor.
                  Color color = Color.FromKnownColor(KnownColor.Control);
                  if (value == 0) {
                    if (ButtonForeColor == Color.Empty) {
                      color = this.ForeColor;
                    } else {
                      color = ButtonForeColor;
                    }
                  } else if (value > 0) {
                    color = selectedForeColor;
                  }
                  editFields[n].ForeColor = color;
                }
              } else {
                // In Normal appearance 0 is Unchecked, 1 Checked and any other value, e.g. 2 or
                // -1, Indeterminate.
                editFields[n].CheckState =
                  value == 0 ? CheckState.Unchecked :
                  value == 1 ? CheckState.Checked :
                  CheckState.Indeterminate;
              }
            } catch (Exception ex) {
              de.dordato.util.ErrorHandling.Raise(ex);
              editFields[n].CheckState = CheckState.Indeterminate;
            }
          }
        } finally {
          // Reset in finally so that an exception cannot leave user edits permanently ignored.
          bReceivingNewValue = false;
        }
      } else {
        de.dordato.util.ErrorHandling.Raise(
          de.dordato.util.ErrorHandling.Level.Error,
          "PmCheckBox(" + PmId + ").ReceiveNewValue() called with PmId='" + pmDataItem.PmId + "'");
      }
    }

    /// <summary>
    /// Finds which row the changed box shows, maps its state to 0, 1 or 2 and stores that only when
    /// it differs from the stored value.
    /// </summary>
    private void EditFields_CheckStateChanged(object source, System.EventArgs e) {
      try {
        if (!DesignMode && !bReceivingNewValue) {
          CheckBox edit = (CheckBox)source;
          CheckState checkState = edit.CheckState;
          for (int n = 0; n < editFields.Length; n++) {
            if (edit == editFields[n]) {
              int valueOld = PmConversion.ToInt(GetValue(PmRowsOffset + n));
              int valueNew =
                checkState == System.Windows.Forms.CheckState.Unchecked ? 0 :
                checkState == System.Windows.Forms.CheckState.Checked ? 1 :
                2;
              // A revert below sets the box back to the stored state, which raises this handler
              // again; its new value then equals the stored one, so nothing is written and the
              // cycle stops.
              if (valueNew != valueOld) {
                bool bAccepted = true;
                try {
                  // A change is kept only if access is granted, no validating handler cancels it
                  // and SetValue does not throw; any of these failing counts as a rejection.
                  if (!RequestAccess()) {
                    bAccepted = false;
                  } else {
                    PmDataChangingEventArgs ex = new PmDataChangingEventArgs(
                      QualifiedPmId, PmRowsOffset + n, PmConversion.ToString(valueNew));
                    OnPmValidating(ex);
                    if (ex.Cancel) {
                      bAccepted = false;
                    } else {
                      SetValue(PmRowsOffset + n, ((Int32)valueNew).ToString());
                    }
                  }
                } catch (Exception) {
                  bAccepted = false;
                }
                if (!bAccepted) {
                  // On rejection the box shows the stored value again, e.g. stored 0 and clicked
                  // to Checked goes back to Unchecked, and gets focus for the user.
                  editFields[n].CheckState =
                    valueOld == 0 ? CheckState.Unchecked :
                    valueOld == 1 ? CheckState.Checked :
                    CheckState.Indeterminate;
                  editFields[n].Focus();
                }
              }
            }
          }
          // Raised after every user state change, whether the value was stored, rejected or
          // unchanged.
          PmDataItem[] pmDataItems = new PmDataItem[] { PmDataItem };
          OnPmValidated(new PmDataEventArgs(pmDataItems));
        }
      } catch (Exception ex) {
        de.dordato.util.ErrorHandling.Raise(ex);
      }
    }

    /// <summary>
    /// Records which box took focus as the navigation index, then tells the navigation operator
    /// this control is selected.
    /// </summary>
    private void processGotFocus(object source, EventArgs e) {
      for (int n = 0; n < editFields.Length; n++) {
        if (source == editFields[n]) {
          nIdxNavigation = n;
          break;
        }
      }
      // Inform the navigation controller about this control being selected
      if (NavOperator != null) {
        NavOperator.NavControlWasSelected(this);
      }
    }

    /// <summary>
    /// Key presses on a box are passed on as key events of this control.
    /// </summary>
    private void processKeyDown(object source, KeyEventArgs e) {
      OnKeyDown(e);
    }

    public override void NavSelect(int nIdx) {
      // Under Mono, Focus() and Select() below raise GotFocus of the field again, which comes back
      // here through the NavOperator; the nested call is skipped, else it recurses.
      if (bNavSelectActive) return;
      try {
        base.NavSelect(nIdx);
        // A negative index throws into the outer catch, so nothing is highlighted but
        // bPmTouchSelected is still set.
        if (nIdx < 0) {
          throw new Exception("No field selected.");
        }
        nIdxNavigation = nIdx;
        // Only the chosen box's panel keeps the selection color; all other panels return to this
        // control's BackColor.
        for (int n = 0; n < editFields.Length; n++) {
          if (n != nIdxNavigation) {
            editFields[n].Parent.BackColor = BackColor;
          }
        }
        editFields[nIdxNavigation].Parent.BackColor =
          NavigationController.BackColorEditSelected;
        bNavSelectActive = true;
        try {
          editFields[nIdxNavigation].Focus();
          editFields[nIdxNavigation].Select();
          this.Select();
        } finally {
          bNavSelectActive = false;
        }
      } catch { }
      bPmTouchSelected = true;
    }

    /// <summary>
    /// If the index is valid only that panel is cleared; otherwise every panel is reset.
    /// </summary>
    public override void NavDeSelect() {
      try {
        base.NavDeSelect();
        if (editFields != null) {
          if ((nIdxNavigation >= 0) && (nIdxNavigation < editFields.Length)) {
            editFields[nIdxNavigation].Parent.BackColor = BackColor;
          } else {
            for (int n = 0; n < editFields.Length; n++) {
              editFields[n].Parent.BackColor = BackColor;
            }
          }
          // editFields.Length marks that no box is selected; NavEnter rejects this index.
          nIdxNavigation = editFields.Length;
        }
      } catch { }
      bPmTouchSelected = false;
    }

    /// <summary>
    /// Toggles the selected box when its row is writable; with no valid selection it throws.
    /// </summary>
    public override void NavEnter() {
      if ((nIdxNavigation < 0) || (nIdxNavigation >= editFields.Length)) {
        throw new Exception("No field selected.");
      } else {
        // Read-only rows are ignored. Toggling Checked raises CheckStateChanged, so the change
        // goes through the same access and validation path as a click. An indeterminate box counts
        // as checked and becomes unchecked. CheckState is set, not Checked: Mono's Checked setter
        // does not raise CheckStateChanged.
        if (IsWritable(PmRowsOffset + nIdxNavigation)) {
          editFields[nIdxNavigation].CheckState = editFields[nIdxNavigation].Checked ? CheckState.Unchecked : CheckState.Checked;
        }
      }
    }

    /// <summary>
    /// Returns null for any index outside the active boxes.
    /// </summary>
    public override Control NavEditField(int nIdx) {
      if ((nIdx >= 0) && (editFields != null) && (nIdx < editFields.Length)) { 
        return editFields[nIdx];
      } else {
        return null;
      }
    }

    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
    }

    /// <summary>
    /// Box settings are applied on every paint, which is how the changes that InvalidateResize and
    /// Invalidate request reach the boxes.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      UpdatePmCheckBoxAppearence();
    }

    /// <summary>
    /// The panels follow this control's BackColor; a selected panel loses its highlight here too.
    /// </summary>
    protected override void OnParentBackColorChanged(EventArgs e) {
      base.OnParentBackColorChanged(e);
      for (int n = 0; n < editFields.Length; n++) {
        Panel panelEdit = (Panel)editFields[n].Parent;
        panelEdit.BackColor = this.BackColor;
      }
    }

    private void UpdatePmCheckBoxAppearence() {
      // Skipped while initialization is in progress, i.e. initializeDepth above zero.
      if (initializeDepth <= 0) {
        for (int n = 0; n < editFields.Length; n++) {
          // Each box is enabled only if its row is writable.
          editFields[n].Enabled = NavIsWritable(n);
          editFields[n].ThreeState = ThreeState;
          editFields[n].CheckAlign = CheckAlign;
          editFields[n].Appearance = Appearance;
          Panel panelEdit = (Panel)editFields[n].Parent;
          // Bounds are the panel size less the margins, e.g. a 100x30 panel with margins (2, 2, 2,
          // 2) gives a box at (2, 2) sized 96x26.
          editFields[n].Bounds = new Rectangle(
            DockPaddingEdit.Left, DockPaddingEdit.Top,
            panelEdit.Width - DockPaddingEdit.Left - DockPaddingEdit.Width,
            panelEdit.Height - DockPaddingEdit.Top - DockPaddingEdit.Height);
        }
      }
    }
  }
}
