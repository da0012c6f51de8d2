/*
 * Shows a borderless, topmost popup menu with one FlexButton per NavNode, and opens nested
 * instances of itself for nodes that have visible child nodes. Each instance links to the menu
 * that opened it (parentMenu) and to the one it opened (subMenu), and hiding, focus return and the
 * Selected event all walk up this chain. Show must run before any buttons exist. Mouse clicks, hot
 * keys and the right arrow all lead to a node's children being opened; clicking a leaf hides the
 * whole chain and raises Selected with the node's FullNavId. Two timers defer work: one replays a
 * click caught during deactivation, and the other opens a stored path of nodes once the menu is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;

using de.dordato.util;
using de.dordato.interfaces;
using de.dordato.tl.winforms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix {
    public class MatrixMenu : Form, NonTranslatable {

        /// <summary>
        /// Shared by all instances, with one DelayedCallback per parent-node FullNavId. An entry is
        /// created the first time that node's children are shown while PreventFastReShow is set,
        /// and this code only ever adds entries.
        /// </summary>
        private static Dictionary<string, DelayedCallback> dictDelCallbacksByNavNodes = new Dictionary<string,DelayedCallback>();

        /// <summary>
        /// When true, Show returns at once for a parent node whose DelayedCallback still reports
        /// Triggered (its Delay is set to 200), leaving the menu unchanged.
        /// </summary>
        public static bool  PreventFastReShow = false;
        /// <summary>
        /// Decides what Show does when the items do not fit the screen working area. True shrinks
        /// every button so that all of them fit. False keeps the item height, fills the
        /// working-area height and narrows the buttons by 16 pixels beside the auto-scrolling
        /// panel.
        /// </summary>
        public static bool ShrinkNotScroll = false;

        private IContainer components;
        /// <summary>
        /// Holds only the FlexButtons that Show adds, in node order. performButtonClick and the
        /// hot-key path use a button's TabIndex as its index in this collection.
        /// </summary>
        private Panel flexPanel;
        private WinFormTranslator winFormTranslator;
        /// <summary>
        /// Ticks every 50 ms once Show has started it for a pending nodeToShow; the tick handler
        /// switches it off again.
        /// </summary>
        private System.Windows.Forms.Timer timerNodeToShow;
        /// <summary>
        /// No Interval is set, so the WinForms default of 100 ms applies. It replays a click that
        /// OnDeactivate found on an ancestor menu's button.
        /// </summary>
        private System.Windows.Forms.Timer timerPostButtonClick;

        public MatrixMenu() {
            InitializeComponent();
        }

        /// <summary>
        /// The panel and the form both start at 256×80, and the panel is anchored on all four
        /// sides, so it follows every Width and Height change that Show makes. BeginInit and
        /// EndInit bracket the translator's setup with this form as ParentForm and the
        /// MatrixGeneral service.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.flexPanel = new Panel();
            this.timerPostButtonClick = new System.Windows.Forms.Timer(this.components);
            this.winFormTranslator = new WinFormTranslator(this.components);
            this.timerNodeToShow = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)this.winFormTranslator).BeginInit();
            this.SuspendLayout();
            // 
            // flexPanel
            // 
            this.flexPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.flexPanel.AutoScroll = true;
            this.flexPanel.Location = new Point(0, 0);
            this.flexPanel.Name = "flexPanel";
            this.flexPanel.Size = new Size(256, 80);
            this.flexPanel.TabIndex = 0;
            // 
            // timerPostButtonClick
            // 
            this.timerPostButtonClick.Tick += new EventHandler(this.timerPostButtonClick_Tick);
            // 
            // winFormTranslator
            // 
            this.winFormTranslator.ParentForm = this;
            this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
            // 
            // timerNodeToShow
            // 
            this.timerNodeToShow.Interval = 50;
            this.timerNodeToShow.Tick += new EventHandler(this.timerNodeToShow_Tick);
            // 
            // MatrixMenu
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(256, 80);
            this.ControlBox = false;
            this.Controls.Add(this.flexPanel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MatrixMenu";
            this.Text = "MatrixMenu";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)this.winFormTranslator).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Copies this menu's colours, fonts and item size so nested levels look the same. It sets
        /// no parent, location or Modal; Show and the caller supply those afterwards. The colour
        /// setters touch no buttons yet, because the new menu has none.
        /// </summary>
        internal MatrixMenu CreateSubMenu(){
            MatrixMenu subMenu = new MatrixMenu();
            subMenu.BackColor = this.BackColor;
            subMenu.ForeColor = this.ForeColor; 
            subMenu.SelectedBackColor = this._SelectedBackColor;
            subMenu.SelectedForeColor = this._SelectedForeColor;
            subMenu.Font = this.Font;
            subMenu.HotKeyFont = this.HotKeyFont;
            subMenu.MenuItemSize = this.MenuItemSize;

            return subMenu;
        }

        /// <summary>
        /// When this window becomes active again, keyboard focus returns to the selected button.
        /// The range check skips the -1 "no selection" value and any index past the current
        /// buttons.
        /// </summary>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            if (this.SelectedIndex >= 0 && this.SelectedIndex < this.flexPanel.Controls.Count) {
                this.flexPanel.Controls[SelectedIndex].Focus();
            }
        }

        /// <summary>
        /// Set while this code hides menus itself, so that OnDeactivate, which such hiding can
        /// raise, skips its mouse-based handling.
        /// </summary>
        private bool internallyDeactivated = false;
        /// <summary>
        /// Walks from this menu up through parentMenu and hides each level until it reaches
        /// parentMenuToStop. That menu stays open and only has its subMenu cleared. With null
        /// nothing matches, so every level up to the root is hidden. Example: R opened A and A
        /// opened B; B.HideSubMenuChain(R) hides B, then A, and leaves R with subMenu null.
        /// </summary>
        private void HideSubMenuChain(MatrixMenu parentMenuToStop){
            try {
                internallyDeactivated = true;
                MatrixMenu currentMenu = this;
                while (currentMenu != null) {
                    if (currentMenu == parentMenuToStop) {
                        currentMenu.subMenu = null;
                        break;
                    } else {
                        // This may dispose currentMenu. Reading its parentMenu on the next step
                        // still works, because Dispose clears parent but not parentMenu.
                        currentMenu.HideThisSubMenu();
                    }
                    currentMenu = currentMenu.parentMenu;
                }
            } finally {
                internallyDeactivated = false;
            }
        }

        /// <summary>
        /// Removes only this level. A menu opened from another MatrixMenu is unlinked from it and
        /// disposed. A menu opened by anything else is just hidden, with its selection and subMenu
        /// reset. Focus then goes back to the parent menu; if there is none and a FlexButton opened
        /// this menu, that button is shown as unselected.
        /// </summary>
        private void HideThisSubMenu() {
            try {
                internallyDeactivated = true;
                MatrixMenu menuToHide = this;
                if (menuToHide.parent is MatrixMenu){
                    // was created on demand
                    menuToHide.parentMenu.subMenu = null;
                    // Dispose also disposes this menu's own subMenu, so all deeper levels go with
                    // it.
                    menuToHide.Dispose();
                }
                else{
                    // was created for this tree
                    menuToHide.Visible = false;
                    // Going through the SelectedIndex setter unselects the previously highlighted
                    // button.
                    menuToHide.SelectedIndex = -1;
                    menuToHide.subMenu = null;
                }
                if (menuToHide.parentMenu != null) {
                    menuToHide.parentMenu.Focus();
                }
                else if (menuToHide.parent is FlexButton){
                    FlexButton button = (FlexButton) menuToHide.parent;
                    button.ButtonSelected = false;
                }
            } finally {
                internallyDeactivated = false;
            }

        }

        /// <summary>
        /// Acts only when this menu has no open child and was not hidden by this code. If the mouse
        /// is over a button of an ancestor menu, the levels in between are closed and that button's
        /// click is replayed later. Otherwise every level up to the root is hidden. Any exception
        /// is swallowed, and base.OnDeactivate always runs.
        /// </summary>
        protected override void OnDeactivate(EventArgs e) {
            try{
                if (this.subMenu == null && !this.internallyDeactivated){
                    Point mousePos = Control.MousePosition;
                    MatrixMenu parentCatcher = this.parentMenu;
                    bool mouseXHit = false;
                    while (parentCatcher != null){
                        try{

                            // A top-level form's Bounds are in screen coordinates, like
                            // MousePosition. flexPanel sits at 0,0 in a borderless form, so the
                            // form's client point also serves as the panel's point for
                            // GetChildAtPoint.
                            if (parentCatcher.Bounds.Contains(mousePos)){
                                Point xMousePos = parentCatcher.PointToClient(mousePos);
                                Control controlUnderMouse = parentCatcher.flexPanel.GetChildAtPoint(xMousePos);
                                bool isButton = (controlUnderMouse is FlexButton);
                                if (isButton){
                                    mouseXHit = true;
                                    MatrixMenu menu = this;
                                    // Climbs from this menu to parentCatcher and hides every level
                                    // in between. Example: this is C, C.parentMenu is B, and
                                    // B.parentMenu is A, the catcher. The loop hides B.subMenu
                                    // (C), then A.subMenu (B), and then posts the click on A.
                                    while (menu != null){
                                        if (menu == parentCatcher) {
                                            // The click is posted to a timer, so it runs only
                                            // after OnDeactivate has returned.
                                            parentCatcher.postButtonClick((FlexButton)controlUnderMouse);
                                            return;
                                        }
                                        else{
                                            menu = menu.parentMenu;
                                            menu.subMenu.HideThisSubMenu();
                                        }

                                    }
                                }
                            }
                        }catch{
                        }
                        parentCatcher = parentCatcher.parentMenu;
                    }
                    // Focus went somewhere other than a button of an ancestor menu, so every level
                    // from this one up to the root is hidden.
                    if (!mouseXHit) {
                        HideSubMenuChain(null);
                    }
                }
            }catch{
            }
            finally{
                base.OnDeactivate(e);
            }
        }

        /// <summary>
        /// Only one pending button is kept. A second post before the timer ticks replaces the
        /// first.
        /// </summary>
        FlexButton postedButtonToClick = null;

        protected void postButtonClick(FlexButton button) {
            this.postedButtonToClick = button;
            this.timerPostButtonClick.Enabled = true;
        }
        

        /// <summary>
        /// Selects the button, which Show tagged with its NavNode. A node with visible children
        /// opens them in a new child menu beside the button. A leaf hides the whole chain and
        /// raises Selected with the node's FullNavId, and the event then bubbles up to every
        /// ancestor.
        /// </summary>
        protected void performButtonClick(FlexButton button) {
            SelectedIndex = button.TabIndex;
            NavNode node = (NavNode)button.Tag;
            if (node.VisibleChildNodes.Length > 0) {
                // Stops this menu's own path timer, because the new child menu takes over the
                // pending path.
                timerNodeToShow.Enabled = false;
                if (subMenu != null) {
                    subMenu.Dispose();
                }
                // Any earlier child menu was disposed above, so at most one child level is open
                // per menu. The pending nodeToShow is handed to the new child, and this menu's
                // copy is cleared.
                subMenu = CreateSubMenu();
                subMenu.SelectedIndex = 0;
                subMenu.SetNodeToShow(nodeToShow);
                this.nodeToShow = null;

                // The anchor is the button's top-right corner in screen coordinates. If one more
                // button width would reach clientRectangle.Right, the anchor moves left by 2.1
                // widths and up by 15 % of a height. Example: width 240, height 60, p = (1100,
                // 300) and Right = 1280. Since 1340 ≥ 1280, p becomes (596, 291).
                Point p = this.PointToScreen(new Point(button.Right, button.Top));
                if (p.X + button.Width >= this.clientRectangle.Right) {
                    p.X -= (int)(2.1 * button.Width);
                    p.Y -= (int)(0.15 * button.Height);
                }
                subMenu.Show(this, node.VisibleChildNodes, p, this.clientRectangle, this.baseDirectory, true);
                // Set after Show, because Modal only updates buttons that already exist.
                subMenu.Modal = this.Modal;
            } else {
                HideSubMenuChain(null);
                this.OnSelected(new StringEventArgs(node.FullNavId));
            }
        }

        private void menuButton_click(object sender, System.EventArgs e) {
            FlexButton button = (FlexButton)sender;
            performButtonClick(button);
        }

        public event StringEventHandler Selected;
        /// <summary>
        /// Raises Selected here and then recursively on each parent, so a handler on the root menu
        /// hears picks made at any depth.
        /// </summary>
        protected void OnSelected(StringEventArgs e){
            if (this.Selected != null){
                this.Selected(this, e);
            }
            if (this.parentMenu != null){
                parentMenu.OnSelected(e);
            }
        }

        /// <summary>
        /// A node is allowed only if the setup service grants its AccessLevel and its Enabled
        /// property is not exactly "false". A missing or non-numeric AccessLevel counts as 0. A
        /// null node throws, which Show catches for the parent check.
        /// </summary>
        private bool isAllowed(NavNode navNode){
            bool res = true;
            int accessLevel = 0;
            int.TryParse(navNode.Properties.GetProperty("AccessLevel", "0"), out accessLevel);
            if (!MF.Services.PmDataViewForSetup.RequestAccess(accessLevel, false)){
                res = false;
            }
            if (navNode.Properties.GetProperty("Enabled", "true") == "false"){
                res = false;
            }
            return res;
        }
        private int _XOffset = 0;
        /// <summary>
        /// The value is added to every X position that Show computes.
        /// </summary>
        public int XOffset {
            get { return _XOffset; }
            set {
                if (_XOffset != value) {
                    _XOffset = value;
                }
            }
        }

        /// <summary>
        /// Sizes, places, fills and shows the menu for nodes. The menu is placed relative to
        /// location and kept inside clientRectangle where possible. sideBySide anchors it beside a
        /// button; when it is false, the menu opens one item height below the anchor. If the nodes'
        /// parent node is not allowed, nothing is shown and the whole chain is hidden instead.
        /// </summary>
        public void Show(Object parent, NavNode[] nodes, Point location, Rectangle clientRectangle, string baseDirectory, bool sideBySide){
            // Throttle: the first Show for a parent node triggers its callback. A repeat Show for
            // the same parent while Triggered is still set does nothing at all.
            if (MatrixMenu.PreventFastReShow && nodes.Length >= 1 && nodes[0].ParentNode != null){
                NavNode parentNode = nodes[0].ParentNode;
                DelayedCallback delCb;
                if (!dictDelCallbacksByNavNodes.TryGetValue(parentNode.FullNavId, out delCb)) {
                    delCb = new DelayedCallback();
                    delCb.Delay = 200;
                    dictDelCallbacksByNavNodes.Add(parentNode.FullNavId, delCb);
                }

                if (delCb.Triggered){
                    return;
                }
                delCb.Trigger();
            }

            // Root-level nodes have a null ParentNode, so isAllowed throws. The exception is
            // swallowed and the menu counts as allowed.
            bool parentMenuAllowed = true;
            try{
                parentMenuAllowed = this.isAllowed(nodes[0].ParentNode);
            }catch{
            }
            // True when no node passes isAllowed, and also for an empty array. It forces
            // SelectedIndex to -1, which keeps the wrap-around search below from spinning forever.
            bool everyChildNodeNotAllowed = true;
            foreach(NavNode node in nodes){
                if (this.isAllowed(node)){
                    everyChildNodeNotAllowed = false;
                    break;
                }
            }


            // HideThisSubMenu branches on the type of parent: a MatrixMenu parent means this menu
            // is disposed on hide, and a FlexButton parent is unselected.
            this.parent = parent;
            if (parent is MatrixMenu){
                this.parentMenu = (MatrixMenu)parent;
            }
            if (parentMenuAllowed){
                StopWatch stopWatch = new StopWatch();
                // ProcessKeyPreview compares against this to ignore function keys during the first
                // 500 ms after showing.
                this.tickCountOnShow = System.Environment.TickCount;
                this.clientRectangle = clientRectangle;
                this.baseDirectory = baseDirectory;


                // If all items fit in the working area of the screen at location, the form is
                // exactly count × item height tall. Example: item height 60, 20 nodes and a
                // 1040-pixel working area. 1200 does not fit, so ShrinkNotScroll gives 52-pixel
                // buttons and Height 1040. Scrolling instead gives Height 1040 with 60-pixel
                // buttons that are 224 pixels wide.
                this.Width = this.MenuItemSize.Width;
                if (this.MenuItemSize.Height * nodes.Length < Screen.GetWorkingArea(location).Height){
                    this.Height = this.MenuItemSize.Height * nodes.Length;
                    nButtonWidth = this.Width;
                    nButtonHeight = this.MenuItemSize.Height;
                }
                else{
                    if (ShrinkNotScroll){
                        nButtonWidth = this.Width;
                        nButtonHeight = Screen.GetWorkingArea(location).Height / nodes.Length;
                        this.Height = nodes.Length * nButtonHeight;
                    }
                    else{
                        this.Height = Screen.GetWorkingArea(location).Height;
                        nButtonWidth = this.Width - 16;
                        nButtonHeight = this.MenuItemSize.Height;
                    }
                }
                // Vertical placement tries these in order: below or beside the anchor inside
                // clientRectangle; above it inside clientRectangle; above it with Y ≥ 0; below it
                // inside the working area; otherwise centred by (working-area height − Height)/2.
                // Example, not side by side: item 60, Height 180, anchor Y 700, client bottom 768.
                // Since 940 > 768, it tests 520 ≥ Top and opens above.
                if ((location.Y + this.Height + (sideBySide ? 0 : MenuItemSize.Height)) <= clientRectangle.Bottom) {
                    this.Location = new Point(location.X + this.XOffset, location.Y + (sideBySide ? 0 : MenuItemSize.Height));
                }
                else if ((location.Y - this.Height + (sideBySide ? MenuItemSize.Height : 0)) >= clientRectangle.Top) {
                    this.Location = new Point(location.X + this.XOffset, location.Y - this.Height + (sideBySide ? MenuItemSize.Height : 0));
                }
                else if ((location.Y - this.Height + (sideBySide ? MenuItemSize.Height : 0)) >= 0) {
                    this.Location = new Point(location.X + this.XOffset, location.Y - this.Height + (sideBySide ? MenuItemSize.Height : 0));
                }
                else if ((location.Y + this.Height + (sideBySide ? 0 : MenuItemSize.Height)) <= Screen.GetWorkingArea(location).Bottom) {
                    this.Location = new Point(location.X + this.XOffset, location.Y + (sideBySide ? 0 : MenuItemSize.Height));
                }
                else{
                    this.Location = new Point(location.X + this.XOffset, (Screen.GetWorkingArea(location).Height - this.Height)/2);
                }
                // Records the milliseconds spent on sizing and placement, then restarts the
                // stopwatch for the button phase.
                MF.Services.StatisticalValues["MatrixMenu.Show.Location"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());

                // save and remove old flexButtons
                this.PrepareFlexButtonsForDispose();
                // Old buttons were already unhooked and disposed above, so a reused menu starts
                // the rebuild from an empty panel.
                this.winFormTranslator.DeInit();
                this.flexPanel.Controls.Clear();

                List<FlexButton> newBtns = new List<FlexButton>();
                // Each node keeps a reference to its newest button. A button left over from an
                // earlier Show is disposed first.
                foreach(NavNode node in nodes){
                    FlexButton flexButton = new FlexButton();
                    if (node.FlexButton  != null){
                        node.FlexButton.Dispose();
                    }
                    node.FlexButton = flexButton;
                    flexButton.SubMenuIcon = node.VisibleChildNodes.Length > 0;
                    // Colours are copied only when TaskBarButtonsLikeFlexButtons is off; otherwise
                    // buttons keep their own colours.
                    if (!MF.Services.TaskBarButtonsLikeFlexButtons){
                        flexButton.BackColor = this.BackColor;
                        flexButton.ForeColor = this.ForeColor;
                        flexButton.SelectedBackColor = this._SelectedBackColor;
                        flexButton.SelectedForeColor = this._SelectedForeColor;
                    }
                    flexButton.Font = this.Font;
                    flexButton.NumberFont = this.HotKeyFont;
                    flexButton.UseImageAreaForText = false;
                    flexButton.Text = node.Text;
                    // A node marked NonTranslatable keeps its text unchanged. Otherwise an
                    // optional TextArgs property is passed to the translator as text replacements.
                    if (node.GetProperty("NonTranslatable") == "true"){
                        this.winFormTranslator.SetTranslate(flexButton, false);
                    }
                    else{
                        string textArgs = node.GetProperty("TextArgs");
                        if (!string.IsNullOrEmpty(textArgs)){
                            this.winFormTranslator.SetTextReplacements(flexButton, textArgs);
                        }
                    }
                    flexButton.Tag = node;
                    // isAllowed also checks Enabled and can only switch the button off here. As a
                    // result, the button ends up enabled exactly when isAllowed is true.
                    flexButton.Enabled = (node.Properties.GetProperty("Enabled", "true") != "false");
                    if (!this.isAllowed(node)){
                        flexButton.Enabled = false;
                    }
                    flexButton.Click += new EventHandler(menuButton_click);
                    flexButton.HotKey = node.Properties.GetProperty("HotKey", "");

                    // Bild zuweisen
                    if (node.Image == null) {
                        // Images are loaded once per node and cached in node.Image. A missing
                        // image or a load failure stores a 1×1 bitmap, so later Shows skip the
                        // lookup, and the Width > 1 test below keeps that placeholder off the
                        // button. An empty Image property leaves node.Image null, so the lookup is
                        // tried again next time.
                        try {
                            string image = node.Properties["Image"];
                            if (image != null && image != "") {
                                Image bitmap = MF.Services.GetDesignSpecificImage(image);
                                if (bitmap != null) {
                                    node.Image = bitmap;
                                } else {
                                    node.Image = new Bitmap(1, 1);
                                }
                            }
                        } catch {
                            node.Image = new Bitmap(1, 1);
                        }
                    }

                    if (node.Image != null && node.Image.Width > 1) {
                        flexButton.Image = node.Image;
                    }
                    newBtns.Add(flexButton);
                }
                FlexButton[] newBtnsArr = newBtns.ToArray();

                // place buttons
                int btnIndex = 0;
                // Buttons are stacked from the top, each one height below the previous. With
                // ShrinkNotScroll the height is Height / count, for example 1040 / 20 = 52, which
                // matches the sizing above.
                foreach (FlexButton btn in newBtnsArr){
                    btn.Dock = DockStyle.None;
                    btn.Width = this.nButtonWidth;
                    btn.Height = ShrinkNotScroll ? this.Height / newBtnsArr.Length : this.MenuItemSize.Height;
                    btn.Left = 0;
                    btn.Top = btn.Height * btnIndex;
                    btnIndex++;
                }

                this.flexPanel.Controls.AddRange(newBtnsArr);
                MF.Services.StatisticalValues["MatrixMenu.Show.Buttons"].AddValue(stopWatch.GetElapsedMillisecondsAndRestart());

                // A valid SelectedIndex moves forward, wrapping around, to the first allowed node.
                // Example with 4 nodes where nodes 2 and 3 are not allowed: 2 → 3 → 0. Every step
                // goes through the setter, so the highlight follows.
                if (everyChildNodeNotAllowed){
                    this.SelectedIndex = -1;
                }
                else if (this.SelectedIndex >= 0 && this.SelectedIndex < nodes.Length){
                    while (!this.isAllowed(nodes[this.SelectedIndex])){
                        if (this.SelectedIndex >= nodes.Length - 1){
                            SelectedIndex = 0;
                        }
                        else{
                            this.SelectedIndex++;
                        }
                    }
                }
                if (this.SelectedIndex >= 0) {
                    FlexButton flexButton = ((FlexButton)this.flexPanel.Controls[SelectedIndex]);
                    flexButton.ButtonSelected = true;
                    flexButton.Focus();
                }

                // Translation starts once per menu instance, on its first Show.
                if (!this.translationStarted){
                    this.winFormTranslator.StartTranslate();
                    this.translationStarted = true;
                }
                
                // TopMost keeps the borderless popup above other windows. Errors from Show() are
                // only written to debug output.
                this.TopMost = true;
                this.BringToFront();
                try{
                    this.Show();
                }catch (Exception ex){
                    Debug.WriteLine(ex.Message);
                }
                // A pending path makes the 50 ms timer click the matching buttons once this menu
                // is visible.
                if (nodeToShow != null){
                    this.timerNodeToShow.Enabled = true;
                }
                MF.Services.StatisticalValues["MatrixMenu.Show"].AddValue(stopWatch.MillisecondsSinceCreation);
            }
            else{
                // The parent node is not allowed, so instead of showing, every level from this one
                // up to the root is hidden.
                HideSubMenuChain(null);
            }
        }

        /// <summary>
        /// Iterates backwards because disposing a control removes it from its parent's Controls,
        /// which would shift a forward index. Each button is first unhooked from menuButton_click,
        /// handed back to the translator with SetTranslate(true), and stripped of its tag and
        /// images.
        /// </summary>
        private void PrepareFlexButtonsForDispose() {
            for (int i = this.flexPanel.Controls.Count - 1; i >= 0; i--) {
                FlexButton flexButton = this.flexPanel.Controls[i] as FlexButton;
                if (flexButton != null) {
                    flexButton.Click -= this.menuButton_click;
                    this.winFormTranslator.SetTranslate(flexButton, true);
                    flexButton.Tag = null;
                    flexButton.Image = null;
                    flexButton.ImageList = null;
                    flexButton.Dispose();
                }
            }
            this.flexPanel.Controls.Clear();
        }

        private bool _Modal = false;
        /// <summary>
        /// Modal disables every entry whose DisabledIfModal property is not "false", which is the
        /// default. Leaving Modal brings back the Enabled property and the access check from Show.
        /// </summary>
        public bool Modal {
            [DebuggerStepThrough]
            get { return _Modal; }
            // Only a real change does anything, and only buttons already in the panel are updated.
            // Example: an allowed node without a DisabledIfModal property is disabled while Modal
            // is true; the same node with DisabledIfModal "false" stays enabled.
            set {
                if (value != this._Modal) {
                    this._Modal = value;
                    foreach (Control c in this.flexPanel.Controls){
                        FlexButton fb = (c as FlexButton);
                        if (fb != null) {
                            NavNode node = (fb.Tag as NavNode);
                            if (node != null) {
                                bool enabled = this.isAllowed(node);
                                bool disabledIfModal = (node.Properties.GetProperty("DisabledIfModal", "true") != "false");
                                fb.Enabled = enabled && !(_Modal && disabledIfModal);
                            }
                        }
                    }
                    
                }
            }
        }

        private Color _SelectedBackColor = Color.DarkBlue;
        /// <summary>
        /// A new value is pushed to every FlexButton under this form. Show applies it to new
        /// buttons unless TaskBarButtonsLikeFlexButtons is on.
        /// </summary>
        public Color SelectedBackColor {
            get { return this._SelectedBackColor; }
            set {
                if (this._SelectedBackColor != value){
                    this._SelectedBackColor = value;
                    foreach (Control c in WinFormUtils.GetAllControls(this)) {
                        if (c is FlexButton) {
                            ((FlexButton)c).SelectedBackColor = this._SelectedBackColor;
                        }
                    }
                }
            }
        }
        private Color _SelectedForeColor = Color.Gray;
        /// <summary>
        /// Same as SelectedBackColor, but for the text colour of the highlighted button.
        /// </summary>
        public Color SelectedForeColor {
            get { return this._SelectedForeColor; }
            set {
                if (this._SelectedForeColor != value) {
                    this._SelectedForeColor = value;
                    foreach (Control c in WinFormUtils.GetAllControls(this)) {
                        if (c is FlexButton) {
                            ((FlexButton)c).SelectedForeColor = this._SelectedForeColor;
                        }
                    }
                }
            }
        }

        private Font _HotKeyFont;
        /// <summary>
        /// The value must not be null, because Equals is called on it. It reaches buttons only
        /// through later Show calls, as their NumberFont.
        /// </summary>
        public Font HotKeyFont {
            get { return this._HotKeyFont; }
            set {
                if (!value.Equals(this._HotKeyFont)) {
                    this._HotKeyFont = value;
                }
            }
        }

        private Size _MenuItemSize = new Size(240, 60);
        /// <summary>
        /// Show uses Width as the menu width and Height as the item height, so a change affects
        /// only later Show calls.
        /// </summary>
        public Size MenuItemSize{
            get { return this._MenuItemSize; }
            set { this._MenuItemSize = new Size(value.Width, value.Height); }
        }


        private int _SelectedIndex = -1;
        /// <summary>
        /// Unselects the old button, then selects and focuses the new one. Values outside the
        /// button range, such as -1, are stored but touch no button. Assigning the same value does
        /// nothing, so it does not refocus.
        /// </summary>
        public int SelectedIndex {
            get { return this._SelectedIndex; }
            set {
                if (value != this._SelectedIndex) {
                    if (this._SelectedIndex >= 0 && this._SelectedIndex < flexPanel.Controls.Count) {
                        FlexButton button = (FlexButton)flexPanel.Controls[_SelectedIndex];
                        button.ButtonSelected = false;
                    }
                    this._SelectedIndex = value;
                    if (this._SelectedIndex >= 0 && this._SelectedIndex < flexPanel.Controls.Count) {
                        FlexButton button = (FlexButton)flexPanel.Controls[_SelectedIndex];
                        button.ButtonSelected = true;
                        button.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Target node whose ancestor path is opened automatically after Show. performButtonClick
        /// hands it to the new child menu and clears it here.
        /// </summary>
        NavNode nodeToShow = null;
        public void SetNodeToShow(NavNode nodeToShow){
            this.nodeToShow = nodeToShow;
        }

        /// <summary>
        /// Environment.TickCount at the last Show that was allowed.
        /// </summary>
        int tickCountOnShow;

        int nButtonWidth;
        int nButtonHeight;

        string baseDirectory;

        Rectangle clientRectangle;

        /// <summary>
        /// Whatever opened this menu: a MatrixMenu for child menus, possibly a FlexButton for a
        /// root. Dispose sets it to null.
        /// </summary>
        object parent = null;
        /// <summary>
        /// Set only when parent is a MatrixMenu. Hiding, focus return and OnSelected all follow
        /// this link upwards.
        /// </summary>
        MatrixMenu parentMenu = null;
        MatrixMenu subMenu = null;

        /// <summary>
        /// Ensures StartTranslate runs only once, on the first Show.
        /// </summary>
        bool translationStarted = false;
        public string TranslateServiceName {
            get {
                return winFormTranslator.TranslateServiceName;
            }
            set {
                // An unchanged name is not reassigned. The current name must be non-null for this
                // comparison.
                if (!this.winFormTranslator.TranslateServiceName.Equals(value)) {
                    winFormTranslator.TranslateServiceName = value;
                }
            }
        }

        /// <summary>
        /// Handles key-down and key-up messages reaching the focused button. A hot key that matches
        /// an enabled button selects that button on key-down and clicks it on key-up. Arrows act on
        /// key-up only: up and down move to the previous or next enabled button with wrap-around,
        /// left closes this child menu, and right opens the selected node's children. Escape closes
        /// this level. Returning true marks a key as handled.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m) {
            bool keyDown = (m.Msg == 0x0100);	// WM_KEYDOWN
            bool keyUp = (m.Msg == 0x0101);	// WM_KEYUP
            if (!(keyDown || keyUp))
                return base.ProcessKeyPreview(ref m);
            else {
                int key = m.WParam.ToInt32();
                // The foreach casts every panel control to FlexButton, so the panel must hold
                // nothing but buttons.
                foreach (FlexButton fb in this.flexPanel.Controls) {
                    if (fb.Enabled && key == MatrixTaskBar.GetKeyDataFromHotKey(fb.HotKey)) {
                        this.SelectedIndex = fb.TabIndex;
                        if (keyUp) {
                            performButtonClick(fb);
                        }
                        return true;
                    }
                }
                if (keyUp) {
                    if (key == 38) {	// nach oben
                        // tries limits the search to one full round, so a menu with no enabled
                        // button stops after Count steps, leaving the last index tried selected.
                        // Example: 3 buttons, index 0, button 2 disabled. The search goes 0 → 2
                        // (disabled) → 1 and stops there.
                        int tries = this.flexPanel.Controls.Count;
                        do {
                            if (this.SelectedIndex <= 0) {
                                this.SelectedIndex = this.flexPanel.Controls.Count - 1;
                            }
                            else {
                                this.SelectedIndex--;
                            }
                            FlexButton fb = ((FlexButton)this.flexPanel.Controls[SelectedIndex]);
                            if (fb.Enabled)
                                break;
                        } while (--tries > 0);
                        try {
                            this.flexPanel.Controls[SelectedIndex].Focus();
                        } catch {
                        }
                    }
                    else if (key == 40) {	// nach unten
                        int tries = this.flexPanel.Controls.Count;
                        do {
                            if (this.SelectedIndex >= this.flexPanel.Controls.Count - 1) {
                                this.SelectedIndex = 0;
                            }
                            else {
                                this.SelectedIndex++;
                            }
                            FlexButton fb = ((FlexButton)this.flexPanel.Controls[SelectedIndex]);
                            if (fb.Enabled)
                                break;
                        } while (--tries > 0);
                        try {
                            this.flexPanel.Controls[SelectedIndex].Focus();
                        } catch {
                        }
                    }
                    else if (key == 37) {	// nach links
                        // A root menu has no level to go back to, so left only refocuses its
                        // selected button. A child menu closes itself, and focus returns to its
                        // parent.
                        if (this.parentMenu == null) {
                            try {
                                this.flexPanel.Controls[SelectedIndex].Focus();
                            } catch {
                            }
                        }
                        else {
                            HideThisSubMenu();	// was created on demand
                        }
                    }
                    else if (key == 39) {	// nach rechts
                        // Places the child menu the same way performButtonClick does. Unlike that
                        // method, it leaves any existing subMenu and nodeToShow untouched. A leaf
                        // only keeps focus.
                        if (this.SelectedIndex >= 0) {
                            FlexButton button = ((FlexButton)this.flexPanel.Controls[SelectedIndex]);
                            NavNode node = (NavNode)button.Tag;
                            if (node.VisibleChildNodes.Length > 0) {
                                this.subMenu = this.CreateSubMenu();
                                this.subMenu.SelectedIndex = 0;

                                Point p = this.PointToScreen(new Point(button.Right, button.Top));
                                if (p.X + button.Width >= this.clientRectangle.Right) {
                                    p.X -= (int)(2.1 * button.Width);
                                    p.Y -= (int)(0.15 * button.Height);
                                }
                                subMenu.Show(this, node.VisibleChildNodes, p, this.clientRectangle, this.baseDirectory, true);
                                subMenu.Modal = this.Modal;
                            } else {
                                button.Focus();
                            }
                        } else {
                            return base.ProcessKeyPreview(ref m);
                        }
                    }

                    else if (key == 27) { // escape
                        HideThisSubMenu();
                    } else if (key >= 112 && key <= 135) { // ignoriere die Funktionstasten, soll hier keine Auswirkungen haben!
                        int ticksAfterShown = System.Environment.TickCount - tickCountOnShow;
                        if (ticksAfterShown > 500){
                            HideSubMenuChain(null);
                        }
                    }
                    else {
                        return base.ProcessKeyPreview(ref m);
                    }
                }
                // Every handled key-up, and any key-down that is not a hot key, is swallowed here.
                // An arrow key therefore acts only when released.
                return true;
            }
        }

        /// <summary>
        /// Disposes the buttons and clears the FlexButton references of nodeToShow's child nodes.
        /// It also detaches the translator and disposes any child menu, so disposing a menu takes
        /// every deeper level with it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            this.PrepareFlexButtonsForDispose();
            this.flexPanel.Controls.Clear();
            if (nodeToShow != null){
                foreach (NavNode node in nodeToShow.ChildNodes){
                    node.FlexButton = null;
                }
            }
            this.winFormTranslator.DeInit();
            this.winFormTranslator.TranslateServiceName = null;
            this.winFormTranslator.StopTranslate();
            this.winFormTranslator.ParentForm = null;
            if (subMenu != null) { subMenu.Dispose(); }
            if (disposing && components != null) { components.Dispose(); }
            this.parent = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Works as a one-shot: the timer disables itself, then clicks the posted button only if it
        /// is still enabled, for example not disabled by Modal in the meantime.
        /// </summary>
        private void timerPostButtonClick_Tick(object sender, EventArgs e) {
            this.timerPostButtonClick.Enabled = false;
            if (postedButtonToClick != null) {
                FlexButton buttonToClick = postedButtonToClick;
                postedButtonToClick = null;
                if (buttonToClick.Enabled) {
                    this.performButtonClick(buttonToClick);
                }
            }
        }

        /// <summary>
        /// If this menu or any ancestor has been hidden, the whole chain is closed instead.
        /// Otherwise the handler walks from nodeToShow up through ParentNode and clicks any button
        /// here tagged with one of those nodes. Example, path A &gt; B &gt; C: clicking A opens a
        /// child menu that inherits C, and that child's own timer then clicks B.
        /// </summary>
        private void timerNodeToShow_Tick(object sender, EventArgs e){
            for (MatrixMenu menu = this; menu != null; menu = menu.parentMenu){
                if (!menu.Visible){
                    HideSubMenuChain(null);
                    return;
                }
            }

            this.timerNodeToShow.Enabled = false;
            NavNode currentNode = this.nodeToShow;
            while (currentNode != null){
                foreach (FlexButton btn in flexPanel.Controls){
                    NavNode buttonTag = (NavNode)btn.Tag;
                    if (buttonTag.Equals(currentNode)){
                        performButtonClick(btn);
                    }
                }
                currentNode = currentNode.ParentNode;
            }
        }

        private void vScrollBar_ValueChanged(object sender, EventArgs e) {

        }
    }
}
