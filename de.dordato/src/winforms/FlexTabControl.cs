/*
 * Hosts a set of navigatable pages behind a bar of FlexButtons, one button per page id, and
 * rebuilds a tree of nested FlexPanels so the bar can sit on any side of the page area. Page ids
 * are kept in display order in alTabPageIds and map to buttons, pages and NavigationHelper
 * registrations; each button's Tag carries its id back into selection handling. Every mutator
 * updates these collections under ControlsSyncRoot, usually sets bControlAddedOrRemoved and calls
 * PerformInit, which raises layout unless a BeginInit/EndInit bracket is open. The Layout handler
 * then recolors the panels and, when flagged, rebuilds the panel tree. A selection change first
 * asks the outgoing page whether it may deactivate, then activates the new id and raises
 * TabPageChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.util;
using de.dordato.tl.winforms;

namespace de.dordato.winforms
{
	/// <summary>
	/// FlexTabControl.
	/// </summary>
	/// <example>
	/// <para>Creating a new FlexTabControl at runtime:</para>
	/// <code>
	/// // create a navigatable control
	/// MyFlexTabContol myFlexTabContol = new MyFlexTabContol();
	/// 
	/// // create the FlexTabControl
	/// FlexTabControl flexTabControl = new FlexTabControl();
	/// flexTabControl.BeginInit();
	/// 
	/// ... set your parameters
	/// 
	/// // set Main modus
	/// flexTabControl.NavigationHelper.NavigationMode = NavigationMode.Main;
	///
	/// // add tab pages
	/// flexTabControl.AddTabPage(
	/// new MyFlexTabContol(), "FWV_TabPage1", "Name 1");
	/// flexTabControl.AddTabPage(
	/// new MyFlexTabContol(), "FWV_TabPage2", "Name 2");
	/// flexTabControl.AddTabPage(
	/// new MyFlexTabContol(), "FWV_TabPage3", "Name 3");
	/// flexTabControl.AddTabPage(
	/// new MyFlexTabContol(), "FWV_TabPage4", "Name 4");
	/// flexTabControl.EndInit();
	/// </code>
	/// </example>
	[ToolboxBitmap(typeof(de.dordato.winforms.FlexTabControl))]
	public class FlexTabControl : System.Windows.Forms.UserControl, ISupportInitialize, Navigatable
	{
		#region local variables
		/// <summary>
		/// Container handed to navigationHelper and flexButtonGroup in InitializeComponent and
		/// disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The layout delegate is kept in a field so BeginInit and EndInit can detach and reattach
		/// the handler that the constructor attached.
		/// </summary>
		private System.Windows.Forms.LayoutEventHandler FlexTabControl_Layout_Handler;
		/// <summary>
		/// Panel tree: flexPanelBase holds flexPanelButtonsBase and
		/// flexPanelNavigationContainerBase, flexPanelButtons sits inside flexPanelButtonsBase, and
		/// panelNavigationContainer, inside the container base, is the NavigatableContainer of
		/// navigationHelper, so activated pages are shown there.
		/// </summary>
		private FlexPanel flexPanelBase;
		private FlexPanel flexPanelButtons;
		private NavigationHelper navigationHelper;
		private FlexButtonGroup flexButtonGroup;
		private FlexPanel flexPanelButtonsBase;
		private FlexPanel flexPanelNavigationContainerBase;
		private System.Windows.Forms.Panel panelNavigationContainer;

		/// <summary>
		/// Nesting depth of open BeginInit calls; PerformInit does nothing while it is above zero,
		/// so batch changes made between BeginInit and EndInit cause a single layout pass at the
		/// end.
		/// </summary>
		private int nInitializingDepth = 0;
		// the current id's of added TapePages
		private System.Collections.ArrayList alTabPageIds 
			= new System.Collections.ArrayList();
		// the current buttons
		private System.Collections.Hashtable htButtonsById 
			= new System.Collections.Hashtable();
		// the current tap pages
		private Dictionary<string, Navigatable> htTabPagesById 
			= new Dictionary<string, Navigatable>();
		// the current hidden tab page id's
		private System.Collections.ArrayList alHiddenTabPageIds 
			= new System.Collections.ArrayList();
		/// <summary>
		/// Synchronisation object for control collection changed
		/// </summary>
		public readonly object ControlsSyncRoot = new Object();
		#endregion

		public FlexTabControl()
		{
			// The layout handler is attached only after the designer code has built the panel
			// tree, because the handler reads and rebuilds those panels.
			InitializeComponent();
			FlexTabControl_Layout_Handler = new System.Windows.Forms.LayoutEventHandler(FlexTabControl_Layout);
			this.Layout += FlexTabControl_Layout_Handler;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			// Only managed disposal releases the components container; base.Dispose runs in both
			// cases.
			if(disposing)
			{
				if(components != null)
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
			this.flexPanelBase = new de.dordato.winforms.FlexPanel();
			this.flexPanelButtonsBase = new de.dordato.winforms.FlexPanel();
			this.flexPanelButtons = new de.dordato.winforms.FlexPanel();
			this.flexPanelNavigationContainerBase = new de.dordato.winforms.FlexPanel();
			this.panelNavigationContainer = new System.Windows.Forms.Panel();
			this.navigationHelper = new de.dordato.winforms.NavigationHelper(this.components);
			this.flexButtonGroup = new de.dordato.winforms.FlexButtonGroup(this.components);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase)).BeginInit();
			this.flexPanelBase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtonsBase)).BeginInit();
			this.flexPanelButtonsBase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtons)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelNavigationContainerBase)).BeginInit();
			this.flexPanelNavigationContainerBase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexButtonGroup)).BeginInit();
			this.SuspendLayout();
			// 
			// flexPanelBase
			// 
			this.flexPanelBase.BorderWidth = 0;
			this.flexPanelBase.ColumnCount = 1;
			this.flexPanelBase.Controls.Add(this.flexPanelButtonsBase);
			this.flexPanelBase.Controls.Add(this.flexPanelNavigationContainerBase);
			this.flexPanelBase.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flexPanelBase.HideColumns = 0;
			this.flexPanelBase.HideRows = 0;
			this.flexPanelBase.HorizontalConstraints = "";
			this.flexPanelBase.Location = new System.Drawing.Point(0, 0);
			this.flexPanelBase.Name = "flexPanelBase_FTP";
			this.flexPanelBase.RowCount = 2;
			this.flexPanelBase.Size = new System.Drawing.Size(152, 200);
			this.flexPanelBase.Spacing = 0;
			this.flexPanelBase.TabIndex = 0;
			this.flexPanelBase.VerticalConstraints = "15%;";
			// 
			// flexPanelButtonsBase
			// 
			this.flexPanelButtonsBase.BorderWidth = 0;
			this.flexPanelButtonsBase.ColumnCount = 2;
			this.flexPanelButtonsBase.Controls.Add(this.flexPanelButtons);
			this.flexPanelButtonsBase.HideColumns = 0;
			this.flexPanelButtonsBase.HideRows = 0;
			this.flexPanelButtonsBase.HorizontalConstraints = ";20%;";
			this.flexPanelButtonsBase.Location = new System.Drawing.Point(0, 0);
			this.flexPanelButtonsBase.Name = "flexPanelButtonsBase";
			this.flexPanelButtonsBase.RowCount = 0;
			this.flexPanelButtonsBase.Size = new System.Drawing.Size(152, 30);
			this.flexPanelButtonsBase.Spacing = 0;
			this.flexPanelButtonsBase.TabIndex = 1;
			this.flexPanelButtonsBase.VerticalConstraints = "";
			// 
			// flexPanelButtons
			// 
			this.flexPanelButtons.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.flexPanelButtons.BorderWidth = 0;
			this.flexPanelButtons.ColumnCount = 1;
			this.flexPanelButtons.HideColumns = 0;
			this.flexPanelButtons.HideRows = 0;
			this.flexPanelButtons.HorizontalConstraints = "";
			this.flexPanelButtons.Location = new System.Drawing.Point(0, 0);
			this.flexPanelButtons.Name = "flexPanelButtons";
			this.flexPanelButtons.RowCount = 1;
			this.flexPanelButtons.Size = new System.Drawing.Size(122, 30);
			this.flexPanelButtons.Spacing = 0;
			this.flexPanelButtons.TabIndex = 1;
			this.flexPanelButtons.VerticalConstraints = "";
			// 
			// flexPanelNavigationContainerBase
			// 
			this.flexPanelNavigationContainerBase.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.flexPanelNavigationContainerBase.BorderWidth = 6;
			this.flexPanelNavigationContainerBase.ColumnCount = 1;
			this.flexPanelNavigationContainerBase.Controls.Add(this.panelNavigationContainer);
			this.flexPanelNavigationContainerBase.HideColumns = 0;
			this.flexPanelNavigationContainerBase.HideRows = 0;
			this.flexPanelNavigationContainerBase.HorizontalConstraints = "";
			this.flexPanelNavigationContainerBase.Location = new System.Drawing.Point(0, 30);
			this.flexPanelNavigationContainerBase.Name = "flexPanelNavigationContainerBase";
			this.flexPanelNavigationContainerBase.RowCount = 1;
			this.flexPanelNavigationContainerBase.Size = new System.Drawing.Size(152, 170);
			this.flexPanelNavigationContainerBase.Spacing = 6;
			this.flexPanelNavigationContainerBase.TabIndex = 2;
			this.flexPanelNavigationContainerBase.VerticalConstraints = "";
			// 
			// panelNavigationContainer
			// 
			this.panelNavigationContainer.Location = new System.Drawing.Point(0, 6);
			this.panelNavigationContainer.Name = "panelNavigationContainer";
			this.panelNavigationContainer.Size = new System.Drawing.Size(140, 158);
			this.panelNavigationContainer.TabIndex = 0;
			// 
			// navigationHelper
			// 
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = this.panelNavigationContainer;
			// 
			// flexButtonGroup
			// 
			this.flexButtonGroup.SelectedFlexButton = null;
			this.flexButtonGroup.SelectedFlexButtonChanging += new System.ComponentModel.CancelEventHandler(this.flexButtonGroup_SelectedFlexButtonChanging);
			this.flexButtonGroup.SelectedFlexButtonChanged += new System.EventHandler(this.flexButtonGroup_SelectedFlexButtonChanged);
			// 
			// FlexTabControl
			// 
			this.Controls.Add(this.flexPanelBase);
			this.Name = "FlexTabControl";
			this.Size = new System.Drawing.Size(152, 200);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase)).EndInit();
			this.flexPanelBase.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtonsBase)).EndInit();
			this.flexPanelButtonsBase.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtons)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelNavigationContainerBase)).EndInit();
			this.flexPanelNavigationContainerBase.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexButtonGroup)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// perform layout intialization
		/// </summary>
		private void PerformInit()
		{
			// Forces a layout pass outside of an init bracket; a depth of zero or below counts as
			// not initializing.
			if (nInitializingDepth <= 0)
			{
				try
				{
					// OnLayout raises the Layout event, which reaches FlexTabControl_Layout; any
					// exception from the rebuild is swallowed, so property setters and page
					// mutators do not fail because of layout.
					OnLayout(new LayoutEventArgs(this, null));
				}
				catch(Exception)
				{
					// ignore exception
				}
			}
		}
		/// <summary>
		/// Signals the object that initialization is starting. 
		/// <seealso cref="EndInit">EndInit</seealso>.
		/// </summary>
		public void BeginInit()
		{
			// Detaching the handler as well as raising the depth stops layout events raised by
			// WinForms itself from rebuilding the panels mid-batch; every BeginInit must be
			// matched by one EndInit.
			nInitializingDepth++;
			this.Layout -= FlexTabControl_Layout_Handler;
		}
		/// <summary>
		/// Signals the object that initialization is complete. 
		/// <seealso cref="BeginInit">BeginInit</seealso>.
		/// </summary>
		public void EndInit()
		{
			// Reattaches the handler and runs the deferred layout; with nested brackets only the
			// outermost EndInit, which brings the depth to zero, actually lays out.
			nInitializingDepth--;
			this.Layout += FlexTabControl_Layout_Handler;
			PerformInit();
		}

		#region properties
		/// <summary>
		/// Occurs after a new TabPage was entered.
		/// </summary>
		[ Description( "Fired when the selected tab paged changed." ) ]
		public event System.EventHandler TabPageChanged;
		/// <summary>
		/// Fires the TabPageChanged event.
		/// </summary>
		protected void OnTabPageChanged( EventArgs e )
		{
			// Raised after a selection change and after pages are removed; with no subscribers
			// nothing happens.
			if( TabPageChanged != null )
			{
				TabPageChanged( this, e );
			}
		}

		/// <summary>
		/// see: <see cref="Navigatable">Navigatable</see>.
		/// </summary>
		public NavigationHelper NavigationHelper
		{
			[DebuggerStepThrough]
			get
			{
				return navigationHelper;
			}
		}

		/// <summary>
		/// Only stored here; nothing in this class reads it during layout, so changing it causes no
		/// re-layout.
		/// </summary>
		private TabPageCollectionMode _TabPageCollectionMode 
			= TabPageCollectionMode.Selected;
		/// <summary>
		/// Defines the mode, how TapPage will be treatet by the
		/// GetAllControls-method of the NavigationHelper; 
		/// see: <see cref="TabPageCollectionMode">TabPageCollectionMode</see>.
		/// </summary>
		[ Description( "Defines the mode, how TabPages will " + 
			"be treatet by the GetAllControls-method." ) ]
		[ DefaultValue( typeof( TabPageCollectionMode ),"Selected" ) ]
		public TabPageCollectionMode TabPageCollectionMode
		{
			[DebuggerStepThrough]
			get { return _TabPageCollectionMode; }
			set 
			{
				if (_TabPageCollectionMode != value)
				{
					_TabPageCollectionMode = value;
				}
			}
			
		}

		private System.Drawing.Color _FrameColor = System.Drawing.Color.Empty;
		/// <summary>
		/// Gets or sets the text frame color of the FlexTabControl ctontrol.
		/// </summary>
		[ Description( "Gets or sets the frame color of the FlexTabControl." ) ]
		[ DefaultValue( typeof( Color ), "Empty" ) ]
		[ Category( "Appearance" ) ]
		public System.Drawing.Color FrameColor 
		{
			[DebuggerStepThrough]
			get { return _FrameColor; }
			set 
			{
				if (_FrameColor != value)
				{
					_FrameColor = value;
					// Colors are applied on every layout pass, so no rebuild flag is needed, just
					// a new pass.
					this.PerformInit();
				}
			}
		}

		private System.Drawing.Color _TabPageColor = System.Drawing.Color.Empty;
		/// <summary>
		/// Gets or sets the text tab page color of the FlexTabControl ctontrol.
		/// </summary>
		[ Description( "Gets or sets the tab page color of the FlexTabControl." ) ]
		[ DefaultValue( typeof( Color ),"Empty" ) ]
		[ Category( "Appearance" ) ]
		public System.Drawing.Color TabPageColor 
		{
			[DebuggerStepThrough]
			get { return _TabPageColor; }
			set 
			{
				if (_TabPageColor != value)
				{
					_TabPageColor = value;
					this.PerformInit();
				}
			}
		}

		private int borderWidth = 4;
		/// <summary>
		/// The width of the outer border.
		/// </summary>
		[ Description( "The width of the outer border in pixels." ) ]
		public int BorderWidth 
		{
			[DebuggerStepThrough]
			get { return borderWidth; }
			set { 
				// Applied to the navigation container and to the button panel on every layout
				// pass; PlaceButtonsInside also subtracts it twice from the control's size.
				borderWidth = value;
				this.PerformInit();
			}
		}

		private int spacing = 4;
		/// <summary>
		/// The space between sub-areas.
		/// </summary>
		[ Description( "The space between sub-areas in pixels." ) ]
		public int Spacing
		{
			[DebuggerStepThrough]
			get { return spacing; }
			set { 
				spacing = value;
				this.PerformInit();
			}
		}

		/// <summary>
		/// Sets or gets the currently activated navigatable.
		/// </summary>
		[ Description( "Sets or gets the currently activated " + 
			"navigatable by its NavId." ) ]
		[ DefaultValue( "" ) ]
		[ Browsable( false ) ]
		public string SelectedTabPageId 
		{
			[DebuggerStepThrough]
			get 
			{
				// Returns an empty string, not null, when no button is selected; otherwise the id
				// stored in the selected button's Tag by CreateButton.
				string tabPageId = "";
				FlexButton selectedFlexButton = flexButtonGroup.SelectedFlexButton;
				if (selectedFlexButton != null)
				{
					tabPageId = (string) selectedFlexButton.Tag;
				}
				return tabPageId;
			}
			set 
			{
				// The Hashtable indexer yields null for an unknown id, so unknown ids are ignored
				// and the current selection stays.
				FlexButton tabButton = (FlexButton) htButtonsById[value];
				if (tabButton != null)
				{
					flexButtonGroup.SelectedFlexButton = tabButton;
				}
			}
		}

		/// <summary>
		/// Gets the id's of all added TabPages (navigatable controls).
		/// </summary>
		[ Description( "Gets the id's of all added TabPages (navigatable controls)." ) ]
		[ Browsable( false ) ]
		public string[] TabPageIds 
		{
			[DebuggerStepThrough]
			get 
			{
				// Returns a copy in display order, so callers cannot change the internal list
				// through it.
				string[] ids = new string[alTabPageIds.Count];
				alTabPageIds.CopyTo(ids);
				return ids;
			}
		}

		/// <summary>
		/// Gets the index of a TabPage (navigatable control) by its id.
		/// </summary>
		[ Description( "Gets the index of a TabPage (navigatable control) by its id." ) ]
		[ Browsable( false ) ]
		public int IndexOfTabPage(string sTabPageId)
		{
			// Yields -1 for null or unknown ids; otherwise the display position, which MoveTabPage
			// and InsertTabPageAt change.
			int index = -1;
			if (sTabPageId != null && alTabPageIds.Contains(sTabPageId))
			{
				index = alTabPageIds.IndexOf(sTabPageId);
			}
			return index;
		}

		/// <summary>
		/// Returns whether a TabPage with this sTabPageId exist or not
		/// </summary>
		/// <param name="sTabPageId">id of TabPage to check for existency </param>
		public bool ContainsTabPageId(string sTabPageId)
		{
			return alTabPageIds.Contains(sTabPageId);
		}

		/// <summary>
		/// Enables the TabPage Button of a TabPage (navigatable control).
		/// </summary>
		public void EnableTabPage(string sTabPageId, bool bEnabled)
		{
			// Unknown ids are ignored; only the button's Enabled state changes, the page stays
			// registered with navigationHelper.
			if (alTabPageIds.Contains(sTabPageId))
			{
				((FlexButton)htButtonsById[sTabPageId]).Enabled = bEnabled;
			}
		}

		/// <summary>
		/// Hides the TabPage Button of a TabPage (navigatable control).
		/// </summary>
		public void HideTabPage(string sTabPageId, bool bHide)
		{
			// Unknown ids are ignored, as are requests that would not change the hidden state, so
			// repeated calls do not trigger layout.
			if (alTabPageIds.Contains(sTabPageId))
			{
				if (bHide)
				{
					if (!alHiddenTabPageIds.Contains(sTabPageId))
					{
						alHiddenTabPageIds.Add(sTabPageId);
						// Hiding the selected page moves the selection away. Example: pages A, B
						// and C with A already hidden; hiding the selected B leaves B and A hidden
						// and selects C, while hiding C afterwards would hide all three and clear
						// the selection.
						if (sTabPageId == this.SelectedTabPageId)
						{
							if (alHiddenTabPageIds.Count == alTabPageIds.Count)
							{
								// de-select selection
								flexButtonGroup.SelectedFlexButton = null;
							}
							else
							{
								// select first not hidden TabPage
								foreach (string hiddenTabPageId in alTabPageIds)
								{
									// The loop variable walks all ids in display order and picks
									// the first one not in the hidden list.
									if (!alHiddenTabPageIds.Contains(hiddenTabPageId))
									{
										this.SelectedTabPageId = hiddenTabPageId;
										break;
									}
								}
							}
						}
						// Hidden pages keep their button and their slot in the order; the rebuild
						// only gives their cell a 0% constraint, which needs a full rebuild.
						this.bControlAddedOrRemoved = true;
						PerformInit();
					}
				}
				else
				{
					if (alHiddenTabPageIds.Contains(sTabPageId))
					{
						alHiddenTabPageIds.Remove(sTabPageId);
						// Showing a page selects it only when nothing was selected, e.g. after
						// every page had been hidden.
						if (flexButtonGroup.SelectedFlexButton == null)
						{
							this.SelectedTabPageId = sTabPageId;
						}
						this.bControlAddedOrRemoved = true;
						PerformInit();
					}
				}
			}
		}

		/// <summary>
		/// Is TabPage Button of a TabPage (navigatable control) hidden.
		/// </summary>
		public bool IsTabPageHidden(string sTabPageId)
		{
			return alHiddenTabPageIds.Contains(sTabPageId);
		}

		/// <summary>
		/// Moves TabPage towards first position within the TabPage collection. 
		/// </summary>
		public void MoveTabPageLeftOrUp(string sTabPageId)
		{
			if (alTabPageIds.Contains(sTabPageId))
			{
				// Swaps the page with its predecessor. Example: order A, B, C and moving C gives
				// index 2, removal leaves A, B, and inserting at 1 gives A, C, B; the first page
				// (index 0) stays put.
				int index = alTabPageIds.IndexOf(sTabPageId);
				if (index > 0)
				{
					alTabPageIds.Remove(sTabPageId);
					alTabPageIds.Insert(index - 1, sTabPageId);
					this.bControlAddedOrRemoved = true;
					PerformInit();
				} 
			}
		}

		/// <summary>
		/// Moves TabPage towards last position within the TabPage collection. 
		/// </summary>
		public void MoveTabPageRightOrDown(string sTabPageId)
		{
			if (alTabPageIds.Contains(sTabPageId))
			{
				int index = alTabPageIds.IndexOf(sTabPageId);
				// The last page (index Count - 1) stays put; otherwise removal and insertion at
				// index + 1 swap it with its successor.
				if (index < alTabPageIds.Count - 1)
				{
					alTabPageIds.Remove(sTabPageId);
					alTabPageIds.Insert(index + 1, sTabPageId);
					this.bControlAddedOrRemoved = true;
					PerformInit();
				} 
			}
		}

		private int nButtonsSpaceConstraints = 80;
		/// <summary>
		/// Sizing constraints of button sub-area; 
		/// The space in [%] resereved for the button array (e.g. 60%).
		/// </summary>
		[ Description( "Sizing constraints of button sub-area; The space in " +
			 "[%] resereved for the button array (e.g. 60%)." ) ]
		[ DefaultValue( 80 ) ]
		public int ButtonsSpaceConstraints
		{
			[DebuggerStepThrough]
			get { return nButtonsSpaceConstraints; }
			set 
			{ 
				// Accepts 0 to 100 inclusive; the value is the percentage string for the bar's
				// length along its own axis in the rebuilt layout.
				if (value >= 0 && value < 101)
				{
					nButtonsSpaceConstraints = value;
					this.bControlAddedOrRemoved = true;
					this.PerformInit();
				}
				else
				{
					string msg = this.GetType().Name + 
						".ButtonsSpaceContraints: Wrong value '" + value.ToString() + 
						"'. It has to be '0 <= value <= 100'";
					// Out-of-range values throw at runtime but only show a message box in the
					// designer, so a bad value in the property grid does not throw there; the old
					// value is kept either way.
					if (!DesignMode)
					{
						throw new ApplicationException(msg);
					}
					else
					{
						MessageBox.Show(msg, "Wrong property valus", MessageBoxButtons.OK);
					}
				}
				PerformInit();
			}
		}

		private int nButtonsHeightConstraints = 15;
		/// <summary>
		/// Sizing constraints of button sub-area; 
		/// The hight in [%] resereved for the button array (e.g. 15%).
		/// </summary>
		[ Description( "Sizing constraints of button sub-area; The hight in" + 
			" [%] resereved for the button array (e.g. 15%)." ) ]
		[ DefaultValue( 15 ) ]
		public int ButtonsHeightConstraints
		{
			[DebuggerStepThrough]
			get { return nButtonsHeightConstraints; }
			set 
			{ 
				// Same range rule as ButtonsSpaceConstraints; this percentage sizes the bar's
				// thickness, its row in top or bottom layouts and its column in side layouts.
				if (value >= 0 && value < 101)
				{
					nButtonsHeightConstraints = value;
					this.bControlAddedOrRemoved = true;
					this.PerformInit();
				}
				else
				{
					string msg = this.GetType().Name + 
						".ButtonsHeightContraints: Wrong value '" + value.ToString() + 
						"'. It has to be '0 <= value <= 100'";
					if (!DesignMode)
					{
						throw new ApplicationException(msg);
					}
					else
					{
						MessageBox.Show(msg, "Wrong property value", MessageBoxButtons.OK);
					}
				}
			}
		}

		private bool _WordWrap = true;
		/// <summary>
		/// If true, the text on the buttons is broken into 
		/// multiple line at word boundaries if necessary.
		/// </summary>
		[ Category( "Appearance" ) ]
		[ Description( "If true, the text on the buttons is broken " +
			"into multiple line at word boundaries if necessary." ) ]
		[ DefaultValue( true ) ]
		public bool WordWrap
		{
			[DebuggerStepThrough]
			get { return _WordWrap; }
			set 
			{
				if (value != _WordWrap)
				{
					_WordWrap = value;
					// Existing buttons are updated here; buttons created later copy the current
					// value in CreateButton.
					foreach (FlexButton flexButton in htButtonsById.Values)
					{
						flexButton.WordWrap = value;
					}
				}
			}
		}

		private FlexTabControlLayout flexTabControlLayout 
			= FlexTabControlLayout.TopLeft;
		/// <summary>
		/// The layout of the button array;
		/// see <see cref="FlexTabControlLayout">FlexTabControlLayout</see>.
		/// </summary>
		[ DefaultValue( FlexTabControlLayout.TopLeft ) ]
		[ Description( "Enables or disables dragging of columns width." ) ]
		public FlexTabControlLayout ButtonLayout 
		{
			[DebuggerStepThrough]
			get { return flexTabControlLayout; }
			set 
			{
				// A new layout value needs the panel tree rebuilt, hence the flag.
				if (flexTabControlLayout != value)
				{
					flexTabControlLayout = value;
					this.bControlAddedOrRemoved = true;
					this.PerformInit();
				}
			}
		}
		#endregion


		/// <summary>
		/// Sets the translation of more FlexTabControl-Buttons to a DontTranslate
		/// </summary>
		/// <param name="winformTranslator">WinFormTranslator to set translation</param>
		/// <param name="bDontTranslate">wether associated control shall translate Name or not</param>
		public void DontTranslateTabPageNames(
			WinFormTranslator winformTranslator, bool bDontTranslate)
		{
			// Only buttons existing now are affected; pages added later get default translation
			// behaviour. The flag is negated because SetTranslate takes whether to translate.
			foreach (FlexButton flexButton in htButtonsById.Values)
			{
				winformTranslator.SetTranslate(flexButton, !bDontTranslate);
			}
		}

		/// <summary>
		/// Sets the text of an TabPage (navigatable control) by its id.
		/// </summary>
		public void SetTabPageName(string sTabPageId, string sTabPageName)
		{
			// Unknown ids are ignored; the text is stored on the button, so GetTabPageName returns
			// it.
			if (htButtonsById.ContainsKey(sTabPageId))
			{
				FlexButton flexButton = (FlexButton) htButtonsById[sTabPageId];
				if (flexButton != null)
				{
					flexButton.Text = sTabPageName;
				}
			}
		}

		/// <summary>
		/// Gets the text of an TabPage (navigatable control) by its id.
		/// </summary>
		public string GetTabPageName(string sTabPageId)
		{
			if (htButtonsById.ContainsKey(sTabPageId))
			{
				FlexButton flexButton = (FlexButton) htButtonsById[sTabPageId];
				if (flexButton != null)
				{
					return flexButton.Text;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Get a TabPage (navigatable control) by its id.
		/// </summary>
		public Navigatable GetTabPage(string sTabPageId)
		{
			// Returns null for unknown ids rather than throwing.
			if (this.htTabPagesById.ContainsKey(sTabPageId))
				return this.htTabPagesById[sTabPageId];
			else
				return null;
		}

		/// <summary>
		/// Adds a TabPage (navigatable control).
		/// </summary>
		public void AddTabPage(Navigatable navigatable, string sTabPageId, 
			string sButtonText)
		{
			// The Layout handler takes the same lock; Monitor locks are reentrant, so the
			// PerformInit call inside this lock can reach the handler on the same thread without
			// blocking.
			lock (ControlsSyncRoot)
			{
				// Ids must be unique; on a duplicate nothing is changed and the throw skips
				// PerformInit.
				if (!alTabPageIds.Contains(sTabPageId))
				{
					alTabPageIds.Add(sTabPageId);
					// The id, page, button and navigationHelper registration are added together;
					// RemoveTabPage and RemoveAllTabPages undo all of them.
					htTabPagesById[sTabPageId] = navigatable;
					htButtonsById[sTabPageId] = CreateButton(sButtonText, sTabPageId);
					navigationHelper.AddNavigatable(sTabPageId, navigatable);
					this.bControlAddedOrRemoved = true;
				}
				else
				{
					throw new ApplicationException(this.GetType().Name + 
						".AddTabPage: A TabPage with the identifier '" + 
						sTabPageId + "' already exists!");
				}
				// Inside a BeginInit bracket this does nothing, so many adds cost one layout pass
				// at EndInit.
				this.PerformInit();
			}
		}

		/// <summary>
		/// Adds a TabPage (navigatable control).
		/// </summary>
		public void AddTabPage(Navigatable navigatable, string sTabPageId, 
			System.Drawing.Image buttonImage)
		{
			lock (ControlsSyncRoot)
			{
				if (!alTabPageIds.Contains(sTabPageId))
				{
					alTabPageIds.Add(sTabPageId);
					htTabPagesById[sTabPageId] = navigatable;
					htButtonsById[sTabPageId] = CreateButton(buttonImage, sTabPageId);
					navigationHelper.AddNavigatable(sTabPageId, navigatable);
					this.bControlAddedOrRemoved = true;
				}
				else
				{
					throw new ApplicationException(this.GetType().Name + 
						".AddTabPage: A TabPage with the identifier '" + 
						sTabPageId + "' already exists!");
				}
				this.PerformInit();
			}
		}

		/// <summary>
		/// Adds a TabPage (navigatable control).
		/// </summary>
		public void AddTabPage(Navigatable navigatable, string sTabPageId, 
			System.Drawing.Image buttonImage, string sButtonText)
		{
			// Image and text variant; otherwise the same steps as the text-only overload.
			lock (ControlsSyncRoot)
			{
				if (!alTabPageIds.Contains(sTabPageId))
				{
					alTabPageIds.Add(sTabPageId);
					htTabPagesById[sTabPageId] = navigatable;
					htButtonsById[sTabPageId] 
						= CreateButton(buttonImage, sButtonText, sTabPageId);
					navigationHelper.AddNavigatable(sTabPageId, navigatable);
					this.bControlAddedOrRemoved = true;
				}
				else
				{
					throw new ApplicationException(this.GetType().Name + 
						".AddTabPage: A TabPage with the identifier '" + 
						sTabPageId + "' already exists!");
				}
				this.PerformInit();
			}
		}

		/// <summary>
		/// Inserts a TabPage (navigatable control) at an index.
		/// </summary>
		public void InsertTabPageAt(Navigatable navigatable, string sTabPageId, 
			System.Drawing.Image buttonImage, string sButtonText, int nIndex)
		{
			lock (ControlsSyncRoot)
			{
				try
				{
					// Unlike the Add overloads, every failure here, including the duplicate-id
					// exception thrown just below, passes through the catch block and is rethrown.
					if (!this.alTabPageIds.Contains(sTabPageId))
					{
						// ArrayList.Insert accepts indexes from 0 to Count; Count appends at the
						// end, while values outside that range throw before any other collection
						// is touched.
						this.alTabPageIds.Insert(nIndex, sTabPageId);
						this.htTabPagesById[sTabPageId] = navigatable;
						// A null image falls back to a text-only button, which lets the shorter
						// overload pass null.
						if (buttonImage == null)
						{
							htButtonsById[sTabPageId] = CreateButton(sButtonText, sTabPageId);
						}
						else
						{
							htButtonsById[sTabPageId] 
								= CreateButton(buttonImage, sButtonText, sTabPageId);
						}
						this.navigationHelper.AddNavigatable(sTabPageId, navigatable);
						this.bControlAddedOrRemoved = true;
					}
					else
					{
						throw new ApplicationException(this.GetType().Name + 
							".InsertTabPageAt: A TabPage with the identifier '" + 
							sTabPageId + "' already exists!");
					}
				}
				catch(Exception e)
				{
					// IndexOutOfRangeException is rethrown with the offending index; any other
					// exception becomes an ApplicationException carrying the original message and
					// that exception's inner exception.
					if (e is IndexOutOfRangeException)
					{
						throw new IndexOutOfRangeException(this.GetType().Name + 
							".InsertTabPageAt: Wrong index '" + nIndex.ToString() + 
							"' specified!");
					}
					else
					{
						throw new ApplicationException(this.GetType().Name + 
							".InsertTabPageAt: " + System.Environment.NewLine 
							+ e.Message, e.InnerException);
					}
				}
				this.PerformInit();
			}
		}

		/// <summary>
		/// Inserts a TabPage (navigatable control) at index.
		/// </summary>
		public void InsertTabPageAt(Navigatable navigatable, string sTabPageId, 
			string sButtonText, int nIndex)
		{
			// Delegates with a null image, so the button is text-only.
			InsertTabPageAt(navigatable, sTabPageId, null, sButtonText, nIndex);
		}

		/// <summary>
		/// Creates a Button.
		/// </summary>
		private FlexButton CreateButton(Image buttonImage, string sButtonText, 
			string sTabPageId)
		{
			// Null text or null image leaves that button property at its default, which is how the
			// text-only and image-only overloads are served.
			FlexButton flexButton = new FlexButton();
			if (sButtonText != null)
			{
				flexButton.Text = sButtonText;
			}
			if (buttonImage != null)
			{
				// The image is cloned, so the caller may dispose or change its own image without
				// affecting the button.
				flexButton.Image = (Image) buttonImage.Clone();
			}
			// The Tag is the only link from a button back to its page id; SelectedTabPageId and
			// both flexButtonGroup handlers read it.
			flexButton.Tag = sTabPageId;
			// Example: a control named "FlexTabControl" and id "P1" give
			// "FlexTabPageButton_FlexTabControl_P1".
			flexButton.Name = "FlexTabPageButton_" + this.Name + "_" + sTabPageId;
			flexButton.WordWrap = WordWrap;
			// Connecting the button to the group is what lets its clicks drive the
			// SelectedFlexButtonChanging and SelectedFlexButtonChanged handlers.
			flexButtonGroup.SetConnected(flexButton, true);
			return flexButton;
		}
		/// <summary>
		/// Creates a Button.
		/// </summary>
		private FlexButton CreateButton(string sButtonText, string sTabPageId)
		{
			return CreateButton(null, sButtonText, sTabPageId);
		}

		/// <summary>
		/// Creates a Button.
		/// </summary>
		private FlexButton CreateButton(Image buttonImage, string sTabPageId)
		{
			return CreateButton(buttonImage, null, sTabPageId);
		}

		/// <summary>
		/// Disposes a Button.
		/// </summary>
		private void DisposeButton(FlexButton flexButton)
		{
			// The button is disconnected from the group before it is disposed, so the group does
			// not keep it.
			flexButtonGroup.SetConnected(flexButton, false);
			flexButton.Dispose();
		}

		/// <summary>
		/// Removes all TabPages (navigatable controls).
		/// </summary>
		public void RemoveAllTabPages()
		{
			RemoveAllTabPages(false);
		}

		/// <summary>
		/// Removes all TabPages (navigatable controls).
		/// </summary>
		public void RemoveAllTabPages(bool bDispose)
		{
			lock (ControlsSyncRoot)
			{
				// With bDispose the page controls are disposed as well; pages that are not
				// Controls are skipped by the as-cast.
				if (bDispose)
				{
					foreach (string tabPageId in htTabPagesById.Keys)
					{
						System.Windows.Forms.Control control 
							= htTabPagesById[tabPageId] as System.Windows.Forms.Control;
						if (control != null)
						{
							control.Dispose();
						}
					}
				}
				// The flag is set inside the loop, so an empty control only re-lays out colors and
				// spacing, not the panel tree.
				foreach (FlexButton flexButton in htButtonsById.Values)
				{
					DisposeButton(flexButton);
					this.bControlAddedOrRemoved = true;
				}
				// The navigationHelper registrations are cleared together with the id list and
				// button map so the four collections stay in step.
				navigationHelper.ClearNavigatables();
				alTabPageIds.Clear();
				htButtonsById.Clear();
				if (bDispose)
				{
					foreach (string tabPageId in htTabPagesById.Keys)
					{
						System.Windows.Forms.Control control 
							= htTabPagesById[tabPageId] as System.Windows.Forms.Control;
						if (control != null)	
						{
							control.Dispose();
						}
					}
				}
				// The page map is cleared only after the dispose pass above, which reads it.
				htTabPagesById.Clear();
				this.PerformInit();
				// Raised even when no page existed, so listeners always hear about the removal.
				this.OnTabPageChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Removes a TabPages (navigatable control).
		/// </summary>
		public void RemoveTabPage(string sTabPageId)
		{
			RemoveTabPage(sTabPageId, false);
		}

		/// <summary>
		/// Removes a TabPages (navigatable control).
		/// </summary>
		public void RemoveTabPage(string sTabPageId, bool bDispose)
		{
			lock (ControlsSyncRoot)
			{
				if (alTabPageIds.Contains(sTabPageId))
				{
					// The page is fetched before the maps are cleared, because disposal happens
					// last.
					System.Windows.Forms.Control 
						tabPage = htTabPagesById[sTabPageId] as System.Windows.Forms.Control;
					alTabPageIds.Remove(sTabPageId);
					htTabPagesById.Remove(sTabPageId);
					navigationHelper.RemoveNavigatable(sTabPageId);
					// The button is disposed before its map entry is removed, since it is looked
					// up through that entry.
					DisposeButton((FlexButton)htButtonsById[sTabPageId]);
					htButtonsById.Remove(sTabPageId);
					this.bControlAddedOrRemoved = true;
					if (bDispose && tabPage!= null)
					{
						tabPage.Dispose();
					}
				}
				else
				{
					throw new ApplicationException(this.GetType().Name + 
						".RemoveTabPage: A TabPage with the identifier '" + 
						sTabPageId + "' does not exist!");
				}
				this.PerformInit();
				// Skipped when the id was unknown, because the throw above leaves the method
				// first.
				this.OnTabPageChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Re-entrancy depth of the Layout handler; setting panel properties during a pass can
		/// raise further layout events, and passes nested more than two deep return at once.
		/// </summary>
		private int nOnLayoutCnt = 0;
		/// <summary>
		/// Starts true so the first layout pass builds the panel tree; mutators set it whenever
		/// buttons, order, hiding, layout or bar sizes change.
		/// </summary>
		private bool bControlAddedOrRemoved = true;
		private void FlexTabControl_Layout(object sender, LayoutEventArgs e)
		{
			StopWatches.Instance.Reset("FlexTabControl_Layout");
			// Shares ControlsSyncRoot with the page mutators, so a rebuild never sees the
			// collections half-updated.
			lock (ControlsSyncRoot)
			{
				// Layout events before any child control exists do nothing.
				if (this.Controls.Count > 0)
				{
					try
					{
						// The finally block decrements the count even on the early return, but
						// that return also skips the timing call at the end of the method.
						nOnLayoutCnt++;
						if (nOnLayoutCnt > 2)
						{
							return; // avoid loops
						}
						// colors
						Color color;
						// Frame color: in the designer an empty FrameColor shows ControlDark; at
						// runtime an empty FrameColor takes FlexButton.StaticBackColor; otherwise
						// FrameColor is used for the container frame and the button panel.
						if (this.DesignMode && this._FrameColor == Color.Empty)
						{
							color = Color.FromKnownColor(KnownColor.ControlDark);
						}
						else if (this._FrameColor == Color.Empty)
						{
							color = FlexButton.StaticBackColor;
						}
						else
						{
							color = _FrameColor;
						}
						this.flexPanelNavigationContainerBase.BackColor = color;
						this.flexPanelButtons.BackColor = color;
						// Page area color: in the designer an empty FrameColor selects Control;
						// otherwise an empty TabPageColor falls back to this control's BackColor,
						// and a set TabPageColor is used as given.
						if (this.DesignMode && this._FrameColor == Color.Empty)
						{
							color = Color.FromKnownColor(KnownColor.Control);
						}
						else if (this._TabPageColor == Color.Empty)
						{
							color = this.BackColor;// default colors
						}
						else
						{
							color = _TabPageColor;
						}
						this.panelNavigationContainer.BackColor = color;
						// buttons and containers layout
						if (bControlAddedOrRemoved)
						{
							// The flag is cleared first, so a nested pass does not rebuild again.
							bControlAddedOrRemoved = false;
							// flexPanelButtons is a direct child only in the RightTopInside
							// layout; removing it here lets any other layout nest it back inside
							// flexPanelButtonsBase.
							if (this.Controls.Contains(this.flexPanelButtons))
							{
								this.Controls.Remove(this.flexPanelButtons);
							}
							// All three panels are emptied and refilled, so the add order below
							// defines the new arrangement; buttons are added back at the end in
							// display order.
							this.flexPanelBase.ControlsClear();
							this.flexPanelButtonsBase.ControlsClear();
							this.flexPanelButtons.ControlsClear();
							// A new empty panel fills the cell beside or below the button bar that
							// the bar does not use.
							Panel dummyPanel = new Panel();
							string sButtonsConstraints = ""; 
							// One constraint entry per page in display order, "0%;" for hidden
							// pages and ";" otherwise. Example: pages A, B and C with B hidden
							// give ";0%;;".
							foreach (string sTabPageId in alTabPageIds)
							{
								if (IsTabPageHidden(sTabPageId))
								{
									sButtonsConstraints = sButtonsConstraints + "0%;";
								}
								else
								{
									sButtonsConstraints = sButtonsConstraints + ";";
								}
							}
							// hight and width constraints
							string sHightConstraints 
								= this.nButtonsHeightConstraints.ToString() + "%;";
							// With the defaults this gives "15%;" for thickness and "80%;" for bar
							// length.
							string sWidthConstraints
								= this.nButtonsSpaceConstraints.ToString() + "%;";
							// The top and bottom layouts lay buttons out in one row with the page
							// count as columns; the left and right layouts use one column with the
							// page count as rows. Left and right variants differ only in a leading
							// ";" in the constraint and in which of bar and dummy panel is added
							// first.
							switch (ButtonLayout)
							{
								// Bar row first, taking the thickness percentage, then the page
								// area; within the bar row the buttons take the bar length
								// percentage at the left, the dummy panel the rest.
								case FlexTabControlLayout.TopLeft :
									// buttons
									this.flexPanelButtons.RowCount = 1;
									this.flexPanelButtons.ColumnCount = alTabPageIds.Count;
									this.flexPanelButtons.HorizontalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 1;
									this.flexPanelButtonsBase.ColumnCount = 2;
									this.flexPanelButtonsBase.VerticalConstraints = ";";
									this.flexPanelButtonsBase.HorizontalConstraints = sWidthConstraints;
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelBase.RowCount = 2;
									this.flexPanelBase.ColumnCount = 1;
									this.flexPanelBase.VerticalConstraints = sHightConstraints;
									this.flexPanelBase.HorizontalConstraints = ";";
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									break;
								// As TopLeft, but the dummy panel comes first and the constraint
								// starts with ";", so the percentage applies to the second cell
								// and the buttons sit at the right.
								case FlexTabControlLayout.TopRight :
									// buttons
									this.flexPanelButtons.RowCount = 1;
									this.flexPanelButtons.ColumnCount = alTabPageIds.Count;
									this.flexPanelButtons.HorizontalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 1;
									this.flexPanelButtonsBase.ColumnCount = 2;
									this.flexPanelButtonsBase.VerticalConstraints = ";";
									this.flexPanelButtonsBase.HorizontalConstraints = ";" + sWidthConstraints;
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelBase.RowCount = 2;
									this.flexPanelBase.ColumnCount = 1;
									this.flexPanelBase.VerticalConstraints = sHightConstraints;
									this.flexPanelBase.HorizontalConstraints = ";";
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									break;
								// The page area is added first and the leading ";" in the vertical
								// constraint moves the thickness percentage to the second row,
								// putting the bar at the bottom.
								case FlexTabControlLayout.BottomLeft :
									// buttons
									this.flexPanelButtons.RowCount = 1;
									this.flexPanelButtons.ColumnCount = alTabPageIds.Count;
									this.flexPanelButtons.HorizontalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 1;
									this.flexPanelButtonsBase.ColumnCount = 2;
									this.flexPanelButtonsBase.VerticalConstraints = ";";
									this.flexPanelButtonsBase.HorizontalConstraints = sWidthConstraints;
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelBase.RowCount = 2;
									this.flexPanelBase.ColumnCount = 1;
									this.flexPanelBase.VerticalConstraints = ";" + sHightConstraints;
									this.flexPanelBase.HorizontalConstraints = ";";
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									break;
								case FlexTabControlLayout.BottomRight :
									// buttons
									this.flexPanelButtons.RowCount = 1;
									this.flexPanelButtons.ColumnCount = alTabPageIds.Count;
									this.flexPanelButtons.HorizontalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 1;
									this.flexPanelButtonsBase.ColumnCount = 2;
									this.flexPanelButtonsBase.VerticalConstraints = ";";
									this.flexPanelButtonsBase.HorizontalConstraints = ";" + sWidthConstraints;
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelBase.RowCount = 2;
									this.flexPanelBase.ColumnCount = 1;
									this.flexPanelBase.VerticalConstraints = ";" + sHightConstraints;
									this.flexPanelBase.HorizontalConstraints = ";";
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									break;
								// Side layouts swap axes: the thickness percentage becomes the
								// bar's column width and the bar length percentage its share of
								// the height.
								case FlexTabControlLayout.LeftTop :
									// buttons
									this.flexPanelButtons.RowCount = alTabPageIds.Count;
									this.flexPanelButtons.ColumnCount = 1;
									this.flexPanelButtons.VerticalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 2;
									this.flexPanelButtonsBase.ColumnCount = 1;
									this.flexPanelButtonsBase.VerticalConstraints = sWidthConstraints;
									this.flexPanelButtonsBase.HorizontalConstraints = ";";
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelBase.RowCount = 1;
									this.flexPanelBase.ColumnCount = 2;
									this.flexPanelBase.VerticalConstraints = ";";
									// Note that the height constraint string is used horizontally
									// here, as the width of the bar column.
									this.flexPanelBase.HorizontalConstraints = sHightConstraints;
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									break;	
								case FlexTabControlLayout.LeftBottom :
									// buttons
									this.flexPanelButtons.RowCount = alTabPageIds.Count;
									this.flexPanelButtons.ColumnCount = 1;
									this.flexPanelButtons.VerticalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 2;
									this.flexPanelButtonsBase.ColumnCount = 1;
									this.flexPanelButtonsBase.VerticalConstraints = ";" + sWidthConstraints;
									this.flexPanelButtonsBase.HorizontalConstraints = ";";
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelBase.RowCount = 1;
									this.flexPanelBase.ColumnCount = 2;
									this.flexPanelBase.VerticalConstraints = ";";
									this.flexPanelBase.HorizontalConstraints = sHightConstraints;
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									break;	
								case FlexTabControlLayout.RightTop :
									// buttons
									this.flexPanelButtons.RowCount = alTabPageIds.Count;
									this.flexPanelButtons.ColumnCount = 1;
									this.flexPanelButtons.VerticalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 2;
									this.flexPanelButtonsBase.ColumnCount = 1;
									this.flexPanelButtonsBase.VerticalConstraints = sWidthConstraints;
									this.flexPanelButtonsBase.HorizontalConstraints = ";";
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelBase.RowCount = 1;
									this.flexPanelBase.ColumnCount = 2;
									this.flexPanelBase.VerticalConstraints = ";";
									this.flexPanelBase.HorizontalConstraints = ";" + sHightConstraints;
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									break;	
								case FlexTabControlLayout.RightBottom :
									// buttons
									this.flexPanelButtons.RowCount = alTabPageIds.Count;
									this.flexPanelButtons.ColumnCount = 1;
									this.flexPanelButtons.VerticalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 2;
									this.flexPanelButtonsBase.ColumnCount = 1;
									this.flexPanelButtonsBase.VerticalConstraints = ";" + sWidthConstraints;
									this.flexPanelButtonsBase.HorizontalConstraints = ";";
									// choose layout
									this.flexPanelButtonsBase.ControlsAdd(dummyPanel);
									this.flexPanelButtonsBase.ControlsAdd(this.flexPanelButtons);
									this.flexPanelBase.RowCount = 1;
									this.flexPanelBase.ColumnCount = 2;
									this.flexPanelBase.VerticalConstraints = ";";
									this.flexPanelBase.HorizontalConstraints = ";" + sHightConstraints;
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									this.flexPanelBase.ControlsAdd(this.flexPanelButtonsBase);
									break;	
								// The page area fills flexPanelBase alone; the button bar becomes
								// a direct child of this control and is placed by absolute bounds
								// rather than by a panel cell.
								case FlexTabControlLayout.RightTopInside :
									// buttons
									this.flexPanelButtons.RowCount = alTabPageIds.Count;
									this.flexPanelButtons.ColumnCount = 1;
									this.flexPanelButtons.VerticalConstraints = sButtonsConstraints;
									this.flexPanelButtonsBase.RowCount = 1;
									this.flexPanelButtonsBase.ColumnCount = 1;
									this.flexPanelButtonsBase.VerticalConstraints = ";";
									this.flexPanelButtonsBase.HorizontalConstraints = ";";
									// choose layout
									this.flexPanelBase.RowCount = 1;
									this.flexPanelBase.ColumnCount = 1;
									this.flexPanelBase.VerticalConstraints = ";";
									this.flexPanelBase.HorizontalConstraints = ";";
									this.flexPanelBase.ControlsAdd(this.flexPanelNavigationContainerBase);
									// flexPanelButton ins child controls list
									if (this.Controls.Contains(this.flexPanelButtons))
									{
										this.Controls.Remove(this.flexPanelButtons);
									}
									// The bar is added to this control's own children, so it can
									// overlap the page area; PlaceButtonsInside brings it to the
									// front.
									this.Controls.Add(this.flexPanelButtons);
									this.PlaceButtonsInside();
									break;	
							}
							// add tab page buttons to panel
							foreach (string tabPageId in alTabPageIds)
							{
								// Buttons are added in display order, so MoveTabPage and
								// InsertTabPageAt take effect here; hidden buttons are still added
								// and only their 0% constraint hides them.
								flexPanelButtons.ControlsAdd(
									(FlexButton) htButtonsById[tabPageId]);
							}
						}
						// spacing and borders
						this.flexPanelNavigationContainerBase.Spacing = this.spacing;
						// Spacing and borders are applied on every pass, rebuilt or not, which is
						// why their setters only need PerformInit.
						this.flexPanelNavigationContainerBase.BorderWidth = 
							this.borderWidth;
						this.flexPanelButtons.Spacing = this.spacing;
						this.flexPanelButtons.BorderWidth = this.borderWidth;
					}
					finally
					{
						// Runs on every exit from the try, including the early return.
						nOnLayoutCnt--;
					}
				}
			}
			// Reached after a completed pass or when the control has no children; the early return
			// inside the try leaves before this.
			StopWatches.Instance.LogTotalTime("FlexTabControl_Layout");
		}

		/// <summary>
		/// Handles OnSizeChanged event and places buttons inside.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			// In the RightTopInside layout the bar has absolute bounds, so it must be recomputed
			// whenever the size changes; other layouts follow the panels' own constraints.
			if( ButtonLayout == FlexTabControlLayout.RightTopInside )
			{
				PlaceButtonsInside();
			}
		}

		/// <summary>
		/// Places the buttons bar inside.
		/// </summary>
		private void PlaceButtonsInside()
		{
			// Integer percentages of the inner size, with integer division. Example: width 200,
			// height 300, border 4 and the defaults 15 and 80 give a bar width of 15*192/100 = 28
			// and a height of 80*292/100 = 233.
			int buttonBarWidth = ( nButtonsHeightConstraints * 
				( Width - 2 * borderWidth ) ) / 100;
			int buttonBarHeight = ( nButtonsSpaceConstraints * 
				( Height - 2 * borderWidth ) ) / 100;
			// Anchors the bar at the top right inside the border; with the example above it starts
			// at x = 200 - (28 + 4) = 168, y = 4.
			flexPanelButtons.Bounds = new Rectangle( Width - ( buttonBarWidth + borderWidth ), 
				borderWidth, buttonBarWidth, buttonBarHeight );
			// The bar shares the client area with flexPanelBase, so it must be on top to be
			// visible and clickable.
			flexPanelButtons.BringToFront();
		}
		
		/// <summary>
		/// Handles the SelectedFlexButtonChanging event of the flexButtonGroup control.
		/// </summary>
		private void flexButtonGroup_SelectedFlexButtonChanging(object sender, 
			System.ComponentModel.CancelEventArgs e)
		{
			// Runs before a selection change; the group exposes the button losing selection, and
			// the change is cancelled when that page's own NavigationHelper refuses to deactivate.
			// No deselected button, a null Tag or an unregistered id lets the change proceed.
			FlexButton deselectedFlexButton = flexButtonGroup.DeSelectedFlexButton;
			if (deselectedFlexButton != null)
			{
				string tabPageId = (string) deselectedFlexButton.Tag;
				Navigatable navigatable = tabPageId == null 
					? null : navigationHelper.GetNavigatable(tabPageId);
				if (navigatable != null && !navigatable.NavigationHelper.CanDeActivate())
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Handles the SelectedFlexButtonChanged event of the flexButtonGroup control.
		/// </summary>
		private void flexButtonGroup_SelectedFlexButtonChanged(object sender, 
			System.EventArgs e)
		{
			// Runs after a selection change; the selected button's Tag id becomes the activated
			// navigatable, or an empty id when nothing is selected, and TabPageChanged is raised
			// in both cases.
			FlexButton selectedFlexButton = flexButtonGroup.SelectedFlexButton;
			if (selectedFlexButton != null)
			{
				string tabPageId = (string) selectedFlexButton.Tag;
				navigationHelper.ActivatedNavId = tabPageId;
				OnTabPageChanged(EventArgs.Empty);
			}
			else
			{
				// avoid navigationHelper oldId links
				navigationHelper.ActivatedNavId = "";
				OnTabPageChanged(EventArgs.Empty);
			}
		}
	}
}
