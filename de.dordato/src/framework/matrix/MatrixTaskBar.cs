using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using de.dordato.util;
using de.dordato.pm.core;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Kept out of the designer toolbox; IStoreCtrlKeys is met by StoreCtrlKeys, through which
    /// touch buttons can latch Shift and Ctrl without a physical key.
    /// </summary>
    [ToolboxItem(false)]
    public class MatrixTaskBar : UserControl, IStoreCtrlKeys, de.dordato.interfaces.NonTranslatable
    {
        /// <summary>
        /// One FlexButton per top-level node, in the same order as Nodes at the last
        /// InitVisualControls run; null until the first run, then replaced on every rebuild after
        /// the old buttons are disposed.
        /// </summary>
        private FlexButton[] taskButtons;
        /// <summary>
        /// Holds only the task buttons that pass the visibility rules in InitVisualControls;
        /// OnResize switches it between one row and one column according to AlignVertically.
        /// </summary>
        private FlexPanel panelTaskButtons;
        /// <summary>
        /// Owns RootNode, whose children become the task buttons, GlobalFKeyRootNode for the global
        /// function keys, the current node, and back/forward navigation.
        /// </summary>
        private NavigationController navigationController;
        /// <summary>
        /// Coalesces rebuild requests: every Trigger restarts a 50 ms delay set in
        /// InitializeComponent, and the Elapsed handler then runs InitVisualControls once.
        /// </summary>
        private DelayedCallback delayedCallbackSetProperty;
        private ImageList imageListPopup;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drop-down MatrixMenu per task-button FullNavId; ShowMenu replaces an entry unless that
        /// menu is still visible.
        /// </summary>
        private Hashtable htMenusByFullNavId = new Hashtable();
        /// <summary>
        /// Same index as taskButtons; true for PopupMenu and PopupTaskBar buttons, false for all
        /// others.
        /// </summary>
        private bool[] bButtonIsPopupMenu;
        /// <summary>
        /// Popup menus are added to ParentForm's Controls, not to this control, so position and
        /// colors are pushed to them through this table.
        /// </summary>
        private Hashtable htPopupMenusByFullNavId = new Hashtable();
        /// <summary>
        /// FullNavId to the FlexButton built for that node in the last rebuild; filled for every
        /// button with a node, not only popup buttons, and read by Open/ClosePopupMenu and
        /// SetPopupMenuPositions.
        /// </summary>
        private Hashtable htPopupMenuButtonsByFullNavId = new Hashtable();
        /// <summary>
        /// Boxed bool open flag per popup-menu FullNavId; Open/ClosePopupMenu and executeMenuItem
        /// add a false entry for an unknown id before reading it, so readers can cast without a
        /// null check.
        /// </summary>
        private Hashtable htPopupMenuActivatedByFullNavId = new Hashtable();
        /// <summary>
        /// Popup task bar per FullNavId; an entry is disposed but left in place when the bar is
        /// closed, so readers check the matching activated flag first.
        /// </summary>
        private Hashtable htPopupTaskBarsByFullNavId = new Hashtable();
        private Hashtable htPopupTaskBarButtonsByFullNavId = new Hashtable();
        /// <summary>
        /// Boxed bool open flag per popup task bar; ShowPopupTaskBar and PerformKeyDown/Up cast it
        /// directly, so an entry must exist before those run.
        /// </summary>
        private Hashtable htPopupTaskBarActivatedByFullNavId = new Hashtable();
        private Color _SelectedBackColor;
        private Color _SelectedForeColor;
        /// <summary>
        /// Resource folder taken in PreInit; handed to every drop-down and popup menu when it is
        /// shown.
        /// </summary>
        private string fullPathResourceDirectory;
        /// <summary>
        /// Root node's AutoStart property, read in Init; executeMenuItem compares it with the
        /// current node for "ExpandFullPath" buttons.
        /// </summary>
        private string autoStart = "";
        private bool _AlignVertically = false;
        private bool _HideCaptions = false;
        private string _TranslateServiceName = "";
        private bool bInSelectOperation = false;
        private Button button1;
        private Button button2;
        private Button button3;
        /// <summary>
        /// Button whose executeMenuItem call is running; taskButton_Click ignores a second click
        /// from that same button until the call ends.
        /// </summary>
        private FlexButton sendingButton = null;
        /// <summary>
        /// Shift and Control bits now in effect, either latched by StoreCtrlKeys or tracked from
        /// key events in processCtrlKeyChange; ignored wherever DisableModifierKeys is true.
        /// </summary>
        private Keys currentCtrlKeys = Keys.None;
        private int _MenuXOffset = 8;
        private bool _UseBrowserNavigationKeys = true;
        /// <summary>
        /// Node picked last from a drop-down, popup menu or popup task bar; PopupPreviousMenuItem
        /// reopens the menu of its parent, and InitVisualControls clears it on each rebuild.
        /// </summary>
        private NavNode previousMenuItem = null;
        /// <summary>
        /// Read in order by PreInit; root attributes of a later file overwrite those of an earlier
        /// one.
        /// </summary>
        private ArrayList alMenuXmlFiles = new ArrayList();
        /// <summary>
        /// True while InitVisualControls closes popups, so ShowPopupMenu leaves the navigatable
        /// container's bounds alone during a rebuild.
        /// </summary>
        private bool InhibitResizeContent = false;
        /// <summary>
        /// Nesting depth of InitVisualControls; only the outermost call rebuilds, nested calls just
        /// schedule a later rebuild.
        /// </summary>
        private int InitVisualControlsCallsCount = 0;
        private bool _InvertSelectedTaskButton = false;
        /// <summary>
        /// Starts null, so the first user-change check with a non-null user counts as a change.
        /// </summary>
        private string PrevUser = null;
        /// <summary>
        /// Set on each real user change and cleared by the next InitVisualControls, which then
        /// reloads the saved popup menu state once.
        /// </summary>
        private bool ReLoadPopupMenuState = false;
        /// <summary>
        /// Overrides keyed "fullId/propertyName"; GetProperty checks them before node properties,
        /// and OnBeforeNavigatableActivated drops them all before each navigation.
        /// </summary>
        private Hashtable htPageSpecificProperties = new Hashtable();
        private bool _DisableModifierKeys = false;
        /// <summary>
        /// When non-null, it replaces the current node's FKeys list for the dynamic buttons and
        /// puts all non-dynamic buttons into modal (disabled) state.
        /// </summary>
        private string _DialogNormalFKeys = null;
        private bool _Enabled = true;
        private bool _DisplayHotKeys = true;
        private bool _TaskButtonWordWrap = false;
        private Font _MenuTextFont = null;
        private Font _MenuHotKeyFont = null;
        private Font _TaskButtonHotKeyFont = null;
        /// <summary>
        /// Size used for new task buttons and drop-down menu items; the setter pushes a new value
        /// to existing drop-downs at once.
        /// </summary>
        private Size _MenuItemSize = new Size(240, 60);
        /// <summary>
        /// Re-entrancy guard for OnSelected; the button Pressed, Released and Click handlers do
        /// nothing while it is set.
        /// </summary>
        private bool bInOnSelected = false;

	    public MatrixTaskBar()
	    {
		    // This call is required by the Windows.Forms Designer.
		    InitializeComponent();
		    // Pushes the initial colors through the same path as a later color change; no popups
		    // exist yet, so only FlexButtons already among the children and the base handlers are
		    // affected.
		    OnBackColorChanged(new EventArgs());
		    OnForeColorChanged(new EventArgs());
	    }

	    /// <summary>
	    /// Clean up any resources being used.
	    /// </summary>
	    protected override void Dispose(bool disposing)
	    {
		    // Timer is stopped first so no delayed rebuild can create buttons while they are being
		    // torn down; the user-change handler is removed because the user manager outlives this
		    // control.
		    if (disposing)
		    {
			    // additional requests to be clean
			    delayedCallbackSetProperty.Enabled = false;
                MF.Services.UserManager.CurrentUserChanged -= Services_CurrentUserChanged;

                // Unhooks and disposes the task buttons before the panel is cleared so they
                // release their NavNode tags and images.
                PrepareFlexButtonsForDispose();

			    // Popup menus sit on ParentForm, not on this control, so base.Dispose would not
			    // reach them.
			    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
				    popupMenu.Dispose();

			    panelTaskButtons.ControlsClear ();
			    htPopupMenusByFullNavId.Clear();
			    htPopupMenuActivatedByFullNavId.Clear();
			    htPopupMenuButtonsByFullNavId.Clear();

			    if (components != null)
			    {
				    components.Dispose();
			    }
		    }

		    base.Dispose(disposing);
	    }

	#region Component Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixTaskBar));
			this.imageListPopup = new System.Windows.Forms.ImageList(this.components);
			this.panelTaskButtons = new de.dordato.winforms.FlexPanel();
			this.button3 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.navigationController = new de.dordato.winforms.NavigationController(this.components);
			this.delayedCallbackSetProperty = new de.dordato.winforms.DelayedCallback(this.components);
			((System.ComponentModel.ISupportInitialize)(this.panelTaskButtons)).BeginInit();
			this.panelTaskButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageListPopup
			// 
			this.imageListPopup.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListPopup.ImageStream")));
			this.imageListPopup.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListPopup.Images.SetKeyName(0, "");
			this.imageListPopup.Images.SetKeyName(1, "");
			this.imageListPopup.Images.SetKeyName(2, "");
			this.imageListPopup.Images.SetKeyName(3, "");
			// 
			// panelTaskButtons
			// 
			this.panelTaskButtons.BorderWidth = 2;
			this.panelTaskButtons.ColumnCount = 4;
			this.panelTaskButtons.Controls.Add(this.button3);
			this.panelTaskButtons.Controls.Add(this.button2);
			this.panelTaskButtons.Controls.Add(this.button1);
			this.panelTaskButtons.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelTaskButtons.HideColumns = 0;
			this.panelTaskButtons.HideRows = 0;
			this.panelTaskButtons.HorizontalConstraints = "";
			this.panelTaskButtons.Location = new System.Drawing.Point(0, 0);
			this.panelTaskButtons.Name = "panelTaskButtons";
			this.panelTaskButtons.RowCount = 1;
			this.panelTaskButtons.Size = new System.Drawing.Size(704, 64);
			this.panelTaskButtons.Spacing = 2;
			this.panelTaskButtons.TabIndex = 0;
			this.panelTaskButtons.VerticalConstraints = "";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(2, 2);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(173, 60);
			this.button3.TabIndex = 3;
			this.button3.Text = "Task 1";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(177, 2);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(174, 60);
			this.button2.TabIndex = 2;
			this.button2.Text = "Task 2";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(353, 2);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(173, 60);
			this.button1.TabIndex = 1;
			this.button1.Text = "Task 3";
			// 
			// navigationController
			// 
			this.navigationController.CascadedNavigationController = null;
			this.navigationController.ControlNavigationTarget = false;
			this.navigationController.NavigatableContainer = null;
			this.navigationController.NavigationEnabled = true;
			this.navigationController.TouchInput = null;
			this.navigationController.UseTouchInput = false;
			this.navigationController.BeforeSelectNode += new de.dordato.winforms.NavNodeEventHandler(this.navigationController_BeforeSelectNode);
			this.navigationController.AfterSelectNode += new de.dordato.winforms.NavNodeEventHandler(this.navigationController_AfterSelectNode);
			// 
			// delayedCallback
			// 
			this.delayedCallbackSetProperty.Delay = 50;
			this.delayedCallbackSetProperty.Elapsed += new System.EventHandler(this.delayedCallbackSetProperty_Elapsed);
			// 
			// MatrixTaskBar
			// 
			this.Controls.Add(this.panelTaskButtons);
			this.Name = "MatrixTaskBar";
			this.Size = new System.Drawing.Size(816, 64);
			((System.ComponentModel.ISupportInitialize)(this.panelTaskButtons)).EndInit();
			this.panelTaskButtons.ResumeLayout(false);
			this.ResumeLayout(false);

	}
	#endregion

        /// <summary>
        /// Getter and setter pass through to the NavigationController; the setter also subscribes
        /// to the new container's ControlAdded so tab pages added later get the body colors and
        /// font.
        /// </summary>
        public Control NavigatableContainer
        {
            get
            {
                return navigationController.NavigatableContainer;
            }
            set
            {
                navigationController.NavigatableContainer = value;
                navigationController.NavigatableContainer.ControlAdded += NavigatableContainer_ControlAdded;
            }
        }

        // used by the winforms designer
        [Browsable(false)]
        public NavigationController NavigationController
        {
            get
            {
                return navigationController;
            }
        }

        /// <summary>
        /// Passed straight through to the NavigationController.
        /// </summary>
        [Description("Set true if the controls on the selected page should be connected and controlled by this component")]
        public bool ControlNavigationTarget
        {
            get
            {
                return navigationController.ControlNavigationTarget;
            }
            set
            {
                navigationController.ControlNavigationTarget = value;
            }
        }

        /// <summary>
        /// A change re-runs OnResize, which rebuilds the panel as one column or one row and
        /// recomputes the button width constraints.
        /// </summary>
        public bool AlignVertically
        {
            get
            {
                return _AlignVertically;
            }
            set
            {
                if (_AlignVertically != value)
                {
                    _AlignVertically = value;
                    OnResize(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Applied in the next rebuild, where every button is disabled and its caption and image
        /// are left unset.
        /// </summary>
        public bool HideCaptions
        {
            get
            {
                return _HideCaptions;
            }
            set
            {
                if (_HideCaptions != value)
                {
                    _HideCaptions = value;
                    delayedCallbackSetProperty.Trigger();
                }
            }
        }

	    /// <summary>
	    /// Existing drop-downs, popup menus and popup task bars get the new name at once; ones
	    /// created later copy it when they are built.
	    /// </summary>
	    public string TranslateServiceName
	    {
		    get
		    {
			    return _TranslateServiceName;
		    }
		    set
		    {
			    if (!_TranslateServiceName.Equals(value))
			    {
				    _TranslateServiceName = value;

				    foreach (MatrixMenu matrixMenu in htMenusByFullNavId.Values)
				    {
					    matrixMenu.TranslateServiceName = _TranslateServiceName;
				    }

				    foreach (MatrixTouchPopupMenu matrixPopupMenu in htPopupMenusByFullNavId.Values)
				    {
					    matrixPopupMenu.TranslateServiceName = _TranslateServiceName;
				    }

				    foreach (MatrixTouchPopupTaskBar matrixPopupTaskBar in htPopupTaskBarsByFullNavId.Values)
				    {
					    matrixPopupTaskBar.TranslateServiceName = _TranslateServiceName;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Top-level nodes of the tree; InitVisualControls builds one task button for each.
	    /// </summary>
	    [Browsable(false)]
	    public NavNode[] Nodes
	    {
		    get
		    {
			    return navigationController.RootNode.ChildNodes;
		    }
	    }

        public bool isInSelectOperation()
        {
            return bInSelectOperation;
        }

	    /// <summary>
	    /// Returns the NavId attribute, or the element name when the attribute is absent; reading a
	    /// missing attribute throws, which the empty catch turns into the fallback.
	    /// </summary>
	    private static string GetIdFromXmlNode(XmlNode xmlNode)
	    {
		    string id = xmlNode.Name;
		    try
		    {
			    id = xmlNode.Attributes["NavId"].Value;
		    }
		    catch (Exception)
		    {
		    }
		    return id;
	    }

	    /// <summary>
	    /// Each later attribute read overwrites the earlier one, so precedence is Text, then NavId,
	    /// then HotKey, then the element name; an element with HotKey="F2" and NavId="X" but no
	    /// Text yields "X".
	    /// </summary>
	    private static string GetTextFromXmlNode(XmlNode xmlNode)
	    {
		    string text = xmlNode.Name;
		    try
		    {
                text = xmlNode.Attributes["HotKey"].Value;
		    }
		    catch (Exception)
		    {
		    }
		    try
		    {
			    text = xmlNode.Attributes["NavId"].Value;
		    }
		    catch (Exception)
		    {
		    }
		    try
		    {
			    text = xmlNode.Attributes["Text"].Value;
		    }
		    catch (Exception)
		    {
		    }
		    return text;
	    }

	    /// <summary>
	    /// FlexButtons are found among all nested children; popup menus and popup task bars live on
	    /// the form, so they are updated through the tables. Drop-down MatrixMenus take the color
	    /// only when ShowMenu creates them.
	    /// </summary>
	    protected override void OnBackColorChanged(EventArgs e)
	    {
		    foreach (Control c in WinFormUtils.GetAllControls(this))
		    {
			    if (c is FlexButton)
				    (c as FlexButton).BackColor = BackColor;
		    }

		    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
		    {
			    if (popupMenu != null)
				    popupMenu.BackColor = BackColor;
		    }

		    foreach (MatrixTouchPopupTaskBar popupTaskBar in htPopupTaskBarsByFullNavId.Values)
		    {
			    if (popupTaskBar != null)
				    popupTaskBar.BackColor = BackColor;
		    }
		
		    base.OnBackColorChanged (e);
	    }

	    /// <summary>
	    /// Same propagation as OnBackColorChanged, for the foreground color.
	    /// </summary>
	    protected override void OnForeColorChanged(EventArgs e)
	    {
		    foreach (Control c in WinFormUtils.GetAllControls(this))
		    {
			    if (c is FlexButton)
				    (c as FlexButton).ForeColor = ForeColor;
		    }

		    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
		    {
			    if (popupMenu != null)
				    popupMenu.ForeColor = ForeColor;
		    }

		    foreach (MatrixTouchPopupTaskBar popupTaskBar in htPopupTaskBarsByFullNavId.Values)
		    {
			    if (popupTaskBar != null)
				    popupTaskBar.ForeColor = ForeColor;
		    }
		
		    base.OnForeColorChanged (e);
	    }

	    /// <summary>
	    /// Raised only by the SelectedBackColor setter; there is no base event to forward to.
	    /// </summary>
	    protected virtual void OnSelectedBackColorChanged(EventArgs e)
	    {
		    foreach (Control c in WinFormUtils.GetAllControls(this))
		    {
			    if (c is FlexButton)
				    (c as FlexButton).SelectedBackColor = SelectedBackColor;
		    }

		    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
		    {
			    if (popupMenu != null)
				    popupMenu.SelectedBackColor = SelectedBackColor;
		    }

		    foreach (MatrixTouchPopupTaskBar popupTaskBar in htPopupTaskBarsByFullNavId.Values)
		    {
			    if (popupTaskBar != null)
				    popupTaskBar.SelectedBackColor = SelectedBackColor;
		    }

	    }
	
	    /// <summary>
	    /// Raised only by the SelectedForeColor setter; mirrors OnSelectedBackColorChanged.
	    /// </summary>
	    protected virtual void OnSelectedForeColorChanged(EventArgs e)
	    {
		    foreach (Control c in WinFormUtils.GetAllControls(this))
		    {
			    if (c is FlexButton)
				    (c as FlexButton).SelectedForeColor = SelectedForeColor;
		    }

		    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
		    {
			    if (popupMenu != null)
				    popupMenu.SelectedForeColor = SelectedForeColor;
		    }

		    foreach (MatrixTouchPopupTaskBar popupTaskBar in htPopupTaskBarsByFullNavId.Values)
		    {
			    if (popupTaskBar != null)
				    popupTaskBar.SelectedForeColor = SelectedForeColor;
		    }
	    }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
        }

	    /// <summary>
	    /// KeyPreview lets the form see keys before the focused child, so hot keys reach
	    /// PerformKeyDown/PerformKeyUp whatever has focus; failures while hooking the form are
	    /// ignored.
	    /// </summary>
	    protected override void OnParentChanged(EventArgs e)
	    {
		    if (ParentForm != null)
		    {
			    try
			    {
				    // we always must find the form on the first directed KeyDown
				    ParentForm.KeyPreview = true;
				    ParentForm.KeyDown += parentForm_KeyDown;
				    ParentForm.KeyUp += parentForm_KeyUp;
				    ParentForm.Activated += parentForm_Activated;
				    ParentForm.Deactivate += parentForm_Deactivate;
			    }
			    catch (Exception)
			    {
			    }
		    }
		    base.OnParentChanged(e);
	    }

	    /// <summary>
	    /// Task buttons are sized by the panel, so its width follows the client width and the
	    /// constraints are recomputed because "1/1" and "4/3" widths depend on the panel's height.
	    /// </summary>
	    protected override void OnResize(EventArgs e)
	    {
		    base.OnResize (e);

		    panelTaskButtons.Width = ClientSize.Width;

		    // when the width/height relation to taskbuttons is changed
		    if (AlignVertically)
		    {
			    panelTaskButtons.BeginInit ();
			    panelTaskButtons.RowCount = 0;
			    panelTaskButtons.ColumnCount = 1;
			    panelTaskButtons.EndInit ();
			    panelTaskButtons.VerticalConstraints = CreateFlexPanelConstraints ();
		    }
		    else
		    {
			    panelTaskButtons.BeginInit ();
			    panelTaskButtons.RowCount = 1;
			    panelTaskButtons.ColumnCount = 0;
			    panelTaskButtons.EndInit ();
			    panelTaskButtons.HorizontalConstraints = CreateFlexPanelConstraints ();
		    }
		
		    // Buttons may have moved, so open popup menus are re-anchored to them.
		    SetPopupMenuPositions ();
	    }

	    /// <summary>
	    /// Moving the bar moves its buttons on screen, so the popups anchored to them are
	    /// re-positioned; errors are ignored.
	    /// </summary>
	    protected override void OnLocationChanged(EventArgs e)
	    {
		    base.OnLocationChanged(e);

		    try
		    {
			    SetPopupMenuPositions ();
		    }
		    catch
		    {
		    }
	    }

	    /// <summary>
	    /// Builds one ';'-terminated entry per FlexButton, in panel order: empty for a button with
	    /// no ButtonWidth, or a percentage of the panel width. Example: panel 800 x 60 and
	    /// ButtonWidth "4/3" gives 60 * 4 / 3 = 80 px, 80 * 100 / 800 = 10, so the entry is "10%;".
	    /// A value other than "1/1" or "4/3" leaves width 0 and an empty entry.
	    /// </summary>
	    private string CreateFlexPanelConstraints()
	    {
		    string retStr = "";

		    foreach (Control c in panelTaskButtons.Controls)
		    {
			    if (c is FlexButton)
			    {
				    NavNode navNodeButton = c.Tag as NavNode;
				    string propButtonWidth = navNodeButton.GetProperty("ButtonWidth");
				    if (propButtonWidth == "")
				    {
					    retStr += ";";
				    }
				    else
				    {
					    int theWidth       = panelTaskButtons.Width;
					    int theHeigth      = panelTaskButtons.Height;
					    float buttonWidth = 0;
					
					    if (theWidth != 0) // prevent div by 0
					    {
						    if (propButtonWidth == "1/1")
						    {
							    buttonWidth = theHeigth;
						    }
						    else if (propButtonWidth == "4/3")
						    {
							    buttonWidth = theHeigth * 4.0f/3.0f;
						    }

						    if ((int) buttonWidth == 0)
						    {
							    retStr += ";";
						    }
						    else
						    {
							    float percent = buttonWidth * 100.0f / theWidth;

							    // prevent comma in locales where , is the decimal point
                                string percentStr = PmConversion.ToString(percent);

							    retStr += percentStr + "%;";
						    }
					    }
				    }
			    }
		    }

		    return retStr;
	    }

	    /// <summary>
	    /// Popup menus are children of ParentForm, so each button's top-left corner is converted
	    /// from screen to form client coordinates; a popup without a recorded button is left where
	    /// it is, and any error is ignored.
	    /// </summary>
	    private void SetPopupMenuPositions()
	    {
		    try
		    {
			    if (ParentForm != null)
			    {
				    foreach (string sFullId in htPopupMenusByFullNavId.Keys)
				    {
					    MatrixTouchPopupMenu matrixPopupMenu = htPopupMenusByFullNavId[sFullId] as MatrixTouchPopupMenu;
					    FlexButton popupFlexButton = htPopupMenuButtonsByFullNavId[sFullId] as FlexButton;
					
					    if (popupFlexButton != null)
					    {
						    Point tasBarButtonLocOnScreen = popupFlexButton.PointToScreen(new Point(0, 0));
						
						    if (matrixPopupMenu != null)
							    matrixPopupMenu.PopupButtonLocation = ParentForm.PointToClient(tasBarButtonLocOnScreen);
					    }
				    }
			    }
		    }
		    catch
		    {
		    }
	    }

	    /// <summary>
	    /// Remembers the picked node so PopupPreviousMenuItem can reopen its menu, then handles it
	    /// like a button selection.
	    /// </summary>
	    private void matrixStartMenu_Selected(object sender, StringEventArgs e)
	    {
		    previousMenuItem = NavigationController.GetNavNodeByFullNavId(e.Data);
		    OnSelected(e);
	    }

	    /// <summary>
	    /// Same as matrixStartMenu_Selected, for popup menus.
	    /// </summary>
	    private void matrixPopupMenu_Selected(object sender, StringEventArgs e)
	    {
		    previousMenuItem = NavigationController.GetNavNodeByFullNavId(e.Data);
		    OnSelected(e);
	    }

	    /// <summary>
	    /// Same as matrixStartMenu_Selected, for popup task bars.
	    /// </summary>
	    private void matrixPopupTaskBar_Selected(object sender, StringEventArgs e)
	    {
		    previousMenuItem = NavigationController.GetNavNodeByFullNavId(e.Data);
		    OnSelected(e);
	    }

	    /// <summary>
	    /// Dynamic buttons are blanked during navigation and a rebuild is scheduled; their text is
	    /// filled again in updateDynamicButtons once the new node is current.
	    /// </summary>
	    private void navigationController_BeforeSelectNode(object sender, NavNodeEventArgs e)
	    {
		    foreach (NavNode n in Nodes)
		    {
			    if (n.GetProperty("Dynamic").ToLower().Equals("true"))
			    {
				    n.PutProperty("Text", "");
				    delayedCallbackSetProperty.Trigger();
			    }
		    }
		    // Raising BeforeNavigatableActivated also clears the page-specific properties of the
		    // page being left.
		    if (e.NavNode!=null) OnBeforeNavigatableActivated (new StringEventArgs (e.NavNode.FullNavId));
	    }

	    /// <summary>
	    /// The new current node decides the dynamic button captions, so they are refreshed after
	    /// the event; a rebuild follows through OnAfterNavigatableActivated.
	    /// </summary>
	    private void navigationController_AfterSelectNode(object sender, NavNodeEventArgs e)
	    {
            if (e.NavNode != null) OnAfterNavigatableActivated (new StringEventArgs (e.NavNode.FullNavId));

    		updateDynamicButtons();
	    }

	    /// <summary>
	    /// Opens the drop-down menu of a task button whose node has children; nodeToShow, when not
	    /// null, is handed to the menu as the node to open inside it. A visible menu is left alone,
	    /// otherwise a fresh one is built with the current colors, fonts and item size.
	    /// </summary>
	    private void ShowMenu (FlexButton taskButton, NavNode nodeToShow)
	    {
		    NavNode navNode = taskButton.Tag as NavNode;
		    if (navNode.ChildNodes.Length > 0)
		    {
			    Point taskButtonPos = taskButton.Location;

			    // adapt horizontal position of the menu to the left or right border of the app
			    if ( taskButtonPos.X < Width / 4 )
				    taskButtonPos.X = Math.Min(5, taskButtonPos.X);

			    // Keeps the menu inside the bar: with Width 1000 and item width 240, a button at X
			    // 900 gives 900 + 240 > 1000, so X becomes 1000 - 240 - 10 = 750; a button at X
			    // 200 lies in the left quarter and moves to X 5.
			    if (taskButtonPos.X + _MenuItemSize.Width > Width)
				    taskButtonPos.X = Width - _MenuItemSize.Width - 10;

			    Point menuPosScreen = this.PointToScreen(taskButtonPos);

			    MatrixMenu matrixMenu = htMenusByFullNavId[navNode.FullNavId] as MatrixMenu;
			    if (matrixMenu != null)
			    {
				    if (matrixMenu.Visible)
					    return;
				    matrixMenu.Dispose();
			    }
			    matrixMenu = new MatrixMenu();
			    htMenusByFullNavId[navNode.FullNavId] = matrixMenu;
			    matrixMenu.Selected += new StringEventHandler(matrixStartMenu_Selected);
			    matrixMenu.TranslateServiceName = TranslateServiceName;
			    matrixMenu.BackColor = BackColor;
			    matrixMenu.ForeColor = ForeColor;
			    matrixMenu.SelectedBackColor = _SelectedBackColor;
			    matrixMenu.SelectedForeColor = _SelectedForeColor;
			    matrixMenu.Font = _MenuTextFont;
			    matrixMenu.HotKeyFont = _MenuHotKeyFont;
			    matrixMenu.MenuItemSize = _MenuItemSize;
			    matrixMenu.SetNodeToShow(nodeToShow);
			    matrixMenu.XOffset = _MenuXOffset;
			    // The menu may use the form's client area minus this bar's height, given in screen
			    // coordinates.
			    Rectangle relativeToContror = ParentForm.ClientRectangle;
			    relativeToContror.Height -= Height;
			    matrixMenu.Show(taskButton, navNode.VisibleChildNodes, menuPosScreen, ParentForm.RectangleToScreen(relativeToContror), fullPathResourceDirectory, false);
			    // While this bar's Enabled is false the menu is shown modal.
			    matrixMenu.Modal = !Enabled;
		    }
	    }

	    /// <summary>
	    /// Rebuilds the popup menu of a PopupMenu button from scratch, disposing any previous one,
	    /// and shows it open or closed according to its flag in htPopupMenuActivatedByFullNavId. An
	    /// open popup is brought to the front and may shrink the navigatable container; a closed
	    /// one is sent back and may restore it. Nothing happens without a parent form or when the
	    /// node has no children.
	    /// </summary>
	    private void ShowPopupMenu(FlexButton taskButton)
	    {
		    if ( ParentForm != null )
		    {
			    NavNode navNode = taskButton.Tag as NavNode;
			    if (navNode.ChildNodes.Length > 0)
			    {
				    // Optional ColumnCount node property; 0 when it is not set.
				    string colCountStr = navNode.GetProperty("ColumnCount");
				    int columnCount = 0;
				    if (colCountStr != "")
					    columnCount = PmConversion.ToInt(colCountStr);

				    MatrixTouchPopupMenu matrixPopupMenu = htPopupMenusByFullNavId[navNode.FullNavId] as MatrixTouchPopupMenu;
				    FormMain myForm = ParentForm as FormMain;

				    // The old instance is detached from the table, its handler, the translator and
				    // the form before being disposed, so no stale popup keeps raising Selected.
				    if (matrixPopupMenu != null)
				    {
					    // remove it and uninitialize it
					    htPopupMenusByFullNavId.Remove(navNode.FullNavId);
					    matrixPopupMenu.Selected -= new StringEventHandler(matrixPopupMenu_Selected);
					    if (myForm != null)
						    myForm.WinFormTranslator.SetTranslate(matrixPopupMenu, true);
					    ParentForm.Controls.Remove(matrixPopupMenu);
					    matrixPopupMenu.Dispose();
				    }

				    matrixPopupMenu = new MatrixTouchPopupMenu();
				    htPopupMenusByFullNavId[navNode.FullNavId] = matrixPopupMenu;
				    matrixPopupMenu.Selected += new StringEventHandler(matrixPopupMenu_Selected);
				    matrixPopupMenu.TranslateServiceName = TranslateServiceName;
				
				    matrixPopupMenu.BackColor = BackColor;
				    matrixPopupMenu.ForeColor = ForeColor;
				    matrixPopupMenu.SelectedBackColor = _SelectedBackColor;
				    matrixPopupMenu.SelectedForeColor = _SelectedForeColor;
				    matrixPopupMenu.Borderwidth = Borderwidth;
				    matrixPopupMenu.Spacing = Spacing;
				    matrixPopupMenu.Font = MF.Services.SmallerTextFont;
				    matrixPopupMenu.HotKeyFont   = _MenuHotKeyFont;
				    // Popup items match the size of the task button that opens them.
				    matrixPopupMenu.MenuItemSize = taskButton.Size;

				    if (myForm != null)
					    myForm.WinFormTranslator.SetTranslate (matrixPopupMenu, false);
				    ParentForm.Controls.Add(matrixPopupMenu);
				    Point tasBarButtonLocOnScreen = taskButton.PointToScreen(new Point (0, 0));
				    matrixPopupMenu.PopupButtonLocation = ParentForm.PointToClient (tasBarButtonLocOnScreen);

				    object objActivated = htPopupMenuActivatedByFullNavId[navNode.FullNavId];
				    bool bActivated = (objActivated != null) && ((bool) objActivated);

				    matrixPopupMenu.Show(taskButton, navNode.VisibleChildNodes, columnCount, ParentForm.RectangleToScreen(ParentForm.ClientRectangle), fullPathResourceDirectory, bActivated);
				    matrixPopupMenu.Modal = !Enabled;

				    //ShrinkNavigatableContainer='true'
				    if (bActivated)
				    {
					    matrixPopupMenu.BringToFront();

					    // With ShrinkNavigatableContainer="true" the container is resized so the
					    // open popup does not cover it. Example: container spanning 0 to 1000 and
					    // popup Right at 200 gives width 200, new bounds from 200 with width 800;
					    // popup Left at 800 instead trims 200 from the right.
					    if (!InhibitResizeContent && navNode.GetProperty("ShrinkNavigatableContainer", "false") == "true")
					    {
						    Rectangle boundsRect = NavigatableContainer.Bounds;

						    if (matrixPopupMenu.Right > boundsRect.Left && matrixPopupMenu.Right < boundsRect.Right)
						    {
							    // shrink container from the left
							    int width = matrixPopupMenu.Right - boundsRect.Left;
							    boundsRect = new Rectangle(boundsRect.Left + width, boundsRect.Top, boundsRect.Width - width, boundsRect.Height);
						    }
						    else if (matrixPopupMenu.Left < boundsRect.Right && matrixPopupMenu.Left > boundsRect.Left)
						    {
							    // shrink container from the right
							    int width = boundsRect.Right - matrixPopupMenu.Left;
							    boundsRect = new Rectangle(boundsRect.Left, boundsRect.Top, boundsRect.Width - width, boundsRect.Height);
						    }
						    NavigatableContainer.SuspendLayout();
						    // Dock must be cleared before explicit Bounds take effect; the anchors
						    // keep the shrunk container following later form resizes.
						    NavigatableContainer.Dock = DockStyle.None;
						    NavigatableContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
						    NavigatableContainer.Bounds = boundsRect;
						    NavigatableContainer.ResumeLayout();
					    }
				    }
				    else
				    {
					    matrixPopupMenu.SendToBack();

					    // Closing the popup gives the container back the whole area by docking it
					    // to fill again.
					    if (!InhibitResizeContent && navNode.GetProperty("ShrinkNavigatableContainer", "false") == "true")
					    {
						    NavigatableContainer.SuspendLayout();
						    NavigatableContainer.Dock = DockStyle.Fill;
						    NavigatableContainer.ResumeLayout();
					    }
				    }

				    // notify eventlisteners that a PopupMenu has been changed
				    OnPopupMenuChanged(EventArgs.Empty);
			    }
		    }
	    }

	    protected override void OnEnabledChanged(EventArgs e)
	    {
		    base.OnEnabledChanged (e);
	    }

	    /// <summary>
	    /// Rebuilds the popup task bar of a PopupTaskBar button: any old bar is removed and
	    /// disposed, and a new one is built only when the node's open flag is true and it has
	    /// children. The flag must already be in the table; executeMenuItem sets it before calling.
	    /// </summary>
	    private void ShowPopupTaskBar(FlexButton taskButton)
	    {
		    NavNode navNode = taskButton.Tag as NavNode;

		    MatrixTouchPopupTaskBar matrixPopupTaskBar = htPopupTaskBarsByFullNavId[navNode.FullNavId] as MatrixTouchPopupTaskBar;
		    if (matrixPopupTaskBar != null)
		    {
			    ParentForm.Controls.Remove(matrixPopupTaskBar);
			    matrixPopupTaskBar.Dispose();
		    }

		    if ((bool) htPopupTaskBarActivatedByFullNavId[navNode.FullNavId] && navNode.ChildNodes.Length > 0)
		    {
			    string colCountStr = navNode.GetProperty("ColumnCount");
			    int columnCount = 0;
			    if (colCountStr != "")
				    columnCount = PmConversion.ToInt(colCountStr);

			    matrixPopupTaskBar = new MatrixTouchPopupTaskBar();
			    htPopupTaskBarsByFullNavId[navNode.FullNavId] = matrixPopupTaskBar;
			
			    matrixPopupTaskBar.NavNode = navNode;
			    matrixPopupTaskBar.TranslateServiceName = TranslateServiceName;

			    matrixPopupTaskBar.BackColor = BackColor;
			    matrixPopupTaskBar.ForeColor = ForeColor;
			    matrixPopupTaskBar.SelectedBackColor = _SelectedBackColor;
			    matrixPopupTaskBar.SelectedForeColor = _SelectedForeColor;
			    matrixPopupTaskBar.Borderwidth = Borderwidth;
			    matrixPopupTaskBar.Spacing = Spacing;
			    matrixPopupTaskBar.MenuTextFont = MenuTextFont;
			    matrixPopupTaskBar.MenuHotKeyFont = MenuHotKeyFont;
			    matrixPopupTaskBar.MenuItemSize = MenuItemSize;
			    ParentForm.Controls.Add(matrixPopupTaskBar);

			    Point tasBarButtonLocOnScreen = taskButton.PointToScreen(new Point (0, 0));
			    // The popup bar gets this bar's size and sits directly above it: a bar at (0, 500)
			    // sized 816 x 64 puts the popup at (0, 436).
			    matrixPopupTaskBar.Bounds = new Rectangle(new Point (Location.X, Location.Y - Size.Height), Size);		

			    matrixPopupTaskBar.InitVisualControls();
			    matrixPopupTaskBar.BringToFront();
		    }
	    }

	    /// <summary>
	    /// For nodes with KeyData and PushButton="true", a press is announced to the navigation
	    /// controller as the key going down, with the current modifiers added unless they are
	    /// disabled.
	    /// </summary>
	    private void taskButton_Pressed(object sender, EventArgs e)
	    {
            if (bInOnSelected) return;

		    FlexButton taskButton = sender as FlexButton;
		    NavNode navNode = taskButton.Tag as NavNode;
		    if (navNode != null)
		    {
                Keys keyData = navNode.KeyData;
			    if (keyData != 0)
			    {
                    if (!DisableModifierKeys)
						keyData |= currentCtrlKeys;

				    // announce the push button to the interface
                    if (navNode.Properties["PushButton"] == "true")
				    {
					    PushButtonEventArgs pb = new PushButtonEventArgs (
                            keyData,
						    true);
					    navigationController.NavPushButtonChanged(this, pb);
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Counterpart of taskButton_Pressed; announces the same key as released.
	    /// </summary>
	    private void taskButton_Released(object sender, EventArgs e)
	    {
            if (bInOnSelected) return;

		    FlexButton taskButton = sender as FlexButton;
		    NavNode navNode = taskButton.Tag as NavNode;
		    if (navNode != null )
		    {
                Keys keyData = navNode.KeyData;
			    if (keyData != 0)
			    {
                    if (!DisableModifierKeys)
						keyData |= currentCtrlKeys;

				    // announce the push button to the interface
                    if (navNode.Properties["PushButton"] == "true")
				    {
					    PushButtonEventArgs pb = new PushButtonEventArgs (
						    keyData,
						    false);
					    navigationController.NavPushButtonChanged(this, pb);
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// False for ids that never had a popup task bar flag.
	    /// </summary>
	    public bool IsPopupTaskBarVisible (string sFullNavId)
	    {
		    object objActivated = htPopupTaskBarActivatedByFullNavId[sFullNavId];
		    if (objActivated == null)
			    return false;
		    return (bool)objActivated;
	    }

	    /// <summary>
	    /// Does nothing unless the popup is flagged open; an unknown id is recorded as closed.
	    /// Throws ApplicationException when the node or its button cannot be found, and only acts
	    /// on nodes whose XmlNodeName is PopupMenu.
	    /// </summary>
	    public void ClosePopupMenu (string sFullNavId)
	    {
            bool bActivated = false;

		    if ( htPopupMenuActivatedByFullNavId.ContainsKey (sFullNavId) )
			    bActivated = (bool) htPopupMenuActivatedByFullNavId[sFullNavId];
		    else
			    htPopupMenuActivatedByFullNavId[sFullNavId] = bActivated;
	
		    if ( bActivated )
		    {
			    bActivated = ! bActivated;
			    NavNode navNode = navigationController.GetNavNodeByFullNavId (sFullNavId);
			    if (navNode == null)
				    throw new ApplicationException ("NavNode with ID '" + sFullNavId + "' not found.");
			    FlexButton flexButton = htPopupMenuButtonsByFullNavId[sFullNavId] as FlexButton;
			    if (flexButton == null)
				    throw new ApplicationException ("NavNode with ID '" + sFullNavId + "' has no associated FlexButton.");

			    bool isPopupMenu = (navNode.Properties.GetProperty("XmlNodeName", "") == "PopupMenu");

			    if (isPopupMenu)
			    {
                    // Image index 0 is the ImageOpen picture loaded in InitVisualControls, shown
                    // while the popup is closed.
                    flexButton.ImageIndex = 0;
				    htPopupMenuActivatedByFullNavId[sFullNavId] = bActivated;
				    ShowPopupMenu(flexButton);
			    }
		    }
	    }

	    /// <summary>
	    /// Mirror of ClosePopupMenu: acts only on a popup flagged closed, sets the flag, shows
	    /// image index 1 and rebuilds the popup in its open state.
	    /// </summary>
	    public void OpenPopupMenu (string sFullNavId)
	    {
            bool bActivated = false;
		    if ( htPopupMenuActivatedByFullNavId.ContainsKey (sFullNavId) )
			    bActivated = (bool) htPopupMenuActivatedByFullNavId[sFullNavId];
		    else
			    htPopupMenuActivatedByFullNavId[sFullNavId] = bActivated;
	
		    if ( ! bActivated )
		    {
			    bActivated = ! bActivated;
			    NavNode navNode = navigationController.GetNavNodeByFullNavId (sFullNavId);
			    if (navNode == null)
				    throw new ApplicationException ("NavNode with ID '" + sFullNavId + "' not found.");
			    FlexButton flexButton = htPopupMenuButtonsByFullNavId[sFullNavId] as FlexButton;
			    if (flexButton == null)
				    throw new ApplicationException ("NavNode with ID '" + sFullNavId + "' has no associated FlexButton.");

			    bool isPopupMenu = (navNode.Properties.GetProperty("XmlNodeName", "") == "PopupMenu");

			    if (isPopupMenu)
			    {
                    flexButton.ImageIndex = 1;
				    htPopupMenuActivatedByFullNavId[sFullNavId] = bActivated;
				    ShowPopupMenu(flexButton);
			    }
            }
        }

        /// <summary>
        /// Runs a task button's action as if it were clicked; throws ApplicationException when the
        /// node or its FlexButton is missing.
        /// </summary>
        public void ExecuteMenuItem(string sFullNavId)
        {
            NavNode navNode = navigationController.GetNavNodeByFullNavId(sFullNavId);
            if (navNode == null)
                throw new ApplicationException("NavNode with ID '" + sFullNavId + "' not found.");
            FlexButton flexButton = navigationController.GetNavNodeByFullNavId(sFullNavId).FlexButton;
            if (flexButton == null)
                throw new ApplicationException("NavNode with ID '" + sFullNavId + "' has no associated FlexButton.");

            executeMenuItem(navNode, flexButton);
        }

        /// <summary>
        /// Three cases by XmlNodeName: PopupMenu and PopupTaskBar toggle their open flag and
        /// rebuild the popup; any other node either switches sub-pages, opens its drop-down, or
        /// selects itself. sendingButton is set for the whole call so a click raised by that button
        /// while the call runs is ignored.
        /// </summary>
        private void executeMenuItem(NavNode navNode, FlexButton taskButton)
        {
            sendingButton = taskButton;

		    string xmlNodeName = navNode.GetProperty("XmlNodeName");
		    if ( xmlNodeName == "PopupMenu" )
		    {
			    bool bActivated = false;
			    if ( htPopupMenuActivatedByFullNavId.ContainsKey (navNode.FullNavId) )
				    bActivated = (bool) htPopupMenuActivatedByFullNavId[navNode.FullNavId];
			    else
				    htPopupMenuActivatedByFullNavId[navNode.FullNavId] = bActivated;

                bActivated = !bActivated;

			    if ( bActivated )
				    taskButton.ImageIndex = 1;
			    else
				    taskButton.ImageIndex = 0;

			    htPopupMenuActivatedByFullNavId[navNode.FullNavId] = bActivated;

                // Collected after the flag update, so the list holds the open set including this
                // toggle.
                List<string> p = new List<string>();
                foreach (string s in htPopupMenuActivatedByFullNavId.Keys)
                {
                    if ((bool)htPopupMenuActivatedByFullNavId[s])
                    {
                        p.Add(s);
                    }
                }
                ShowPopupMenu(taskButton);
                // Saved as a Function named "Active" whose arguments are the open ids, under
                // "User[name].PopupMenuState" of the current user; nothing is saved while no user
                // is logged in.
                if (navNode.GetPropertyInherited("SavePopupMenuState", "false") == "true")
                {
                    Function function = new Function("Active", p.ToArray());
                    if (MF.Services.UserManager.CurrentUser != "")
                    {
                        MF.Services.PmDataViewForSetup.CreateSelectorValue("User", MF.Services.UserManager.CurrentUser);
                        MF.Services.PmDataViewForSetup.SetValue("User[" + MF.Services.UserManager.CurrentUser + "].PopupMenuState", 0, function.ToString());
                        MF.Services.PmDataViewForSetup.Save("User");
                    }
                }
            }
		    else if ( xmlNodeName == "PopupTaskBar" )
		    {
			    bool bActivated = false;
			    if ( htPopupTaskBarActivatedByFullNavId.ContainsKey (navNode.FullNavId) )
				    bActivated = (bool) htPopupTaskBarActivatedByFullNavId[navNode.FullNavId];
			    else
				    htPopupTaskBarActivatedByFullNavId[navNode.FullNavId] = bActivated;

			    bActivated = ! bActivated;

			    if ( bActivated )
				    taskButton.ImageIndex = 1;
			    else
				    taskButton.ImageIndex = 0;

			    htPopupTaskBarActivatedByFullNavId[navNode.FullNavId] = bActivated;
			    ShowPopupTaskBar(taskButton);
		    }
		    else
		    {
                // A MenuItem with exactly two visible children that both have a SubNavigatable
                // property toggles between them: if this node is current, the sub-page not shown
                // now is chosen (current child 0 gives 1); if it is not current, child 1 is
                // chosen.
                int nSubPageIndex = -1;

                try
                {
                    if ((navNode.NavNodeType == "MenuItem") && navNode.VisibleChildNodes.Length == 2)
                    {
                        bool bBothSubNavigatable = true;
                        foreach (NavNode child in navNode.VisibleChildNodes)
                        {
                            if (child.GetProperty("SubNavigatable", null) == null)
                            {
                                bBothSubNavigatable = false;
                                break;
                            }
                        }
                        if (bBothSubNavigatable)
                        {
                            if (NavigationController.CurrentNode.FullNavId == navNode.FullNavId)
                            {
                                int nCurrentSubPageIndex = ((NavigationController.CurrentNode.Navigatable.NavigationHelper.SubNavNode.NavId == navNode.VisibleChildNodes[0].NavId) ? 0 : 1);
                                nSubPageIndex = 1 - nCurrentSubPageIndex;
                            }
                            else
                            {
                                nSubPageIndex = 1;
                            }
                        }
                    }
                }
                catch
                {
                }
                // If the user lacks access to the chosen sub-page, the other one is tried; if
                // neither is allowed nothing happens. Any failure while detecting the pair leaves
                // the index at -1 and the normal path is taken.
                if (nSubPageIndex >= 0)
                {
                    if (MF.Services.PmDataViewForSetup.RequestAccess(navNode.VisibleChildNodes[nSubPageIndex].GetAccessLevel()))
                    {
                        OnSelected(new StringEventArgs(navNode.VisibleChildNodes[nSubPageIndex].FullNavId));
                    }
                    else if (MF.Services.PmDataViewForSetup.RequestAccess(navNode.VisibleChildNodes[1 - nSubPageIndex].GetAccessLevel()))
                    {
                        OnSelected(new StringEventArgs(navNode.VisibleChildNodes[1 - nSubPageIndex].FullNavId));
                    }
                }
                else if (navNode.VisibleChildNodes.Length > 0)
                {
                    // Without ExpandFullPath="true" the button's drop-down opens; with it, the
                    // menu of the last picked item is reopened when the auto-start page is
                    // current, otherwise the menu of the current page's parent.
                    if (navNode.GetProperty("ExpandFullPath") != "true")
                    {
                        ShowMenu(taskButton, null);
                    }
                    else
                    {
                        if (NavigationController.CurrentNode.FullNavId == autoStart)
                        {
                            PopupPreviousMenuItem();
                        }
                        else
                        {
                            NavigateUp();
                        }
                    }

                    // mark yourself as active one - don't wait until navigated
                    taskButton.ButtonPressed = false;
                    taskButton.ButtonSelected = true;
                }
                else
                {
                    // A leaf node is selected directly, which navigates, performs a global F-key
                    // or sends its KeyData.
                    OnSelected(new StringEventArgs(navNode.FullNavId));
                }
            }

            sendingButton = null;
        }

        /// <summary>
        /// Ignored while OnSelected runs and while this same button's previous action is still
        /// running.
        /// </summary>
        private void taskButton_Click(object sender, EventArgs e)
        {
            if (bInOnSelected) return;

            FlexButton taskButton = sender as FlexButton;

            // _sendingButton is != null if the sender is executing OnSelected!
            // avoid recursion if the receiver opens a gui implying focus change
            if (taskButton == sendingButton) return;

            NavNode navNode = taskButton.Tag as NavNode;
		
            executeMenuItem(navNode, taskButton);

	    }

        /// <summary>
        /// Turns a key code into the text stored in a button's HotKey: Keys.D5 and Keys.NumPad5
        /// both give "5", so the digit row and the keypad trigger the same button; Keys.F3 stays
        /// "F3".
        /// </summary>
        public static string GetHotKeyFromKeyData(Keys keyData)
	    {
		    string hotKey = keyData.ToString();

		    if ( hotKey.StartsWith("D") && hotKey.Length == 2 )
				hotKey = hotKey.Substring(1,1);
		    else if ( hotKey.StartsWith("NumPad") && hotKey.Length == 7 )
				hotKey = hotKey.Substring(6,1);

		    return hotKey;
	    }

        /// <summary>
        /// Reverse of GetHotKeyFromKeyData for simple keys: "F3" gives 0x70 + 2, the value of
        /// Keys.F3; "A" gives 65, Keys.A; "F10", longer strings and "" give 0.
        /// </summary>
        public static int GetKeyDataFromHotKey(string hotKey)
	    {
		    int keyData = 0;

		    // this works for F1..F9 only, F10..F32 not supported
		    if ( hotKey.StartsWith("F") && hotKey.Length == 2 )
			    keyData = 0x70 + (hotKey[1] - '1');
		    else if ( hotKey.Length == 1 )
			    keyData = hotKey[0];

		    return keyData;
	    }

	    private void parentForm_KeyDown(object sender, KeyEventArgs e)
	    {
		    PerformKeyDown (e);
	    }

	    private void parentForm_KeyUp(object sender, KeyEventArgs e)
	    {
		    PerformKeyUp (e);
	    }

	    /// <summary>
	    /// Deactivate may arrive instead of the key-up that would release a pushed button.
	    /// </summary>
	    private void parentForm_Deactivate(object sender, EventArgs e)
	    {
		    // knock out all pictures - may happen that we are the last to process the key-up
		    navigationController.ClearPushButton ();
	    }

	    private void parentForm_Activated(object sender, EventArgs e)
	    {
	    }

	    /// <summary>
	    /// Routed to PerformKeyDown, which itself calls base.OnKeyDown, so the KeyDown event is
	    /// raised once.
	    /// </summary>
	    protected override void OnKeyDown(KeyEventArgs e)
	    {
		    PerformKeyDown(e);
	    }

	    /// <summary>
	    /// Routed to PerformKeyUp, which itself calls base.OnKeyUp.
	    /// </summary>
	    protected override void OnKeyUp(KeyEventArgs e)
	    {
		    PerformKeyUp(e);
	    }

	    /// <summary>
	    /// Works as a latch: if any of the given bits is already set, all modifiers are released;
	    /// otherwise the given set replaces the current one. With Shift latched,
	    /// StoreCtrlKeys(Shift) releases it, while StoreCtrlKeys(Control) leaves only Control.
	    /// </summary>
	    public void StoreCtrlKeys (Keys keys)
	    {
		    if ((currentCtrlKeys & keys) != 0)
		    {
			    currentCtrlKeys = Keys.None;
		    }
		    else
		    {
			    currentCtrlKeys = keys;
		    }

		    updateDynamicButtons ();
	    }

	    /// <summary>
	    /// Drops all latched or tracked modifiers and refreshes the dynamic buttons to their
	    /// unmodified texts.
	    /// </summary>
	    public void ResetDynamicButtons ()
	    {
		    currentCtrlKeys = Keys.None;
		    updateDynamicButtons ();
	    }

	    /// <summary>
	    /// Refills every node with Dynamic="true" for the current modifier: an entry from the F-key
	    /// list (DialogNormalFKeys, else the current node's "&lt;modifier&gt;FKeys" property) gives
	    /// its text; otherwise a global F-key with the same HotKey and KeyModifier is borrowed;
	    /// otherwise the button is blanked and disabled. A rebuild is scheduled only when at least
	    /// one dynamic node exists.
	    /// </summary>
	    private void updateDynamicButtons()
	    {
            // kill a currently pushed button
            navigationController.ClearPushButton();

		    NavNode currentNode = navigationController.CurrentNode;

		    string modifierProperty = "Normal";
            if (!DisableModifierKeys)
            {
                if ((currentCtrlKeys & Keys.Shift) != 0)
                {
                    if ((currentCtrlKeys & Keys.Control) != 0)
                        modifierProperty = "ShiftCtrl";
                    else
                        modifierProperty = "Shift";
                }
                else if ((currentCtrlKeys & Keys.Control) != 0)
                    modifierProperty = "Ctrl";
            }

            string keyName = modifierProperty + "FKeys";

		    // Global F-keys of the active modifier keyed by HotKey; if two share a HotKey, the
		    // later one wins. An empty KeyModifier counts as "Normal".
		    Hashtable htFKeyNodes = new Hashtable();
            foreach (NavNode node in navigationController.GlobalFKeyRootNode.ChildNodes)
            {
                string keyModifier = node.Properties["KeyModifier"];
                if (keyModifier == "")
                    keyModifier = "Normal";
                if (keyModifier == modifierProperty)
                {
                    htFKeyNodes[node.Properties["HotKey"]] = node;
                }
            }

            NameValueList nameValueList = new NameValueList();
		    if ( DialogNormalFKeys != null )
		    {
			    nameValueList = new NameValueList (DialogNormalFKeys);
		    }
		    else if ( currentNode != null )
		    {
                nameValueList = new NameValueList(currentNode.Properties.GetProperty(keyName, ""));
		    }
		
            bool bFired = false;

            foreach (NavNode node in Nodes)
            {
                if (node.GetProperty("Dynamic").ToLower().Equals("true"))
                {
                    bFired = true;
                    string keyData = node.GetProperty("KeyData");

                    // The list is looked up by the node's KeyData property, not by its HotKey.
                    string itemValue = nameValueList[keyData];
                    if (itemValue != null)
                    {
                        // dynamic button is defined for currently selected node
                        node.PutProperty("Text", de.dordato.framework.matrix.MF.Services.TranslateServiceGeneral.Translate(itemValue));
                        node.PutProperty("Enabled", "true");
                        node.GlobalFKeyNode = null;
                    }
                    else
                    {
                        string hotKey=node.GetProperty("HotKey");
                        NavNode findNode=(NavNode)htFKeyNodes[hotKey];

                        if (findNode!=null)
                        {
                            string sNavText=findNode.Text;
                            if (findNode.TextIsTranslatable)
                            {
                                sNavText=MF.Services.TranslateServiceGeneral.Translate(sNavText, findNode.TextReplacements);
                            }
                            node.PutProperty("Text", sNavText);
                            node.PutProperty("Enabled", "true");
                            // Remembering the borrowed node makes OnSelected perform that global
                            // F-key when this button is picked.
                            node.GlobalFKeyNode = findNode;
                        }
                        else
                        {
					        node.PutProperty("Text", "");
                            node.PutProperty("Enabled", "false");
                            node.GlobalFKeyNode = null;
                        }
                    }

                    // An empty Visible becomes "true"; an explicit "false" is kept.
                    if (node.GetProperty("Visible") != "false")
                    {
                        node.PutProperty("Visible", "true");
                    }

				    // Entries named "<KeyData>.<Property>" set further node properties; with
				    // KeyData "F2", an entry "F2.BackColor" sets property BackColor of this node.
				    foreach (string s in nameValueList.AllKeys)
				    {
					    if (s.StartsWith (keyData + "."))
					    {
						    string parameter = s.Substring(keyData.Length + 1);
						    string paraValue = nameValueList[s];
						    node.PutProperty (parameter, paraValue);
					    }
				    }
                }
            }

            if (bFired) delayedCallbackSetProperty.Trigger();
        }

	    // SHIFT + CTRL
	    private void processCtrlKeyChange(KeyEventArgs e)
	    {
            if (!DisableModifierKeys)
            {
                Keys prevCurrentCtrlKeys = currentCtrlKeys;

                if (e.Shift)
                    currentCtrlKeys |= Keys.Shift;
                else
                    currentCtrlKeys &= ~Keys.Shift;

                if (e.Control)
                    currentCtrlKeys |= Keys.Control;
                else
                    currentCtrlKeys &= ~Keys.Control;

                if (currentCtrlKeys != prevCurrentCtrlKeys)
                    updateDynamicButtons();
            }
	    }

	    /// <summary>
	    /// Takes effect for drop-downs shown after the change.
	    /// </summary>
	    public int MenuXOffset
	    {
		    get
		    {
			    return _MenuXOffset;
		    }
		    set
		    {
			    if (_MenuXOffset != value)
			    {
				    _MenuXOffset = value;
			    }
		    }
	    }

	    /// <summary>
	    /// When false, Back/Forward keys no longer navigate the history in PerformKeyDown.
	    /// </summary>
	    [DefaultValue(true)]
	    public bool UseBrowserNavigationKeys
	    {
		    get
		    {
			    return _UseBrowserNavigationKeys;
		    }
		    set
		    {
			    if (_UseBrowserNavigationKeys != value)
			    {
				    _UseBrowserNavigationKeys = value;
			    }
		    }
	    }

        /// <summary>
        /// Opens the drop-down that leads to navNodeMenuItem by walking its ancestors up to the
        /// first one that owns a task button. The menu opens only if this bar is enabled or the
        /// item has DisabledIfModal="false", and that ancestor and all nodes above it, with their
        /// buttons, are enabled. Returns false when no menu was opened or anything threw; the item
        /// itself is never matched as a button, only its ancestors.
        /// </summary>
        public bool ShowSubMenu(NavNode navNodeMenuItem)
        {
            try
            {
                if (navNodeMenuItem != null)
                {
                    NavNode node = navNodeMenuItem;
                    NavNode parentNode = node;
                    bool disabledIfModal = navNodeMenuItem.Properties.GetProperty("DisabledIfModal", "true") != "false";
                    // find first node belonging to taskbar
                    while ((parentNode.ParentNode != null))
                    {
                        parentNode = parentNode.ParentNode;
                        foreach (FlexButton taskButton in taskButtons)
                        {
                            if (taskButton.Tag.Equals(parentNode))
                            {
                                bool canBeExpanded = Enabled || !disabledIfModal;
                                // if menu is enabled but one of the parent nodes is disabled popup is also disabled
                                NavNode nodeTemp = parentNode;
                                do
                                {
                                    if (!nodeTemp.Enabled || (nodeTemp.FlexButton != null && !nodeTemp.FlexButton.Enabled))
                                    {
                                        canBeExpanded = false;
                                        break;
                                    }
                                    nodeTemp = nodeTemp.ParentNode;
                                } while (nodeTemp != null);
                                if (canBeExpanded)
                                {
                                    ShowMenu(taskButton, node);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

	    /// <summary>
	    /// Opens the menu holding the current page's parent; if that fails, opens the first enabled
	    /// task button's drop-down whose node type is StartMenu and has visible children.
	    /// </summary>
	    private void NavigateUp()
	    {
		    if (!ShowSubMenu(navigationController.CurrentNode.ParentNode))
		    {
			    foreach (FlexButton taskButton in taskButtons)
			    {
				    if (taskButton.Enabled)
				    {
					    NavNode navNode = taskButton.Tag as NavNode;
					    if (navNode.VisibleChildNodes.Length > 0)
					    {
						    string navType = navNode.NavNodeType;
						    if (navType == "StartMenu")
						    {
							    ShowMenu(taskButton, null);
							    break;
						    }
					    }
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Reopens the drop-down at the parent of the last picked menu item, found through the
	    /// first ancestor that owns a task button; without such an item, or when none matches, the
	    /// first button with visible children opens its drop-down.
	    /// </summary>
	    private void PopupPreviousMenuItem()
	    {
		    if (previousMenuItem != null)
		    {
			    try
			    {
				    NavNode nodeToShow = previousMenuItem.ParentNode;
				    NavNode parentNode = nodeToShow;
				    while (parentNode.ParentNode != null)
				    {
					    parentNode = parentNode.ParentNode;
					    foreach (FlexButton taskButton in taskButtons)
					    {
						    if (taskButton.Tag.Equals(parentNode))
						    {
							    ShowMenu(taskButton, nodeToShow);
							    return;
						    }
					    }
				    }
			    }
			    catch (Exception)
			    {
			    }
		    }
		
            foreach (FlexButton c in taskButtons)
            {
                NavNode navNode = c.Tag as NavNode;
                if (navNode.VisibleChildNodes.Length > 0)
                {
                    ShowMenu(c, null);
                    break;
                }
            }
        }

	    /// <summary>
	    /// Handles a key press in four steps: match a task button by HotKey and press it; work out
	    /// whether a text box, list or tree in the page has focus; use Back/Forward for history
	    /// navigation; and hand remaining keys to the navigator. Every key press also restarts the
	    /// user's logon timer.
	    /// </summary>
	    public void PerformKeyDown(KeyEventArgs e)
	    {
            MF.Services.UserManager.UserReTriggerLogOnTime();

            bool isInTouchInputOrEditing = navigationController.IsTouchInputActive() ||
                                           navigationController.NavOperatableIsEditing();

            processCtrlKeyChange (e);

            // Only the key code is matched, so Shift+F3 finds the button with HotKey "F3"; the
            // modifier only changes which Enabled property is checked.
            string key = MatrixTaskBar.GetHotKeyFromKeyData (e.KeyData & Keys.KeyCode);

            // Buttons of open popup task bars are matched too, after the bar's own buttons, and
            // the first match wins.
            ArrayList alTaskButtons = new ArrayList (taskButtons);
            foreach (string s in htPopupTaskBarsByFullNavId.Keys)
            {
                if ((bool) htPopupTaskBarActivatedByFullNavId[s])
                {
                    MatrixTouchPopupTaskBar matrixPopupTaskBar = (MatrixTouchPopupTaskBar) htPopupTaskBarsByFullNavId[s];
                    alTaskButtons.AddRange (matrixPopupTaskBar.TaskButtons);
                }
            }

            foreach (FlexButton taskButton in alTaskButtons)
            {
                if ( key.Equals(taskButton.HotKey) )
                {
				    // see if operation is available for this currently active page
				    bool available = true;

				    try
				    {
                        string prepend = "";

                        // With Shift held the check reads "Shift.Enabled", with both
                        // "ShiftCtrl.Enabled", through GetProperty so page-specific overrides
                        // apply.
                        if (!DisableModifierKeys)
                        {
                            if ((currentCtrlKeys & Keys.Shift) != 0)
                            {
                                if ((currentCtrlKeys & Keys.Control) != 0)
                                    prepend = "ShiftCtrl.";
                                else
                                    prepend = "Shift.";
                            }
                            else if ((currentCtrlKeys & Keys.Control) != 0)
                                prepend = "Ctrl.";
                        }

					    if ( GetProperty(((NavNode)taskButton.Tag).FullNavId, prepend + "Enabled") == "false")
						    available = false;
				    }
				    catch
				    {
				    }

				    if (available)
				    {
					    // inform button target only when editing state inhibits all keys - otherwise the active control
					    // itself must perform the keypress
					    if (!isInTouchInputOrEditing)
						    taskButton.PerformMouseDown ();
				    }
				    else
				    {
					    // do nothing but don't send event further on
				    }

				    // A matched hot key is always consumed, even when disabled or while editing,
				    // so it never reaches the navigator or the focused control.
				    e.Handled = true;
                    break;
                }
            }

            // determines if the currently active target control has focus navigation
            // on CurKeyDown.
            // bFocus is true if an Edit, a list or a tree is active,
            // and Backspace do the backspace operation to navigate back.

            bool bFocus = false;
            if (navigationController.NavigatableContainer != null)
            {
                try
                {
                    foreach (Control ctrl in WinFormUtils.GetAllControlsExcludeNonSelectedTabPages(navigationController.NavigatableContainer))
                    {
                        if (ctrl.Focused)
                        {
                            if (ctrl is TextBox)
                            {
                                // otherwise the whole .set .reset machinery is blocked and doesn't work
                                bool bPmOwner = false;
                                // A text box inside a PmControlBase does not count as focused text
                                // entry, so Back still navigates there.
                                for (Control parent = ctrl.Parent; parent != null; parent = parent.Parent)
                                {
                                    if (parent is de.dordato.pm.winforms.PmControlBase)
                                    {
                                        bPmOwner = true;
                                        break;
                                    }
                                }
                                if (!bPmOwner)
                                {
                                    bFocus = true;
                                    break;
                                }
                            }
                            else if (ctrl is ListBox || ctrl is de.dordato.messaging.MessageListView || ctrl is TreeView || ctrl is ListView)
                            {
                                bFocus = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            if (!isInTouchInputOrEditing)
            {
                // navigate back / forward by keypad or keyboard

                if (e.KeyData == Keys.BrowserBack || (!bFocus && e.KeyData == Keys.Back))
                {
                    if (UseBrowserNavigationKeys)
                    {
                        navigationController.NavigateBack();
                    }
                }
                else if (e.KeyData == Keys.BrowserForward || (!bFocus && (e.Shift && (e.KeyData & Keys.KeyCode) == Keys.Back)))
                {
                    if (UseBrowserNavigationKeys)
                    {
                        navigationController.NavigateForward();
                    }
                }
            }

            // Raises the KeyDown event for subscribers after the task bar's own handling.
            base.OnKeyDown(e);

            // if not done already - see if any navigator key has been pressed that is not function key
            // and edit control currently doesn't have the focus

            if (!e.Handled && !bFocus)
            {
                bool performed = navigationController.NavKeyDown (this, e.KeyData);
                if (!performed)
                {
                    // Escape and Return that the navigator did not use are still sent on through
                    // SendKey.
                    if (e.KeyData == Keys.Escape || e.KeyData == Keys.Return)
                    {
                        navigationController.SendKey (e.KeyData);
                    }
                }
            }
        }

	    /// <summary>
	    /// Mirrors PerformKeyDown for the release: modifiers are updated and the button with the
	    /// matching hot key, including open popup task bar buttons, gets its mouse-up without any
	    /// Enabled check.
	    /// </summary>
	    public void PerformKeyUp(KeyEventArgs e)
	    {
		    processCtrlKeyChange (e);

		    string key = MatrixTaskBar.GetHotKeyFromKeyData(e.KeyData & Keys.KeyCode);

            ArrayList alTaskButtons = new ArrayList (taskButtons);
            foreach (string s in htPopupTaskBarsByFullNavId.Keys)
            {
                if ((bool) htPopupTaskBarActivatedByFullNavId[s])
                {
                    MatrixTouchPopupTaskBar matrixPopupTaskBar = (MatrixTouchPopupTaskBar) htPopupTaskBarsByFullNavId[s];
                    alTaskButtons.AddRange (matrixPopupTaskBar.TaskButtons);
                }
            }
		
            foreach (FlexButton taskButton in alTaskButtons)
            {
                if ( key.Equals(taskButton.HotKey) )
                {
					// the button must check for emulation by itself
                    taskButton.PerformMouseUp();
				    e.Handled = true;
                    break;
                }
            }
            base.OnKeyUp(e);
        }

	    /// <summary>
	    /// Files must be added before PreInit, which reads them in the order added.
	    /// </summary>
	    public void AddMenuXmlFile(string sMenuXmlFile)
	    {
		    alMenuXmlFiles.Add(sMenuXmlFile);
	    }

	    /// <summary>
	    /// Rebuilds every task button from the current nodes, modifiers, modal state and
	    /// properties, then reopens the popup menus that should stay open. A call made while
	    /// another is running only schedules a later rebuild; the counter is lowered in finally, so
	    /// an exception does not block later rebuilds.
	    /// </summary>
	    public void InitVisualControls ()
	    {
		    // REENTRANCE
		    InitVisualControlsCallsCount ++;

		    try
		    {
			    if(InitVisualControlsCallsCount<2)
			    {
				    bool modifierModalState = false;
				    bool modalState = false;
				    bool bForceReloadPopupMenuState = false;

				    // o.k. be reentrant here
				    InhibitResizeContent = true;

				    // close all popup menus first
				    List<string> lstPopupMenuActivatedByFullNavId = new List<string>();
				    // Open popups are closed before the buttons they hang on are disposed, and
				    // their ids are kept so they can be reopened afterwards.
				    foreach (string s in htPopupMenuActivatedByFullNavId.Keys)
				    {
					    if ((bool) htPopupMenuActivatedByFullNavId[s])
					    {
						    lstPopupMenuActivatedByFullNavId.Add(s);
					    }
				    }
				
				    foreach (string s in lstPopupMenuActivatedByFullNavId)
					    ClosePopupMenu (s);

                    bool bPreviousPopupMenuStateNotEmpty = lstPopupMenuActivatedByFullNavId.Count > 0;

                    // Right after a user change the saved open set replaces the current one; ids
                    // whose nodes are gone or lack an inherited SavePopupMenuState="true" are
                    // skipped.
                    if (ReLoadPopupMenuState)
                    {
                        // do only once after start or change user
                        ReLoadPopupMenuState = false;
                        lstPopupMenuActivatedByFullNavId.Clear();
                        Function state = Function.FromString(MF.Services.PmDataViewForSetup.GetValue("User[" + MF.Services.UserManager.CurrentUser + "].PopupMenuState", 0));
                        foreach (string s in state.Arguments)
                        {
                            if (s.Length > 0)
                            {
                                NavNode n = NavigationController.GetNavNodeByFullNavId(s);
                                if (n != null && n.GetPropertyInherited("SavePopupMenuState", "false") == "true")
                                {
                                    lstPopupMenuActivatedByFullNavId.Add(s);
                                }
                            }
                        }
                    }

                    // open those which remains open
                    bool bPopupMenuStateNotEmpty = lstPopupMenuActivatedByFullNavId.Count > 0;
                    // True when the set went from empty to non-empty or back; in that case every
                    // known popup is rebuilt once below, even those that stay closed.
                    bForceReloadPopupMenuState = !(bPopupMenuStateNotEmpty == bPreviousPopupMenuStateNotEmpty);

				    // DialogNormalFKeys forces modal state; otherwise the current node's "Modal"
				    // property decides, and an empty or missing value means not modal.
				    if ( DialogNormalFKeys != null )
				    {
					    modalState = true;
				    }
				    else
				    {
					    try
					    {
						    NavNode currentNode = navigationController.CurrentNode;
						    if (currentNode != null)
						    {
							    string modalStr = currentNode.GetProperty("Modal");
							    if ( modalStr != null && modalStr != "" )
								    modalState = modalStr.ToLower().Equals("true");
						    }
					    }
					    catch
					    {
					    }
				    }

				    string ctrlStr = "";

		            if (!DisableModifierKeys)
		            {
			            if ((currentCtrlKeys & Keys.Shift) != 0)
			            {
				            if ((currentCtrlKeys & Keys.Control) != 0)
					            ctrlStr = "ShiftCtrl.";
				            else
					            ctrlStr = "Shift.";
			            }
			            else if ((currentCtrlKeys & Keys.Control) != 0)
				            ctrlStr = "Ctrl.";
		            }

				    // Image prefix for non-popup buttons; cleared once a button is redirected to a
				    // replacement node, whose plain "Image" then applies.
				    string prepend = ctrlStr;

				    // create flexbuttons
				    panelTaskButtons.Controls.Clear();
				
				    if (previousMenuItem != null)
				    {
					    previousMenuItem.FlexButton = null;
					    previousMenuItem = null;
				    }

				    PrepareFlexButtonsForDispose();

				    if (taskButtons != null)
				    {
					    foreach (NavNode n in Nodes)
						    n.FlexButton = null;
				    }

				    // The array length follows Nodes, while only buttons passing the visibility
				    // rules are added to the panel.
				    taskButtons = new FlexButton[Nodes.Length];

				    panelTaskButtons.ColumnCount = 0;
				    panelTaskButtons.SuspendLayout();
				    int i=0;
				    bool[] _bButtonIsPopupMenu = new bool[Nodes.Length];
				    foreach (NavNode n in Nodes)
				    {
					    NavNode navNode = n;
					    string xmlNodeName = navNode.GetProperty("XmlNodeName");

					    FlexButton taskButton = new FlexButton();
					    taskButton.Name = "MatrixTaskBar_" + n.FullNavId;
					    navNode.FlexButton = taskButton;

					    taskButton.Size = MenuItemSize;

					    taskButton.NumberFont = _TaskButtonHotKeyFont;

					    try
					    {
                            string hotKey = navNode.Properties["HotKey"];
						    if (hotKey != null)
							    taskButton.HotKey = hotKey;
					    }
					    catch (Exception)
					    {
					    }

					    // PopupMenu buttons ignore modifiers; all other buttons use the modifier
					    // name to pick "<Mod>Menu", "<Mod>.Visible" and similar properties.
					    string modifierProperty = "";
                        if (xmlNodeName != "PopupMenu")
                        {
                            if (!DisableModifierKeys)
                            {
                                if ((currentCtrlKeys & Keys.Shift) != 0)
                                {
                                    if ((currentCtrlKeys & Keys.Control) != 0)
                                        modifierProperty = "ShiftCtrl";
                                    else
                                        modifierProperty = "Shift";
                                }
                                else if ((currentCtrlKeys & Keys.Control) != 0)
                                    modifierProperty = "Ctrl";
                            }
                        }

				        // With captions hidden the button keeps only its node tag and is disabled;
				        // popup buttons are enabled again further down.
				        if (HideCaptions)
				        {
						    taskButton.Enabled = false;
						    taskButton.Tag = navNode;
					    }
					    else
					    {
                            bool dynamic = navNode.GetProperty("Dynamic").ToLower().Equals("true");
                            if (!dynamic)
                            {
						        string prependModifierProperty = null;
						        if (modifierProperty != "") prependModifierProperty = modifierProperty + "Menu";
						
						        string FullNavId = navNode.FullNavId;
						        taskButton.Tag = navNode;

						        // Under a modifier, "<Mod>Menu" names the node this button stands
						        // for: with Shift held and ShiftMenu set to another node's
						        // FullNavId, the button is tagged, captioned and enabled from that
						        // node. An empty value, or an id that is not found, leaves the
						        // button without a node, so it shows no text and is disabled.
						        if (prependModifierProperty != null)
						        {
							        FullNavId = navNode.GetProperty(prependModifierProperty);

							        // ask for "" - suppress modifier node binding
							        if (FullNavId == "")
							        {
								        // node is disabled - assign null and skip
								        navNode = null;
							        }
							        else
							        {
								        // change the node to the one assigned to the modified node
								        navNode = navigationController.RootNode.GetChildNode (FullNavId);

								        // if the node is defined then set the tag
								        if (navNode != null)
								        {
									        taskButton.Tag = navNode;
									        // and suppress prepending modifier string now
									        prepend = "";
								        }
							        }

							        // activate the modal state?
							        try
							        {
								        // "<Mod>Menu.Modal" on the current node puts the modified
								        // buttons into modal state.
								        if (navigationController.CurrentNode.GetProperty(prependModifierProperty + ".Modal").ToLower().Equals("true"))
									        modifierModalState = true;
							        }
							        catch (Exception)
							        {
							        }
						        }

						        if (navNode!=null)
						        {
							        taskButton.Text = MF.Services.TranslateServiceGeneral.Translate(navNode.Text, navNode.TextReplacements);
						        }
						        else
						        {
							        taskButton.Text = "";
						        }
                            }
                            else
                            {
						        taskButton.Tag = navNode;
						        taskButton.Text = MF.Services.TranslateServiceGeneral.Translate (navNode.Text, navNode.TextReplacements);
                            }

						    try
						    {
							    // Popup buttons get a two-image list: index 0 from ImageOpen,
							    // index 1 from ImageClose. With only ImageOpen given, both images
							    // are the same; with neither given, Image is used for both. The
							    // list is set only when both images load, and the index follows
							    // the open flag, adding a false flag if none exists.
							    if (xmlNodeName == "PopupMenu")
							    {
								    string imgUrlOpen  = GetProperty (n.FullNavId, "ImageOpen");
								    string imgUrlClose = GetProperty (n.FullNavId, "ImageClose");
                                    string imgUrl = GetProperty(n.FullNavId, "Image");
								    if (imgUrlOpen != "" && imgUrlClose == "")
								    {
									    imgUrlClose = imgUrlOpen;
                                    }
                                    else if (imgUrlOpen == "" && imgUrlClose == "" && imgUrl != "")
                                    {
                                        imgUrlOpen = imgUrl;
                                        imgUrlClose = imgUrl;
                                    }
								    if (imgUrlOpen != "" && imgUrlClose != "")
								    {
									    ImageList images = new ImageList ();
									    Image imgClose = MF.Services.GetDesignSpecificImage(imgUrlClose);
									    Image imgOpen = MF.Services.GetDesignSpecificImage(imgUrlOpen);
									    if (imgOpen != null && imgClose != null)
									    {
										    images.ImageSize = imgOpen.Size;
										    images.ColorDepth = ColorDepth.Depth32Bit;
										    images.Images.Add (imgOpen);
										    images.Images.Add (imgClose);
										    taskButton.ImageList = images;

										    bool bActivated = false;
										    if ( htPopupMenuActivatedByFullNavId.ContainsKey (n.FullNavId) )
											    bActivated = (bool) htPopupMenuActivatedByFullNavId[n.FullNavId];
										    else
											    htPopupMenuActivatedByFullNavId[n.FullNavId] = bActivated;
										
										    if ( bActivated )
											    taskButton.ImageIndex = 1;
										    else
											    taskButton.ImageIndex = 0;
									    }
								    }
							    }
							    else if (xmlNodeName == "PopupTaskBar")
							    {
								    string imgUrlOpen  = GetProperty (n.FullNavId, "ImageOpen");
								    string imgUrlClose = GetProperty (n.FullNavId, "ImageClose");
                                    string imgUrl = GetProperty(n.FullNavId, "Image");
								    if (imgUrlOpen != "" && imgUrlClose == "")
								    {
									    imgUrlClose = imgUrlOpen;
                                    }
                                    else if (imgUrlOpen == "" && imgUrlClose == "" && imgUrl != "")
                                    {
                                        imgUrlOpen = imgUrl;
                                        imgUrlClose = imgUrl;
                                    }
								    if (imgUrlOpen != "" && imgUrlClose != "")
								    {
									    ImageList images = new ImageList ();
									    Image imgClose = MF.Services.GetDesignSpecificImage(imgUrlClose);
									    Image imgOpen = MF.Services.GetDesignSpecificImage(imgUrlOpen);
									    if (imgOpen != null && imgClose != null)
									    {
										    images.ImageSize = imgOpen.Size;
										    images.ColorDepth = ColorDepth.Depth32Bit;
										    images.Images.Add (imgOpen);
										    images.Images.Add (imgClose);
										    taskButton.ImageList = images;

										    bool bActivated = false;
										    if ( htPopupTaskBarActivatedByFullNavId.ContainsKey (n.FullNavId) )
											    bActivated = (bool) htPopupTaskBarActivatedByFullNavId[n.FullNavId];
										    else
											    htPopupTaskBarActivatedByFullNavId[n.FullNavId] = bActivated;
										
										    if ( bActivated )
											    taskButton.ImageIndex = 1;
										    else
											    taskButton.ImageIndex = 0;
									    }
								    }
							    }
							    else
							    {
                                    // Other buttons show the "<prefix>Image" picture, so a Shift
                                    // variant can carry its own image.
                                    if (navNode != null)
                                    {
                                        string imgUrl = GetProperty(navNode.FullNavId, prepend + "Image");
                                        if (imgUrl != null && imgUrl != "")
                                        {
                                            Image img = MF.Services.GetDesignSpecificImage(imgUrl);
                                            if (img != null)
                                            {
                                                taskButton.Image = img;
                                            }
                                        }
                                    }
							    }
						    }
						    catch (Exception)
						    {
						    }

						    try
						    {
                                // A button is disabled when it has no node, when the user lacks
                                // the node's access level, or when "<modifier>.Enabled" reads
                                // "false" in any letter case.
                                if (navNode == null)
                                {
                                    taskButton.Enabled = false;
                                }
                                else if (!MF.Services.PmDataViewForSetup.RequestAccess(navNode.GetAccessLevel(), false))
							    {
								    taskButton.Enabled = false;
							    }
							    else
							    {
								    string buttonEnabledStr = GetProperty (navNode.FullNavId, ctrlStr + "Enabled");
								    taskButton.Enabled = !buttonEnabledStr.ToLower().Equals ("false");
							    }
						    }
						    catch (Exception)
						    {
						    }

                            try
                            {
                                if (navNode != null)
                                {
                                    // node property disabledifmodal was set to false...
                                    bool disabledIfModal = navNode.Properties.GetProperty("DisabledIfModal", "true") != "false";
                                    // Modal state disables non-dynamic buttons: the page's Modal
                                    // only without modifiers, the modifier's Modal only with
                                    // modifiers. A disabled bar disables every button unless its
                                    // node sets DisabledIfModal="false".
                                    if (dynamic == false)
                                        if ((modalState && currentCtrlKeys == 0) || (modifierModalState && currentCtrlKeys != 0))
                                            taskButton.Enabled = false;
                                    if (Enabled == false && disabledIfModal == true)
                                        taskButton.Enabled = false;
                                }
                            }
                            catch
                            {
                            }
                            taskButton.DisplayHotKey = DisplayHotKeys;
                            taskButton.WordWrap = TaskButtonWordWrap;
                            taskButton.IsDynamicTaskbarButton = dynamic;
					    }

					    // "BackColor" and "ForeColor" node properties, page-specific overrides
					    // included, replace the bar colors for this button.
					    Color buttonBackColor = BackColor;
					    try
					    {
						    if (navNode != null)
						    {
							    string buttonBackColorStr = GetProperty (navNode.FullNavId, "BackColor");
							    if (buttonBackColorStr != null && buttonBackColorStr != "")
								    buttonBackColor = WinFormUtils.GetColorFromString(buttonBackColorStr);
						    }
					    }
					    catch (Exception)
					    {
					    }

					    Color buttonForeColor = ForeColor;
					    try
					    {
						    if (navNode != null)
						    {
							    string buttonForeColorStr = GetProperty (navNode.FullNavId, "ForeColor");
							    if (buttonForeColorStr != null && buttonForeColorStr != "")
								    buttonForeColor = WinFormUtils.GetColorFromString(buttonForeColorStr);
						    }
					    }
					    catch (Exception)
					    {
					    }

                        // if taskbarbuttons should have the same look as other FlexButtons
                        // then skip this part
                        if (!MF.Services.TaskBarButtonsLikeFlexButtons)
                        {
					        taskButton.BackColor = buttonBackColor;
					        taskButton.ForeColor = buttonForeColor;
					        taskButton.SelectedBackColor = SelectedBackColor;
					        taskButton.SelectedForeColor = SelectedForeColor;
                        }
					    taskButton.Pressed += new EventHandler(taskButton_Pressed);
					    taskButton.Released += new EventHandler(taskButton_Released);
					    taskButton.Click += new EventHandler(taskButton_Click);
					    taskButtons[i] = taskButton;

					    // add node ONLY of the currently active type
					    bool bVisible1 = ! n.GetProperty("Visible").Equals("false");
					    bool bVisible2 = ! n.GetProperty(modifierProperty + ".Visible").Equals("");
					    bool bVisible3 = ! n.GetProperty(modifierProperty + ".Visible").Equals("false");

					    if ( modifierProperty == "" && bVisible1 ||
						    modifierProperty != "" && bVisible2 && bVisible3 ||
						    modifierProperty != "" && !bVisible2 && bVisible1)
					    {
						    // there is not navnode attached for disabled modifiers that have no taskbar button
						    if (navNode != null || MF.Services.GetConfigAttribute("UserInterface/HideEmptyTaskButtons", "false") != "true")
						    {
							    panelTaskButtons.Controls.Add (taskButton);
						    }
					    }

					    if (xmlNodeName == "PopupMenu")
					    {
						    // Popup buttons stay usable whatever the access, modal or HideCaptions
						    // checks above decided.
						    _bButtonIsPopupMenu[i] = true;
						    taskButton.Enabled = true;
					    }
					    else if (xmlNodeName == "PopupTaskBar")
					    {
						    _bButtonIsPopupMenu[i] = true;
						    taskButton.Enabled = true;

						    // An open popup task bar holds buttons of its own, so those are
						    // rebuilt too.
						    if ( htPopupTaskBarActivatedByFullNavId.ContainsKey (n.FullNavId) )
						    {
							    // if it is open we must gen the current controls
							    if ((bool) htPopupTaskBarActivatedByFullNavId[n.FullNavId])
							    {
								    MatrixTouchPopupTaskBar  matrixPopupTaskBar = (MatrixTouchPopupTaskBar) htPopupTaskBarsByFullNavId[n.FullNavId];
								    matrixPopupTaskBar.InitVisualControls();
							    }
						    }
					    }
					    else
					    {
						    // A button counts as active when its NavigationTarget is the current
						    // page, when it is itself the current node, or, for buttons with a
						    // NavNodeEventHandler, when the current page is its
						    // ButtonInvertedByNavId.
						    _bButtonIsPopupMenu[i] = false;

						    // check wether the currently active Navigatable is attached to the taskbar
						    bool bCurrentlyActive = false;
						    NavNode navNodeCurrent = navigationController.CurrentNode;
						    if (navNodeCurrent != null)
						    {
							    string linkedNavigatableFullId = n.GetProperty("NavigationTarget");
							    string navNodeEventHandlerIfAvail = n.GetProperty ("NavNodeEventHandler");
							    if (linkedNavigatableFullId != "" && linkedNavigatableFullId.Equals (navNodeCurrent.FullNavId))
							    {
								    bCurrentlyActive = true;
							    }
							    else if (n.FullNavId.Equals (navNodeCurrent.FullNavId))
							    {
								    // the NavNode self belongs to the content pane ...
								    bCurrentlyActive = true;
							    }
							    else if (navNodeEventHandlerIfAvail != "")
							    {
								    // a dedicated button is pressed ... see if it is inverted and part of YOUR taskbar
								    string buttonInvertedByIfAvail = n.GetProperty ("ButtonInvertedByNavId");
								    if (navNodeCurrent.FullNavId == buttonInvertedByIfAvail)
									    bCurrentlyActive = true;
							    }
						    }

						    // Leaf buttons and TaskButton elements are shown pressed; buttons with
						    // sub-navigatable children are shown selected instead.
						    if (InvertSelectedTaskButton)
						    {
							    if (xmlNodeName == "TaskButton" || n.VisibleChildNodes.Length < 1)
							    {
								    taskButton.ButtonPressed = bCurrentlyActive;
							    }
							    else if (n.SubNavigatableChildNodes.Length > 0)
							    {
								    taskButton.ButtonSelected = bCurrentlyActive;
							    }
						    }

						    if (bCurrentlyActive && n.SubNavigatableChildNodes.Length > 0)
						    {
							    taskButton.DisplaySubNavigationIcon = true;
						    }
						    else
						    {
							    taskButton.DisplaySubNavigationIcon = false;
						    }
					    }

					    if (navNode != null)
					    {
						    // Recorded under the replacement node's id when a modifier redirected
						    // the button.
						    htPopupMenuButtonsByFullNavId[navNode.FullNavId] = taskButton;
					    }
					    i++;
					    bButtonIsPopupMenu = _bButtonIsPopupMenu;
				    }
                    if (AlignVertically)
                    {
                        panelTaskButtons.VerticalConstraints = CreateFlexPanelConstraints();
                    }
                    else
                    {
                        panelTaskButtons.HorizontalConstraints = CreateFlexPanelConstraints();
                    }
				    panelTaskButtons.ResumeLayout();

				    // Resizing is allowed again before popups reopen, so reopened popups can
				    // shrink the container.
				    InhibitResizeContent = false; // ENDE REENTER

                    // reopen menu, if is enabled,
                    // or closes menu if has to be closed
                    List<string> a = new List<string>();
                    foreach (string s in htPopupMenuActivatedByFullNavId.Keys)
                    {
                        a.Add(s);
                    }
                    // Remembered popups reopen; when the open set changed between empty and
                    // non-empty, every other popup is opened and closed once so it is rebuilt in
                    // closed state.
                    foreach (string sFullNavId in a)
                    {
                        bool bActivate = (bool)htPopupMenuActivatedByFullNavId[sFullNavId];
                        if (lstPopupMenuActivatedByFullNavId.Contains(sFullNavId)) // ReOpen
                        {
                            OpenPopupMenu(sFullNavId);
                        }
                        else if (bForceReloadPopupMenuState)
                        {
                            OpenPopupMenu(sFullNavId);
                            ClosePopupMenu(sFullNavId);
                        }
                    }
			    }
			    else
			    {
				    // A rebuild was requested during a running one, so another is scheduled
				    // instead of nesting.
				    delayedCallbackSetProperty.Trigger();
			    }
		    }
		    finally
		    {
			    InitVisualControlsCallsCount --;
		    }
	    }

	    /// <summary>
	    /// Removes this bar's handlers and clears each button's node tag and images before
	    /// disposal, so disposed buttons raise no events here and keep no nodes alive.
	    /// </summary>
	    private void PrepareFlexButtonsForDispose()
	    {
		    if (taskButtons != null)
		    {
			    foreach (FlexButton fb in taskButtons)
			    {
				    if (fb != null)
				    {
					    fb.Pressed -= new EventHandler(taskButton_Pressed);
					    fb.Released -= new EventHandler(taskButton_Released);
					    fb.Click -= new EventHandler(taskButton_Click);
					    fb.Tag = null;
					    fb.Image = null;
					    fb.ImageList = null;
					    fb.Dispose();
				    }
			    }
		    }
	    }

        /// <summary>
        /// Changing it schedules a rebuild that re-applies the pressed and selected look.
        /// </summary>
        public bool InvertSelectedTaskButton
        {
            get
            {
                return _InvertSelectedTaskButton;
            }
            set
            {
                if (value != _InvertSelectedTaskButton)
                {
                    _InvertSelectedTaskButton = value;
                    delayedCallbackSetProperty.Trigger();
                }
            }
        }

	    /// <summary>
	    /// Rebuilds the node tree from the menu files; does nothing in design mode. RootNode is
	    /// emptied first, then each file is read from the resource folder or, if absent there, from
	    /// an embedded resource of the same name; a file found in neither place is reported as a
	    /// non-fatal error and skipped.
	    /// </summary>
	    public void PreInit(ProgressMonitor progressMonitor)
	    {
		    if (!DesignMode)
		    {
                fullPathResourceDirectory = MF.Services.ResourceDir.FullName;

                // remove the root node
                navigationController.RootNode.RemoveAllNodes();

                foreach (string sMenuXmlFile in alMenuXmlFiles)
                {
                    if (progressMonitor != null) MF.Services.ProgressMonitor.BeginTask(sMenuXmlFile, 2);

                    string xmlPath = Path.Combine(fullPathResourceDirectory, sMenuXmlFile);

                    // if the file at xmlPath doesnt exist, look in the assembly resources
                    // this happens for example when trying to use the default menu configuration.
                    Stream tmpStream = null;
                    if (File.Exists(xmlPath))
                    {
                        tmpStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
                    }
                    else
                    {
                        tmpStream = Utils.GetResourceStream(sMenuXmlFile);
                    }
                    
                    if (tmpStream == null)
                    {
                        MF.Services.HandleNonFatalError("Menu file '" + xmlPath + "' not found.");
                    }
                    else
                    {
                        XmlDocument xmlDocMenu = new XmlDocument();
                        // With no resolver, external entities and DTDs referenced by the file are
                        // not fetched.
                        xmlDocMenu.XmlResolver = null;
                        try
                        {
                            xmlDocMenu.Load(tmpStream);
                        }
                        catch (Exception eLoadXml)
                        {
                            // A malformed file stops PreInit with the file path in the message.
                            throw new ApplicationException("Exception loading menu structure XML file '" + xmlPath + "': " + eLoadXml.Message, eLoadXml);
                        }

                        if (progressMonitor != null) MF.Services.ProgressMonitor.PerformStep();

                        // initialize a navigation node for current menu item

                        if (xmlDocMenu.DocumentElement.Name != "MatrixTaskBar")
                            throw new Exception("Root element in menu structure definition XML file '" + xmlPath + "' must be 'MatrixTaskBar'");

                        // Attributes of the MatrixTaskBar root element, AutoStart for example,
                        // become RootNode properties; a later file overwrites values of an earlier
                        // one.
                        NameValueList root = new NameValueList(xmlDocMenu.DocumentElement.Attributes);
                        foreach (string key in root.AllKeys)
                        {
                            navigationController.RootNode.PutProperty(key, root[key]);
                        }

                        // for all root menu entry helper objects
                        foreach (XmlNode xmlNode in xmlDocMenu.DocumentElement.ChildNodes)
                        {
                            if (xmlNode is XmlElement)
                            {
                                // GlobalFKey elements build the global function-key tree used by
                                // updateDynamicButtons; all other elements become task-button
                                // nodes.
                                if (xmlNode.Name == "GlobalFKey")
                                {
                                    navigationController.GlobalFKeyRootNode.BuildChildNodeFromXml((XmlElement)xmlNode, progressMonitor);
                                }
                                else
                                {
                                    navigationController.RootNode.BuildChildNodeFromXml((XmlElement)xmlNode, progressMonitor);
                                }
                            }
                        }
                    }

                    if (progressMonitor != null) MF.Services.ProgressMonitor.EndTask();
                }
            }
	    }

	    public void Init (ProgressMonitor progressMonitor)
	    {
		    Init (progressMonitor, false);
	    }

	    /// <summary>
	    /// assumes that the XmlDoc has been initialized earlier and directs it's NavTree
	    /// via Create() into the member variables
        /// 
        /// parameter bUnconditionalNodesOnly: taskbar is recreated on both initial navigatable change and match happened.
        /// in the second case, initialize only flexbuttons, since we are already connected.
	    /// </summary>
	    public void Init (ProgressMonitor progressMonitor, bool bUnconditionalNodesOnly)
	    {
		    if (!DesignMode)
		    {
			    string cur = "";
			    try
			    {
                    cur = "MatrixTaskBar.Init.InitRecursively";
                    // Both trees must be initialized before FireConnectedEvent and before
                    // InitVisualControls reads their properties.
                    navigationController.GlobalFKeyRootNode.InitRecursively(bUnconditionalNodesOnly);
                    navigationController.RootNode.InitRecursively(bUnconditionalNodesOnly);
                    PerformanceMonitors.Instance.AddEntry("MatrixSystem", cur);

                    cur = "MatrixTaskBar.Init.FireConnectedEvent";
                    navigationController.FireConnectedEvent();
                    PerformanceMonitors.Instance.AddEntry("MatrixSystem", cur);

                    cur = "MatrixTaskBar.Init.InitVisualControls";                    
                    InitVisualControls();
                    PerformanceMonitors.Instance.AddEntry("MatrixSystem", cur);

                    // Read after the buttons exist; NavigateToAutoStart uses it later.
                    autoStart = navigationController.RootNode.GetProperty("AutoStart");

                    // Only a full init subscribes to user changes, removing first so repeated
                    // calls leave one handler, and runs the handler at once so the current user's
                    // favorites and saved popups load.
                    if (!bUnconditionalNodesOnly)
                    {
					    MF.Services.UserManager.CurrentUserChanged -= Services_CurrentUserChanged;
					    MF.Services.UserManager.CurrentUserChanged += Services_CurrentUserChanged;
					    Services_CurrentUserChanged (null, EventArgs.Empty);
                    }				
			    }
			    catch (Exception e)
			    {
                    PerformanceMonitors.Instance.Stop("MatrixSystem");
                    throw new ApplicationException("Exception (" + cur + "): " + e.Message, e);
			    }
		    }
	    }

	    /// <summary>
	    /// Acts only when the user really changed. Rebuilds the favorite entries of every
	    /// PopupMenu-type top node from the user's ';'-separated "PopupMenuFavorites" value, and
	    /// sets ReLoadPopupMenuState so the next rebuild restores that user's open popups.
	    /// </summary>
	    private void Services_CurrentUserChanged(object sender, EventArgs e)
	    {
		    string strUser = MF.Services.UserManager.CurrentUser;
		    if (!object.Equals (strUser, PrevUser)) // wenn der user wirklich gewechselt wird
		    {
                PrevUser = strUser;
                ReLoadPopupMenuState = true;

                //Favoriten laden
                string sPmDataViewportName = MF.Services.PmDataViewForSetup.GetValue("User[" + strUser + "].PopupMenuFavorites", 0);
                string[] saTargetFullNavIds = Parsing.getStringsFromTokenString(sPmDataViewportName, ';');
                foreach (NavNode n in Nodes)
                {
                    if (n.NavNodeType == "PopupMenu")
                    {
                        // alle favoriten löschen
                        foreach (NavNode child in n.ChildNodes)
                        {
                            // Favorite entries are the children carrying TargetFullNavId; other
                            // items of the popup are kept.
                            if (child.GetProperty("TargetFullNavId") != "")
                            {
                                n.RemoveNode(child);
                            }
                        }
                        
                        // und die aus regler neu laden
                        int count = 0;
                        // Each favorite is inserted before the current first child, so the list
                        // comes out reversed: "A;B" yields Favorite2 (B) above Favorite1 (A). Ids
                        // whose node no longer exists are skipped and do not use a number.
                        foreach (string s in saTargetFullNavIds)
                        {
                            if (s != "")
                            {
                                NavNode navTarget = NavigationController.GetNavNodeByFullNavId(s);
                                if (navTarget != null)
                                {
                                    count++;
                                    NameValueList nameValueList = new NameValueList();
                                    nameValueList.PutProperty("Text", navTarget.Text);
                                    nameValueList.PutProperty("TextArgs", navTarget.TextReplacements.ToString());
                                    nameValueList.PutProperty("HotKey", "");
                                    nameValueList.PutProperty("NavId", "Favorite" + count.ToString());
                                    nameValueList.PutProperty("AssemblyFile", "Matrix.Dll");
                                    nameValueList.PutProperty("Navigatable", "");
                                    // The NavNodeEventHandler value is the full name of
                                    // PopupFunctionFavorites in this class.
                                    nameValueList.PutProperty("NavNodeEventHandler", "de.dordato.framework.matrix.MatrixTaskBar.PopupFunctionFavorites");
                                    nameValueList.PutProperty("TargetFullNavId", s);
                                    NavNode newNode = new NavNode("MenuItem", nameValueList);
                                    newNode.Init();
                                    n.InsertBefore(newNode, n.ChildNodes[0]);
                                    newNode.Connect();
                                }
                            }
                        }
                        // update symbol ".."
                        if (n.FlexButton != null)
                        {
                            // Rebuilds the popup so it lists the new favorites.
                            MF.Services.MatrixTaskBar.ShowPopupMenu(n.FlexButton);
                            MF.Services.MatrixTaskBar.ShowPopupMenu(n.FlexButton);
                        }
                    }
                }
                // The rebuild also consumes ReLoadPopupMenuState.
                delayedCallbackSetProperty.Trigger();
            }
	    }

	    /// <summary>
	    /// An empty AutoStart does nothing; a navigation failure is reported as a non-fatal error.
	    /// </summary>
	    public void NavigateToAutoStart ()
	    {
            try
            {
                if (autoStart.Length > 0)
                    navigationController.NavigateTo(autoStart);
            }
            catch (Exception)
            {
                MF.Services.HandleNonFatalError("AutoStart page '" + autoStart + "' not found.");
            }
	    }

	    /// <summary>
	    /// Removes all children of the given node; no rebuild is scheduled here.
	    /// </summary>
	    public void RemoveMenuItemChildNodes (string id)
	    {
		    NavNode parentNode = navigationController.RootNode.GetChildNode (id);
		    parentNode.RemoveAllNodes();
	    }

	    /// <summary>
	    /// The snippet is wrapped in a dummy root so it may hold several sibling elements; each
	    /// becomes a child of the given node. No rebuild is scheduled here.
	    /// </summary>
	    public void AppendMenuItem (string fullId, string xmlSnippet)
	    {
		    NavNode parentNode = navigationController.RootNode.GetChildNode (fullId);
		
		    // initialize a navigation node for current menu item
		    XmlDocument xmlDocMenu = new XmlDocument();
		    xmlDocMenu.XmlResolver = null;
		    xmlDocMenu.LoadXml("<DummyTag>" + xmlSnippet + "</DummyTag>");
		
		    // for all root menu entry helper objects
		    foreach (XmlNode xmlNode in xmlDocMenu.DocumentElement.ChildNodes)
		    {
			    if (xmlNode is XmlElement)
			    {
				    parentNode.BuildChildNodeFromXml ((XmlElement) xmlNode, null);
			    }
		    }
	    }

	    /// <summary>
	    /// The value holds only until the next navigation, when OnBeforeNavigatableActivated clears
	    /// the table; fullId "X" and property "Enabled" are stored under "X/Enabled".
	    /// </summary>
	    public void SetPageSpecificProperty (string fullId, string propertyName, string propertyValue)
	    {
		    htPageSpecificProperties[fullId + "/" + propertyName] = propertyValue;
		    delayedCallbackSetProperty.Trigger ();
	    }

	    /// <summary>
	    /// A null value removes the property; an unknown id is ignored and schedules no rebuild.
	    /// </summary>
	    public void SetProperty (string fullId, string propertyName, string propertyValue)
	    {
		    NavNode navNode = navigationController.RootNode.GetChildNode (fullId);
		    if (navNode != null)
		    {
                if (propertyValue == null)
                {
                    navNode.Properties.Remove(propertyName);
                }
                else
                {
    			    navNode.PutProperty (propertyName, propertyValue);
                }
			    delayedCallbackSetProperty.Trigger ();
		    }
	    }

	    /// <summary>
	    /// Page-specific values win over node properties; null when neither an override nor the
	    /// node exists.
	    /// </summary>
	    public string GetProperty (string fullId, string propertyName)
	    {
		    string specificHit = (string) htPageSpecificProperties[fullId + "/" + propertyName];
		    if (specificHit != null)
			    return specificHit;

		    NavNode navNode = navigationController.RootNode.GetChildNode (fullId);
		    if (navNode == null)
			    return null;

		    string propertyValue = navNode.GetProperty (propertyName);
		    return propertyValue;
	    }

	    /// <summary>
	    /// Screen rectangle of the button whose node has the given id; a 50 x 50 rectangle at the
	    /// origin when none matches.
	    /// </summary>
	    public Rectangle GetTaskButtonBounds (string sFullNavId)
	    {
		    foreach (FlexButton taskButton in taskButtons)
		    {
			    NavNode navNode = taskButton.Tag as NavNode;
			    string flexButtonFullNavId = navNode.FullNavId;
			    if ( flexButtonFullNavId == sFullNavId )
			    {
				    return new Rectangle (taskButton.PointToScreen(new Point(0,0)), taskButton.Size);
			    }
		    }
		    return new Rectangle (0, 0, 50, 50);
	    }

        /// <summary>
        /// When true, modifiers are never added to key data, never select "Shift"/"Ctrl" property
        /// variants, and key events no longer update them; the dynamic buttons are refreshed at
        /// once.
        /// </summary>
        public bool DisableModifierKeys
        {
            get
            {
                return _DisableModifierKeys;
            }
            set
            {
                if (value != _DisableModifierKeys)
                {
                    _DisableModifierKeys = value;
                    updateDynamicButtons();
                }
            }
        }

        /// <summary>
        /// Setting null returns the dynamic buttons to the current node's own FKeys list.
        /// </summary>
        public string DialogNormalFKeys
        {
            get
            {
                return _DialogNormalFKeys;
            }
            set
            {
                if (value != _DialogNormalFKeys)
                {
                    _DialogNormalFKeys = value;
                    updateDynamicButtons();
                }
            }
        }
	
        /// <summary>
        /// Ids of all popup menus built so far, open or closed.
        /// </summary>
        public string[] GetAllPopupMenuNavIds()
        {
            List<string> l = new List<string>();
            foreach (string s in htPopupMenusByFullNavId.Keys)
            {
                l.Add(s);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Filter is case-insensitive: "all", "opened" or "closed"; any other value gives an empty
        /// array. The open and closed lists come from the flag table, which may also hold ids whose
        /// popup was never built.
        /// </summary>
        public string[] GetAllPopupMenuNavIds(string sFilter)
        {
            List<string> l = new List<string>();
            if (sFilter.ToLower() == "all")
            {
                l.AddRange(GetAllPopupMenuNavIds());
            }
            else if (sFilter.ToLower() == "opened")
            {
                foreach (string s in htPopupMenuActivatedByFullNavId.Keys)
                {
                    if ((bool)htPopupMenuActivatedByFullNavId[s])
                    {
                        l.Add(s);
                    }
                }
            }
            else if (sFilter.ToLower() == "closed")
            {
                foreach (string s in htPopupMenuActivatedByFullNavId.Keys)
                {
                    if (!(bool)htPopupMenuActivatedByFullNavId[s])
                    {
                        l.Add(s);
                    }
                }
            }
            return l.ToArray();
        }
	
	    /// <summary>
	    /// Kept apart from the control's own enabled state, which stays untouched: false turns open
	    /// popup menus modal and, through the rebuild, disables task buttons unless their node sets
	    /// DisabledIfModal="false".
	    /// </summary>
	    public virtual bool Enabled
	    {
		    get
		    {
			    return _Enabled;
		    }
		    set
		    {
			    if (_Enabled != value)
			    {
				    _Enabled = value;
				
				    // disable all opened popup menus...
				    foreach (string sFullNavId in htPopupMenusByFullNavId.Keys)
				    {
					    MatrixTouchPopupMenu matrixPopupMenu = htPopupMenusByFullNavId[sFullNavId] as MatrixTouchPopupMenu;
					    if (matrixPopupMenu != null)
					    {
						    matrixPopupMenu.Modal = ! Enabled;
					    }
				    }
				
				    OnEnabledChanged (EventArgs.Empty);
				    delayedCallbackSetProperty.Trigger();
			    }
		    }
	    }

	     /// <summary>
	     /// No rebuild is scheduled; buttons pick up the value at the next one.
	     /// </summary>
	     [DefaultValue(true)]
	    public bool DisplayHotKeys
	    {
		    get
		    {
			    return _DisplayHotKeys;
		    }
		    set 
		    {
			    _DisplayHotKeys = value;
		    }
	    }

	    /// <summary>
	    /// A change recolors every FlexButton and popup through OnSelectedBackColorChanged.
	    /// </summary>
	    public Color SelectedBackColor
	    {
		    get
		    {
			    return _SelectedBackColor;
		    }
		    set
		    {
			    if (!value.Equals (_SelectedBackColor))
			    {
				    _SelectedBackColor = value;
				    OnSelectedBackColorChanged (new EventArgs());
			    }
		    }
	    }

	    /// <summary>
	    /// Stored in the task panel; existing popup menus are updated, new ones copy it when built.
	    /// </summary>
	    [DefaultValue(0)]
	    public int Borderwidth
	    {
		    get
		    {
			    return panelTaskButtons.BorderWidth;
		    }
		    set
		    {
			    if (panelTaskButtons.BorderWidth != value)
			    {
				    panelTaskButtons.BorderWidth = value;

				    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
				    {
					    if (popupMenu != null)
						    popupMenu.Borderwidth = Borderwidth;
				    }
			    }
		    }

	    }

	    /// <summary>
	    /// Same storage and propagation as Borderwidth.
	    /// </summary>
	    [DefaultValue(0)]
	    public int Spacing
	    {
		    get
		    {
			    return panelTaskButtons.Spacing;
		    }
		    set
		    {
			    if (panelTaskButtons.Spacing != value)
			    {
				    panelTaskButtons.Spacing = value;

				    // align to flexPanel
				    foreach (MatrixTouchPopupMenu popupMenu in htPopupMenusByFullNavId.Values)
				    {
					    if (popupMenu != null)
						    popupMenu.Spacing = Spacing;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Applied to the buttons through a scheduled rebuild.
	    /// </summary>
	    [DefaultValue(false)]
	    public bool TaskButtonWordWrap
	    {
		    get
		    {
			    return _TaskButtonWordWrap;
		    }
		    set
		    {
			    if (_TaskButtonWordWrap != value)
			    {
				    _TaskButtonWordWrap = value;
				    delayedCallbackSetProperty.Trigger();
			    }
		    }

	    }

	    /// <summary>
	    /// The check covers null on either side; a change schedules a rebuild, and drop-downs use
	    /// the font when ShowMenu builds them.
	    /// </summary>
	    [DefaultValue(null)]
	    public Font MenuTextFont
	    {
		    get
		    {
			    return _MenuTextFont;
		    }
		    set
		    {
			    if ( (value == null && _MenuTextFont != null) || (value != null && !value.Equals(_MenuTextFont)) )
			    {
				    _MenuTextFont = value;
				    delayedCallbackSetProperty.Trigger();
			    }
		    }
	    }

	    /// <summary>
	    /// No rebuild is scheduled; drop-downs and popups built later use the new font.
	    /// </summary>
	    [DefaultValue(null)]
	    public Font MenuHotKeyFont
	    {
		    get
		    {
			    return _MenuHotKeyFont;
		    }
		    set
		    {
			    if ( (value == null && _MenuHotKeyFont != null) || (value != null && !value.Equals(_MenuHotKeyFont)) )
			    {
				    _MenuHotKeyFont = value;
			    }
		    }
	    }


	    /// <summary>
	    /// Applied to the button hot-key numbers through a scheduled rebuild.
	    /// </summary>
	    [DefaultValue(null)]
	    public Font TaskButtonHotKeyFont
	    {
		    get
		    {
			    return _TaskButtonHotKeyFont;
		    }
		    set
		    {
			    if ( (value == null && _TaskButtonHotKeyFont != null) || (value != null && !value.Equals(_TaskButtonHotKeyFont)) )
			    {
				    _TaskButtonHotKeyFont = value;
				    delayedCallbackSetProperty.Trigger();
			    }
		    }
	    }

	    /// <summary>
	    /// A change recolors every FlexButton and popup through OnSelectedForeColorChanged.
	    /// </summary>
	    public Color SelectedForeColor
	    {
		    get
		    {
			    return _SelectedForeColor;
		    }
		    set
		    {
			    if (!value.Equals (_SelectedForeColor))
			    {
				    _SelectedForeColor = value;
				    OnSelectedForeColorChanged (new EventArgs());
			    }
		    }
	    }

	    /// <summary>
	    /// Existing drop-downs take it at once; task buttons use it only at the next rebuild, which
	    /// this setter does not schedule.
	    /// </summary>
	    public Size MenuItemSize
	    {
		    get
		    {
			    return _MenuItemSize;
		    }
		    set
		    {
			    _MenuItemSize = value;
			    foreach (MatrixMenu matrixMenu in htMenusByFullNavId.Values)
			    {
				    matrixMenu.MenuItemSize = value;
			    }
		    }
	    }

	    [Description("Fired when the selected task button changed or a menu item from the start menu was selected.")]
	    public event StringEventHandler Selected;

        public bool InOnSelected
        {
            get
            {
                return bInOnSelected;
            }
        }

        /// <summary>
        /// Acts on the node with the given id: a borrowed global F-key is performed; a node with
        /// KeyData is played as a key press and release and then sent on; any other node is
        /// navigated to, recorded in history unless NoHistory="true" is inherited. Selected is
        /// raised even for unknown ids, and nested calls return at once.
        /// </summary>
        public void OnSelected(StringEventArgs e)
        {
            if (bInOnSelected) return;
            bInOnSelected = true;

            try
            {
                MF.Services.UserManager.UserReTriggerLogOnTime();
                NavNode navNodeClicked = navigationController.GetNavNodeByFullNavId(e.Data);
                if (navNodeClicked != null)
                {
                    NavNode navGlobalFKey = navNodeClicked.GlobalFKeyNode;
                    if (navGlobalFKey != null)
                    {
                        navigationController.PerformGlobalFKey(navGlobalFKey);
                    }
                    else
                    {
                        Keys keyData = navNodeClicked.KeyData;

                        if (keyData != 0)
                        {
                            if (!DisableModifierKeys)
                                keyData |= currentCtrlKeys;
                            // The guard is lifted only around the synthetic key events so their
                            // hot-key matching can press and release the buttons, and set again
                            // before SendKey.
                            bInOnSelected = false;
                            OnKeyDown(new KeyEventArgs(keyData));
                            OnKeyUp(new KeyEventArgs(keyData));
                            bInOnSelected = true;
                            navigationController.SendKey(keyData);
                        }
                        else
                        {
                            navigationController.NavigateTo(e.Data, navNodeClicked.GetPropertyInherited("NoHistory") != "true");
                        }
                    }
                }
                if (Selected != null)
                {
                    Selected(this, e);
                }
            }
            finally
            {
                bInOnSelected = false;
            }
        }

	    [Description("Fired when the selected task button changed or a menu item from the start menu was selected, and a Navigatable will be activated.")]
	    public event StringEventHandler BeforeNavigatableActivated;

	    /// <summary>
	    /// Page-specific overrides belong to the page being left, so they are dropped before
	    /// subscribers run.
	    /// </summary>
	    protected void OnBeforeNavigatableActivated(StringEventArgs e)
	    {
		    htPageSpecificProperties.Clear ();
		    if (BeforeNavigatableActivated != null)
		    {
			    BeforeNavigatableActivated (this, e);
		    }
	    }

	    [Description("Fired when the selected task button changed or a menu item from the start menu was selected, and a Navigatable has been activated.")]
	    public event StringEventHandler AfterNavigatableActivated;

	    /// <summary>
	    /// Scheduled rebuild so the buttons reflect the page that just became active.
	    /// </summary>
	    protected void OnAfterNavigatableActivated(StringEventArgs e)
	    {
		    if (AfterNavigatableActivated != null)
		    {
			    AfterNavigatableActivated (this, e);

		    }
		    delayedCallbackSetProperty.Trigger ();
	    }

	    public event EventHandler Popup;

	    protected void OnPopup(EventArgs e)
	    {
		    if (Popup != null)
		    {
			    Popup (this, e);
		    }
	    }

	    public event EventHandler PopupMenuChanged;

	    /// <summary>
	    /// Raised after each popup menu rebuild in ShowPopupMenu.
	    /// </summary>
	    protected void OnPopupMenuChanged (EventArgs e)
	    {
		    if (PopupMenuChanged != null)
		    {
			    PopupMenuChanged (this, e);

		    }
	    }

	    private void delayedCallbackSetProperty_Elapsed(object sender, EventArgs e)
	    {
		    // The rebuild waits until the control's handle exists, re-triggering itself until
		    // then. A call that still came on the timer's thread (the handle was created meanwhile)
		    // re-triggers too, so the rebuild runs on the control's thread. Under Mono, Created is
		    // already true and InvokeRequired still false while the handles are being created, so
		    // the timer's (pool) thread is recognised by itself.
		    if (Created && !InvokeRequired && !System.Threading.Thread.CurrentThread.IsThreadPoolThread)
		    {
			    InitVisualControls();
		    }
		    else
		    {
			    delayedCallbackSetProperty.Trigger();
		    }
	    }

	    /// <summary>
	    /// Every TabPage in the added control's subtree takes the body background, foreground and
	    /// normal font from the services.
	    /// </summary>
	    private void NavigatableContainer_ControlAdded(object sender, ControlEventArgs e)
	    {
		    foreach (Control rawChild in WinFormUtils.GetAllControls (e.Control))
		    {
			    TabPage child = rawChild as TabPage;
			    if (child != null)
			    {
				    child.BackColor = MF.Services.BodyBackgroundColor;
				    child.ForeColor = MF.Services.BodyForegroundColor;
				    child.Font = MF.Services.NormalTextFont;
			    }
		    }
	    }

        // ########################################################################
        // popup functions
        // ########################################################################

        public static void PopupFunctionNavigateBack(object sender, NavNodeEventArgs e)
        {
            // Static popup functions run on the shared task bar and navigation controller of
            // MF.Services, not on a particular instance.
            MF.Services.NavigationController.NavigateBack();
        }

        public static void PopupFunctionNavigateForward (object sender, NavNodeEventArgs e)
	    {
		    MF.Services.NavigationController.NavigateForward();
	    }

	    public static void PopupFunctionNavigateUp (object sender, NavNodeEventArgs e)
	    {
		    MF.Services.MatrixTaskBar.NavigateUp();
	    }

        public static void PopupFunctionTouchKeyboard(object sender, NavNodeEventArgs e)
        {
            // Sends Return through the navigator as if pressed, with no sender.
            MF.Services.NavigationController.NavKeyDown(null, Keys.Return);
        }

        public static void PopupFunctionCalculator(object sender, NavNodeEventArgs e)
        {
            try
            {
                System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process p in procs)
                {
                    if (p.ProcessName.ToLower().Contains("calc"))
                    {
                        p.Kill();
                    }
                }
                System.Diagnostics.Process.Start("calc.exe");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the screen area of the navigatable container into a new bitmap of its client
        /// size, which the caller then owns.
        /// </summary>
        private static Bitmap GetCurrentNavigatableSnapShot()
        {
            Control ctrl = MF.Services.NavigationController.NavigatableContainer;
            Bitmap snap = new Bitmap(ctrl.ClientRectangle.Width, ctrl.ClientRectangle.Height);
            using (Graphics g = Graphics.FromImage(snap))
            {
                g.CopyFromScreen(ctrl.PointToScreen(ctrl.Location), new Point(0, 0), ctrl.Size);
            }
            return snap;
        }
        
        /// <summary>
        /// Toggles the current page as a favorite: walks upward from the clicked entry through its
        /// earlier siblings, counting them. A sibling already pointing at the page is removed and
        /// the entries above it renumbered; reaching the top adds a new entry above the topmost
        /// sibling, numbered by the count. The ';'-joined targets are stored for the current user
        /// and the popup rebuilt.
        /// </summary>
        public static void PopupFunctionFavoritesAdd(object sender, NavNodeEventArgs e)
        {
            try
            {
                NavNode navThis = e.NavNode;
                string save;
                NavNode navLocation = MF.Services.NavigationController.CurrentNode;
                string current = navLocation.FullNavId;
                NavNode n = navThis;
                int countDoc = 0;

                while (true)
                {
                    NavNode temp = n;
                    n = n.GetPreviousSibling();
                    countDoc++;

                    if (n == null)
                    {
                        // hinzufügen
                        NameValueList nameValueList = new NameValueList();
                        nameValueList.PutProperty("HotKey", "");
                        nameValueList.PutProperty("NavId", "Favorite" + countDoc.ToString());
                        nameValueList.PutProperty("AssemblyFile", "Matrix.Dll");
                        nameValueList.PutProperty("Navigatable", "");
                        nameValueList.PutProperty("NavNodeEventHandler", "de.dordato.framework.matrix.MatrixTaskBar.PopupFunctionFavorites");
                        nameValueList.PutProperty("TargetFullNavId", current);
                        NavNode newNode = new NavNode("MenuItem", nameValueList);
                        newNode.Init();
                        nameValueList.PutProperty("Text", navLocation.Text);
                        nameValueList.PutProperty("TextArgs", navLocation.TextReplacements.ToString());
                        navThis.ParentNode.InsertBefore(newNode, temp);
                        newNode.Connect();
                        break;
                    }
                    else
                    {
                        // current node schon vorhanden -> entfernen
                        if (n.GetProperty("TargetFullNavId") == current)
                        {
                            navThis.ParentNode.RemoveNode(n);
                            n = temp.GetPreviousSibling();

                            // reindizieren
                            while (n != null)
                            {
                                // Entries above the removed one take numbers from the removed
                                // one's position upward, keeping the topmost entry highest as the
                                // loader numbers them.
                                n.PutProperty("NavId", "Favorite" + countDoc.ToString());
                                n = n.GetPreviousSibling();
                                countDoc++;
                            }
                            break;
                        }
                    }
                }
                // sfullnavids speichern
                save = "";
                foreach (NavNode s in navThis.ParentNode.ChildNodes)
                {
                    string targetFullNavId = s.GetProperty("TargetFullNavId");
                    if (targetFullNavId != "")
                    {
                        save = save + targetFullNavId + ";";
                    }
                }
                if (MF.Services.UserManager.CurrentUser != "")
                {
                    MF.Services.PmDataViewForSetup.SetValue("User[" + MF.Services.UserManager.CurrentUser + "].PopupMenuFavorites", 0, save);
                }
                MF.Services.MatrixTaskBar.ShowPopupMenu(navThis.ParentNode.FlexButton);
                MF.Services.MatrixTaskBar.ShowPopupMenu(navThis.ParentNode.FlexButton);
            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }
        }

        public static void PopupFunctionFavorites(object sender, NavNodeEventArgs e)
        {
            NavNode n = e.NavNode;
            string targetFullNavId = n.GetProperty("TargetFullNavId");
            NavNode navTarget = MF.Services.NavigationController.GetNavNodeByFullNavId(targetFullNavId);
            bool ok = true;

            // The target and every ancestor must pass their AccessLevel and not have
            // Enabled="false". Otherwise the favourite is removed and the earlier siblings are
            // renumbered from this entry's number ("Favorite<n>" NavId), as FavoritesAdd does.
            while (navTarget != null)
            {
                int access = 0;
                try
                {
                    access = int.Parse(navTarget.Properties.GetProperty("AccessLevel", "0"));
                }
                catch
                {
                }
                if (!MF.Services.PmDataViewForSetup.RequestAccess(access, false))
                {
                    ok = false;
                    break;
                }

                if (navTarget.Properties.GetProperty("Enabled", "true") == "false")
                {
                    ok = false;
                    break;
                }

                navTarget = navTarget.ParentNode;
            }

            if (ok)
            {
                MF.Services.NavigationController.NavigateTo(targetFullNavId);
            }
            else
            {
                NavNode popupNode = n.ParentNode;
                NavNode navTemp = n.GetPreviousSibling();
                // NavIds of favorites have the form "Favorite<n>", so "Favorite7" gives 7, the
                // number the entries above inherit.
                int number = int.Parse(n.GetProperty("NavId").Substring("Favorite".Length));
                popupNode.RemoveNode(n);
                while (navTemp != null)
                {
                    navTemp.PutProperty("NavId", "Favorite" + number.ToString());
                    navTemp = navTemp.GetPreviousSibling();
                    number++;
                }
                MF.Services.MatrixTaskBar.ShowPopupMenu(popupNode.FlexButton);
                MF.Services.MatrixTaskBar.ShowPopupMenu(popupNode.FlexButton);
            }
        }

        public static void PopupFunctionSaveAll(object sender, NavNodeEventArgs e)
        {
            // Asks only when there are unsaved changes in the setup view; the dialog is shown
            // through the task bar.
            if (MF.Services.PmDataViewForSetup.IsAnyDirty())
            {
                FormMessageBoxWithTimeout frmM = new FormMessageBoxWithTimeout();
                frmM.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Alle geänderten Werte speichern und aktivieren?");
                frmM.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Meldung");
                frmM.MessageBoxButtons = MessageBoxButtons.YesNo;
                frmM.MessageBoxIcon = MessageBoxIcon.Question;
                DialogResult dia = frmM.ShowDialogUsingTaskBar(MF.Services.FormMain);

                if (dia == DialogResult.Yes)
                {
                    MF.Services.FormMain.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    // save all
                    MF.Services.PmDataViewForSetup.SaveAll();

                    // if the operation view uses a different viewport, reload it
                    // to keep it consistent with the saved values
                    if (MF.Services.PmDataViewForSetup.PmDataViewport.GetPmDataViewportIndex() != MF.Services.PmDataViewForOperation.PmDataViewport.GetPmDataViewportIndex())
                    {
                        MF.Services.PmDataViewForOperation.LoadAll();
                    }

                    MF.Services.FormMain.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        public static void PopupFunctionLoadAll(object sender, NavNodeEventArgs e)
        {
            // Asks only when there are unsaved changes, then reloads the setup view from storage
            // and drops those changes.
            if (MF.Services.PmDataViewForSetup.IsAnyDirty())
            {
                FormMessageBoxWithTimeout frmM = new FormMessageBoxWithTimeout();
                frmM.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Alle geänderten Werte verwerfen und gespeicherte Werte laden?");
                frmM.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Meldung");
                frmM.MessageBoxButtons = MessageBoxButtons.YesNo;
                frmM.MessageBoxIcon = MessageBoxIcon.Question;
                DialogResult dia = frmM.ShowDialogUsingTaskBar(MF.Services.FormMain);

                if (dia == DialogResult.Yes)
                {
                    MF.Services.FormMain.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                    // load all
                    MF.Services.PmDataViewForSetup.LoadAll();
                    MF.Services.FormMain.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        public static void PopupFunctionUp(object sender, NavNodeEventArgs e)
        {
            // Fed in as a key press only, with no matching release.
            MF.Services.MatrixTaskBar.PerformKeyDown(new KeyEventArgs(Keys.Up));
        }

        public static void PopupFunctionDown(object sender, NavNodeEventArgs e)
        {
            MF.Services.MatrixTaskBar.PerformKeyDown(new KeyEventArgs(Keys.Down));
        }

        public static void PopupFunctionShift(object sender, NavNodeEventArgs e)
        {
            // Latches or releases Shift through StoreCtrlKeys; the Ctrl and ShiftCtrl functions
            // below do the same for their keys.
            MF.Services.MatrixTaskBar.StoreCtrlKeys(Keys.Shift);
        }

        public static void PopupFunctionCtrl(object sender, NavNodeEventArgs e)
        {
            MF.Services.MatrixTaskBar.StoreCtrlKeys(Keys.Control);
        }

        public static void PopupFunctionShiftCtrl(object sender, NavNodeEventArgs e)
        {
            MF.Services.MatrixTaskBar.StoreCtrlKeys(Keys.Shift | Keys.Control);
        }

    }
}
