/*
 * Holds three navigable WinForms pages and a settings holder: a performance-monitor page that
 * hosts three tab pages and guards entering and leaving, a screen-cleaning page that marks
 * keyboard events handled through a UserActivityHook during a timed 30-second run, a plain colour
 * and font-size settings class, and a dialog page base that locks the MatrixTaskBar while it is
 * open. Each page reacts to events raised by its navigationHelper, such as Connected, Activating
 * and Activated on entry and DeActivating and DeActivated on leaving. PageDialog pairs ShowDialog
 * with CloseDialog. CloseDialog restores the taskbar state that ShowDialog saved, then reports the
 * result to the stored handler or to the navigation controller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Tabbed page whose three sub-controls are created with the page but are only placed on tabs
	/// when the navigationHelper raises Connected.
	/// </summary>
	public class PagePerformanceMonitor : Page
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Tab host filling the page; its tab pages are addressed by the string ids passed to
		/// AddTabPage, such as "Settings".
		/// </summary>
		private de.dordato.winforms.FlexTabControl flexTabControlSubGuis;

		/// <summary>
		/// Supplies ValuesChanged and SaveConfiguration, which navigationHelper_DeActivating uses
		/// to guard leaving the page.
		/// </summary>
		UctlPerformanceMonitorSettings uctlPerformanceMonitorSettings = new UctlPerformanceMonitorSettings();
		UctlPerformanceMonitorDiag uctlPerformanceMonitorDiag = new UctlPerformanceMonitorDiag();
		UctlPerformanceMonitorAnalyse uctlPerformanceMonitorAnalyse = new UctlPerformanceMonitorAnalyse();

		public PagePerformanceMonitor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// components is never assigned in this class, so it stays null here and only base.Dispose
		/// does work.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)  
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// flexResize, winFormTranslator, pmMiniTouchKeyboardController and navigationHelper are
		/// not declared in this class, so they are inherited from Page; they share
		/// BeginInit/EndInit with the tab control so their settings are applied together.
		/// </summary>
		private void InitializeComponent()
		{
			this.flexTabControlSubGuis = new de.dordato.winforms.FlexTabControl();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexTabControlSubGuis)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
			this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
			// 
			// flexTabControlSubGuis
			// 
			this.flexTabControlSubGuis.BorderWidth = 2;
			this.flexTabControlSubGuis.ButtonsHeightConstraints = 8;
			this.flexTabControlSubGuis.ButtonsSpaceConstraints = 50;
			this.navigationHelper.SetConnected(this.flexTabControlSubGuis, true);
			this.flexTabControlSubGuis.FrameColor = System.Drawing.Color.Empty;
			this.flexTabControlSubGuis.Location = new System.Drawing.Point(3, 3);
			this.flexTabControlSubGuis.Name = "flexTabControlSubGuis";
			this.flexTabControlSubGuis.Size = new System.Drawing.Size(634, 378);
			this.flexTabControlSubGuis.Spacing = 2;
			this.flexTabControlSubGuis.TabIndex = 0;
			this.flexTabControlSubGuis.TabPageColor = System.Drawing.Color.Empty;
			// 
			// PagePerformanceMonitor
			// 
			this.Controls.Add(this.flexTabControlSubGuis);
			this.Name = "PagePerformanceMonitor";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexTabControlSubGuis)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Hooks the font and design notifications, then registers the tabs. The ids "Settings",
		/// "Diagnostic" and "Analysis" are also used by SelectedTabPageId and EnableTabPage, so
		/// renaming an id means changing every use of it together.
		/// </summary>
		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			MF.Services.FontsChanged +=new EventHandler(Services_FontsChanged);
			MF.Services.DesignChanged +=new EventHandler(Services_DesignChanged);

			flexTabControlSubGuis.AddTabPage(uctlPerformanceMonitorSettings, "Settings", "Einstellungen");
			flexTabControlSubGuis.AddTabPage(uctlPerformanceMonitorDiag, "Diagnostic", "Diagnose");
			flexTabControlSubGuis.AddTabPage(uctlPerformanceMonitorAnalyse, "Analysis", "Analyse");
			// Settings opens first, and Analysis is added but disabled, so only Settings and
			// Diagnostic can be chosen.
			flexTabControlSubGuis.SelectedTabPageId = "Settings";
			flexTabControlSubGuis.EnableTabPage("Analysis", false);
		}

		private void Services_DesignChanged(object sender, EventArgs e)
		{
		
		}

		private void Services_FontsChanged(object sender, EventArgs e)
		{
		
		}

		/// <summary>
		/// Vetoes entering the page while the performance-monitor system is off: the user is shown
		/// an information box, and then e.Cancel stops the navigation.
		/// </summary>
		private void navigationHelper_Activating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!de.dordato.util.PerformanceMonitors.Enabled)
			{
				string sCaptionText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
				string sInformation = MF.Services.TranslateServiceGeneral.Translate("Das Performance-Monitor-System ist nicht aktiviert!");
				
				#region FormMessageBoxWithTimeout
				FormMessageBoxWithTimeout myFormMessageBox = new FormMessageBoxWithTimeout();
				myFormMessageBox.MessageBoxText = sInformation;
				myFormMessageBox.MessageBoxTitle = sCaptionText;
				myFormMessageBox.MessageBoxButtons = MessageBoxButtons.OK;
				myFormMessageBox.MessageBoxIcon = MessageBoxIcon.Information;
				myFormMessageBox.ShowDialogUsingTaskBar(this);
				#endregion
				e.Cancel = true;
				return;
			}
		}

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Guards leaving the page while the settings tab holds unsaved edits. Yes saves and lets
		/// the page change go on, No leaves without saving, and Cancel sets e.Cancel so the user
		/// stays. Any other result falls through, and the page is left without saving.
		/// </summary>
		private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool bValuesChanged = uctlPerformanceMonitorSettings.ValuesChanged;
		
			if (bValuesChanged)
			{
				string sCaptionText = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
				// Each bracketed choice is translated separately and put on its own line, matching
				// the Yes, No and Cancel buttons set below.
				string sInformation = MF.Services.TranslateServiceGeneral.Translate("Die Konfiguration wurde verändert, aber noch nicht gespeichert!");
				sInformation += Environment.NewLine;
				sInformation += Environment.NewLine;
				sInformation += MF.Services.TranslateServiceGeneral.Translate("[Ja] speichern und fortfahren");
				sInformation += Environment.NewLine;
				sInformation += MF.Services.TranslateServiceGeneral.Translate("[Nein] fortfahren ohne speichern");
				sInformation += Environment.NewLine;
				sInformation += MF.Services.TranslateServiceGeneral.Translate("[Abbrechen] Seitenwechsel abbrechen");
                
				#region FormMessageBoxWithTimeout
				FormMessageBoxWithTimeout myFormMessageBox = new FormMessageBoxWithTimeout();
				myFormMessageBox.MessageBoxText     = sInformation;
				myFormMessageBox.MessageBoxTitle    = sCaptionText;
				myFormMessageBox.MessageBoxButtons  = MessageBoxButtons.YesNoCancel;
				myFormMessageBox.MessageBoxIcon     = MessageBoxIcon.Exclamation;
					
				DialogResult myDialogResult = myFormMessageBox.ShowDialogUsingTaskBar(this);
					
				if (myDialogResult == DialogResult.Yes)
				{
					uctlPerformanceMonitorSettings.SaveConfiguration();
				}
				else if (myDialogResult == DialogResult.No)
				{
					
				}
				else if (myDialogResult == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
				#endregion
			}
		}

		private void navigationHelper_DeActivated(object sender, System.EventArgs e)
		{

		}
	}

	#region PageScreenCleaner

	/// <summary>
	/// Page for wiping the touch screen. The Start button collapses the warning box, starts a
	/// UserActivityHook whose key events are marked handled, and starts a 100 ms timer. After 300
	/// ticks, or when Escape is pressed, Stop halts the hook, resets the bar and shows the box
	/// again.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(PageScreenCleaner))]
	[System.ComponentModel.ToolboxItem(false)]
	public class PageScreenCleaner : System.Windows.Forms.UserControl, de.dordato.interfaces.NonTranslatable, de.dordato.winforms.Navigatable
	{
		/// <summary>
		/// Laid-out height of flexBox, captured on each activation so that Stop can restore it
		/// after Start has collapsed the box to 0.
		/// </summary>
		private int nFlexBoxHeight = 0;
		/// <summary>
		/// Timer ticks counted in the current run, from 0 to 300; each Start click resets it.
		/// </summary>
		private int nScreenCleanTime = 0;

		/// <summary>
		/// Created by the first Start and reused across runs; set back to null only when the page
		/// is deactivated.
		/// </summary>
		private UserActivityHook actHook = null;

		protected de.dordato.winforms.NavigationHelper navigationHelper;
		protected de.dordato.winforms.FlexResize flexResize;
		protected de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		protected de.dordato.pm.winforms.PmMiniTouchKeyboardController pmMiniTouchKeyboardController;

		/// <summary>
		/// Covers the whole page behind flexBox and shows once flexBox is collapsed. Its value runs
		/// from -30 to 0, so it is minus the seconds left: at tick 150 it is -15, meaning 15
		/// seconds remain.
		/// </summary>
		private de.dordato.winforms.FlexProgressBar flexProgressBar;
		/// <summary>
		/// Its Enabled flag also marks a run in progress; the Start button and the Escape key both
		/// check it.
		/// </summary>
		private System.Windows.Forms.Timer timer;
		private de.dordato.winforms.FlexLabel flexLabelWarningHeader;
		private de.dordato.winforms.FlexLabel flexLabelWarning;
		private de.dordato.winforms.FlexButton flexButtonStart;
		/// <summary>
		/// Holds the warning text and the Start button; it is added to Controls before
		/// flexProgressBar, so it sits on top of the bar.
		/// </summary>
		private de.dordato.winforms.FlexBox flexBox;
		private System.ComponentModel.IContainer components;

		public PageScreenCleaner()
		{
			InitializeComponent();
		}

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

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.flexBox = new de.dordato.winforms.FlexBox();
			this.flexLabelWarning = new de.dordato.winforms.FlexLabel();
			this.flexLabelWarningHeader = new de.dordato.winforms.FlexLabel();
			this.flexButtonStart = new de.dordato.winforms.FlexButton();
			this.flexProgressBar = new de.dordato.winforms.FlexProgressBar();
			this.navigationHelper = new de.dordato.winforms.NavigationHelper(this.components);
			this.flexResize = new de.dordato.winforms.FlexResize(this.components);
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			this.pmMiniTouchKeyboardController = new de.dordato.pm.winforms.PmMiniTouchKeyboardController(this.components);
			this.flexBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = 100;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// flexBox
			// 
			this.flexBox.Border3DStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.flexBox.Controls.Add(this.flexLabelWarning);
			this.flexBox.Controls.Add(this.flexLabelWarningHeader);
			this.flexBox.Controls.Add(this.flexButtonStart);
			this.flexBox.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexBox.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBox.Location = new System.Drawing.Point(171, 103);
			this.flexBox.Name = "flexBox";
			this.flexBox.Size = new System.Drawing.Size(682, 411);
			this.flexBox.TabIndex = 4;
			this.winFormTranslator.SetTranslate(this.flexBox, true);
			// 
			// flexLabelWarning
			// 
			this.flexLabelWarning.Location = new System.Drawing.Point(3, 62);
			this.flexLabelWarning.Name = "flexLabelWarning";
			this.flexLabelWarning.Size = new System.Drawing.Size(676, 289);
			this.flexLabelWarning.TabIndex = 1;
			this.flexLabelWarning.Text = "Warnung";
			this.winFormTranslator.SetTranslate(this.flexLabelWarning, false);
			// 
			// flexLabelWarningHeader
			// 
			this.flexLabelWarningHeader.Location = new System.Drawing.Point(4, 2);
			this.flexLabelWarningHeader.Name = "flexLabelWarningHeader";
			this.flexLabelWarningHeader.Size = new System.Drawing.Size(675, 60);
			this.flexLabelWarningHeader.TabIndex = 1;
			this.flexLabelWarningHeader.Text = "Bildschirmreinigung";
			this.flexLabelWarningHeader.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.winFormTranslator.SetTranslate(this.flexLabelWarningHeader, true);
			// 
			// flexButtonStart
			// 
			this.flexButtonStart.DisplaySubNavigationIcon = false;
			this.flexButtonStart.Location = new System.Drawing.Point(0, 351);
			this.flexButtonStart.Name = "flexButtonStart";
			this.flexButtonStart.Size = new System.Drawing.Size(679, 60);
			this.flexButtonStart.TabIndex = 2;
			this.flexButtonStart.Text = "Start";
			this.winFormTranslator.SetTranslate(this.flexButtonStart, true);
			this.flexButtonStart.UseVisualStyleBackColor = true;
			this.flexButtonStart.Click += new System.EventHandler(this.flexButtonStart_Click);
			// 
			// flexProgressBar
			// 
			this.flexProgressBar.BackColor = System.Drawing.Color.SlateGray;
			this.flexProgressBar.BackColorAutomatic = false;
			this.flexProgressBar.BackColorLevel1 = System.Drawing.Color.Empty;
			this.flexProgressBar.BackColorLevel2 = System.Drawing.Color.Empty;
			this.flexProgressBar.BarColor = System.Drawing.Color.DarkSeaGreen;
			this.flexProgressBar.BarColorLevel1 = System.Drawing.Color.Khaki;
			this.flexProgressBar.BarColorLevel2 = System.Drawing.Color.LightCoral;
			this.flexProgressBar.BorderColor = System.Drawing.Color.Empty;
			this.flexProgressBar.ColorChangeLevel1 = 80;
			this.flexProgressBar.ColorChangeLevel2 = 90;
			this.flexProgressBar.DisplayValueFactor = -1F;
			this.flexProgressBar.DisplayValuePosition = 55;
			this.flexProgressBar.DisplayValueStyle = de.dordato.winforms.FlexProgressBarDisplayValueStyles.Numeric;
			this.flexProgressBar.DisplayValueUnit = " Sekunden ";
			this.flexProgressBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexProgressBar.ForeColor = System.Drawing.Color.Black;
			this.flexProgressBar.ForeColorOnBar = System.Drawing.Color.Black;
			this.flexProgressBar.Location = new System.Drawing.Point(0, 0);
			this.flexProgressBar.Maximum = 0;
			this.flexProgressBar.Minimum = -30;
			this.flexProgressBar.Name = "flexProgressBar";
			this.flexProgressBar.Size = new System.Drawing.Size(1024, 616);
			this.flexProgressBar.TabIndex = 0;
			this.flexProgressBar.Value = -30;
			// 
			// navigationHelper
			// 
			this.navigationHelper.ActivatedNavId = null;
			this.navigationHelper.NavigatableContainer = null;
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
			// 
			// flexResize
			// 
			this.flexResize.ParentForm = this;
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// PageScreenCleaner
			// 
			this.Controls.Add(this.flexBox);
			this.Controls.Add(this.flexProgressBar);
			this.Name = "PageScreenCleaner";
			this.Size = new System.Drawing.Size(1024, 616);
			this.flexBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Public properties
		public de.dordato.winforms.NavigationHelper NavigationHelper
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return navigationHelper;
			}
		}
		public de.dordato.pm.winforms.PmMiniTouchKeyboardController PmMiniTouchKeyboardController
		{
			get
			{
				return pmMiniTouchKeyboardController;
			}
		}
		#endregion

		#region Event handling
		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Reads indices 0, 1 and 2 of the same setup key into BarColor, BarColorLevel1 and
		/// BarColorLevel2, then rebuilds the translated warning. The box height is saved here,
		/// before any run, because Start sets it to 0.
		/// </summary>
		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			flexProgressBar.BarColor = de.dordato.winforms.WinFormUtils.GetColorFromString(((string)(MF.Services.PmDataViewForSetup.GetValue("Design.PageSreenCleanerBarColors", 0))));
			flexProgressBar.BarColorLevel1 = de.dordato.winforms.WinFormUtils.GetColorFromString(((string)(MF.Services.PmDataViewForSetup.GetValue("Design.PageSreenCleanerBarColors", 1))));
			flexProgressBar.BarColorLevel2 = de.dordato.winforms.WinFormUtils.GetColorFromString(((string)(MF.Services.PmDataViewForSetup.GetValue("Design.PageSreenCleanerBarColors", 2))));

			SetMessage();
			nFlexBoxHeight = flexBox.Height;
		}

		/// <summary>
		/// Stops and drops the hook when the page is left. The timer is not touched, so a run in
		/// progress still ends through timer_Tick, and Stop then skips the null hook.
		/// </summary>
		private void navigationHelper_DeActivated(object sender, System.EventArgs e)
		{
			if (actHook != null)
			{
				actHook.Stop();
				actHook = null;
			}
		}

		private void Services_LanguageChanged(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Builds the warning from four fixed sentences, each translated on its own and joined with
		/// blank lines, so translations are looked up per sentence rather than for the whole block.
		/// </summary>
		private void SetMessage()
		{
			#region Parameters
			string ss1 = "Durch Drücken von 'Start' werden Maus- und Tastaureingaben für 30 Sekunden  zum Reinigen des Touchbildschrims deaktiviert!";
			string ss2 = "Stellen Sie sicher, dass die Maschine in dieser Zeit in einem sicheren Zustand ist, der keine Interaktion am Bildschirm erfordert!";
			string ss3 = "Ein Abbruch ist nur mit der 'ESC'-Taste an der Tastatur möglich.";
			string ss4 = "Wollen Sie die Funktion jetzt aktivieren?";
			#endregion

			#region Translations
			string ss = MF.Services.TranslateServiceGeneral.Translate(ss1) + Environment.NewLine + Environment.NewLine +
						MF.Services.TranslateServiceGeneral.Translate(ss2) + Environment.NewLine + Environment.NewLine +
						MF.Services.TranslateServiceGeneral.Translate(ss3) + Environment.NewLine + Environment.NewLine +
						MF.Services.TranslateServiceGeneral.Translate(ss4);
			#endregion

			#region Display
			flexLabelWarningHeader.Font = MF.Services.BiggestTextFont;
			flexLabelWarning.Font = MF.Services.BiggerTextFont;
			flexLabelWarning.Font = MF.Services.NormalTextFont;
			flexLabelWarning.Text = ss;
			#endregion
		}

		/// <summary>
		/// Does nothing while a run is active, so a second click cannot restart the count. The
		/// counter is reset before Start, and the timer is enabled last, after the hook is running
		/// and the box is collapsed.
		/// </summary>
		private void flexButtonStart_Click(object sender, System.EventArgs e)
		{
			if (!timer.Enabled)
			{
				nScreenCleanTime = 0;

				Start();
				timer.Enabled = true;
			}
		}

		/// <summary>
		/// Each tick adds one to the count; the 301st tick finds the count at 300 and ends the run
		/// instead.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			if (nScreenCleanTime < 300)
			{
				nScreenCleanTime += 1;

				// Each tick is 100 ms, so 300 ticks run 30 seconds; the bar climbs from -30 by one
				// per 10 ticks and reaches 0 at tick 300 (e.g. tick 150 gives -15). The bar range
				// is -30..0, so values outside it must not be produced.
				flexProgressBar.Value = -30 + (int)(nScreenCleanTime / 10.0f);
			}
			else
			{
				Stop();
				timer.Enabled = false;
			}
		}

		/// <summary>
		/// Handlers are attached only when a hook is created, so repeated runs with the same hook
		/// do not subscribe twice; a hook created after a deactivation gets its own handlers.
		/// </summary>
		private void Start()
		{
			if (actHook == null)
			{
				actHook = new UserActivityHook();

				actHook.CatchMouseClicksAndScrolls = true;
				actHook.OnMouseActivity +=new MouseEventHandler(MouseMoved);
				actHook.KeyDown +=new KeyEventHandler(MyKeyDown);
				actHook.KeyPress +=new KeyPressEventHandler(MyKeyPress);
				actHook.KeyUp +=new KeyEventHandler(MyKeyUp);
			}
				
			actHook.Start();
			// Collapsing the box uncovers the progress bar underneath it.
			flexBox.Height = 0;
		}
		/// <summary>
		/// Ends a run started from either the timer or the Escape key: the bar goes back to -30 and
		/// the box to its saved height. The hook is stopped but kept for the next Start.
		/// </summary>
		private void Stop()
		{
			// Leaving the page during a run has already released the hook.
			if (actHook != null)
			{
				actHook.Stop();
			}

			flexProgressBar.Value = -30;
			flexBox.Height = nFlexBoxHeight;
		}

		private void MouseMoved(object sender, MouseEventArgs e)
		{
			if( e.Clicks > 0)
			{
				
			}
		}

		/// <summary>
		/// While the hook runs, every key-down it reports is marked handled, as are key presses and
		/// key-ups below.
		/// </summary>
		private void MyKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}

		private void MyKeyPress(object sender,System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Escape is acted on at key-up and only while the timer runs; the timer is disabled before
		/// Stop. Escape outside a run is ignored but is still marked handled.
		/// </summary>
		private void MyKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (timer.Enabled)
				{
					timer.Enabled = false;
					Stop();
				}
			}

			e.Handled = true;
		}
		#endregion
	}
	#endregion

	#region MessageBoxWithTimeoutAppearance

	/// <summary>
	/// Stores the name, relative font-size change and colours of a message-box design; the setters
	/// only assign. Body, title and border colours default to system control colours, and the four
	/// button colours default to Color.Empty.
	/// </summary>
	public class MessageBoxWithTimeoutAppearance
	{
		/// <summary>
		/// Designname
		/// </summary>
		private string sName = "DefaultName";
		/// <summary>
		/// Schriftartänderung bezogen innerhalb der Nachrichtbox
		/// </summary>
		private int nRelFontSizeChange = 0;
		/// <summary>
		/// Vordergrundfarben der Detailinformationen
		/// </summary>
		private Color _BodyForegroundColor = Color.FromKnownColor(KnownColor.ControlText);
		/// <summary>
		/// Hintergrundfarben der Detailinformationen
		/// </summary>
		private Color _BodyBackgroundColor = Color.FromKnownColor(KnownColor.Control);
		/// <summary>
		/// Vordergrundfarben der Titelzeilenanteile
		/// </summary>
		private Color _TitleForegroundColor = Color.FromKnownColor(KnownColor.ControlLightLight);
		/// <summary>
		/// Hintergrundfarben der Titelzeilenanteile
		/// </summary>
		private Color _TitleBackgroundColor = Color.FromKnownColor(KnownColor.ControlDark);
		/// <summary>
		/// Rahmenfarbe
		/// </summary>
		private Color _BorderColor = Color.FromKnownColor(KnownColor.ControlDark);
		/// <summary>
		/// Vordergrundfarbe für Knöpfe
		/// </summary>
		private Color _ButtonForeColor = Color.Empty;
		/// <summary>
		/// Hintergrundfarbe für Knöpfe
		/// </summary>
		private Color _ButtonBackColor = Color.Empty;
		/// <summary>
		/// Hintergrundfarbe für selektierte Knöpfe
		/// </summary>
		private Color _ButtonSelectedBackColor = Color.Empty;
		/// <summary>
		/// Vordergrundfarbe für selektierte Knöpfe
		/// </summary>
		private Color _ButtonSelectedForeColor = Color.Empty;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public MessageBoxWithTimeoutAppearance()
		{
			
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="Name">Name des zusammengestellten "Designs"</param>
		/// <param name="RelFontSizeChange">Schriftartänderung auf Text innerhalb der Nachrichtbox</param>
		/// <param name="BodyForeColor">Vordergrundfarbe der Detailinformationen</param>
		/// <param name="BodyBackColor">Hintergrundfarbe der Detailinformationen</param>
		/// <param name="TitleForeColor">Vordergrundfarbe der Titelzeilenanteile</param>
		/// <param name="TitleBackColor">Hintergrundfarbe der Titelzeilenanteile</param>
		/// <param name="BorderColor">Rahmenfarbe</param>
		public MessageBoxWithTimeoutAppearance(string Name,
			int RelFontSizeChange,
			Color BodyForeColor,
			Color BodyBackColor,
			Color TitleForeColor,
			Color TitleBackColor,
			Color BorderColor
			)
		{
			// The four button colours are not parameters here, so they keep their Color.Empty
			// defaults.
			this.sName = Name;
			this.nRelFontSizeChange = RelFontSizeChange;
			this._BodyForegroundColor	= BodyForeColor;
			this._BodyBackgroundColor	= BodyBackColor;
			this._TitleForegroundColor	= TitleForeColor;
			this._TitleBackgroundColor	= TitleBackColor;
			this._BorderColor			= BorderColor;
		}

		/// <summary>
		/// Designname
		/// </summary>
		public string Name
		{
			get
			{
				return this.sName;
			}
			set
			{
				this.sName = value;
			}
		}
		/// <summary>
		/// Schriftartänderung bezogen innerhalb der Nachrichtbox
		/// </summary>
		public int RelFontSizeChange
		{
			get
			{
				return this.nRelFontSizeChange;
			}
			set
			{
				if(this.nRelFontSizeChange != value)
				{
					this.nRelFontSizeChange = value;
				}
			}
		}
		/// <summary>
		/// Vordergrundfarben der Detailinformationen
		/// </summary>
		public Color BodyForeColor
		{
			get
			{
				return this._BodyForegroundColor;
			}
			set
			{
				if(this._BodyForegroundColor != value)
				{
					this._BodyForegroundColor = value;
				}
			}
		}
		/// <summary>
		/// Hintergrundfarben der Detailinformationen
		/// </summary>
		public Color BodyBackColor
		{
			get
			{
				return this._BodyBackgroundColor;
			}
			set
			{
				if(this._BodyBackgroundColor != value)
				{
					this._BodyBackgroundColor = value;
				}
			}
		}
		/// <summary>
		/// Vordergrundfarben der Titelzeilenanteile
		/// </summary>
		public Color TitleForeColor
		{
			get
			{
				return this._TitleForegroundColor;
			}
			set
			{
				if(this._TitleForegroundColor != value)
				{
					this._TitleForegroundColor = value;
				}
			}
		}
		/// <summary>
		/// Hintergrundfarben der Titelzeilenanteile
		/// </summary>
		public Color TitleBackColor
		{
			get
			{
				return this._TitleBackgroundColor;
			}
			set
			{
				if(this._TitleBackgroundColor != value)
				{
					this._TitleBackgroundColor = value;
				}
			}
		}
		/// <summary>
		/// Rahmenfarben
		/// </summary>
		public Color BorderColor
		{
			get
			{
				return this._BorderColor;
			}
			set
			{
				if(this._BorderColor != value)
				{
					this._BorderColor = value;
				}
			}
		}
		/// <summary>
		/// Vordergrundfarbe für Knöpfe
		/// </summary>
		public Color ButtonForeColor
		{
			get
			{
				return this._ButtonForeColor;
			}
			set
			{
				if(this._ButtonForeColor != value)
				{
					this._ButtonForeColor = value;
				}
			}
		}
		/// <summary>
		/// Hintergrundfarbe für Knöpfe
		/// </summary>
		public Color ButtonBackColor
		{
			get
			{
				return this._ButtonBackColor;
			}
			set
			{
				if(this._ButtonBackColor != value)
				{
					this._ButtonBackColor = value;
				}
			}
		}
		/// <summary>
		/// Hintergrundfarbe für selektierte Knöpfe
		/// </summary>
		public Color ButtonSelectedBackColor
		{
			get
			{
				return this._ButtonSelectedBackColor;
			}
			set
			{
				if(this._ButtonSelectedBackColor != value)
				{
					this._ButtonSelectedBackColor = value;
				}
			}
		}
		/// <summary>
		/// Vordergrundfarbe für selektierte Knöpfe
		/// </summary>
		public Color ButtonSelectedForeColor
		{
			get
			{
				return this._ButtonSelectedForeColor;
			}
			set
			{
				if(this._ButtonSelectedForeColor != value)
				{
					this._ButtonSelectedForeColor = value;
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Base for pages shown as dialogs. ShowDialog stores the result handler and locks the
	/// MatrixTaskBar; CloseDialog, which derived pages call with their result, undoes the lock and
	/// reports the result.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class PageDialog : MatrixPage, de.dordato.interfaces.NonTranslatable, de.dordato.winforms.NavDialog
	{
		/// <summary>
		/// Taskbar states saved by ShowDialog and restored by CloseDialog; these defaults are used
		/// if CloseDialog runs without an earlier ShowDialog.
		/// </summary>
		private bool bPrevMatrixTaskBarEnabled = true;
		private bool bPrevDisableModifierKeys = false;
		private System.ComponentModel.IContainer components;
		protected de.dordato.tl.winforms.WinFormTranslator winFormTranslator;

		/// <summary>
		/// Callback for the dialog result; when it is null, CloseDialog reports to the navigation
		/// controller instead.
		/// </summary>
		private de.dordato.winforms.DialogResultHandler dialogResultHandler = null;

		public PageDialog()
		{
			InitializeComponent();
		}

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

		#region Designer Generated Code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			this.SuspendLayout();
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = null;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// PageDialog
			// 
			this.Name = "PageDialog";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region NavDialog methodes
		/// <summary>
		/// Must run before CloseDialog, because CloseDialog reads the states saved here. A second
		/// call before closing would save the already locked values (disabled, modifier keys off),
		/// and closing would then restore those.
		/// </summary>
		public virtual void ShowDialog(de.dordato.winforms.DialogResultHandler dialogResultHandler)
		{
			this.dialogResultHandler = dialogResultHandler;

			// Prsonst kann man mit der  MatrixTaskBar auf der man nicht mehr sieht,
			// was man gerade macht, rumspielen.
			// Z.B. VMware anhalten u.ä. (sehr unangenehm im Produktiven Betrieb).
			foreach (de.dordato.winforms.NavNode navNode in MF.Services.MatrixTaskBar.Nodes)
			{
				// Only nodes whose Dynamic property equals the string "true" have their text
				// cleared; the taskbar is still disabled for every node below.
				if (navNode.GetProperty("Dynamic").Equals("true"))
				{
					MF.Services.MatrixTaskBar.SetProperty(navNode.FullNavId, "Text", "");
				}
			}
			bPrevMatrixTaskBarEnabled = MF.Services.MatrixTaskBar.Enabled;
			MF.Services.MatrixTaskBar.Enabled = false;
			// Die TaskBarKeys sind in diesem Fall leer.
			// Ohne diese Zeile kann man danach mit F5 und F9 an der "falschen" Stelle rumspielen.
			bPrevDisableModifierKeys = MF.Services.MatrixTaskBar.DisableModifierKeys;
			MF.Services.MatrixTaskBar.DisableModifierKeys = true;

			this.Invalidate();
		}
		public virtual void SendKey(System.Windows.Forms.Keys key)
		{
		}
		#endregion

		/// <summary>
		/// Restores the taskbar in the reverse order of ShowDialog and clears DialogNormalFKeys,
		/// then reports the result. Without a handler, the controller is told the dialog ended with
		/// DeActivatingCancelled. With a handler, the page is disabled during the call and enabled
		/// again once the handler returns.
		/// </summary>
		protected virtual void CloseDialog(DialogResult dialogResult)
		{
			MF.Services.MatrixTaskBar.DisableModifierKeys = bPrevDisableModifierKeys;
			// so belegt man die Taskbar im Dialog und in jeder der Seite selbst
			MF.Services.MatrixTaskBar.DialogNormalFKeys = null;
			MF.Services.MatrixTaskBar.Enabled = bPrevMatrixTaskBarEnabled;

			if (dialogResultHandler == null)
			{
				MF.Services.NavigationController.ShowDialogEnd(MF.Services.NavigationController.DeActivatingCancelled);
			}
			else
			{
				// Damit man nach dem PageDialog.ShowDialog() nicht mehr auf den Steuerelementen spielen kann.
				this.Enabled = false;
				dialogResultHandler(dialogResult);
				this.Enabled = true;
			}
		}
	}
}
