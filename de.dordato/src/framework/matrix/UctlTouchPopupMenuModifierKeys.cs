/*
 * Provides a touch popup with a 2x2 FlexPanel grid of buttons that pass Shift, Control or both
 * modifiers on, plus one that sends an Enter key. The modifier buttons hand the matching Keys
 * flags to the IStoreCtrlKeys object the host assigns and do nothing while none is set. The Enter
 * button and key presses on the control go to the assigned NavigationController. Colour, border
 * and spacing behave as in UctlTouchPopupMenu: colours are stored and copied onto each FlexButton
 * that WinFormUtils.GetAllControls returns, while border and spacing live on flexPanelMain.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix {
///////////////////////////////////////////////////////////////////////////////
/// Summary description for UctlTouchPopupMenuModifierKeys.
///////////////////////////////////////////////////////////////////////////////
  [System.ComponentModel.ToolboxItem(false)]
  public class UctlTouchPopupMenuModifierKeys : System.Windows.Forms.UserControl {

    private de.dordato.winforms.FlexPanel flexPanelMain;
    private de.dordato.winforms.FlexButton flexButtonShiftCtrl;
    private de.dordato.winforms.FlexButton flexButtonCtrl;
    private de.dordato.winforms.FlexButton flexButtonShift;
    private de.dordato.winforms.FlexButton flexButtonTouchKeyboard;
    private System.ComponentModel.Container components = null;

    /////////////////////////////////////////////////////////////////////////
    // Member variables
    /////////////////////////////////////////////////////////////////////////
    private Color _SelectedBackColor = Color.DarkBlue;
    /// <summary>
    /// These defaults differ from the button colours set in InitializeComponent. Assigning
    /// SelectedForeColor = Gray as the first change leaves the buttons White, because the setter
    /// sees no change.
    /// </summary>
    private Color _SelectedForeColor = Color.Gray;
    /// <summary>
    /// Must be assigned before the Enter button is clicked or a key is pressed, because those paths
    /// call it without a null check.
    /// </summary>
    private NavigationController _NavigationController = null;
    /// <summary>
    /// Optional receiver for the modifier buttons; while it is null, those clicks have no effect.
    /// </summary>
    private IStoreCtrlKeys _StoreCtrlKeys = null;

    /////////////////////////////////////////////////////////////////////////
    // Constructor / Destructor
    /////////////////////////////////////////////////////////////////////////
    // ctor
    public UctlTouchPopupMenuModifierKeys() {
      // Required by WinForms-Designer
      InitializeComponent();
    }
    // dtor
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /////////////////////////////////////////////////////////////////////////
    // Component Designer generated code
    /////////////////////////////////////////////////////////////////////////
    #region Component Designer generated code
    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UctlTouchPopupMenuModifierKeys));
      this.flexPanelMain = new de.dordato.winforms.FlexPanel();
      this.flexButtonShift = new de.dordato.winforms.FlexButton();
      this.flexButtonCtrl = new de.dordato.winforms.FlexButton();
      this.flexButtonShiftCtrl = new de.dordato.winforms.FlexButton();
      this.flexButtonTouchKeyboard = new de.dordato.winforms.FlexButton();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
      this.flexPanelMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // flexPanelMain
      // 
      this.flexPanelMain.BorderWidth = 2;
      this.flexPanelMain.ColumnCount = 2;
      this.flexPanelMain.Controls.Add(this.flexButtonShift);
      this.flexPanelMain.Controls.Add(this.flexButtonCtrl);
      this.flexPanelMain.Controls.Add(this.flexButtonShiftCtrl);
      this.flexPanelMain.Controls.Add(this.flexButtonTouchKeyboard);
      this.flexPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flexPanelMain.HorizontalConstraints = "";
      this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
      this.flexPanelMain.Name = "flexPanelMain";
      this.flexPanelMain.RowCount = 2;
      this.flexPanelMain.Size = new System.Drawing.Size(160, 120);
      this.flexPanelMain.Spacing = 2;
      this.flexPanelMain.TabIndex = 0;
      this.flexPanelMain.VerticalConstraints = "";
      // 
      // flexButtonShift
      // 
      this.flexButtonShift.AutoRepeat = false;
      this.flexButtonShift.DisplayHotKey = true;
      this.flexButtonShift.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonShift.Image")));
      this.flexButtonShift.Location = new System.Drawing.Point(2, 2);
      this.flexButtonShift.Name = "flexButtonShift";
      this.flexButtonShift.NumberFont = null;
      this.flexButtonShift.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonShift.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonShift.Size = new System.Drawing.Size(77, 57);
      this.flexButtonShift.TabIndex = 3;
      this.flexButtonShift.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonShift.UseImageAreaForText = true;
      this.flexButtonShift.Click += new System.EventHandler(this.flexButtonShift_Click);
      // 
      // flexButtonCtrl
      // 
      this.flexButtonCtrl.AutoRepeat = false;
      this.flexButtonCtrl.DisplayHotKey = true;
      this.flexButtonCtrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.flexButtonCtrl.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonCtrl.Image")));
      this.flexButtonCtrl.Location = new System.Drawing.Point(81, 2);
      this.flexButtonCtrl.Name = "flexButtonCtrl";
      this.flexButtonCtrl.NumberFont = null;
      this.flexButtonCtrl.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonCtrl.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonCtrl.Size = new System.Drawing.Size(77, 57);
      this.flexButtonCtrl.TabIndex = 2;
      this.flexButtonCtrl.UseImageAreaForText = true;
      this.flexButtonCtrl.Click += new System.EventHandler(this.flexButtonCtrl_Click);
      // 
      // flexButtonShiftCtrl
      // 
      this.flexButtonShiftCtrl.AutoRepeat = false;
      this.flexButtonShiftCtrl.DisplayHotKey = true;
      this.flexButtonShiftCtrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.flexButtonShiftCtrl.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonShiftCtrl.Image")));
      this.flexButtonShiftCtrl.Location = new System.Drawing.Point(2, 61);
      this.flexButtonShiftCtrl.Name = "flexButtonShiftCtrl";
      this.flexButtonShiftCtrl.NumberFont = null;
      this.flexButtonShiftCtrl.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonShiftCtrl.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonShiftCtrl.Size = new System.Drawing.Size(77, 57);
      this.flexButtonShiftCtrl.TabIndex = 1;
      this.flexButtonShiftCtrl.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonShiftCtrl.UseImageAreaForText = true;
      this.flexButtonShiftCtrl.Click += new System.EventHandler(this.flexButtonShiftCtrl_Click);
      // 
      // flexButtonTouchKeyboard
      // 
      this.flexButtonTouchKeyboard.AutoRepeat = false;
      this.flexButtonTouchKeyboard.DisplayHotKey = true;
      this.flexButtonTouchKeyboard.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonTouchKeyboard.Image")));
      this.flexButtonTouchKeyboard.Location = new System.Drawing.Point(81, 61);
      this.flexButtonTouchKeyboard.Name = "flexButtonTouchKeyboard";
      this.flexButtonTouchKeyboard.NumberFont = null;
      this.flexButtonTouchKeyboard.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonTouchKeyboard.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonTouchKeyboard.Size = new System.Drawing.Size(77, 57);
      this.flexButtonTouchKeyboard.TabIndex = 0;
      this.flexButtonTouchKeyboard.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonTouchKeyboard.UseImageAreaForText = true;
      this.flexButtonTouchKeyboard.Click += new System.EventHandler(this.flexButtonTouchKeyboard_Click);
      // 
      // UctlTouchPopupMenuModifierKeys
      // 
      this.Controls.Add(this.flexPanelMain);
      this.Name = "UctlTouchPopupMenuModifierKeys";
      this.Size = new System.Drawing.Size(160, 120);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
      this.flexPanelMain.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
    /////////////////////////////////////////////////////////////////////////
    // Events
    /////////////////////////////////////////////////////////////////////////
    // For uctl use
    public event System.EventHandler NavigateUpRequested;
    /// <summary>
    /// Raises NavigateUpRequested only when there is a subscriber; being virtual, it can be
    /// overridden in a derived control.
    /// </summary>
    protected virtual void OnNavigateUpRequested (System.EventArgs e) {if (NavigateUpRequested != null) NavigateUpRequested (this, e);}

    /////////////////////////////////////////////////////////////////////////
    // Properties
    /////////////////////////////////////////////////////////////////////////
    #region Properties
    // Visual properties
    public Color SelectedBackColor {
      get {
        return this._SelectedBackColor;
      }
      set {
        // The copy onto the buttons happens only on an actual change, and it replaces the colour
        // each FlexButton received in InitializeComponent.
        if (this._SelectedBackColor != value) {
          this._SelectedBackColor = value;
          foreach (Control control in WinFormUtils.GetAllControls (this)) {
            if (control is FlexButton)
              ((FlexButton) control).SelectedBackColor = this._SelectedBackColor;
          }
        }
      }
    }
    public Color SelectedForeColor {
      get {
        return this._SelectedForeColor;
      }
      set {
        if (this._SelectedForeColor != value) {
          this._SelectedForeColor = value;
          foreach (Control control in WinFormUtils.GetAllControls (this)) {
            if (control is FlexButton)
              ((FlexButton) control).SelectedForeColor = this._SelectedForeColor;
          }
        }
      }
    }
    /// <summary>
    /// The attribute declares 0 as the designer default, while the panel starts at 2, so the
    /// designer serializes any non-zero border width.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int Borderwidth {
      get {
        return flexPanelMain.BorderWidth;
      }
      // Properties.Set
      set {
        // Writes to the panel only when the value differs, so an equal assignment leaves it
        // untouched.
        if (!(this.flexPanelMain.BorderWidth == value))
          this.flexPanelMain.BorderWidth = value;
      }
    }
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int Spacing {
      get {
        return this.flexPanelMain.Spacing;
      }
      // Properties.Set
      set {
        if (!(this.flexPanelMain.Spacing == value))
          this.flexPanelMain.Spacing = value;
      }
    }
    public NavigationController NavigationController {
      get {return this._NavigationController;}
      set {this._NavigationController = value;}
    }
    public IStoreCtrlKeys StoreCtrlKeys {
      get {return this._StoreCtrlKeys;}
      set {this._StoreCtrlKeys = value;}
    }
    #endregion
    #region Key down handling
    /// <summary>
    /// The key goes only to the controller, and base.OnKeyDown is not called, so KeyDown handlers
    /// on this control are not raised.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
      NavigationController.NavKeyDown(this, e.KeyData);
    }
    #endregion
    /////////////////////////////////////////////////////////////////////////
    // Event Handlers
    /////////////////////////////////////////////////////////////////////////
    // Visual event handlers
    #region OnClick event handler
    private void flexButtonShift_Click(object sender, System.EventArgs e) {
      // Passes Keys.Shift alone; what happens with it is up to the IStoreCtrlKeys implementation.
      if (this.StoreCtrlKeys != null) this.StoreCtrlKeys.StoreCtrlKeys(Keys.Shift);
    }
    private void flexButtonCtrl_Click(object sender, System.EventArgs e) {
      if (this.StoreCtrlKeys != null) this.StoreCtrlKeys.StoreCtrlKeys(Keys.Control);
    }
    private void flexButtonShiftCtrl_Click(object sender, System.EventArgs e) {
      // Combines both flags into one Keys value, so the receiver gets Shift and Control in a
      // single call.
      if (this.StoreCtrlKeys != null) this.StoreCtrlKeys.StoreCtrlKeys(Keys.Shift | Keys.Control);
    }
    private void flexButtonTouchKeyboard_Click(object sender, System.EventArgs e) {
      // Unlike the modifier buttons, this goes to the NavigationController as a Return key pressed
      // on this control.
      NavigationController.NavKeyDown(this, Keys.Return);
    }
    #endregion
  }
}
