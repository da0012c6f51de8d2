/*
 * A user control that hosts subpages in one docked panel and hands their registration and
 * activation to a NavigationHelper bound to that panel. Its Layout handler keeps the panel's color
 * and border in line with SubPageColor and BorderStyle. Property changes and subpage edits reapply
 * these through PerformInit, which forces a layout pass unless an ISupportInitialize block is
 * open. Subpage edits and the layout handler lock the same ControlsSyncRoot object.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace de.dordato.winforms
{
	[DefaultEvent("SubPageChanged"),
	ToolboxBitmap(typeof(FlexSubNavContainer))]
	public class FlexSubNavContainer : UserControl, ISupportInitialize, Navigatable
	{
		private IContainer components;
		LayoutEventHandler FlexSubNavContainer_Layout_Handler;
		protected NavigationHelper navigationHelper;

		private System.Windows.Forms.Panel panelSubNavigation;
		protected int initializeDepth = 0;

		System.Collections.ArrayList alSubPageIds = new System.Collections.ArrayList();
		private System.Collections.Hashtable htSubPagesById = new System.Collections.Hashtable();

		/// <summary>
		/// Lock taken by subpage edits and the layout handler; outside code can lock it too to
		/// coordinate with them.
		/// </summary>
		public readonly object ControlsSyncRoot = new object();

		public FlexSubNavContainer() : base()
		{
			///
			/// Required by the Windows.Forms Component Designer
			///
			InitializeComponent();

			FlexSubNavContainer_Layout_Handler = new LayoutEventHandler(FlexSubNavContainer_Layout);
			Layout += FlexSubNavContainer_Layout_Handler;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.navigationHelper = new NavigationHelper(components);
			this.panelSubNavigation = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			//
			// navigationHelper
			//
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = this.panelSubNavigation;
			//
			// panelSubNavigation
			//
			this.panelSubNavigation.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelSubNavigation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelSubNavigation.Location = new System.Drawing.Point(0, 0);
			this.panelSubNavigation.Name = "panelSubNavigation";
			this.panelSubNavigation.Size = new System.Drawing.Size(152, 200);
			this.panelSubNavigation.TabIndex = 0;
			//
			// this
			//
			this.Controls.Add(this.panelSubNavigation);
			this.Name = "FlexSubNavContainer";
			this.Size = new System.Drawing.Size(152, 200);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Forces the layout handler to run unless initialization is open. Any exception from
		/// layout, including the reentrancy check, is swallowed here.
		/// </summary>
		protected virtual void PerformInit()
		{
			if (initializeDepth <= 0)
			{
				try
				{
					OnLayout(new LayoutEventArgs(this, null));
				}
				catch (Exception)
				{
				}
			}
		}

		#region ISupportInitialize Interface
		/// <summary>
		/// Detaching the layout handler means layout passes during initialization leave the panel
		/// untouched. Each EndInit reattaches it and reapplies the current values.
		/// </summary>
		public void BeginInit()
		{
			initializeDepth++;
			Layout -= FlexSubNavContainer_Layout_Handler;
		}

		public void EndInit()
		{
			initializeDepth--;
			Layout += FlexSubNavContainer_Layout_Handler;
			PerformInit();
		}
		#endregion

		#region Events
		[Description("Fired when the selected subpage changed.")]
		public event EventHandler SubPageChanged;

		protected void OnSubPageChanged(EventArgs e)
		{
			if (SubPageChanged != null)
			{
				SubPageChanged(this, e);
			}
		}
		#endregion

		#region Properties/Navigation
		public NavigationHelper NavigationHelper
		{
			[DebuggerStepThrough]
			get
			{
				return navigationHelper;
			}
		}

		BorderStyle _BorderStyle = BorderStyle.FixedSingle;
		[Description("Gets or sets the border style of the FlexSubNavContainer."),
		DefaultValue(BorderStyle.FixedSingle),
		Category("Appearance")]
		public BorderStyle BorderStyle
		{
			[DebuggerStepThrough]
			get
			{
				return _BorderStyle;
			}
			set
			{
				if (_BorderStyle != value)
				{
					_BorderStyle = value;
					PerformInit();
				}
			}
		}

		Color _SubPageColor = Color.Empty;
		[Description("Gets or sets the tab page color of the FlexSubNavContainer."),
		DefaultValue(typeof(Color), "Empty"),
		Category("Appearance")]
		public Color SubPageColor
		{
			[DebuggerStepThrough]
			get
			{
				return _SubPageColor;
			}
			set
			{
				if (_SubPageColor != value)
				{
					_SubPageColor = value;
					PerformInit();
				}
			}
		}


		/// <summary>
		/// SubPageChanged is raised only when the id actually changes.
		/// </summary>
		[Description("Sets or gets the currently activated navigatable (subpage) by its NavId."),
			DefaultValue(""),
			Browsable(false)]
		public string SelectedSubPageId
		{
			[DebuggerStepThrough]
			get
			{
				return navigationHelper.ActivatedNavId;
			}
			set
			{
				if (navigationHelper.ActivatedNavId != value)
				{
					navigationHelper.ActivatedNavId = value;
					OnSubPageChanged(EventArgs.Empty);
				}
			}
		}

		[Description("Gets the id's of all added SubPages (navigatable controls)."),
			Browsable(false)]
		public string[] SubPageIds
		{
			[DebuggerStepThrough]
			get
			{
				return navigationHelper.NavigatableIDs;
			}
		}

		public Navigatable GetSubPage(string sSubPageId)
		{
			return navigationHelper.GetNavigatable(sSubPageId);
		}

		/// <summary>
		/// A duplicate id throws ApplicationException and leaves the existing page in place. The
		/// check and the add run under the lock, so two concurrent callers cannot both pass the
		/// check.
		/// </summary>
		public virtual void AddSubPage(Navigatable navigatable, string sSubPageId)
		{
			lock (ControlsSyncRoot)
			{
				if (!navigationHelper.NavigatableExist(sSubPageId))
				{
					navigationHelper.AddNavigatable(sSubPageId, navigatable);
				}
				else
				{
					throw new System.ApplicationException(this.GetType().Name + ".AddSubPage: A SubPage with the identifier '" + sSubPageId + "' already exists!");
				}
				PerformInit();
			}
		}

		public virtual void RemoveAllSubPages()
		{
			lock (ControlsSyncRoot)
			{
				navigationHelper.ClearNavigatables();
				PerformInit();
			}
		}

		/// <summary>
		/// Unknown ids are ignored, but the layout is still reapplied.
		/// </summary>
		public virtual void RemoveSubPage(string sSubPageId)
		{
			lock (ControlsSyncRoot)
			{
				if (navigationHelper.NavigatableExist(sSubPageId))
				{
					navigationHelper.RemoveNavigatable(sSubPageId);
				}
				PerformInit();
			}
		}
		#endregion

		/// <summary>
		/// Number of layout calls in progress. The lock lets its owning thread re-enter, so this
		/// counter is what detects a nested layout on the same thread.
		/// </summary>
		int nOnLayoutCnt = 0;

		private void FlexSubNavContainer_Layout(object sender, LayoutEventArgs e)
		{
			lock (ControlsSyncRoot)
			{
				if (Controls.Count > 0)
				{
					try
					{
						nOnLayoutCnt++;
						if (nOnLayoutCnt > 1)
						{
							// A second active call throws; the finally block still decrements the
							// counter, so the next layout starts from zero.
							throw new ApplicationException("FlexSubNavContainer_Layout was called " + nOnLayoutCnt.ToString() + " times concurrently");
						}
						Color color;
						// Design mode shows the system control color. Otherwise an Empty
						// SubPageColor falls back to the container's BackColor.
						if (DesignMode)
						{
							color = System.Drawing.Color.FromKnownColor(KnownColor.Control);
						}
						else if (_SubPageColor == System.Drawing.Color.Empty)
						{
							color = BackColor;
						}
						else
						{
							color = _SubPageColor;
						}
						panelSubNavigation.BackColor = color;
						panelSubNavigation.BorderStyle = _BorderStyle;
					}
					finally
					{
						nOnLayoutCnt--;
					}
				}
			}
		}
	}
}
