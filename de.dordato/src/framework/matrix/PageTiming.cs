/*
 * Hosts the timing log list view and an editor for its verbosity. On connect, the list view
 * becomes MF.Services._TimingLog, receives a start entry with the application name and version,
 * and from then on logs each change of the current user. The verbosity editor is bound to
 * System.Diagnostics.TimingLogVerbosity in SetupView, and each change is copied into
 * MF.Services.TimingLogVerbosity.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.winforms;
using de.dordato.pm.winforms;
using de.dordato.pm.core;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Page showing the timing log.
	/// </summary>
	public class PageTiming : Page
	{
		private UctlLogListView uctlLogListView;
		private PmEdit pmEditVerbosity;

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PageTiming()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.uctlLogListView = new de.dordato.framework.matrix.UctlLogListView();
			this.pmEditVerbosity = new de.dordato.pm.winforms.PmEdit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditVerbosity)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
			// 
			// uctlLogListView
			// 
			this.uctlLogListView.AutoColumnConstraints = "21%;19%;";
			this.uctlLogListView.DaysToLoad = 1;
			this.uctlLogListView.FilterHeight = 100;
			this.uctlLogListView.Location = new System.Drawing.Point(6, 3);
			this.uctlLogListView.LogFileName = "Timing_Log.txt";
			this.uctlLogListView.LongText = "Status";
			this.uctlLogListView.MaxEntriesPerHour = 10000;
			this.uctlLogListView.MaxEntriesPerMinute = 1000;
			this.uctlLogListView.MaxEntriesPerSecond = 100;
			this.uctlLogListView.Name = "uctlLogListView";
			this.uctlLogListView.RetentionPeriod = System.TimeSpan.Parse("10.00:00:00");
			this.uctlLogListView.ShortText = "Variable";
			this.uctlLogListView.Size = new System.Drawing.Size(1018, 551);
			this.uctlLogListView.TabIndex = 0;
			// 
			// pmEditVerbosity
			// 
			this.pmEditVerbosity.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditVerbosity.LabelSizeRel = 75;
			this.pmEditVerbosity.Location = new System.Drawing.Point(718, 560);
			this.pmEditVerbosity.Name = "pmEditVerbosity";
			this.pmEditVerbosity.NavGroupId = "";
			this.pmEditVerbosity.NavOperator = null;
			this.pmEditVerbosity.PmAttributes = "";
			this.pmEditVerbosity.PmDataViewName = "SetupView";
			this.pmEditVerbosity.PmId = "System.Diagnostics.TimingLogVerbosity";
			this.pmEditVerbosity.PmMiniTouchKeyboardActive = false;
			this.pmEditVerbosity.PmRowsOffset = 0;
			this.pmEditVerbosity.ReadOnly = false;
			this.pmEditVerbosity.Size = new System.Drawing.Size(303, 25);
			this.pmEditVerbosity.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditVerbosity.TabIndex = 1;
			this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditVerbosity, true);
			this.pmEditVerbosity.PmValueChange += new PmDataEventHandler(this.pmEditVerbosity_PmValueChange);
			// 
			// flexResize
			// 
			this.flexResize.SetAutoScale(this,  false);
			// 
			// PageTiming
			// 
			this.Controls.Add(this.pmEditVerbosity);
			this.Controls.Add(this.uctlLogListView);
			this.Name = "PageTiming";
			this.Size = new System.Drawing.Size(1024, 588);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditVerbosity)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			MF.Services._TimingLog = uctlLogListView;
			this.uctlLogListView.AddLogEntry("System", MF.Services.FormMain.ApplicationShortName + " V" + MF.Services.FormMain.ApplicationVersion + " gestartet");
			// The subscription is added on each Connected event, and every later user change adds
			// a CurrentUser entry to this log.
			MF.Services.UserManager.CurrentUserChanged += new EventHandler(LocalServices_CurrentUserChanged);
		}

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			this.Font = MF.Services.SmallerTextFont;
		}

		private void navigationHelper_DeActivated(object sender, System.EventArgs e)
		{
		}

		private void LocalServices_CurrentUserChanged(object sender, EventArgs e)
		{
			this.uctlLogListView.AddLogEntry("CurrentUser", MF.Services.UserManager.CurrentUser + " logged on");
		}

		private void pmEditVerbosity_PmValueChange(object sender, PmDataEventArgs e)
		{
			// Only the first changed data item is read.
			MF.Services.TimingLogVerbosity = e.PmDataItems[0].GetValueInt(0);
		}

	} // Class
} // Namespace
