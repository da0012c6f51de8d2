/*
 * A touch popup panel with eight image buttons in a 2-column by 4-row grid. Each tap leads to a
 * navigation, keyboard or parameter save/load action. Back, forward, the keyboard button and real
 * key presses go to the assigned NavigationController. Navigate-up is raised as an event for the
 * host, and Up/Down are replayed as key presses on MF.Services.MatrixTaskBar. Save and load act
 * only when the setup data view reports unsaved changes, and only after the user confirms a Yes/No
 * message box. The two color properties push selection colors down to the FlexButtons found among
 * this control's controls.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
    #region UctlTouchPopupMenuXXL

    /// <summary>
    /// UctlTouchPopupMenuXXL (GenericUserControl)
    /// </summary>
    [ToolboxItem(false)]
    public class UctlTouchPopupMenuXXL : System.Windows.Forms.UserControl
    {
        #region Designer

        /// <summary>
        /// These buttons are created by the designer and sit in flexPanelMain in pairs per row:
        /// load/save, down/up, back/forward, then navigate-up/keyboard. Each button is 77x57 with 2
        /// pixels of spacing. For example, the right column starts at x = 2 + 77 + 2 = 81, and 81 +
        /// 77 + 2 = 160 is the full width.
        /// </summary>
        private FlexPanel flexPanelMain;
        private FlexButton flexButtonNavigateUp;
        private FlexButton flexButtonNavigateForward;
        private FlexButton flexButtonNavigateBack;
        private FlexButton flexButtonTouchKeyboard;
        private FlexButton flexButtonSaveAll;
        private FlexButton flexButtonLoadAll;
        private FlexButton flexButtonUp;
        private FlexButton flexButtonDown;
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UctlTouchPopupMenuXXL));
            this.flexPanelMain = new de.dordato.winforms.FlexPanel();
            this.flexButtonLoadAll = new de.dordato.winforms.FlexButton();
            this.flexButtonSaveAll = new de.dordato.winforms.FlexButton();
            this.flexButtonDown = new de.dordato.winforms.FlexButton();
            this.flexButtonUp = new de.dordato.winforms.FlexButton();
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
            this.flexPanelMain.Controls.Add(this.flexButtonLoadAll);
            this.flexPanelMain.Controls.Add(this.flexButtonSaveAll);
            this.flexPanelMain.Controls.Add(this.flexButtonDown);
            this.flexPanelMain.Controls.Add(this.flexButtonUp);
            this.flexPanelMain.Controls.Add(this.flexButtonNavigateBack);
            this.flexPanelMain.Controls.Add(this.flexButtonNavigateForward);
            this.flexPanelMain.Controls.Add(this.flexButtonNavigateUp);
            this.flexPanelMain.Controls.Add(this.flexButtonTouchKeyboard);
            this.flexPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flexPanelMain.HorizontalConstraints = "";
            this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
            this.flexPanelMain.Name = "flexPanelMain";
            this.flexPanelMain.RowCount = 4;
            this.flexPanelMain.Size = new System.Drawing.Size(160, 240);
            this.flexPanelMain.Spacing = 2;
            this.flexPanelMain.TabIndex = 0;
            this.flexPanelMain.VerticalConstraints = "";
            // 
            // flexButtonLoadAll
            // 
            this.flexButtonLoadAll.AutoRepeat = false;
            this.flexButtonLoadAll.DisplayHotKey = true;
            this.flexButtonLoadAll.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonLoadAll.Image")));
            this.flexButtonLoadAll.Location = new System.Drawing.Point(2, 2);
            this.flexButtonLoadAll.Name = "flexButtonLoadAll";
            this.flexButtonLoadAll.NumberFont = null;
            this.flexButtonLoadAll.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
            this.flexButtonLoadAll.SelectedForeColor = System.Drawing.Color.White;
            this.flexButtonLoadAll.Size = new System.Drawing.Size(77, 57);
            this.flexButtonLoadAll.TabIndex = 7;
            this.flexButtonLoadAll.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.flexButtonLoadAll.UseImageAreaForText = true;
            this.flexButtonLoadAll.Click += new System.EventHandler(this.flexButtonLoadAll_Click);
            // 
            // flexButtonSaveAll
            // 
            this.flexButtonSaveAll.AutoRepeat = false;
            this.flexButtonSaveAll.DisplayHotKey = true;
            this.flexButtonSaveAll.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonSaveAll.Image")));
            this.flexButtonSaveAll.Location = new System.Drawing.Point(81, 2);
            this.flexButtonSaveAll.Name = "flexButtonSaveAll";
            this.flexButtonSaveAll.NumberFont = null;
            this.flexButtonSaveAll.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
            this.flexButtonSaveAll.SelectedForeColor = System.Drawing.Color.White;
            this.flexButtonSaveAll.Size = new System.Drawing.Size(77, 57);
            this.flexButtonSaveAll.TabIndex = 6;
            this.flexButtonSaveAll.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.flexButtonSaveAll.UseImageAreaForText = true;
            this.flexButtonSaveAll.Click += new System.EventHandler(this.flexButtonSaveAll_Click);
            // 
            // flexButtonDown
            // 
            this.flexButtonDown.AutoRepeat = false;
            this.flexButtonDown.DisplayHotKey = true;
            this.flexButtonDown.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonDown.Image")));
            this.flexButtonDown.Location = new System.Drawing.Point(2, 61);
            this.flexButtonDown.Name = "flexButtonDown";
            this.flexButtonDown.NumberFont = null;
            this.flexButtonDown.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
            this.flexButtonDown.SelectedForeColor = System.Drawing.Color.White;
            this.flexButtonDown.Size = new System.Drawing.Size(77, 57);
            this.flexButtonDown.TabIndex = 5;
            this.flexButtonDown.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.flexButtonDown.UseImageAreaForText = true;
            this.flexButtonDown.Click += new System.EventHandler(this.flexButtonDown_Click);
            // 
            // flexButtonUp
            // 
            this.flexButtonUp.AutoRepeat = false;
            this.flexButtonUp.DisplayHotKey = true;
            this.flexButtonUp.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonUp.Image")));
            this.flexButtonUp.Location = new System.Drawing.Point(81, 61);
            this.flexButtonUp.Name = "flexButtonUp";
            this.flexButtonUp.NumberFont = null;
            this.flexButtonUp.SelectedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(63)))), ((int)(((byte)(151)))));
            this.flexButtonUp.SelectedForeColor = System.Drawing.Color.White;
            this.flexButtonUp.Size = new System.Drawing.Size(77, 57);
            this.flexButtonUp.TabIndex = 4;
            this.flexButtonUp.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.flexButtonUp.UseImageAreaForText = true;
            this.flexButtonUp.Click += new System.EventHandler(this.flexButtonUp_Click);
            // 
            // flexButtonNavigateBack
            // 
            this.flexButtonNavigateBack.AutoRepeat = false;
            this.flexButtonNavigateBack.DisplayHotKey = true;
            this.flexButtonNavigateBack.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonNavigateBack.Image")));
            this.flexButtonNavigateBack.Location = new System.Drawing.Point(2, 120);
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
            this.flexButtonNavigateForward.Location = new System.Drawing.Point(81, 120);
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
            this.flexButtonNavigateUp.Location = new System.Drawing.Point(2, 179);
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
            this.flexButtonTouchKeyboard.Location = new System.Drawing.Point(81, 179);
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
            // UctlTouchPopupMenuXXL
            // 
            this.Controls.Add(this.flexPanelMain);
            this.Name = "UctlTouchPopupMenuXXL";
            this.Size = new System.Drawing.Size(160, 240);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
            this.flexPanelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Properties
    
        /// <summary>
        /// These defaults are not pushed to the buttons at construction, so the buttons keep the
        /// colors set in InitializeComponent. Setting SelectedBackColor to DarkBlue on a fresh
        /// control matches the field and changes nothing.
        /// </summary>
        private Color _SelectedBackColor = Color.DarkBlue;
        private Color _SelectedForeColor = Color.Gray;

        /// <summary>
        /// SelectedBackColor
        /// </summary>
        public Color SelectedBackColor
        {
            get
            {
                return _SelectedBackColor;
            }
            set
            {
                // The equality check skips the walk over all controls when the color is unchanged.
                if (_SelectedBackColor != value)
                {
                    _SelectedBackColor = value;

                    // This goes through every control returned by WinFormUtils.GetAllControls for
                    // this control. Only FlexButtons get the new color, and other control types
                    // are ignored.
                    foreach (Control control in WinFormUtils.GetAllControls(this))
                    {
                        if (control is FlexButton)
                        {
                            ((FlexButton)control).SelectedBackColor = _SelectedBackColor;
                        }
                    }

                    // Invalidate repaints this control after its buttons have received the new
                    // back color.
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// SelectedForeColor
        /// </summary>

        public Color SelectedForeColor
        {
            get
            {
                return _SelectedForeColor;
            }
            set
            {
                if (_SelectedForeColor != value)
                {
                    _SelectedForeColor = value;

                    // This works the same way as the back-color setter: each FlexButton returned
                    // by WinFormUtils.GetAllControls receives the new fore color.
                    foreach (Control control in WinFormUtils.GetAllControls(this))
                    {
                        if (control is FlexButton)
                        {
                            ((FlexButton)control).SelectedForeColor = _SelectedForeColor;
                        }
                    }
                }
            }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// NavigateUpRequested
        /// </summary>
        public event EventHandler NavigateUpRequested;

        /// <summary>
        /// OnNavigateUpRequested
        /// </summary>
        /// <param name="e"> EventArgs</param>
        protected virtual void OnNavigateUpRequested(EventArgs e)
        {
            // If nobody has subscribed, nothing happens, so the navigate-up button has no effect
            // until the host attaches a handler.
            if (NavigateUpRequested != null)
            {
                NavigateUpRequested(this, e);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// UctlTouchPopupMenuXXL
        /// </summary>
        public UctlTouchPopupMenuXXL()
        {
            //
            // Erforderlich für die Unterstützung des Windows Forms-Designers
            //
            InitializeComponent();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose; base.Dispose runs in
            // both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region NavigationController

        /// <summary>
        /// NavigationController
        /// </summary>
        public NavigationController NavigationController
        {
            get
            {
                return _NavigationController;
            }
            set
            {
                _NavigationController = value;
            }
        }
        /// <summary>
        /// This is null until the host assigns it. OnKeyDown and the back, forward and keyboard
        /// handlers dereference it without a check, so it must be set before the control gets key
        /// input or those buttons are tapped.
        /// </summary>
        private NavigationController _NavigationController = null;

        #endregion

        #region Borderwidth

        /// <summary>
        /// Borderwidth
        /// </summary>
        [DefaultValue(0)]
        public int Borderwidth
        {
            // The value lives on flexPanelMain, and this control keeps no copy of its own.
            get
            {
                return this.flexPanelMain.BorderWidth;
            }
            set
            {
                if (this.flexPanelMain.BorderWidth != value)
                {
                    this.flexPanelMain.BorderWidth = value;
                }
            }
        }

        #endregion

        #region Spacing

        /// <summary>
        /// Spacing
        /// </summary>
        [DefaultValue(0)]
        public int Spacing
        {
            // Spacing is passed straight through to flexPanelMain, like Borderwidth.
            get
            {
                return this.flexPanelMain.Spacing;
            }
            set
            {
                if (this.flexPanelMain.Spacing != value)
                {
                    this.flexPanelMain.Spacing = value;
                }
            }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// OnKeyDown
        /// </summary>
        /// <param name="e"> KeyEventArgs</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The full KeyData, including modifier flags, goes to the controller. Because
            // base.OnKeyDown is not called, KeyDown subscribers on this control are not raised.
            this.NavigationController.NavKeyDown(this, e.KeyData);
        }

        /// <summary>
        /// flexButtonNavigateBack_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flexButtonNavigateBack_Click(object sender, System.EventArgs e)
        {
            this.NavigationController.NavigateBack();
        }

        /// <summary>
        /// flexButtonNavigateForward_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flexButtonNavigateForward_Click(object sender, System.EventArgs e)
        {
            this.NavigationController.NavigateForward();
        }

        /// <summary>
        /// flexButtonNavigateUp_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flexButtonNavigateUp_Click(object sender, System.EventArgs e)
        {
            // Navigate-up is handed to the host as an event rather than to the
            // NavigationController.
            this.OnNavigateUpRequested(EventArgs.Empty);
        }

        /// <summary>
        /// flexButtonTouchKeyboard_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flexButtonTouchKeyboard_Click(object sender, System.EventArgs e)
        {
            // The keyboard button simulates an Enter key press through the controller, with this
            // control as the sender.
            this.NavigationController.NavKeyDown(this, Keys.Enter);
        }

        private void flexButtonSaveAll_Click(object sender, EventArgs e)
        {
            // When nothing is dirty, no dialog appears and the tap does nothing.
            if (MF.Services.PmDataViewForSetup.IsAnyDirty())
            {
                FormMessageBoxWithTimeout formMessageBoxWithTimeout = new FormMessageBoxWithTimeout();
                formMessageBoxWithTimeout.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Alle geänderten Werte speichern und aktivieren?");
                formMessageBoxWithTimeout.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Meldung");
                formMessageBoxWithTimeout.MessageBoxButtons = MessageBoxButtons.YesNo;
                formMessageBoxWithTimeout.MessageBoxIcon = MessageBoxIcon.Question;

                // Only a Yes result goes on to save; any other result leaves all data unchanged.
                System.Windows.Forms.DialogResult dr = formMessageBoxWithTimeout.ShowDialogUsingTaskBar(this);

                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    // The wait cursor is set on the main form around the synchronous save and
                    // reload.
                    MF.Services.FormMain.Cursor = Cursors.WaitCursor;
                    
                    // The setup view is saved first, and only then is the operation view reloaded,
                    // so the reload comes after the save.
                    MF.Services.PmDataViewForSetup.SaveAll();
                    MF.Services.PmDataViewForOperation.LoadAll();

                    MF.Services.FormMain.Cursor = Cursors.Default;
                }
            }
        }

        private void flexButtonLoadAll_Click(object sender, EventArgs e)
        {
            if (MF.Services.PmDataViewForSetup.IsAnyDirty())
            {
                FormMessageBoxWithTimeout formMessageBoxWithTimeout = new FormMessageBoxWithTimeout();
                // This is the same confirmation flow as save, but a Yes here discards the pending
                // changes.
                formMessageBoxWithTimeout.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Alle geänderten Werte verwerfen und gespeicherte Werte laden?");
                formMessageBoxWithTimeout.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Meldung");
                formMessageBoxWithTimeout.MessageBoxButtons = MessageBoxButtons.YesNo;
                formMessageBoxWithTimeout.MessageBoxIcon = MessageBoxIcon.Question;

                DialogResult dr = formMessageBoxWithTimeout.ShowDialogUsingTaskBar(this);

                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    MF.Services.FormMain.Cursor = Cursors.WaitCursor;

                    // Only the setup view reloads its stored values, and the operation view is
                    // left as it is.
                    MF.Services.PmDataViewForSetup.LoadAll();

                    MF.Services.FormMain.Cursor = Cursors.Default;
                }
            }
        }

        private void flexButtonUp_Click(object sender, EventArgs e)
        {
            // Up and Down are replayed as Keys.Up and Keys.Down on the matrix task bar, not sent
            // through the NavigationController.
            MF.Services.MatrixTaskBar.PerformKeyDown(new KeyEventArgs(Keys.Up));
        }

        private void flexButtonDown_Click(object sender, EventArgs e)
        {
            // This mirrors the Up handler and sends Keys.Down to the task bar.
            MF.Services.MatrixTaskBar.PerformKeyDown(new KeyEventArgs(Keys.Down));
        }

        #endregion EventHandler
    }

    #endregion
}
