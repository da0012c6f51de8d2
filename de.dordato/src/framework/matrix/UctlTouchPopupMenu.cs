/*
 * Provides a touch popup with four buttons in a 2x2 FlexPanel grid, for navigating back, forward
 * and up and for sending an Enter key. Back, forward and Enter go straight to the
 * NavigationController that the host assigns. Up only raises NavigateUpRequested and leaves the
 * reaction to subscribers. Key presses on the control itself are also handed to that controller.
 * SelectedBackColor and SelectedForeColor store a colour and copy it onto every FlexButton that
 * WinFormUtils.GetAllControls returns for this control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix {
///////////////////////////////////////////////////////////////////////////////
/// Summary description for UctlTouchPopupMenu.
///////////////////////////////////////////////////////////////////////////////
  [System.ComponentModel.ToolboxItem(false)]
  public class UctlTouchPopupMenu : System.Windows.Forms.UserControl {

    private de.dordato.winforms.FlexPanel flexPanelMain;
    private de.dordato.winforms.FlexButton flexButtonNavigateUp;
    private de.dordato.winforms.FlexButton flexButtonNavigateForward;
    private de.dordato.winforms.FlexButton flexButtonNavigateBack;
    private de.dordato.winforms.FlexButton flexButtonTouchKeyboard;
    private System.ComponentModel.Container components = null;

    /////////////////////////////////////////////////////////////////////////
    // Member variables
    /////////////////////////////////////////////////////////////////////////
    private Color _SelectedBackColor = Color.DarkBlue;
    /// <summary>
    /// These defaults differ from the colours InitializeComponent gives the buttons. The buttons
    /// keep those colours until a setter runs with a different value: setting SelectedForeColor to
    /// Gray first does nothing, and the buttons stay White.
    /// </summary>
    private Color _SelectedForeColor = Color.Gray;
    /// <summary>
    /// Must be assigned before any button click or key press, because the handlers call it without
    /// a null check.
    /// </summary>
    private NavigationController _NavigationController = null;

    /////////////////////////////////////////////////////////////////////////
    // Constructor / Destructor
    /////////////////////////////////////////////////////////////////////////
    // ctor
    public UctlTouchPopupMenu() {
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
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UctlTouchPopupMenu));
      this.flexPanelMain = new de.dordato.winforms.FlexPanel();
      this.flexButtonNavigateBack = new de.dordato.winforms.FlexButton();
      this.flexButtonNavigateForward = new de.dordato.winforms.FlexButton();
      this.flexButtonNavigateUp = new de.dordato.winforms.FlexButton();
      this.flexButtonTouchKeyboard = new de.dordato.winforms.FlexButton();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
      this.flexPanelMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // flexPanelMain
      // 
      this.flexPanelMain.BorderWidth = 2;
      this.flexPanelMain.ColumnCount = 2;
      this.flexPanelMain.Controls.Add(this.flexButtonNavigateBack);
      this.flexPanelMain.Controls.Add(this.flexButtonNavigateForward);
      this.flexPanelMain.Controls.Add(this.flexButtonNavigateUp);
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
      // flexButtonNavigateBack
      // 
      this.flexButtonNavigateBack.AutoRepeat = false;
      this.flexButtonNavigateBack.DisplayHotKey = true;
      this.flexButtonNavigateBack.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonNavigateBack.Image")));
      this.flexButtonNavigateBack.Location = new System.Drawing.Point(2, 2);
      this.flexButtonNavigateBack.Name = "flexButtonNavigateBack";
      this.flexButtonNavigateBack.NumberFont = null;
      this.flexButtonNavigateBack.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonNavigateBack.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonNavigateBack.Size = new System.Drawing.Size(77, 57);
      this.flexButtonNavigateBack.TabIndex = 3;
      this.flexButtonNavigateBack.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonNavigateBack.UseImageAreaForText = true;
      this.flexButtonNavigateBack.Click += new System.EventHandler(this.flexButtonNavigateBack_Click);
      // 
      // flexButtonNavigateForward
      // 
      this.flexButtonNavigateForward.AutoRepeat = false;
      this.flexButtonNavigateForward.DisplayHotKey = true;
      this.flexButtonNavigateForward.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonNavigateForward.Image")));
      this.flexButtonNavigateForward.Location = new System.Drawing.Point(81, 2);
      this.flexButtonNavigateForward.Name = "flexButtonNavigateForward";
      this.flexButtonNavigateForward.NumberFont = null;
      this.flexButtonNavigateForward.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonNavigateForward.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonNavigateForward.Size = new System.Drawing.Size(77, 57);
      this.flexButtonNavigateForward.TabIndex = 2;
      this.flexButtonNavigateForward.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonNavigateForward.UseImageAreaForText = true;
      this.flexButtonNavigateForward.Click += new System.EventHandler(this.flexButtonNavigateForward_Click);
      // 
      // flexButtonNavigateUp
      // 
      this.flexButtonNavigateUp.AutoRepeat = false;
      this.flexButtonNavigateUp.DisplayHotKey = true;
      this.flexButtonNavigateUp.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonNavigateUp.Image")));
      this.flexButtonNavigateUp.Location = new System.Drawing.Point(2, 61);
      this.flexButtonNavigateUp.Name = "flexButtonNavigateUp";
      this.flexButtonNavigateUp.NumberFont = null;
      this.flexButtonNavigateUp.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
      this.flexButtonNavigateUp.SelectedForeColor = System.Drawing.Color.White;
      this.flexButtonNavigateUp.Size = new System.Drawing.Size(77, 57);
      this.flexButtonNavigateUp.TabIndex = 1;
      this.flexButtonNavigateUp.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      this.flexButtonNavigateUp.UseImageAreaForText = true;
      this.flexButtonNavigateUp.Click += new System.EventHandler(this.flexButtonNavigateUp_Click);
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
      // UctlTouchPopupMenu
      // 
      this.Controls.Add(this.flexPanelMain);
      this.Name = "UctlTouchPopupMenu";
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
    /// overridden to change what Up does.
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
        // The loop runs only on an actual change, and then each FlexButton returned gets the new
        // colour in place of the one set in InitializeComponent.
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
    /// The attribute marks 0 as the designer default, while InitializeComponent sets the panel to
    /// 2, so the designer serializes the property whenever it is not 0.
    /// </summary>
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int Borderwidth {
      get {
        // There is no backing field: the value lives on flexPanelMain, so the getter reflects the
        // panel directly.
        return flexPanelMain.BorderWidth;
      }
      // Properties.Set
      set {
        if (!(this.flexPanelMain.BorderWidth == value))
          this.flexPanelMain.BorderWidth = value;
      }
    }
    /// <summary>
    /// Like Borderwidth, this forwards to flexPanelMain, whose spacing InitializeComponent sets to
    /// 2.
    /// </summary>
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
    #endregion
    #region Key down handling
    /// <summary>
    /// The key goes only to the controller, and base.OnKeyDown is not called, so KeyDown handlers
    /// attached to this control are not raised.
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
    private void flexButtonNavigateBack_Click(object sender, System.EventArgs e) {
      this.NavigationController.NavigateBack();
    }
    private void flexButtonNavigateForward_Click(object sender, System.EventArgs e) {
      this.NavigationController.NavigateForward();
    }
    private void flexButtonNavigateUp_Click(object sender, System.EventArgs e) {
      // Up is not delegated to the controller; the host decides what happens through
      // NavigateUpRequested.
      this.OnNavigateUpRequested(System.EventArgs.Empty);
    }
    private void flexButtonTouchKeyboard_Click(object sender, System.EventArgs e) {
      // Sends Return to the controller as though the Enter key had been pressed on this control.
      NavigationController.NavKeyDown(this, Keys.Return);
    }
    #endregion
  }
}
