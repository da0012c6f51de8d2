/*
 * Shows a log as a filter bar stacked above a log list, and couples the two to the framework's log
 * service. When the navigation helper reports Connected, the list gets the log service, the filter
 * gets the list, and the node's "LogChannelNames" and "SelectorValue" properties seed the filter.
 * Activated starts the filter and the list, DeActivated stops them, and OnLayout keeps both at
 * full width.
 */
namespace de.dordato.logging
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using framework.matrix;
	using de.dordato.util;
	using System;
	using de.dordato.messaging;


	/// <summary>
	/// Summary for LogBrowser
	/// </summary>
	[ToolboxItem(true)]
	public class LogBrowser : SubPage
	{
		private LogListView logListView;
		private LogFilter logFilter1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public LogBrowser()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			logListView.LogService = framework.matrix.MF.Services.LogService;
			logFilter1.LogListView = logListView;


			// A comma-separated list limits the filter to those channels. An empty value hands the
			// filter every channel name the log service reports.
			string CSVnames = NavigationHelper.NavNode.GetProperty("LogChannelNames");
			if (CSVnames != "")
			{
				string[] names = Parsing.getStringsFromTokenString(CSVnames, ',');
				logFilter1.LogChannelNames = names;
			}
			else
			{
				// (Select all log channels.)
				logFilter1.LogChannelNames = framework.matrix.MF.Services.LogService.LogChannelNames;
			}


			// An empty value leaves the filter's selector at its designer value "All".
			string sSelectorValue = NavigationHelper.NavNode.GetProperty("SelectorValue");
			if (sSelectorValue != "")
			{
				logFilter1.SelectorValue = sSelectorValue;
			}
		}

		/// <summary>
		/// The filter starts before the list, and stopping keeps the same order.
		/// </summary>
		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			logFilter1.Start();
			logListView.Start();
		}

		private void navigationHelper_DeActivated(object sender, System.EventArgs e)
		{
			logFilter1.Stop();
			logListView.Stop();
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// Layout is skipped until both controls exist. This guards any layout pass that runs
			// before InitializeComponent has assigned them.
			if (logFilter1 != null && logListView != null)
			{
				logFilter1.SetBounds(0, 0, ClientSize.Width, logFilter1.Height);
				// The list fills whatever the filter leaves free. With a client size of 808x448
				// and a filter height of 31, the list is placed at y=31 with a height of 417,
				// which replaces the designer location (0,171).
				logListView.SetBounds(0, logFilter1.Bottom, ClientSize.Width, ClientSize.Height - logFilter1.Bottom);
			}
		}

		private void logFilter1_LogVerbosityChanged(object sender, EventArgs e)
		{
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			de.dordato.util.FunctionList functionList1 = new de.dordato.util.FunctionList();
			this.logListView = new LogListView();
			this.logFilter1 = new LogFilter();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
			// 
			// logListView
			// 
			this.flexResize.SetAutoScale(this.logListView, false);
			this.logListView.Location = new System.Drawing.Point(0, 171);
			this.logListView.LogService = null;
			this.logListView.Name = "logListView";
			this.logListView.Size = new System.Drawing.Size(808, 277);
			this.logListView.TabIndex = 0;
			// 
			// logFilter1
			// 
			this.logFilter1.FilterCriteria = functionList1;
			this.flexResize.SetAutoScale(this.logFilter1, false);
			this.logFilter1.Location = new System.Drawing.Point(0, 0);
			this.logFilter1.LogListView = null;
			this.logFilter1.Name = "logFilter1";
			this.logFilter1.SelectorValue = "All";
			this.logFilter1.Size = new System.Drawing.Size(808, 31);
			this.logFilter1.TabIndex = 1;
			this.logFilter1.LogVerbosityChanged += new System.EventHandler(this.logFilter1_LogVerbosityChanged);
			// 
			// LogBrowser
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.logFilter1);
			this.Controls.Add(this.logListView);
			this.Name = "LogBrowser";
			this.Size = new System.Drawing.Size(808, 448);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
