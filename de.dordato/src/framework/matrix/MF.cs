using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Data;
using System.Globalization;
using System.Management;
using System.Net;
using System.Reflection;
using Microsoft.Win32;
using de.dordato.winforms;
using de.dordato.util;
using de.dordato.interfaces;
using de.dordato.logging;
using de.dordato.messaging;
using de.dordato.pm.core;

using System.Threading;

using System.IO.Compression;
using de.dordato.util.Win32;
using de.dordato.pm.winforms;

using System.Security.AccessControl;
using System.Xml.Serialization;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Sealed singleton implementing ISupportInitialize so that setup can be bracketed by BeginInit
	/// and EndInit; static navigation callbacks and several instance handlers reach the instance
	/// through Services rather than this, which is the same object.
	/// </summary>
	public sealed class MF : ISupportInitialize
	{
		/// <summary>
		/// Used by Create_MF_Services(); passing null makes the main constructor skip the root-path
		/// assignment for NavNode and PmControlBase and fall back to the application base directory
		/// as root.
		/// </summary>
		private MF()
			: this(null)
        {

        }
		/// <summary>
		/// Backing field for Services; it stays null until a Create_MF_Services overload has run,
		/// so Services returns null before that and every caller of Services depends on creation
		/// having happened first.
		/// </summary>
		private static MF _Services = null;

		// may be changed by PmDataChangeLoggingEnabled
		private bool bPmDataChangeLoggingEnabled = true;


		public readonly StateMgr StateMgr = new StateMgr();

        
        public static MF Services
		{
			[DebuggerStepThrough()]
			get
			{
				return _Services;
			}
		}


		/// <summary>
		/// Creates the singleton rooted at the given directory; a missing directory shows a message
		/// and ends the process, and any call after the first does nothing because _Services is
		/// already set.
		/// </summary>
		public static void Create_MF_Services(string sApplicationRootPath)
		{
			// Locking on the type object serialises concurrent first calls, so only one MF is ever
			// constructed even if two threads race here.
			lock (typeof(MF))
			{
				if (_Services == null)
				{
					DirectoryInfo diApplicationRootPath = new DirectoryInfo(sApplicationRootPath);

					if (diApplicationRootPath.Exists)
					{
						_Services = new MF(diApplicationRootPath);
					}
					else
					{
						MessageBox.Show("Rootpath '" + diApplicationRootPath.FullName + "' does not exist!" 
							+ Environment.NewLine + "Execution terminated!");
						// Kill ends the process immediately, so nothing after this point runs for
						// a root path that does not exist.
						Process.GetCurrentProcess().Kill();
					}
				}
			}
		}

		/// <summary>
		/// Creates the singleton with the application base directory as root; like the other
		/// overload it does nothing once an instance exists.
		/// </summary>
		public static void Create_MF_Services()
		{
			lock (typeof(MF))
			{
				if (_Services == null)
				{
					_Services = new MF();
				}
			}
		}


		// FIELDS


        // --- //
        internal string[] additionalPmDataModels = null;

        internal string[] additionalPresetFiles = null;

        internal string[] additionalStartMenuFiles = null;

        internal string[] additionalGeneralTextFiles = null;
        internal string[] additionalMessageTextFiles = null;
        internal string[] saExcludedCategories = null;

        // --- //
        internal Form formSplash = null;


        /// <summary>
        /// Main window; assigned only by SetFormMain and used as the Invoke target for cross-thread
        /// calls, as dialog owner, as the place the Closed handler is attached and as the source of
        /// the application short name.
        /// </summary>
        private FormMainBase formMain = null;


        /// <summary>
        /// Changes only through MatrixInitialized; until it is true the error and message helpers
        /// use the standard Windows message box instead of PageMessageBox.
        /// </summary>
        private bool bMatrixInitialized = false;


        /// <summary>
        /// Filled by the constructor from resources\MatrixConfig.xml when that file exists; every
        /// GetConfigAttribute lookup reads from this document.
        /// </summary>
        private XmlDocument matrixConfig = new XmlDocument();

        /// <summary>
        /// Directory fields are assigned only through the Set_ methods, which normalize the path
        /// first; the constructor fills all of them except the performance monitor directory, which
        /// it sets only when performance monitoring is enabled.
        /// </summary>
        private DirectoryInfo appDataDir = null;
        private DirectoryInfo applicationDir = null;
        private DirectoryInfo performanceMonitorDir = null;
        private DirectoryInfo resourceDir = null;

        private DirectoryInfo fileDbDir = null;
        private DirectoryInfo fileDbSystemDir = null;
        private DirectoryInfo fileDbBackupDir = null;
        private DirectoryInfo logDir = null;


        // --- //
		

		private MessagingService messagingService = null;
		/// <summary>
		/// Target of the S0001 and S0002 system messages raised by the exception and non-fatal
		/// error handlers.
		/// </summary>
		private MessagingService systemMessagingService = null;


		private TranslateService translateServiceGeneral = null;
		private TranslateService translateServiceMessaging = null;


        // --- //
        private PmFactory pmFactory = new PmFactory();

        private PmDataManager pmDataManager = new PmDataManager();

        
        /// <summary>
        /// The setup view carries the system, design and font parameters read and written
        /// throughout this class, including System.OperatingTime, System.ProductCode and the layout
        /// values consumed by the Fonts handler.
        /// </summary>
        private PmDataView pmDataViewForSetup = new PmDataView();

        private PmDataView pmDataViewForOperation = new PmDataView();
        

        // --- //
        
        private PviCom pviCom = null;

        private PviPmXfer pviPmXfer = null;


        private PviServiceCom pviServiceCom = null;

        private PviServicePmXfer pviServicePmXfer = null;


        // --- //

		#region Styles

		private Color _HeaderBackgroundColor
			= Color.FromArgb(120, 120, 120);

		/// <summary>
		/// The colour fields start with built-in defaults that pmDataGroupDesign_PmData overwrites
		/// whenever the Design parameter group reports the matching item.
		/// </summary>
		private Color _HeaderForegroundColor
			= Color.FromArgb(255, 255, 255);

		private Color _BodyBackgroundColor
			= Color.FromArgb(12, 63, 151);

		private Color _BodyForegroundColor
			= Color.FromArgb(255, 255, 255);

		private Color _TaskBarBackgroundColor
			= Color.LightGray;
		private Color _TaskBarForegroundColor
			= Color.FromArgb(0, 0, 0);
		private Color _TaskBarSelectedBackgroundColor
			= Color.FromArgb(12, 63, 151);
		private Color _TaskBarSelectedForegroundColor
			= Color.FromArgb(255, 255, 255);

		private Color _DialogBoxMessageBackgroundcolor
			= Color.FromArgb(14, 75, 177);
        private Color _DialogBoxMessageForegroundcolor
			= Color.FromArgb(255, 255, 255);

        /// <summary>
        /// Written and read only through the MessageBoxWithTimeoutAppearance property.
        /// </summary>
        private MessageBoxWithTimeoutAppearance _MessageBoxWithTimeoutAppearance = null;

        /// <summary>
        /// Font fields stay null until pmDataGroupFonts_PmData receives the matching Fonts item, so
        /// the font getters can return null before the Fonts group has been delivered.
        /// </summary>
        private Font _NormalTextFont = null;
        private Font _BiggerTextFont = null;
        private Font _BiggestTextFont = null;
        private Font _SmallerTextFont = null;
        private Font _SmallererTextFont = null;
        private Font _SmallestTextFont = null;
        private Font _TaskButtonTextFont = null;
        private Font _TaskButtonHotKeyFont = null;
        private Font _MenuTextFont = null;
        private Font _MenuHotKeyFont = null;
        private Font _ButtonFont = null;
        private Font _HeaderTitleFont = null;
        private Font _HeaderNormalFont = null;
        private Font _HeaderBiggerFont = null;
        private Font _HeaderBiggestFont = null;
        private Font _MessageDisplayFont = null;

        /// <summary>
        /// Controls in this list are skipped when the touch-down timer looks for a control with a
        /// context menu, so a long press on them never opens a menu.
        /// </summary>
        public readonly List<Control> TouchDownDisableList = new List<Control>();

		#endregion Styles


		// --- //
        private ProgressMonitor _ProgressMonitor = new ProgressMonitor();
				
		private StatisticalValues _StatisticalValues = StatisticalValues.Instance;


        /// <summary>
        /// Owns the named log channels; the constructor adds the Debug channel and InitPm adds the
        /// PmChanged channel.
        /// </summary>
        public readonly LogService LogService = new LogService();
        /// <summary>
        /// Stays null unless Log/DebugLogStorage is TextFile, so DebugLog can return null.
        /// </summary>
        private LogChannel _DebugLog = null;
        /// <summary>
        /// TimingLogAddEntry writes to this list view only while the field is non-null.
        /// </summary>
        public UctlLogListView _TimingLog = null;

		/// <summary>
		/// Entries are written only when their verbosity is strictly below this value, so the
		/// default 3 admits levels 0, 1 and 2.
		/// </summary>
		public int TimingLogVerbosity = 3; // verbosity level is kept higher than 2 to be on the save side.
		
        // --- //        
        private DirectoryInfo _MsdeDbDir = null;

        /// <summary>
        /// Only the exact value MatrixMessageBox switches the helpers to PageMessageBox dialogs;
        /// the default and any other value select the standard Windows message box.
        /// </summary>
        private string sMessageBoxOutput = "MatrixMessageService";

        
        // --- //
        private PmDbDataView _PmDbDataView = null;


		// --- //
        private MultiTypesMgr _MultiTypesMgr = null;


        // --- //

        private bool bUseTaskButtonsAsFKeys = false;

        // --- //
		private bool _DirectX3DPresent = true;

        // --- //
        private RegistryKey registryKeyOperatingTime = null;
        /// <summary>
        /// Set once the attempt to open the operating-time registry key has been made, successful
        /// or not, so a failed open is not retried on later seconds.
        /// </summary>
        private bool bRegistryKeyOperatingTimeDefined = false;
        /// <summary>
        /// Operating time in seconds; the registry copy is stored in whole minutes and the
        /// setup-view copy in seconds.
        /// </summary>
        private int _OperatingTime = 0;
        public int OperatingTime { 
            [DebuggerStepThrough]
            get
            {
                return _OperatingTime;
            }
        }

        /// <summary>
        /// Once true, error dialogs stay suppressed for the rest of the process; it is set when the
        /// user answers Yes to the disable question or when timerSecondCycle_Tick detects a burst
        /// of dialogs, and nothing in this class clears it.
        /// </summary>
        private bool bDontDisplayMessageBoxOnException = false;


        /// <summary>
        /// Stores the extra data model, preset, start menu and text file lists plus excluded
        /// categories for internal consumers; the arrays are kept exactly as given, null included.
        /// </summary>
        public void Init(string[] additionalPmDataModels, string[] additionalPresetFiles, string[] additionalStartMenuFiles, string[] additionalGeneralTextFiles, string[] additionalMessageTextFiles, string[] saExcludedCategories)
        {
            this.additionalPmDataModels = additionalPmDataModels;
            this.additionalPresetFiles = additionalPresetFiles;
            this.additionalStartMenuFiles = additionalStartMenuFiles;
            this.additionalGeneralTextFiles = additionalGeneralTextFiles;
            this.additionalMessageTextFiles = additionalMessageTextFiles;
            this.saExcludedCategories = saExcludedCategories;
        }

        /// <summary>
        /// Registers the Fonts and Design group handlers on the setup view and sets the flags that
        /// make later FontsChanged and DesignChanged subscribers receive an immediate call with the
        /// current state.
        /// </summary>
        internal void InitPm()
        {
            pmDataViewForSetup.AddPmDataEventHandler("Fonts", new PmDataEventHandler(pmDataGroupFonts_PmData));
            bFontsHandlerAdded = true;
            pmDataViewForSetup.AddPmDataEventHandler("Design", new PmDataEventHandler(pmDataGroupDesign_PmData));
            bDesignHandlerAdded = true;

            // All parameter views and PmControlBase share one access-denied handler, which flashes
            // the header's user label.
            pmDataViewForSetup.AccessDenied += new EventHandler(pmDataView_AccessDenied);
            pmDataViewForOperation.AccessDenied += new EventHandler(pmDataView_AccessDenied);
            // The database view exists only when MsdeDb/MsdeInstance is configured, so the
            // subscription is skipped otherwise.
            if (PmDbDataView != null)
            {
                PmDbDataView.AccessDenied += new EventHandler(pmDataView_AccessDenied);
            }
            PmControlBase.AccessDenied += new EventHandler(pmDataView_AccessDenied);

            // Any value other than exactly false enables change logging, so true, yes or 1 all
            // switch it on, while an absent attribute keeps it off.
            if (GetConfigAttribute("PM/ChangeLogEnable", "false") != "false")
            {
                // Retention in days, 200 by default; a non-numeric attribute makes int.Parse throw
                // here.
                int nChangeLogRetentionDays = int.Parse(GetConfigAttribute("ChangeLogRetentionPeriod", "200"));
                // This channel has to exist before PmDataChangeLoggingEnabled is assigned, because
                // that setter and both change handlers write straight to LogService["PmChanged"].
                LogService.CreateTextFileLogChannel("PmChanged", LogDir, TimeSpan.FromDays(nChangeLogRetentionDays));
                PmDataManager.PmDataChanged += new PmDataChangeEventHandler(PmDataManager_PmDataChanged);
                if (GetConfigAttribute("PM/ChangeLogSelectorValueDeleted", "false") != "false")
                {
                    // An empty id registers for selector value deletions anywhere in the setup
                    // view.
                    PmDataViewForSetup.AddSelectorValueDeletedEventHandler("", new QualifiedPmIdEventHandler(PmDataViewForSetup_SelectorValueDeletedEventHandler));
                }
            }
        }

        /// <summary>
        /// Turns each data change into one log line that starts with Event=PmChanged and continues
        /// with the functions PmDataManager derives from the change; nothing is written while
        /// logging is switched off.
        /// </summary>
        private void PmDataManager_PmDataChanged(object sender, PmDataChangeEventArgs e)
        {
            if (PmDataChangeLoggingEnabled)
            {
                FunctionList flChange = PmDataManager.GetFunctionListFromPmDataChange(e.PmDataChange, false);
                FunctionList flLogEntry = new FunctionList(new Function("Event", "PmChanged"));
                flLogEntry.AddFunctionRange(flChange.ToArray());
                Services.LogService["PmChanged"].AddLogEntry(flLogEntry);
            }
        }

        /// <summary>
        /// Logs selector value deletions, skipping those that occur while the setup view is still
        /// loading and those under nodes whose inherited DontProtocolChanges property is true.
        /// </summary>
        private void PmDataViewForSetup_SelectorValueDeletedEventHandler(object sender, QualifiedPmIdEventArgs e)
        {
            if (!PmDataViewForSetup.IsLoading() && PmDataChangeLoggingEnabled)
            {
                PmNode pmNode = PmDataViewForSetup.GetPmNode(e.QualifiedPmId.PmId);
                if (pmNode.GetPropertyInherited("DontProtocolChanges") != "true")
                {
                    FunctionList flLogEntry = new FunctionList(new Function("Event", "PmChanged", "SelValDeleted"));
                    flLogEntry.AddFunction(new Function("PmId", e.QualifiedPmId.ToString()));
                    Services.LogService["PmChanged"].AddLogEntry(flLogEntry);
                }
            }
        }

        /// <summary>
        /// Each assignment, even of the current value, writes an activated or deactivated line to
        /// the PmChanged channel, so the log records every switch made by the application.
        /// </summary>
        public bool PmDataChangeLoggingEnabled
        {
            get
            {
                return bPmDataChangeLoggingEnabled;
            }
            set
            {
                bPmDataChangeLoggingEnabled = value;
                FunctionList flLogEntry = new FunctionList();
                if (bPmDataChangeLoggingEnabled)
                {
                    flLogEntry.AddFunction(new Function("Event", "PmChanged", "Change log activated by application"));
                }
                else
                {
                    flLogEntry.AddFunction(new Function("Event", "PmChanged", "Change log deactivated by application"));
                }
                Services.LogService["PmChanged"].AddLogEntry(flLogEntry);
            }
        }



		/// <summary>
		/// Determines whether User Account Control is enabled.
		/// </summary>
		/// <returns>true if UAC is enabled.</returns>
		/// <remarks>UAC was introduced in Windows Vista.
		/// This method always returns false under other operating systems.</remarks>
		public bool UacEnabled
		{
			// Reads EnableLUA under the system policies key; a missing key, a missing value or a
			// non-numeric value yields false, and only a number greater than zero yields true.
			get
			{
				if (!OsInfo.IsGreaterThanWinXp) 
					return false; // only Windows Vista has UAC

				bool bIsUacEnabled = false;
				try 
				{
					RegistryKey rkLua = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System", 
                        RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);

					if (rkLua != null) 
					{
						object oEnableLua = rkLua.GetValue("EnableLUA");

						if (oEnableLua != null) 
						{
							int nEnableLua;
							// TryParse leaves nEnableLua at 0 when the text is not a number, which
							// counts as disabled.
							int.TryParse(oEnableLua.ToString(), out nEnableLua);

							bIsUacEnabled = (nEnableLua > 0);
						}
					}
				}
				catch 
				{
                    registryKeyOperatingTime = null;
                    bRegistryKeyOperatingTimeDefined = true;
				}
				return bIsUacEnabled;
			}
		}

		// EVENTS

        public event EventHandler Cycle1Sec;
        /// <summary>
        /// Raises Cycle1Sec and then adds one second of operating time, so each DriveCycle1Sec call
        /// counts as exactly one second whatever the real interval between calls.
        /// </summary>
        private void OnCycle1Sec(EventArgs e)
        {
            if (Cycle1Sec != null)
            {
                Cycle1Sec(this, e);
            }
            IncreaseOperatingTime(1);
        }
        /// <summary>
        /// Internal entry point that drives the one-second cycle event and the operating-time
        /// counter.
        /// </summary>
        internal void DriveCycle1Sec()
        {
            OnCycle1Sec(EventArgs.Empty);
        }

		/// <summary>
		/// Keeps one operating-time counter in seconds, seeded from the registry minutes or the
		/// setup view, and writes it back to both stores.
		/// </summary>
		private void IncreaseOperatingTime(int nSeconds)
		{
			// The registry decision is taken once; after a success or failure the flag stops
			// further attempts.
			if (!bRegistryKeyOperatingTimeDefined)
			{
				// The HKLM key is only attempted on pre-Vista systems or with UAC off; otherwise
				// the flag stays false, this check repeats on the next call, and operating time
				// lives only in the setup-view value.
				if (!OsInfo.IsGreaterThanWinXp || !UacEnabled)
				{
					try
					{
						// CreateSubKey opens the key if present or creates it, under a fixed
						// vendor subkey named after the application short name, which needs
						// FormMain to be set.
						registryKeyOperatingTime = Registry.LocalMachine.CreateSubKey(@"Software" + @"\" + @"Pritevel" + @"\" + FormMain.ApplicationShortName);
						bRegistryKeyOperatingTimeDefined = true;
					}
					catch
					{
						registryKeyOperatingTime = null;
						bRegistryKeyOperatingTimeDefined = true;
					}
				}
			}
            if (registryKeyOperatingTime != null)
            {
                // Seeded once from the stored minutes: a stored value of 125 becomes 7500 seconds.
                if (_OperatingTime == 0)
                {
                    try
                    {
                        _OperatingTime = 60 * int.Parse((string)registryKeyOperatingTime.GetValue("OperatingTime", "0"));
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                }
                int nOperatingTime_Min = _OperatingTime / 60;
                // Writes the minute count only when the coming second completes a minute: at 59
                // seconds Min is 0 and MinRounded is 1, so 1 is stored; at 60 seconds both are 1
                // and nothing is written.
                int nOperatingTime_MinRounded = (_OperatingTime + 1) / 60;
                if (nOperatingTime_MinRounded != nOperatingTime_Min)
                {
                    try
                    {
                        registryKeyOperatingTime.SetValue("OperatingTime", nOperatingTime_MinRounded.ToString());
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                }
            }
            // Without a registry value, or with a zero one, the running total is seeded from
            // System.OperatingTime in the setup view instead.
            if (_OperatingTime == 0)
            {
                try
                {
                    _OperatingTime = pmDataViewForSetup.GetIntValue("System.OperatingTime", 0);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            }
            // The setup-view copy is updated on every call, and failures to write it are ignored.
            _OperatingTime += nSeconds;
            try
            {
                pmDataViewForSetup.SetIntValue("System.OperatingTime", 0, OperatingTime);
            }
            catch { }
		}


		// EVENT HANDLING


        public event EventHandler Initialized
        {
            // A handler added after EndInit is called immediately and is also kept for any later
            // raise.
            add
            {
                if (initialized)
                {
                    value(this, new EventArgs());
                }
                _Initialized += value;
            }
			remove
			{
				_Initialized -= value;
			}
        }

		private event EventHandler _Initialized;

        /// <summary>
        /// Subscribes to the main form's Closed event, so SetFormMain must have been called before
        /// EndInit; it then raises Initialized and computes the product codes, which may update and
        /// save System.ProductCode.
        /// </summary>
        private void OnInitialized(EventArgs e)
        {
            formMain.Closed += new EventHandler(formMain_Closed);
            if (_Initialized != null)
            {
                _Initialized(this, e);
            }
            getProductCode();
        }
       
        /// <summary>
        /// Entry point for reporting an exception from any thread; off the UI thread it uses
        /// Invoke, which blocks the caller until the logging and dialog work on the main form's
        /// thread has finished.
        /// </summary>
        public void HandleException(Exception ex)
        {
            if (formMain != null && formMain.Created && formMain.InvokeRequired)
            {
                formMain.Invoke(new HandleExceptionDelegate(HandleExceptionSynced), new object[] { ex, formMain });
            }
            else
            {
                IWin32Window owner = null;
                // While the splash screen exists it takes precedence as owner over the main form;
                // a hidden or not yet created main form gives no owner.
                if (formSplash != null) owner = formSplash;
                else if ((formMain != null) && (formMain.Visible) && (formMain.Created)) owner = formMain;

                HandleExceptionSynced(ex, owner);
            }
        }

		private delegate void HandleExceptionDelegate(Exception ex, IWin32Window owner);

		/// <summary>
		/// Builds a message text and a log file from the exception chain, raises system message
		/// S0001, writes the file to LogDir and then offers a dialog that lets the user suppress
		/// further error dialogs.
		/// </summary>
		private void HandleExceptionSynced(Exception ex, IWin32Window owner)
        {
            Exception exMostInner = ex;

            // The file name has the form yyyy-MM-dd_HHmmss_Exception.txt in LogDir;
            // RemoveExpiredExceptionMessageFiles later deletes these by the same pattern.
            string sExceptionFilePath = Path.Combine(LogDir.FullName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + "_Exception.txt");

            List<string> lsExceptionLog = new List<string>();
   
            string sMessageBoxText = ex.GetType() + ": " + ex.Message;
			lsExceptionLog.Add(ex.GetType().ToString());
			lsExceptionLog.Add(ex.Message);
			lsExceptionLog.Add(ex.StackTrace);
            // The quoted text is what goes into message S0001 and the dialog; it is recomputed
            // below once inner exceptions are added, and this first value is only used if that
            // step throws.
            string sSafeMessage = Parsing.getQuotedString(sMessageBoxText);
            
            try
            {
                // Walks the whole inner-exception chain, appending each exception to the dialog
                // text and the file and remembering the last one as the most inner.
                for (Exception exInner = ex.InnerException; exInner != null; exInner = exInner.InnerException)
                {
                    exMostInner = exInner;

                    sMessageBoxText += "\r\n" + "InnerException: " + exInner.GetType() + ": " + exInner.Message;
                    lsExceptionLog.Add("");
                    lsExceptionLog.Add("InnerException:");
                    lsExceptionLog.Add(exInner.GetType().ToString());
                    lsExceptionLog.Add(exInner.Message);
                    lsExceptionLog.Add(exInner.StackTrace);
                }
                // For A wrapping B wrapping C the text begins with C's type and message, then a
                // blank line, then A followed by one InnerException line each for B and C; without
                // inner exceptions only A's line appears.
                sMessageBoxText = (ex.InnerException == null ? "" : exMostInner.GetType() + ": " + exMostInner.Message + "\r\n\r\n") + sMessageBoxText;
                if (ex.InnerException != null)
                {
                    // The file likewise starts with the most inner exception between separator
                    // lines, ahead of the full chain from the outermost exception down.
                    lsExceptionLog.Insert(0, "Most inner exception:");
                    lsExceptionLog.Insert(1, "===========================");
                    lsExceptionLog.Insert(2, exMostInner.GetType().ToString());
                    lsExceptionLog.Insert(3, exMostInner.Message);
                    lsExceptionLog.Insert(4, exMostInner.StackTrace);
                    lsExceptionLog.Insert(5, "===========================");
                    lsExceptionLog.Insert(6, "");
                    lsExceptionLog.Insert(7, "");
                }
                sSafeMessage = Parsing.getQuotedString(sMessageBoxText);
                sSafeMessage += "\r\n\r\n" + "For more details and stack trace see '" + sExceptionFilePath + "'";
                
				if (SystemMessagingService != null)
				{
					// The {0} placeholder of message S0001 receives the quoted text including the
					// path of the exception file.
					SystemMessagingService.CreateActiveMessage("S0001"/*Software exception detected*/, 5, "{0}=" + sSafeMessage + ";");
				}
                // Because the dialog sits in finally, it is offered even when raising the message
                // or writing this file throws; that exception then continues to the caller after
                // the dialog.
                IO.WriteTextFile(sExceptionFilePath, lsExceptionLog);
            }
            finally
            {
                if (!bDontDisplayMessageBoxOnException) // do not display more than "nUpDownCounterMessageBox" messages in the mementum
                {
                    // Each shown dialog raises the counter that timerSecondCycle_Tick decreases
                    // once per second; a burst pushes it high enough to suppress dialogs.
                    nUpDownCounterMessageBox++;

                    // PageMessageBox is used only after initialization and only when the main form
                    // is the owner; with the splash or no owner the standard Windows box is shown.
                    if ((MessageBoxOutput == "MatrixMessageBox") && (MatrixInitialized) && (owner == (IWin32Window)formMain))
                    {
                        PageMessageBox messageBox = new PageMessageBox();
                        messageBox.MessageBoxButtons = MessageBoxButtons.YesNo;
                        messageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                        messageBox.MessageBoxTitle = "Matrix Exception Handling";
                        messageBox.MessageBoxText = sSafeMessage + "\r\n\r\nDisable displaying this message?";
                        messageBox.FKeyAssignment = "F10" + @";" + "F9" + @";";
                        try
                        {
                            // ShowDialogBegin returns before the user answers; processDialogResult
                            // applies the answer and closes the dialog later.
                            Services.NavigationController.ShowDialogBegin(messageBox, processDialogResult);
                        }
                        catch
                        {
                            // Matrix is not completely operative because an exception was raised,
                            // so we may not use any message box display if the Matrix message box display does not work!

                            if (MessageBox.Show(owner, sSafeMessage + "\r\n\r\nDisable displaying this message?", "Matrix Exception Handling", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                            {
                                bDontDisplayMessageBoxOnException = true;
                            }
                        }
                    }
                    else
                    {
                        string sMessageBoxTextFinal = sSafeMessage + "\r\n\r\nDisable displaying this message?";
                        try
                        {
                            if (MessageBox.Show(sMessageBoxTextFinal, "Matrix Exception Handling", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                            {
                                bDontDisplayMessageBoxOnException = true;
                            }
                        }
                        catch
                        {
                            if (MessageBox.Show(sMessageBoxTextFinal, "Matrix Exception Handling", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                            {
                                bDontDisplayMessageBoxOnException = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called once when MatrixInitialized first becomes true; it prunes old exception files
        /// from LogDir.
        /// </summary>
        private void RemoveExpiredExceptionMessageFiles()
        {
            try
            {
                // Files in the older name form, a date followed by Exception_ and a suffix, are
                // deleted regardless of age.
                FileInfo[] afiExceptionFilesWithTimestamp = LogDir.GetFiles("????-??-??_Exception_*.txt");
                foreach (FileInfo fiExceptionWithTimestamp in afiExceptionFilesWithTimestamp)
                {
                    fiExceptionWithTimestamp.Delete();
                }

                List<FileInfo> lFilesToDelete = new List<FileInfo>();
                // Retention comes from Log/ExceptionMsgRetentionDays, ten days by default.
                int nRetentionInDays = int.Parse(Services.GetConfigAttribute("Log/ExceptionMsgRetentionDays", "10"));
                TimeSpan tsRetention = new TimeSpan(nRetentionInDays, 0, 0, 0);

                FileInfo[] afiExceptionFiles = LogDir.GetFiles("????-??-??_??????_Exception.txt");
                foreach (FileInfo fiException in afiExceptionFiles)
                {
                    // The first ten characters are the date part of the name, parsed with the
                    // invariant culture to midnight of that day.
                    string sTimestamp = fiException.Name.Substring(0, 10);
                    // A file named for day D is due from midnight of D plus the retention period,
                    // so with ten days it goes on the tenth day after D, regardless of the time of
                    // day in its name.
                    if (Convert.ToDateTime(sTimestamp, CultureInfo.InvariantCulture).Add(tsRetention).Ticks <= DateTime.Now.Ticks)
                    {
                        lFilesToDelete.Add(fiException);
                    }
                }

                for (int n = 0; n < lFilesToDelete.Count; n++)
                {
                    lFilesToDelete[n].Delete();
                }

            }
            catch(Exception ex)
            {
                // Failures, including a name whose date does not parse, go through
                // HandleException, which writes a new exception file.
                HandleException(ex);
            }
        }


        /// <summary>
        /// Reports a message-only error: raises S0002 with the text in double quotes and offers the
        /// same disable dialog as exceptions, marshalling itself onto the owner's thread first.
        /// </summary>
        public void HandleNonFatalErrorSynced(string message)
        {
            Form owner = null;
            if (formSplash != null) owner = formSplash;
            else if ((formMain.Visible) && (formMain.Created)) owner = formMain;

            // The owner here is the splash or the visible main form; without either no marshalling
            // happens and the work runs on the calling thread.
            if ((owner != null) && (owner.InvokeRequired))
            {
                owner.Invoke(new HandleNonFatalErrorDelegate(HandleNonFatalErrorSynced), new object[] { message });
            }
            else
            {
				if (messagingService != null)
				{
					SystemMessagingService.CreateActiveMessage("S0002"/*Non-fatal software error detected*/, 5, "{0}=\"" + message + "\";");
				}

                if (!bDontDisplayMessageBoxOnException) // do not display more than "nUpDownCounterMessageBox" messages in the mementum
                {
                    nUpDownCounterMessageBox++;

                    // Unlike the exception path the owner is not checked, so PageMessageBox is
                    // used whenever the framework is initialized and MatrixMessageBox is selected.
                    if ((Services.MessageBoxOutput == "MatrixMessageBox") && (Services.MatrixInitialized))
                    {
                        PageMessageBox messageBox = new PageMessageBox();
                        messageBox.MessageBoxButtons = MessageBoxButtons.YesNo;
                        messageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                        messageBox.MessageBoxTitle = "Matrix Exception Handling";
                        messageBox.MessageBoxText = message + "\r\n\r\nDisable displaying this message?";
                        messageBox.FKeyAssignment = "F10" + @";" + "F9" + @";";

                        Services.NavigationController.ShowDialogBegin(messageBox, processDialogResult);
                    }
                    else
                    {

                        if (MessageBox.Show(owner, message + "\r\n\r\nDisable displaying this message?", "Matrix Exception Handling", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            bDontDisplayMessageBoxOnException = true;
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Callback for the error PageMessageBox dialogs: Yes suppresses further error dialogs, and
        /// every answer ends the dialog through the navigation controller.
        /// </summary>
        private void processDialogResult(DialogResult dialogResult)
        {
            if (dialogResult.Equals(DialogResult.Yes))
            {
                bDontDisplayMessageBoxOnException = true;
            }
            Services.NavigationController.ShowDialogEnd(true);
        }

		private delegate void HandleNonFatalErrorDelegate(string message);

        /// <summary>
        /// Public wrapper that marshals to the main form's thread when needed;
        /// HandleNonFatalErrorSynced repeats a similar check for the splash owner.
        /// </summary>
        public void HandleNonFatalError(string message)
		{
			if (formMain != null && formMain.Created && formMain.InvokeRequired)
			{
                formMain.Invoke(new HandleNonFatalErrorDelegate(HandleNonFatalErrorSynced), new object[] { message });
			}
			else
			{
                HandleNonFatalErrorSynced(message);
            }
		}
        
        
        // ----- //

        public void ShowMessageBox(string sTitle, string sMessage)
        {
            // Uses a PageMessageBox with OK only and no result callback once the framework is
            // initialized and MatrixMessageBox is selected; otherwise the standard box.
            if ((Services.MessageBoxOutput == "MatrixMessageBox") && (Services.MatrixInitialized))
            {
                PageMessageBox messageBox = new PageMessageBox();
                messageBox.MessageBoxButtons = MessageBoxButtons.OK;
                messageBox.MessageBoxTitle = sTitle;
                messageBox.MessageBoxText = sMessage;

                Services.NavigationController.ShowDialogBegin(messageBox, null);
            }
            else
            {
                IWin32Window owner = null;
                // The splash is used as owner only when called from its own thread; from another
                // thread the box appears without owner rather than being marshalled.
                if (formSplash != null)
                {
                    if (!formSplash.InvokeRequired)
                    {
                        owner = formSplash;
                    }
                }
                else if ((formMain.Visible) && (formMain.Created)) owner = formMain;
                MessageBox.Show(owner, sMessage, sTitle, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The title is the message's service path and the text its translated text, both obtained
        /// from MessagingService.
        /// </summary>
        public void ShowMessageBox(de.dordato.messaging.Message message)
        {
            ShowMessageBox(MessagingService.GetServicePath(message), MessagingService.GetTranslatedText(message, false, false));
        }

        /// <summary>
        /// Read from System.DebugVerbosityLevel in the setup view on every access rather than
        /// cached, so changes take effect at once.
        /// </summary>
        public int DebugVerbosityLevel
        {
            get
            {
                return PmDataViewForSetup.GetIntValue("System.DebugVerbosityLevel", 0);
            }
        }


        // ------ //

        public void ShowNavigationDiagnostics()
        {
            // Shows the navigation node tree as a modal dialog owned by the main form.
            FormDiagTree formDiagnostics = new FormDiagTree();
            formDiagnostics.SetDiagNode(Services.NavigationController.GetDiagNodeRoot());
            formDiagnostics.ShowDialog(formMain);
        }

        // ------ //

        private string[] saCurrentLocales = new string[0];

        /// <summary>
        /// Locale list of the current user; the setter is internal so only framework code changes
        /// it.
        /// </summary>
        public string[] CurrentLocales
        {
            get
            {
                return saCurrentLocales;
            }

            internal set
            {
                // Only a different array content triggers work; the value must hold at least one
                // entry because its first locale, lower-cased, drives SetLocalization before
                // LanguageChanged is raised.
                if (!Utils.ArraysEquals(saCurrentLocales, value))
                {
                    saCurrentLocales = value;
                    SetLocalization(saCurrentLocales[0].ToLower());

                    OnLanguageChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler LanguageChanged;
        /// <summary>
        /// Raised on the main form's thread: directly when there is no form or the caller is
        /// already on its thread, otherwise through a blocking Invoke.
        /// </summary>
        private void OnLanguageChanged(EventArgs e)
        {
            if (LanguageChanged != null)
            {
                if (this.FormMain == null)
                {
                    LanguageChanged(this, e);
                }
                else
                {
                    if (this.FormMain.InvokeRequired)
                    {
                        this.FormMain.Invoke(new EventHandler(OnLanguageChangedSynced), this, e);
                    }
                    else
                    {
                        LanguageChanged(this, e);
                    }
                }
            }
        }
        private void OnLanguageChangedSynced(object sender, EventArgs e)
        {
            LanguageChanged(this, e);
        }


        /// <summary>
        /// Does nothing unless Localization/bEnableLocalesChangeWithLanguageChange is exactly true;
        /// otherwise it switches the input language, the thread cultures and the main form's IME
        /// mode to match the language.
        /// </summary>
        public void SetLocalization(string sTwoLetterISOLanguageName)
        {
            bool bEnableLoaclesChangeWithLanguageChange = (GetConfigAttribute("Localization/bEnableLocalesChangeWithLanguageChange", "false") == "true");
            if (bEnableLoaclesChangeWithLanguageChange)
            {
                InputLanguageCollection ilcInstalledInputLanguages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
                CultureInfo cultureInfoSystem = null;
                string sCultureName = sTwoLetterISOLanguageName;

                // The culture falls back to en-US unless the language is one of the eight listed
                // and a matching input language is installed; for de with a German input language
                // installed the result is de-DE, without one en-US.
                sCultureName = "en-US";
                if (sTwoLetterISOLanguageName == "de")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-DE";
                    }
                }
                else if (sTwoLetterISOLanguageName == "es")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-ES";
                    }
                }
                else if (sTwoLetterISOLanguageName == "fr")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-FR";
                    }
                }
                else if (sTwoLetterISOLanguageName == "ru")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-RU";
                    }
                }
                else if (sTwoLetterISOLanguageName == "tr")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-TR";
                    }
                }
                else if (sTwoLetterISOLanguageName == "ja")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-JP";
                    }
                }
                else if (sTwoLetterISOLanguageName == "zh")
                {
                    if (IsInputLanguageInstalled(sTwoLetterISOLanguageName))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-CN";
                    }
                }
                else if (sTwoLetterISOLanguageName == "ko")
                {
                    if (IsInputLanguageInstalled("ko"))
                    {
                        sCultureName = sTwoLetterISOLanguageName + "-KR";
                    }
                }
                // If the culture cannot be created it falls back to en-US and reports the
                // requested language name in a message box.
                try
                {
                    cultureInfoSystem = new CultureInfo(sCultureName, true);
                }
                catch
                {
                    if (cultureInfoSystem == null)
                    {
                        cultureInfoSystem = new CultureInfo("en-US", true);
                        Services.ShowMessageBox("Error changing localization", "Culture info '" + sTwoLetterISOLanguageName + "' not found");            
                    }
                }                
                System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(cultureInfoSystem);
                // Only a specific culture is applied to the thread's culture and UI culture; a
                // neutral one leaves both unchanged.
                if (!cultureInfoSystem.IsNeutralCulture)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfoSystem;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfoSystem;
                }

                ImeMode imeMode = GetImeMode(cultureInfoSystem);
                // Needs FormMain to be set, since the IME mode is applied to the main form.
                this.FormMain.ImeMode = imeMode;
            }
        }

        /// <summary>
        /// Chooses the per-language setup id for ja, zh and ko and the default id for every other
        /// or null culture, then parses the stored text as an ImeMode name; a value that is not a
        /// valid name makes Enum.Parse throw.
        /// </summary>
        private ImeMode GetImeMode(CultureInfo cultureInfo)
        {
            ImeMode imeMode = ImeMode.Inherit;
            string sPmId = "System.Localization.ImeMode_def";
            if (cultureInfo != null)
            {
                if (cultureInfo.TwoLetterISOLanguageName == "ja")
                {
                    sPmId = "System.Localization.ImeMode_ja";
                }
                else if (cultureInfo.TwoLetterISOLanguageName == "zh")
                {
                    sPmId = "System.Localization.ImeMode_zh";
                }
                else if (cultureInfo.TwoLetterISOLanguageName == "ko")
                {
                    sPmId = "System.Localization.ImeMode_ko";
                }
            }
            
            imeMode = (ImeMode)Enum.Parse(typeof(ImeMode), PmDataViewForSetup.GetValue(sPmId, 0));

            return imeMode;
        }

        /// <summary>
        /// True when any installed input language has the given two-letter ISO name; the comparison
        /// is exact, so the argument must be lower-case like the names .NET reports.
        /// </summary>
        public bool IsInputLanguageInstalled(string sTwoLetterISOLanguageName)
        {
            InputLanguageCollection ilcInstalledInputLanguages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
            foreach (InputLanguage il in ilcInstalledInputLanguages)
            {
                if (il.Culture.TwoLetterISOLanguageName == sTwoLetterISOLanguageName)
                {
                    return true;
                }
            }
            return false;
        }
        
        // ------ //


        // UserManager

        UserManager userManager = null;

        /// <summary>
        /// Created in the constructor, so it is non-null whenever Services exists.
        /// </summary>
        public UserManager UserManager
        {
            get
            {
                return userManager;
            }
        }

        /// <summary>
        /// Static navigation callback that logs off the current user through the singleton.
        /// </summary>
        static void UserLogOff(object sender, NavNodeEventArgs e)
        {
            Services.UserManager.UserLogOff();
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public void UserLogOff()
        {
            this.UserManager.UserLogOff();
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public string CurrentUser
        {
            [DebuggerStepThrough()]
            get
            {
                return userManager.CurrentUser;
            }
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public event EventHandler CurrentUserChanged;

        /// <summary>
        /// Raised on the main form's thread in the same way as LanguageChanged.
        /// </summary>
        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        internal void OnCurrentUserChanged(EventArgs e)
        {
            if (CurrentUserChanged != null)
            {
                if (this.FormMain == null)
                {
                    CurrentUserChanged(this, e);
                }
                else
                {
                    if (this.FormMain.InvokeRequired)
                    {
                        this.FormMain.Invoke(new EventHandler(OnCurrentUserChangedSynced), this, e);
                    }
                    else
                    {
                        CurrentUserChanged(this, e);
                    }
                }
            }
        }
        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        private void OnCurrentUserChangedSynced(object sender, EventArgs e)
        {
            CurrentUserChanged(this, e);
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public bool UserLogOn(string sUserName, string sPasswordEntered)
        {
            return this.UserManager.UserLogOn(sUserName, sPasswordEntered);
        }

        /// <summary>
        /// Besides restarting the log-on time this counts as user activity and raises
        /// AnyActivityOccurred.
        /// </summary>
        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public void UserReTriggerLogOnTime()
        {
            this.UserManager.UserReTriggerLogOnTime();
            OnAnyActivityOccurred();
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public event EventHandler ActivitiesTimedOut;

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public event EventHandler AnyActivityOccurred;

        /// <summary>
        /// Raises AnyActivityOccurred through WinFormUtils and then notifies the user manager of
        /// the activity.
        /// </summary>
        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public void OnAnyActivityOccurred()
        {
            WinFormUtils.FireEventSynchronized(AnyActivityOccurred, this, EventArgs.Empty);
            this.UserManager.ActivityOccurred();
        }

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        internal void OnActivitiesTimedOut()
        {
            WinFormUtils.FireEventSynchronized(ActivitiesTimedOut, this, EventArgs.Empty);
        }

        // ------ //

        [Obsolete("The user management is now encapsulated in UserManger! Use MF.Services.Usermanger instead of this!")]
        public string[] UserAccessleveItems
        {
            get
            {
                return userManager.UserAccessleveItems;
            }
            // Assigns only when a different array reference is given; a new array with equal
            // contents still counts as a change.
            set
            {
                if (userManager.UserAccessleveItems != value)
                {
                    userManager.UserAccessleveItems = value;
                }
            }
        }

        // ------ //

        System.Timers.Timer timerClosing = new System.Timers.Timer(2000);

        /// <summary>
        /// Safety net for shutdown: two seconds after a finish method enables it, the process is
        /// killed even if the main form has not closed; the timer raises Elapsed on a thread-pool
        /// thread.
        /// </summary>
        private void timerClosing_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timerClosing.Enabled = false;
            Process.GetCurrentProcess().Kill();
        }

        // ------ //


        public event EventHandler FinishApplicationRequested;

        private void OnFinishApplicationRequested(EventArgs e)
        {
            WinFormUtils.FireEventSynchronizedIgnoreExceptions(FinishApplicationRequested, this, e);
        }

        /// <summary>
        /// All finish paths end up setting this, at the latest inside InternalFinishApplication.
        /// </summary>
        bool _IsClosingRegularly = false;
        public bool IsClosingRegularly
        {
            get
            {
                return _IsClosingRegularly;
            }
        }

        public void FinishApplication()
        {
            FinishApplication(false);
        }
        /// <summary>
        /// bForcedByWndMsgLp skips setting the flag here, but InternalFinishApplication sets it
        /// anyway; either way the post-finish command is armed for formMain_Closed.
        /// </summary>
        internal void FinishApplication(bool bForcedByWndMsgLp)
        {            
            if (!bForcedByWndMsgLp)
            {
                _IsClosingRegularly = true;
            }
            bStartPostFinishCommand = true;
            InternalFinishApplication();
        }
        /// <summary>
        /// Common tail of the finish paths: stops performance monitors, raises
        /// FinishApplicationRequested ignoring handler exceptions, closes the main form and arms
        /// the kill timer.
        /// </summary>
        private void InternalFinishApplication()
        {
            try
            {
                _IsClosingRegularly = true;
                PerformanceMonitors.Instance.Stop("");
                OnFinishApplicationRequested(EventArgs.Empty);
                try
                {
                    // Closing must happen on the form's thread, so calls from other threads go
                    // through Invoke.
                    if (formMain.InvokeRequired)
                    {
                        formMain.Invoke(new CloseDelegate(formMain.Close));
                    }
                    else
                    {
                        formMain.Close();
                    }
                }
                catch { }
                // Armed even if Close threw, so the process ends within about two seconds
                // regardless of how closing went.
                timerClosing.Enabled = true;
            }
            catch (Exception ex)
            {
                ErrorHandling.Raise(ex);
            }
            
        }

        public event EventHandler ShutDownSystemRequested;

        private void OnShutDownSystemRequested(EventArgs e)
        {
            if (ShutDownSystemRequested != null)
            {
                ShutDownSystemRequested(this, e);
            }
        }

        /// <summary>
        /// Raises ShutDownSystemRequested, starts ShutDown.exe from ApplicationDir with the delay
        /// from UserInterface/ShutDownDelay, 5 by default, and then finishes the application; a
        /// failed start is ignored and the finish still runs.
        /// </summary>
        public void ShutDownSystem()
        {
			try
			{
				OnShutDownSystemRequested(EventArgs.Empty);
				System.Diagnostics.Process.Start(Path.Combine(ApplicationDir.FullName, "ShutDown.exe"), "/L /Y /T:" + Services.GetConfigAttribute("UserInterface/ShutDownDelay", "5"));
			}
			catch { }

			InternalFinishApplication();
        }



        public event EventHandler FinishAndRestartApplicationRequested;

        private void OnFinishAndRestartApplicationRequested(EventArgs e)
        {
            WinFormUtils.FireEventSynchronized(FinishAndRestartApplicationRequested, this, e);
        }

        /// <summary>
        /// Starts StartDelayed.exe with the quoted executable path and Update/RestartDelay, 10000
        /// ms by default, so a new instance starts after this one has gone; with the default the
        /// arguments are the quoted path followed by 10000.
        /// </summary>
        public void FinishAndRestartApplication()
        {
			try
			{
				_IsClosingRegularly = true;
				OnFinishAndRestartApplicationRequested(EventArgs.Empty);

				string sRestartDelayMillis = GetConfigAttribute("Update/RestartDelay", "10000");

				// The helper gets the quoted executable path and the delay in ms.
				System.Diagnostics.Process.Start(Path.Combine(ApplicationDir.FullName, "StartDelayed.exe"),
					"\"" + Application.ExecutablePath + "\" " + sRestartDelayMillis); // expects restart delay [ms] as an additional parameter
			}
			catch { }
			InternalFinishApplication();
		}

		/// <summary>
		/// Short form that uses the source directory also as the directory holding
		/// StartDelayed.exe, without merge.
		/// </summary>
		public void FinishAndRestartApplicationForUpdate(string sCommand, string sSourceDir, string sDestinationDir)
        {
            FinishAndRestartApplicationForUpdate(sCommand, sSourceDir, sSourceDir, sDestinationDir, false);
        }

		/// <summary>
		/// Adds update arguments to the restart: -C with the command, -US and -UT with the quoted
		/// source and target directories, and -UM when merging.
		/// </summary>
		public void FinishAndRestartApplicationForUpdate(string sCommand, string sBinDir, string sSourceDir, string sDestinationDir, bool bMerge)
		{
			try
			{
				OnFinishAndRestartApplicationRequested(EventArgs.Empty);
            
				// Moves the process working directory to its parent before starting the helper;
				// relative paths used afterwards resolve from there.
				Directory.SetCurrentDirectory("..");
                string sRestartDelayMillis = GetConfigAttribute("Update/RestartDelay", "10000");

                string sStartDelayedExe = Path.Combine(sBinDir, "StartDelayed.exe");
                System.Diagnostics.Process.Start(sStartDelayedExe,
                    "\"" + Application.ExecutablePath + "\" " + sRestartDelayMillis
                        + " -C=" + sCommand + " -US=\"" + sSourceDir + "\" -UT=\"" + sDestinationDir + "\"" 
                        + (bMerge ? " -UM" : "")); // expects restart delay [ms] as an additional parameter
			}
			catch { }
            InternalFinishApplication();
        }

		/// <summary>
		/// Closes the main form directly, arms the kill timer and starts another program; the
		/// post-finish command is not armed on this path, and Close is called without Invoke, so
		/// this must run on the UI thread.
		/// </summary>
		public void FinishAndStartApplication(string sExecutablePath, string sArguments)
		{
			try
			{
				_IsClosingRegularly = true;
				Services.formMain.Close();
				timerClosing.Enabled = true;
				Process.Start(sExecutablePath, sArguments);
			}
			catch (Exception ex)
			{
				ErrorHandling.Raise(ex);
			}
		}

        /// <summary>
        /// Navigation callback whose node id is the new locale, stored as the current user's
        /// preferred locale.
        /// </summary>
        static void SetCurrentLocale(object sender, NavNodeEventArgs e)
        {
            try
            {
                string sNewLocale = e.NavNode.NavId;
                string sUserName = Services.UserManager.CurrentUser;
				// do NOT use SetValue("User[" + sUserName + "].Locale" here since this is a "real" user inputs! PmSubsystem.Preset.NotPreservedOnOperatingSystemRestart must NOT be set for the domain User!
				Services.pmDataViewForSetup.CreateSelectorValue("User", sUserName);
				Services.pmDataViewForSetup.SetValue("User[" + sUserName + "].PreferredLocale", 0, sNewLocale);
            }
            catch (Exception ex)
            {
                Services.HandleException(ex);
            }
        }

		// BIOS


		public string GetBuRSerialNumber()
		{
			// The interop type and method are found by reflection, so the library is needed only
			// at run time; any failure, including a missing DLL, returns null.
			try
			{
				Assembly assemblyBurNet = Assembly.LoadFrom("BR.Adi.dll");
				Type typeNativeMethods = assemblyBurNet.GetType("BR.Adi.Interop.NativeMethods");
				Type typeFactoryValue = assemblyBurNet.GetType("BR.Adi.Interop.FactoryValue");

				// The second element receives the by-reference string argument; MethodInfo.Invoke
				// writes the out value back into this array.
				object[] args = new object[] { 13, null };

				foreach (MethodInfo mi in typeNativeMethods.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					if (mi.Name.Equals("AdiGetFactoryValue"))
					{
						ParameterInfo[] pia = mi.GetParameters();
						// Only the overload with two parameters whose second is a by-reference
						// string is called.
						if (pia.Length == 2 && pia[1].ParameterType.Name.Equals("String&"))
						{
							object retVal = mi.Invoke(null, args);
							if ((bool)retVal)
							{
								return (string)args[1];
							}
						}
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Returns the BIOS serial number only when the computer system's model starts with one of
		/// four listed prefixes; for other models, or on any error, it returns null.
		/// </summary>
		public string GetBiosSerialNumber()
		{
			string serial = String.Empty;
            string name = String.Empty;
            string manufacturer = String.Empty;
            string model = String.Empty;

			try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher(" Select * From Win32_ComputerSystem ");

                // With several instances the values of the last one win.
                foreach (ManagementBaseObject o in mos.Get())
                {
                    name = (o["Name"].ToString());
                    manufacturer = (o["Manufacturer"].ToString());
                    model = (o["Model"].ToString());
                }

                
                if (model.StartsWith("MacBook") 
                    || model.StartsWith("SIMATIC")
                    || model.StartsWith("Latitude")
                    || model.StartsWith("XPS")
                )
                {
                    mos = new ManagementObjectSearcher(" Select * From Win32_BIOS ");

                    foreach (ManagementBaseObject o in mos.Get())
                    {
                        serial = (o["SerialNumber"].ToString());
                    }

					return serial;
                }
            }
			catch(Exception)
			{
				// eat all
			}
			return null;
		}

		/// <summary>
		/// Runs a command with redirected output and returns its trimmed, non-empty lines; output
		/// is read only if the process exits within 15 seconds, and on timeout or any error the
		/// result is empty.
		/// </summary>
		public string[] GetProcessOutput(string sCommand, string sArgs)
		{
			List<string> lProcessOutputLines = new List<string>();
			try
			{
				Process _Proc = new Process();
				_Proc.StartInfo = new ProcessStartInfo(sCommand, sArgs);
				_Proc.StartInfo.RedirectStandardOutput = true;
				_Proc.StartInfo.UseShellExecute = false;
				bool started = _Proc.Start();
				if(_Proc.WaitForExit(15000))
				{
					while (!_Proc.StandardOutput.EndOfStream)
					{
						string sLine = _Proc.StandardOutput.ReadLine().Trim();
						if(sLine.Length < 1)
						{
							continue;
						}
						lProcessOutputLines.Add(sLine);
					}
				}
			}
			catch
			{
			}
			return lProcessOutputLines.ToArray();
		}


		// Hardware

		public class HardwareUniqueId
		{
			/// <summary>
			/// Id is the value that enters product-code hashing; Caption is the readable source
			/// shown in GetHardwareConfig.
			/// </summary>
			public readonly string Id;
			public readonly string Caption;

			public HardwareUniqueId(string sId, string sCaption)
			{
				Id = sId;
				Caption = sCaption;
			}
		}

		/// <summary>
		/// Built once on first access and reused for the lifetime of the process.
		/// </summary>
		private List<HardwareUniqueId> lHardwareUniqueIds = null;

		/// <summary>
		/// Entries come in this order: at most one machine serial, then network adapter addresses,
		/// then fixed-disk signatures; each access returns a new array copy.
		/// </summary>
		private HardwareUniqueId[] HardwareUniqueIds
		{
			get
			{
				if (lHardwareUniqueIds == null)
				{
					lHardwareUniqueIds = new List<HardwareUniqueId>();
					
					// The interop serial takes precedence; the BIOS serial is tried only when it
					// is unavailable, and each gets its own prefix.
					string sMachineUniqueId = Services.GetBuRSerialNumber();
					if (sMachineUniqueId != null)
					{
						sMachineUniqueId = "BuR." + sMachineUniqueId;
						lHardwareUniqueIds.Add(new HardwareUniqueId(sMachineUniqueId, "PC serial number"));
					}
					else
					{
						sMachineUniqueId = Services.GetBiosSerialNumber();
						if (sMachineUniqueId != null)
						{
							sMachineUniqueId = "BIOS." + sMachineUniqueId;
							lHardwareUniqueIds.Add(new HardwareUniqueId(sMachineUniqueId, "PC serial number"));
						}
					}

					try
					{
						ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
						ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

						foreach (ManagementObject _ManagementObject in managementObjectCollection)
						{
							try
							{
								object oValue = _ManagementObject["IPEnabled"];
								// Only adapters with IP enabled contribute an address.
								if (oValue is bool && (bool)oValue)
								{
									string sMacAddress = _ManagementObject["MacAddress"].ToString();
									try
									{
										// Counts colon-separated parts equal to zero; three or
										// more zero parts mark an address that is skipped, for
										// example one with three of its six parts 00. Parts that
										// do not parse as hex are ignored.
										int nZeroByteCount = 0;
										foreach (string sPart in sMacAddress.Split(':'))
										{
											try
											{
												int nPart = int.Parse(sPart, NumberStyles.HexNumber);
												if (nPart == 0) nZeroByteCount++;
											} 
											catch
											{
											}
										}

										bool bAlreadyRegisered = false;
										// Reading the property while the list is being built
										// returns a copy of the entries found so far, so an
										// address seen on two adapters is added only once.
										foreach (HardwareUniqueId uid in HardwareUniqueIds)
										{
											if (uid.Id == sMacAddress)
											{
												bAlreadyRegisered = true;
												break;
											}
										}

										if ((nZeroByteCount < 3) && (!bAlreadyRegisered))
										{
											HardwareUniqueId uidMacAddress = new HardwareUniqueId(sMacAddress, _ManagementObject["Caption"].ToString());
											lHardwareUniqueIds.Add(uidMacAddress);
										}
									}
									catch
									{
									}
								}
							}
							catch 
							{
							}
						}
					}
					catch
					{
					}

					try
					{
						ManagementClass mc = new ManagementClass("Win32_DiskDrive");
						ManagementObjectCollection moc = mc.GetInstances();

						foreach (ManagementObject mo in moc)
						{
							object osig = mo["Signature"];
							// Uses the disk's Signature when present and falls back to its
							// SerialNumber.
							string sSignature = osig == null ? mo["SerialNumber"] as string: osig.ToString();
							string sDeviceId = mo["DeviceID"] as string;
							string sCaption = mo["Caption"] as string;
							string sInterfaceType = mo["InterfaceType"] as string;
							string sMediaType = mo["MediaType"] as string;

							// Skips empty or zero signatures and any disk on a USB interface or
							// with removable media, so only fixed disks identify the machine.
							if (sSignature != null && !sSignature.Equals("0") && !sSignature.Equals("")
								&& sInterfaceType != null && !sInterfaceType.Contains("USB")
								&& sMediaType != null && !sMediaType.Contains("Removable"))
							{
								lHardwareUniqueIds.Add(new HardwareUniqueId(sSignature, sDeviceId + " (" + sCaption + ")"));
							}

						}
					}
					catch
					{
					}
				}
				return lHardwareUniqueIds.ToArray();
			}
		}


		/// <summary>
		/// Builds a text report of CPU identifier and name lines followed by one sorted line per
		/// unique id; also returns the ids sorted and the captions ordered by their ids.
		/// </summary>
		public string GetHardwareConfig(out string[] saMacAddresses, out string[] saCaptions)
		{
			string sHardwareConfig = "";
			string sCrLf = "\r\n";

			try
			{
				// Any registry failure just leaves the CPU lines out of the report.
				RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", RegistryKeyPermissionCheck.ReadSubTree);
				sHardwareConfig += (string)registryKey.GetValue("Identifier") + sCrLf;
				sHardwareConfig += ((string)registryKey.GetValue("ProcessorNameString")).Trim() + sCrLf;
			}
			catch
			{
			}
			List<string> lsInfos = new List<string>();
			List<string> lsMacAddresses = new List<string>();
			foreach (HardwareUniqueId HardwareUniqueId in HardwareUniqueIds)
			{
				lsInfos.Add(HardwareUniqueId.Id + " - " + HardwareUniqueId.Caption);
				lsMacAddresses.Add(HardwareUniqueId.Id);
			}

            lsInfos.Sort();

			List<HardwareUniqueId> lHardwareUniqueIdsSortedByMac = new List<HardwareUniqueId>(HardwareUniqueIds);
			// Sorting by Id here lines up the captions index by index with the sorted id array.
			lHardwareUniqueIdsSortedByMac.Sort(delegate(HardwareUniqueId nwa1, HardwareUniqueId nwa2) { return (nwa1.Id.CompareTo(nwa2.Id)); });
			lsMacAddresses.Sort();
			List<string> lsCaptions = new List<string>();
			foreach (HardwareUniqueId uId in lHardwareUniqueIdsSortedByMac)
			{
				lsCaptions.Add(uId.Caption);
			}
			saCaptions = lsCaptions.ToArray();

			foreach (string sInfo in lsInfos)
			{
				sHardwareConfig += sInfo + sCrLf;
			}
			saMacAddresses = lsMacAddresses.ToArray();

			const string stemp = "\r\n";
			sHardwareConfig.Replace(stemp, "\r" );
			sHardwareConfig.Replace("\n", "\r" );
			sHardwareConfig.Replace("\r", stemp );
			return sHardwareConfig;
		}

		/// <summary>
		/// Variants that start with the CPU description come first, followed by the same variants
		/// without it.
		/// </summary>
		private string[] GetHardwareConfigVariants()
		{
			List<string> lsHardwareConfigVariants = new List<string>();
			lsHardwareConfigVariants.AddRange(GetHardwareConfigVariants(true));
			lsHardwareConfigVariants.AddRange(GetHardwareConfigVariants(false));

			return lsHardwareConfigVariants.ToArray();
		}

        #region MatrixLicenceId

        /// <summary>
        /// Identifier and processor name concatenated without a separator; empty when the registry
        /// read fails.
        /// </summary>
        public string GetCpuDescription()
        {
            string sCpuDescription = "";
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", RegistryKeyPermissionCheck.ReadSubTree);
                sCpuDescription += (string)registryKey.GetValue("Identifier");
                sCpuDescription += (string)registryKey.GetValue("ProcessorNameString");
            }
            catch
            {
            }
            return sCpuDescription;
        }

		/// <summary>
		/// Produces one string per subset of the hardware ids, so a product code computed earlier
		/// can still match after some of the hardware has changed.
		/// </summary>
		private string[] GetHardwareConfigVariants(bool bIncludeMachineUniqueId)
		{
			StopWatches.Instance.Reset("GetHardwareConfig");
			string sHardwareConfig = "";
            // When System.MacAddrForProductCode is set, only the id equal to it is used; with no
            // ids detected at all it is used on its own.
            string sMacAddrForProductCode = PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0);
            
            if (bIncludeMachineUniqueId)
			{
				sHardwareConfig += GetCpuDescription();
			}
			try
			{
				ArrayList alUuniqueIds = new ArrayList();
				ArrayList alMacAddresses = new ArrayList();

				HardwareUniqueId[] uIds = HardwareUniqueIds;
                if (uIds.Length == 0)
                {
                    if (sMacAddrForProductCode != "")
                    {
                        alMacAddresses.Add(sMacAddrForProductCode + " - ");
                        alUuniqueIds.Add(sMacAddrForProductCode);
                    }
                }
                else
                {
                    foreach (HardwareUniqueId HardwareUniqueId in uIds)
                    {
                        if(sMacAddrForProductCode == "" || sMacAddrForProductCode == HardwareUniqueId.Id)
                        {
                            alMacAddresses.Add(HardwareUniqueId.Id + " - " + HardwareUniqueId.Caption);
                            alUuniqueIds.Add(HardwareUniqueId.Id);
                        }
                    }
                }
				alUuniqueIds.Sort();

				ArrayList alVariants = new ArrayList();
				// The first set of variants orders the ids alphabetically.
				GetVariants(alUuniqueIds, alVariants);

				string[] saMacAddrorVendors = new string[alUuniqueIds.Count];
                string[] saMacAddrs = new string[alUuniqueIds.Count];
                for (int n = 0; n < saMacAddrs.Length; n++)
                {
                    saMacAddrs[n] = (string)alUuniqueIds[n];
                    string sMac = (string)alMacAddresses[n];
                    // The sort key per id is the bracketed part of its Id - Caption text, brackets
                    // included, when present, otherwise the whole text; Array.Sort then reorders
                    // the ids by these keys.
                    int nIdx1 = sMac.IndexOf('[');
                    int nIdx2 = sMac.IndexOf(']');
                    if (nIdx1 >= 0 && nIdx2 > nIdx1)
                    {
                        saMacAddrorVendors[n] = (string)sMac.Substring(nIdx1, nIdx2 - nIdx1 + 1);
                    }
                    else
                    {
                        saMacAddrorVendors[n] = sMac;
                    }
                }
				Array.Sort(saMacAddrorVendors, saMacAddrs);

				alUuniqueIds = new ArrayList(saMacAddrs);

				ArrayList alVariantsSortedByMac = new ArrayList();
				GetVariants(alUuniqueIds, alVariantsSortedByMac);
				// Key-ordered variants go in front, so index 0 is the full id set in key order.
				alVariants.InsertRange(0, alVariantsSortedByMac);

				if (alVariants.Count > 0)
				{
					string[] saHardwareConfigVariants = new string[alVariants.Count];
					for (int n = 0; n < saHardwareConfigVariants.Length; n++)
					{
						ArrayList alUuidVariant = (ArrayList)alVariants[n];
						// Each variant string is the optional CPU prefix followed by its ids
						// joined without separator.
						saHardwareConfigVariants[n] = sHardwareConfig;
						foreach (string sUuid in alUuidVariant)
						{
							saHardwareConfigVariants[n] += sUuid;
						}
					}
					return saHardwareConfigVariants;
				}
			}
			catch
			{
			}
			StopWatches.Instance.LogTotalTime("GetHardwareConfig");
			// Reached only when building the variants threw; the single entry is then the prefix
			// alone.
			return new string[] { sHardwareConfig };
		}

		/// <summary>
		/// Adds the list itself and, recursively, every list formed by removing one element down to
		/// single elements, duplicates included: [A,B] yields [A,B], [B], [A]; [A,B,C] yields ten
		/// lists; an empty base adds only itself.
		/// </summary>
		private void GetVariants(ArrayList alBase, ArrayList alVariants)
		{
			alVariants.Add(alBase);
			if (alBase.Count > 1)
			{
				for (int n = 0; n < alBase.Count; n++)
				{
					ArrayList alNextInput = (ArrayList)alBase.Clone();
					alNextInput.RemoveAt(n);
					GetVariants(alNextInput, alVariants);
				}
			}
		}

		/// <summary>
		/// Read from System.LicenceId on every access.
		/// </summary>
		public string MatrixLicenceId
		{
			get
			{
				string sValue = PmDataViewForSetup.GetValue("System.LicenceId", 0);
                return sValue;
            }
		}

        public string ApplicationUniqueId
        {
            get;
            set;
        }

		/// <summary>
		/// For each hardware variant, takes 11 characters from offset 13 of the SHA1 hex of the
		/// text, hashes those again and takes 4 characters from offset 13; the code is the 4
		/// followed by the 11, 15 characters in all.
		/// </summary>
		internal string[] getProductCode()
		{
			string[] saHardwareConfig = GetHardwareConfigVariants();

			var productCodes = new List<string>();

			string sMatrixLicenceId = MatrixLicenceId;

			for (int n = 0; n < saHardwareConfig.Length; n++)
			{
				try
				{
					var sHashoftheHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(saHardwareConfig[n], "SHA1").Substring(13, 11).ToUpper();
					var buf = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(sHashoftheHash, "SHA1").Substring(13, 4).ToUpper();

					// With a licence id, a longer code of application short name, licence id and
					// hash is added before the bare one for the same variant.
					if (sMatrixLicenceId.Length > 0)
					{
						productCodes.Add(this.FormMain.ApplicationShortName + "/" + sMatrixLicenceId + "/" + buf + sHashoftheHash);
					}
					productCodes.Add(buf + sHashoftheHash);

					// Only the first code of the first variant is compared with
					// System.ProductCode, and stored and saved when it differs.
					if (n == 0)
					{
						// Host hardware may have changed
						string sProductCodeUpToDate = pmDataViewForSetup.GetValue("System.ProductCode", 0);
						if (productCodes[n] != sProductCodeUpToDate)
						{
							pmDataViewForSetup.SetValue("System.ProductCode", 0, productCodes[0]);
							pmDataViewForSetup.Save("System");
						}
					}
				}
				catch // maybe not under Windows O/S
				{
				}
			}

			return productCodes.ToArray();
		}

        #endregion MatrixLicenceId

        #region Proxy settings

        /// <summary>
        /// Returns null unless System.UseProxyServer is 1; the proxy URL, optional authentication
        /// scheme and credentials all come from the setup view.
        /// </summary>
        public WebProxy GetWebProxy()
        {
            WebProxy oWebProxy = null;
            PmDataView pmDataViewForSetup = PmDataViewForSetup;
            if (pmDataViewForSetup.GetIntValue("System.UseProxyServer", 0) == 1)
            {
                oWebProxy = new WebProxy(pmDataViewForSetup.GetValue("System.ProxyServerUrl", 0));
                string sAuthScheme = pmDataViewForSetup.GetValue("System.ProxyServerAuthScheme", 0);
                // Credentials are attached only for a non-empty scheme and are bound to the proxy
                // address and that scheme.
                if (sAuthScheme != "")
                {
                    // "Digest" or "Negotiate";
                    CredentialCache oCredentialCache = new CredentialCache();
                    oCredentialCache.Add(oWebProxy.Address, sAuthScheme, new NetworkCredential(pmDataViewForSetup.GetValue("System.ProxyServerUsername", 0), pmDataViewForSetup.GetValue("System.ProxyServerPassword", 0)));
                    oWebProxy.Credentials = oCredentialCache;
                }
            }
            return oWebProxy;
        }

        #endregion Proxy settings

		#region USB

		public String[] GetUsbDrives()
		{
			return GetUsbDrives(true);
		}

		/// <summary>
		/// Walks WMI from each USB disk drive with status OK to its partitions and then its logical
		/// disks, returning the sorted root paths of those logical disks; an error for one drive
		/// skips that drive.
		/// </summary>
		public String[] GetUsbDrives(Boolean bWriteDebugInfos)
		{
			ArrayList saUsbDrives = new ArrayList();
			try
			{
				ManagementClass mc = new ManagementClass("Win32_DiskDrive");
				ManagementObjectCollection moc = mc.GetInstances();
				StreamWriter sw;
				// Debug output goes to GetUsbDrives.txt in LogDir when requested and possible,
				// otherwise into a memory stream that is discarded, so the same WriteLine calls
				// work either way.
				if (bWriteDebugInfos && LogDir != null && LogDir.Exists)
				{
					sw = new StreamWriter(Path.Combine(LogDir.FullName, "GetUsbDrives.txt"));
				}
				else
				{
					sw = new StreamWriter(new MemoryStream());
				}

				foreach (ManagementObject mo in moc)
				{
					try
					{
						String sInterfaceType = (string)mo["InterfaceType"];
						sw.WriteLine("DiskDrive: " + mo.ToString());
						sw.WriteLine("  InterfaceType: " + sInterfaceType);
						if (sInterfaceType == "USB")
						{
							String sStatus = (string)mo["Status"];
							sw.WriteLine("  Status: " + sStatus);
							if (sStatus == "OK")
							{
								ManagementClass mc1 = new ManagementClass("Win32_DiskDriveToDiskPartition");
								ManagementObjectCollection moc1 = mc1.GetInstances();
								foreach (ManagementObject mo1 in moc1)
								{
									sw.WriteLine("  DiskDriveToDiskPartition: " + mo1.ToString());
									sw.WriteLine("    Antecedent: " + (string)mo1["Antecedent"]);
									sw.WriteLine("    Dependent: " + (string)mo1["Dependent"]);
									// Associations are matched by comparing the association's
									// Antecedent path string with the object's own path string.
									if ((string)mo1["Antecedent"] == mo.ToString())
									{
										ManagementObject mo2 = new ManagementObject((string)mo1["Dependent"]);
										sw.WriteLine("    DiskPartition: " + mo2.ToString());

										ManagementClass mc3 = new ManagementClass("Win32_LogicalDiskToPartition");
										ManagementObjectCollection moc3 = mc3.GetInstances();
										foreach (ManagementObject mo3 in moc3)
										{
											sw.WriteLine("      LogicalDiskToPartition: " + mo3.ToString());
											sw.WriteLine("        Antecedent: " + (string)mo3["Antecedent"]);
											sw.WriteLine("        Dependent: " + (string)mo3["Dependent"]);
											if ((string)mo3["Antecedent"] == mo2.ToString())
											{
												ManagementObject mo4 = new ManagementObject((string)mo3["Dependent"]);
												sw.WriteLine("      LogicalDisk: " + mo4.ToString());
												sw.WriteLine("        DeviceID: " + (string)mo4["DeviceID"]);
												String sDeviceID = (string)mo4["DeviceID"];
												System.IO.DirectoryInfo di = new DirectoryInfo(sDeviceID);
												// DeviceID is a drive letter such as E:, and Root
												// turns it into the root directory path.
												saUsbDrives.Add(di.Root.FullName);
											}
										}
									}
								}
							}
						}
					}
					catch
					{
					}
				}

				sw.Close();
			}
			catch
			{
			}
			saUsbDrives.Sort();
			String[] saUsbDrivesSorted = new String[saUsbDrives.Count];
			saUsbDrives.CopyTo(saUsbDrivesSorted);
			return saUsbDrivesSorted;
		}

		#endregion USB

		public event StringEventHandler DiagnosticWarning;
		public void OnDiagnosticWarning(StringEventArgs e)
		{
			WinFormUtils.FireEventSynchronized(DiagnosticWarning, this, e);
		}

        /// <summary>
        /// Dialog counter: increased per error dialog shown and decreased once per second by
        /// timerSecondCycle_Tick.
        /// </summary>
        private int nUpDownCounterMessageBox = 0;
        private int nSecondsSinceStart = 0;

        /// <summary>
        /// Runs every second from EndInit: decays the dialog counter, checks the auto-logoff time
        /// and periodically shows the activation notice.
        /// </summary>
        private void timerSecondCycle_Tick(object sender, EventArgs e)
        {
            nSecondsSinceStart++;
            // After the decrement, a value above 5 means a burst: seven dialogs within one second
            // leave 6 and switch error dialogs off for good.
            if (nUpDownCounterMessageBox > 0)
            {
                nUpDownCounterMessageBox--;
                if (nUpDownCounterMessageBox > 5)
                {
                    // looks like a "storm" of messages are detected:
                    // Set a flag and ignore exception messages silently before displaying a message box.
					bDontDisplayMessageBoxOnException = true;
                }
            }
            //Check time out.
            this.UserManager.UserTriggerAutoLogOffTime();

            #region Warn frequently about the activation status of the production version.
            // Every 7200 ticks, two hours of runtime, a bilingual not-activated notice is shown,
            // except for one application short name and when local message appearance is active.
            if (nSecondsSinceStart % 7200 == 0)
            {
				if (formMain.ApplicationShortName != "FlexVis") // Do not warn frequently in the demonstrator (FlexVis)
                {
                    if (!LocalMessageAppearance.IsLocalMessageAppearance)
                    {

				        MessageBox.Show(formMain, "Diese Software ist auf dieser Maschine nicht aktiviert. Diese Meldung wird immer wieder erscheinen, bis die Software aktiviert wird. Siehe http://pritevel.de im Bereich Kundenlogin für Unterstützung beim Aktivieren.\r\n\r\nDen Produkt-Code, den Sie für die Aktivierung brauchen, finden Sie im Menü Systemeinstellungen.\r\n\r\n\r\n\r\nThis software is not activated on this machine. This message will continue to pop up in fixed intervals until the software is activated. See http://pritevel.de for support and help.\r\n\r\nYou find the product code in the system settings page; use it to get an activation code from the Pritevel website.", "Matrix Application Framework" );
                    }
                }
            }
            #endregion
        }


        public bool IsLocalMessageAppearance
        {
            get
            {
                return LocalMessageAppearance.IsLocalMessageAppearance ;
            }
        }

		bool bVisualStylesEnabled = false;
		/// <summary>
		/// Setting true calls Application.EnableVisualStyles; setting false only clears the flag.
		/// The constructor sets it from configuration before the framework creates any form.
		/// </summary>
		public bool VisualStylesEnabled
		{
			get
			{
				return bVisualStylesEnabled;
			}
			private set
			{
                bVisualStylesEnabled = value;
		        if (bVisualStylesEnabled)
                {
                    Application.EnableVisualStyles();
                }
			}
		}

		private int nTouchDownStatus = 0; // 0: No Touch Down action ongoing, 1..9: ongoing, 10..19: cancel on mouse up, 20..29: cancelled, wait for release, 30: reset, 0: go to idle state
		/// <summary>
		/// Timer ticks counted while the left button stays down over a control with a context menu;
		/// reset whenever the button state changes.
		/// </summary>
		private int nTouchDownCycle = 0;
		private Cursor[] touchDownCursors = null;
        private bool _TouchDownEnable = false;
        private Form activeFormTouchDown = null;
        private Control activeControlTouchDown = null;
		private Point recentMousePosition;
		private MouseButtons recentMouseButtons;
		private Point ptTouchDownUpperLeft;
		private Point ptTouchDownLowerRight;
        /// <summary>
        /// Ticks to wait before the first cursor frame: with the 70 ms timer the first frame shows
        /// on tick 5, about 350 ms, and the context menu fires on tick 12, about 840 ms.
        /// </summary>
        int nTouchDownDelayStart = 4;
        /// <summary>
        /// Largest diagonal, in pixels, of the box the pointer may cover while pressed before the
        /// press counts as a drag.
        /// </summary>
        int nTouchDownMaxDragDistance = 20;

        /// <summary>
        /// Needs timerTouchDown, which EndInit creates, so it can only be switched after EndInit;
        /// the change check prevents adding the Tick handler twice.
        /// </summary>
        public bool TouchDownEnable
        {
            get
            {
                return _TouchDownEnable;
            }

            set
            {
                if (value != _TouchDownEnable)
                {
                    _TouchDownEnable = value;
                    if (value)
                    {
                        timerTouchDown.Tick += new EventHandler(timerTouchDown_Tick);
                        timerTouchDown.Enabled = true;
                    }
                    else
                    {
                        timerTouchDown.Tick -= new EventHandler(timerTouchDown_Tick);
                        timerTouchDown.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a long left-button press over a control with a context menu into a right click: it
        /// animates the cursor, cancels on drag or early release, and after enough ticks posts
        /// right-button messages to that control.
        /// </summary>
        private void timerTouchDown_Tick(object sender, EventArgs e)
		{
			try
			{
				Point ptMousePosition = Control.MousePosition;
                if (ptMousePosition != recentMousePosition)
                {
                    recentMousePosition = ptMousePosition;
                    // Pointer movement and button changes also count as user activity for the
                    // automatic log-off.
                    UserManager.ActivityOccurred();
                }

				MouseButtons mbMouseButtons = Control.MouseButtons;
				int nNow = Environment.TickCount;
                // A button change restarts the tick count and the drag box at the current
                // position.
                if (mbMouseButtons != recentMouseButtons)
                {
                    nTouchDownCycle = 0;
                    recentMouseButtons = mbMouseButtons;
                    ptTouchDownUpperLeft = (Point) Control.MousePosition; 
                    ptTouchDownLowerRight = (Point) Control.MousePosition;
                    UserManager.ActivityOccurred();
                }

				Form formActive;
				if (Form.ActiveForm != null)
				{
					formActive = Form.ActiveForm;
				}
				else
				{
					formActive = this.FormMain;
				}

				// States below 10 watch a press, states 10 to 19 finish it and post the menu for
				// 11, and states 20 to 29 wait for release.
				if (nTouchDownStatus < 10)
				{
					if (mbMouseButtons == MouseButtons.Left)
					{

                        if (Control.MousePosition.X < ptTouchDownUpperLeft.X) ptTouchDownUpperLeft.X = Control.MousePosition.X;
                        if (Control.MousePosition.Y < ptTouchDownUpperLeft.Y) ptTouchDownUpperLeft.Y = Control.MousePosition.Y;
                        if (Control.MousePosition.X > ptTouchDownLowerRight.X) ptTouchDownLowerRight.X = Control.MousePosition.X;
                        if (Control.MousePosition.Y > ptTouchDownLowerRight.Y) ptTouchDownLowerRight.Y = Control.MousePosition.Y;
                        // The drag box grows with the pointer; a box of 12 by 16 pixels has a
                        // diagonal of exactly 20 and is still allowed, while 13 by 16 exceeds 20
                        // and cancels.
                        int nDistanceX = ptTouchDownLowerRight.X - ptTouchDownUpperLeft.X;
                        int nDistanceY = ptTouchDownLowerRight.Y - ptTouchDownUpperLeft.Y;
                        double dDistanceDiagonal = Math.Sqrt(nDistanceX * nDistanceX + nDistanceY * nDistanceY);
                        if (dDistanceDiagonal > nTouchDownMaxDragDistance)
                        {
                            nTouchDownStatus = 10; // mousedrag detected => context menu action is canceled
                        }


                        // Searches from the control under the pointer up through its parents for
                        // the first enabled, visible control with a context menu that is not on
                        // TouchDownDisableList.
                        Control ctrl = WinFormUtils.GetControl(formActive, Control.MousePosition);

                        bool bContextMenuAvailable = false;
                        while (ctrl != null)
                        {
                            if ((ctrl.Enabled) && (ctrl.Visible) && ((ctrl.ContextMenu != null) || (ctrl.ContextMenuStrip != null)) && (!TouchDownDisableList.Contains(ctrl)))
                            {
                                bContextMenuAvailable = true;
                                activeControlTouchDown = ctrl;
                                break;
                            }
                            ctrl = ctrl.Parent;
                        }
                        if (bContextMenuAvailable)
                        {
                            nTouchDownCycle++;
                            if (nTouchDownCycle > nTouchDownDelayStart)
                            {
                                // The frame index runs from 1 to 7 for ticks 5 to 11; at index 8
                                // the press is long enough and state 11 requests the menu.
                                int nImageIndex = nTouchDownCycle - nTouchDownDelayStart;
                                if (nImageIndex < 8)
                                {
                                    if (touchDownCursors == null)
                                    {
                                        // Cursor frames TouchDownCursor1.cur to
                                        // TouchDownCursor8.cur are loaded once, each falling back
                                        // to the hand cursor when loading throws.
                                        touchDownCursors = new Cursor[8];
                                        for (int n = 0; n < 8; n++)
                                        {
                                            try
                                            {
                                                touchDownCursors[n] = GetDesignSpecificCursor("TouchDownCursor" + (n + 1).ToString() + ".cur");
                                            }
                                            catch
                                            {
                                                touchDownCursors[n] = System.Windows.Forms.Cursors.Hand;
                                            }
                                        }
                                    }
                                    if (nTouchDownStatus == 0)
                                    {
                                        // The form is remembered so the cursor can be reset on the
                                        // same form later, even if another form becomes active
                                        // meanwhile.
                                        activeFormTouchDown = formActive;
                                        nTouchDownStatus = 1;
                                    }
                                    if (activeFormTouchDown != null)
                                    {
                                        activeFormTouchDown.Cursor = touchDownCursors[nImageIndex];
                                    }
                                }
                                else
                                {
                                    nTouchDownStatus = 11; // first state where return is pressed automatically
                                }
                            }

                        }
					}
					else
					{
						// Releasing the button before the menu time cancels only once the
						// animation has started; shorter presses stay in state 0.
						if (nTouchDownStatus == 1)
						{
							nTouchDownStatus = 10; // mouse button was up - set status to cancelled
						}
					}
				}
				else if (nTouchDownStatus < 20)
				{
					if (activeFormTouchDown != null)
					{
						activeFormTouchDown.Cursor = Cursors.Default;
					}
					if (nTouchDownStatus == 11) // cancelled by mouse button release - but automatic return is requested => simulate return key
					{
						if (activeFormTouchDown != null)
						{							
							Control ctrl = activeControlTouchDown; // continue with context menu display at this control
							try
							{
								// Packs client coordinates into lParam with x in the low word and
								// y in the high word, e.g. (30, 5) becomes 30 + 5 × 65536 =
								// 327710; the posted right-button down and up make the control
								// open its context menu there.
								Point ptControl = ctrl.PointToClient(Control.MousePosition);
								int nLpAtMousePosition = ptControl.X + (ptControl.Y << 16);
								ApiCalls.PostMessage(ctrl.Handle, 0x0204/*WM_RBUTTONDOWN*/, new IntPtr(0x0002/*MK_RBUTTON*/), new IntPtr(nLpAtMousePosition));
								ApiCalls.PostMessage(ctrl.Handle, 0x0205/*WM_RBUTTONUP*/, new IntPtr(0), new IntPtr(nLpAtMousePosition));
							}
							catch
							{
							}
						}
					}

					// Any state from 10 to 19 ends here after one tick, so the menu is posted at
					// most once per press.
					nTouchDownStatus = 20;
				}
				else if (nTouchDownStatus < 30)
				{
                    // mouse button up?
					if (mbMouseButtons == MouseButtons.None)
					{
						// Only a full release returns to idle, so a finger that stays down does
						// not restart the animation.
						nTouchDownStatus = 0;
					}
				}
			}
			catch
			{
				// Any exception resets the machine to idle.
				nTouchDownStatus = 0;
			}

		}

        /// <summary>
        /// Cancels a press whose animation is running; states outside 1 to 9 are left unchanged.
        /// </summary>
        public void CancelTouchDown()
        {
            if ((nTouchDownStatus >= 1) && (nTouchDownStatus < 10))
            {
                nTouchDownStatus = 10; // mousedrag detected => context menu action is canceled
            }
        }

		// The resource manager is enhanced by the capability to automatically change the used images according to the current design.
		#region Design dependent icon handling

		public event EventHandler DesignChanged
		{
			// Late subscribers are called at once after the Design handler has been registered, so
			// they can apply the current design immediately.
			add
			{
				_DesignChanged += value;
				if (bDesignHandlerAdded)
				{
					value(this, EventArgs.Empty);
				}
			}

			remove
			{
				_DesignChanged -= value;
			}
		}
        private event EventHandler _DesignChanged;
        private void OnDesignChanged(EventArgs e)
        {
            if (_DesignChanged != null)
            {
                _DesignChanged(this, e);
            }
        }

		private bool bDesignHandlerAdded = false;

		/// <summary>
		/// All DLLs and EXEs next to the framework assembly, loaded in the constructor and searched
		/// for embedded images and cursors.
		/// </summary>
		ArrayList alEmbeddedResourceAssemblies = new ArrayList();
		/// <summary>
		/// Names not found anywhere; they are never looked up again for the rest of the process,
		/// because ClearResourceImageCache leaves this list untouched.
		/// </summary>
		ArrayList alMissingResources = new ArrayList();

		/// <summary>
		/// Shared cache for images and cursors, keyed by the combined file name.
		/// </summary>
		Hashtable htResourceImageCache = new Hashtable();

		private string _CurrentDesignBitmapPrefix = "";
		private string CurrentDesignBitmapPrefix
		{
			get
			{
				return _CurrentDesignBitmapPrefix;
			}
		}
		/// <summary>
		/// The postfix stays 40x40 until the Design group supplies Design.BitmapPostfix.
		/// </summary>
		private string _CurrentDesignBitmapPostfix = "40x40";
		private string CurrentDesignBitmapPostfix
		{
			get
			{
				return _CurrentDesignBitmapPostfix;
			}
		}


		/// <summary>
		/// Tries three names in order, prefix with name and postfix plus _N, prefix with name, and
		/// the plain name: for resources\Save.png with prefix Dark and postfix 40x40 that is
		/// Dark_Save_40x40_N.png, Dark_Save.png and Save.png, each first in ResourceDir and then in
		/// embedded resources.
		/// </summary>
		public Image GetDesignSpecificImage(string sImageFilePath)
		{
			Image img = null;
			if (sImageFilePath == null) return img;
			
			string[][] saaPostfixes = new string[][] {
				new string[]{ CurrentDesignBitmapPrefix, sImageFilePath, CurrentDesignBitmapPostfix + "_N"},
				new string[]{ CurrentDesignBitmapPrefix, sImageFilePath, ""},
				new string[]{ "", sImageFilePath, ""}
			};

			foreach (string[] saPostfix in saaPostfixes)
			{
				string sExtension = Path.GetExtension(saPostfix[1]);
				string sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(saPostfix[1]);
				string sDirectoryWithoutFileName = Path.GetDirectoryName(saPostfix[1]);
				string sCombinedFileName = sFileNameWithoutExtension;
				if (saPostfix[0] != "")
				{
                    sCombinedFileName = saPostfix[0] + "_" + sCombinedFileName;
				}
				if (saPostfix[2] != "")
				{
					sCombinedFileName = sCombinedFileName + "_" + saPostfix[2];
				}
				// A leading resources directory is dropped because ResourceDir already points
				// there; other subdirectories are kept in the name.
				if (sDirectoryWithoutFileName.ToLower() == "resources")
				{
					sDirectoryWithoutFileName = "";
				}
                sCombinedFileName = Path.Combine(sDirectoryWithoutFileName, sCombinedFileName + sExtension);
                if (!alMissingResources.Contains(sCombinedFileName))
                {
                    img = (Image)htResourceImageCache[sCombinedFileName];
                    if (img == null)
                    {
                        string sResourceFilePath = Path.Combine(ResourceDir.FullName, sCombinedFileName);
                        if (File.Exists(sResourceFilePath))
                        {
                            // Copying into a new bitmap lets the file-backed image be disposed, so
                            // the file on disk is not held open by the cached image.
                            Image imgFile = Image.FromFile(sResourceFilePath);
                            img = new Bitmap(imgFile.Width, imgFile.Height);
                            Graphics g = Graphics.FromImage(img);
                            g.DrawImageUnscaled(imgFile, 0, 0);
                            g.Dispose();
                            imgFile.Dispose();
                            htResourceImageCache[sCombinedFileName] = img;
                        }
                        else
                        {
                            foreach (Assembly assembly in alEmbeddedResourceAssemblies)
                            {
                                foreach (string sResourceName in assembly.GetManifestResourceNames())
                                {
                                    string sLoweredResourceName = sResourceName.ToLower(CultureInfo.InvariantCulture);
                                    string sLoweredResourceNameRequest = sCombinedFileName.ToLower(CultureInfo.InvariantCulture);
                                    // A resource matches if its lower-cased name equals the
                                    // request or ends with it right after a dot: a name ending in
                                    // .images.save.png matches save.png, but one ending in
                                    // autosave.png does not.
                                    if (sLoweredResourceName.EndsWith(sLoweredResourceNameRequest))
                                    {
                                        if ((sLoweredResourceName.Length == sLoweredResourceNameRequest.Length)
                                            || (sLoweredResourceName[sLoweredResourceName.Length - sLoweredResourceNameRequest.Length - 1] == '.'))
                                        {
                                            Stream stream = assembly.GetManifestResourceStream(sResourceName);
                                            if (stream != null)
                                            {
                                                img = Image.FromStream(stream);
                                                if (img != null)
                                                {
                                                    htResourceImageCache[sCombinedFileName] = img;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stops at the first candidate found; each candidate that was not found is
                    // recorded as missing.
                    if (img != null) break;
                    else alMissingResources.Add(sCombinedFileName);
                }
            }
			return img;
		}

		/// <summary>
		/// Same search as for images but with only two candidates, the design-specific _N name and
		/// the plain name; the resources directory is not stripped here.
		/// </summary>
		public Cursor GetDesignSpecificCursor(string sCursorFilePath)
		{
			Cursor cursor = null;

			string[][] saaPostfixes = new string[][] {
				new string[]{ CurrentDesignBitmapPrefix, sCursorFilePath, CurrentDesignBitmapPostfix + "_N"},
				new string[]{ "", sCursorFilePath, ""}
			};

			foreach (string[] saPostfix in saaPostfixes)
			{
				string sExtension = Path.GetExtension(saPostfix[1]);
				string sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(saPostfix[1]);
				string sDirectoryWithoutFileName = Path.GetDirectoryName(saPostfix[1]);
				string sCombinedFileName = sFileNameWithoutExtension;
				if (saPostfix[0] != "")
				{
					sCombinedFileName = saPostfix[0] + "_" + sCombinedFileName;
				}
				if (saPostfix[2] != "")
				{
					sCombinedFileName = sCombinedFileName + "_" + saPostfix[2];
				}
				sCombinedFileName = Path.Combine(sDirectoryWithoutFileName, Path.ChangeExtension(sCombinedFileName, sExtension));
                if (!alMissingResources.Contains(sCombinedFileName))
                {
                    cursor = (Cursor)htResourceImageCache[sCombinedFileName];
                    if (cursor == null)
                    {
                        string sResourceFilePath = Path.Combine(ResourceDir.FullName, sCombinedFileName);
                        if (File.Exists(sResourceFilePath))
                        {
                            cursor = new Cursor(sResourceFilePath);
                            htResourceImageCache[sCombinedFileName] = cursor;
                        }
                        else
                        {
                            foreach (Assembly assembly in alEmbeddedResourceAssemblies)
                            {
                                foreach (string sResourceName in assembly.GetManifestResourceNames())
                                {
                                    string sLoweredResourceName = sResourceName.ToLower(CultureInfo.InvariantCulture);
                                    string sLoweredResourceNameRequest = sCombinedFileName.ToLower(CultureInfo.InvariantCulture);
                                    if (sLoweredResourceName.EndsWith(sLoweredResourceNameRequest))
                                    {
                                        if ((sLoweredResourceName.Length == sLoweredResourceNameRequest.Length)
                                            || (sLoweredResourceName[sLoweredResourceName.Length - sLoweredResourceNameRequest.Length - 1] == '.'))
                                        {
                                            Stream stream = assembly.GetManifestResourceStream(sResourceName);
                                            if (stream != null)
                                            {
                                                cursor = new Cursor(stream);
                                                if (cursor != null)
                                                {
                                                    htResourceImageCache[sCombinedFileName] = cursor;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (cursor != null)
                    {
                        break;
                    }
                    else
                    {
                        alMissingResources.Add(sCombinedFileName);
                    }
                }
            }
			return cursor;
		}
		
		/// <summary>
		/// Drops loaded images and cursors so the next lookups use the current design prefix and
		/// postfix; the missing-name list stays.
		/// </summary>
		public void ClearResourceImageCache()
		{
			htResourceImageCache.Clear();
		}

		public bool TaskBarButtonsLikeFlexButtons = false;

		/// <summary>
		/// Applies each reported Design item to the colour fields, the FlexButton and FlexColumn
		/// statics and the bitmap prefix and postfix, writing through Services, which is this same
		/// singleton.
		/// </summary>
		private void pmDataGroupDesign_PmData(object sender, PmDataEventArgs e)
		{
			bool bMessageAppearanceChanged = false;
			foreach (PmDataItem desItem in e.PmDataItems)
			{
				if (desItem.PmId.Equals("Design.BitmapPrefix"))
				{
					Services._CurrentDesignBitmapPrefix = desItem.GetValue(0);
				}
				else if (desItem.PmId.Equals("Design.BitmapPostfix"))
				{
					Services._CurrentDesignBitmapPostfix = desItem.GetValue(0);
				}
                else if (desItem.PmId.Equals("Design.FlexButtonStyle"))
                {
                    FlexButton.Style = desItem.GetValueInt(0);
                }
				else if (desItem.PmId.Equals("Design.TaskBarButtonsLikeFlexButtons"))
				{
					this.TaskBarButtonsLikeFlexButtons = desItem.GetValueInt(0) != 0;
				}
				else if (desItem.PmId.Equals("Design.HeaderBackgroundColor"))
				{
					Services._HeaderBackgroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
				else if (desItem.PmId.Equals("Design.HeaderForegroundColor"))
				{
					Services._HeaderForegroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
				else if (desItem.PmId.Equals("Design.MessageAppearance.Default_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.Default_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.Default_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.Default_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.Default_MessageDisplayRelFontSizeChange")
					|| desItem.PmId.Equals("Design.MessageAppearance.L_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.L_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.L_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.L_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.L_MessageDisplayRelFontSizeChange")
					|| desItem.PmId.Equals("Design.MessageAppearance.I_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.I_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.I_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.I_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.I_MessageDisplayRelFontSizeChange")
					|| desItem.PmId.Equals("Design.MessageAppearance.M_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.M_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.M_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.M_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.M_MessageDisplayRelFontSizeChange")
					|| desItem.PmId.Equals("Design.MessageAppearance.E_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.E_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.E_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.E_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.E_MessageDisplayRelFontSizeChange")
					|| desItem.PmId.Equals("Design.MessageAppearance.S_HeaderForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.S_HeaderBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.S_MessageDisplayForegroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.S_MessageDisplayBackgroundColor")
					|| desItem.PmId.Equals("Design.MessageAppearance.S_MessageDisplayRelFontSizeChange"))
				{
					// Message appearance items only set a flag, so the appearances are rebuilt
					// once after the loop rather than once per item.
					bMessageAppearanceChanged = true;
				}
				else if (desItem.PmId.Equals("Design.BodyBackgroundColor"))
				{
					Services._BodyBackgroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
				else if (desItem.PmId.Equals("Design.BodyForegroundColor"))
				{
					Services._BodyForegroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
				else if (desItem.PmId.Equals("Design.FlexButtonDefaultBackgroundColor"))
				{
                    FlexButton.StaticBackColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
				else if (desItem.PmId.Equals("Design.FlexButtonDefaultForegroundColor"))
				{
                    FlexButton.StaticForeColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
                else if (desItem.PmId.Equals("Design.FlexButtonSelectedBackgroundColor"))
                {
                    FlexButton.StaticSelectedBackColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.FlexButtonSelectedForegroundColor"))
                {
                    FlexButton.StaticSelectedForeColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.FlexColumnBackgroundColor"))
                {
                    FlexColumn.StaticBackColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.FlexColumnForegroundColor"))
                {
                    FlexColumn.StaticForeColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.FlexColumnHeaderBackgroundColor"))
                {
                    FlexColumn.StaticHeaderBackColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.FlexColumnHeaderForegroundColor"))
                {
                    FlexColumn.StaticHeaderForeColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
				else if (desItem.PmId.Equals("Design.TaskBarBackgroundColor"))
				{
					Services._TaskBarBackgroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
				}
                else if (desItem.PmId.Equals("Design.TaskBarForegroundColor"))
                {
                    Services._TaskBarForegroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.TaskBarSelectedBackgroundColor"))
                {
                    Services._TaskBarSelectedBackgroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.TaskBarSelectedForegroundColor"))
                {
                    Services._TaskBarSelectedForegroundColor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.DialogBoxMessageBackgroundcolor"))
                {
                    Services._DialogBoxMessageBackgroundcolor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
                else if (desItem.PmId.Equals("Design.DialogBoxMessageForegroundcolor"))
                {
                    Services._DialogBoxMessageForegroundcolor = WinFormUtils.GetColorFromString(desItem.GetValue(0));
                }
            }
			if (bMessageAppearanceChanged)
			{
				if (this.FormMain.MatrixHeader != null)
				{
					CreateAndSetMessageAppearances(this.FormMain.MatrixHeader.MessageDisplayMain);
				}
			}
			// The cache is cleared before DesignChanged so that handlers fetching images get the
			// new design's files.
			ClearResourceImageCache();
            OnDesignChanged(EventArgs.Empty);
            // Finally every control under the main form that implements
            // ISupportStaticDesignProperties is told to reread the static values.
            Control[] acRecursiveControls = WinFormUtils.GetAllControls(this.FormMain);
            foreach (Control ctrl in acRecursiveControls)
            {
                ISupportStaticDesignProperties ssdp = ctrl as ISupportStaticDesignProperties;
                if (ssdp != null)
                {
                    ssdp.NotifyStaticDesignPropertyChanged();
                }
            }
        }

		#endregion Design dependent icon handling
		#region Message appearances

		/// <summary>
		/// Builds one MessageAppearance per level id, Default, L, I, M, W, E and S, from the
		/// Design.MessageAppearance values for that level and registers it on the given display.
		/// </summary>
		public void CreateAndSetMessageAppearances(MessageDisplay aMessageDisplay)
		{
			string[] saLevelIds = new string[] { "Default"
				, "L"
				, "I"
				, "M"
				, "W"
				, "E"
				, "S"
				};
            for (int n = 0; n < saLevelIds.Length; n++)
			{
                string sLevel = saLevelIds[n];
				Color clHeaderForegroundColor = WinFormUtils.GetColorFromString(pmDataViewForSetup.GetValue("Design.MessageAppearance." + sLevel + "_HeaderForegroundColor", 0));
				Color clHeaderBackgroundColor = WinFormUtils.GetColorFromString(pmDataViewForSetup.GetValue("Design.MessageAppearance." + sLevel + "_HeaderBackgroundColor", 0));
				Color clMessageDisplayForegroundColor = WinFormUtils.GetColorFromString(pmDataViewForSetup.GetValue("Design.MessageAppearance." + sLevel + "_MessageDisplayForegroundColor", 0));
				Color clMessageDisplayBackgroundColor = WinFormUtils.GetColorFromString(pmDataViewForSetup.GetValue("Design.MessageAppearance." + sLevel + "_MessageDisplayBackgroundColor", 0));
				int nMessageDisplayRelFontSizeChange = pmDataViewForSetup.GetIntValue("Design.MessageAppearance." + sLevel + "_MessageDisplayRelFontSizeChange", 0);
				MessageAppearance ma = new MessageAppearance(sLevel, nMessageDisplayRelFontSizeChange, clMessageDisplayForegroundColor, clMessageDisplayBackgroundColor, clHeaderForegroundColor, clHeaderBackgroundColor);
				aMessageDisplay.SetMessageAppearance(sLevel, ma);
            }
		}

		#endregion Message appearances
		#region Pm Messages

		public MessageBoxWithTimeoutAppearance MessageBoxWithTimeoutAppearance
		{
            get
            {
                return _MessageBoxWithTimeoutAppearance;
            }
            set
            {
                _MessageBoxWithTimeoutAppearance = value;
            }
		}

		#endregion Pm Messages
		#region Fonts

        /// <summary>
        /// As with DesignChanged, late subscribers get an immediate call once the Fonts handler is
        /// registered.
        /// </summary>
        public event EventHandler FontsChanged
        {
            add
            {
                _FontsChanged += value;
                if (bFontsHandlerAdded)
                {
                    value(this, EventArgs.Empty);
                }
            }
            remove
            {
                _FontsChanged -= value;
            }
        }
        private event EventHandler _FontsChanged;
        private void OnFontsChanged(EventArgs e)
        {
            if (_FontsChanged != null)
            {
                _FontsChanged(this, e);
            }
        }

		public Font NormalTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _NormalTextFont;
			}
		}

        public Font BiggerTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _BiggerTextFont;
			}
		}

        public Font BiggestTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _BiggestTextFont;
			}
		}

		public Font SmallerTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _SmallerTextFont;
			}
		}

		/// <summary>
		/// Derived from SmallerTextFont in the Fonts handler rather than read from its own Fonts
		/// item.
		/// </summary>
		public Font SmallererTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _SmallererTextFont;
			}
		}

		/// <summary>
		/// Also derived from SmallerTextFont, so it changes only when that font is reported.
		/// </summary>
		public Font SmallestTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _SmallestTextFont;
			}
		}

		public Font TaskButtonTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _TaskButtonTextFont;
			}
		}

		public Font TaskButtonHotKeyFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _TaskButtonHotKeyFont;
			}
		}

		public Font MenuTextFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _MenuTextFont;
			}
		}

		public Font MenuHotKeyFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _MenuHotKeyFont;
			}
		}

		public Font ButtonFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _ButtonFont;
			}
		}

		public Font HeaderTitleFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderTitleFont;
			}
		}

		public Font HeaderNormalFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderNormalFont;
			}
		}

		public Font HeaderBiggerFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderBiggerFont;
			}
		}

		public Font HeaderBiggestFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderBiggestFont;
			}
		}

		public Font MessageDisplayFont
		{
			[DebuggerStepThrough()]
			get
			{
				return _MessageDisplayFont;
			}
		}

		#region Internal fonts

		/// <summary>
		/// Applies each reported Fonts item to the cached fonts and layout values and raises
		/// FontsChanged afterwards.
		/// </summary>
		private void pmDataGroupFonts_PmData(object sender, PmDataEventArgs e)
		{
			foreach (PmDataItem item in e.PmDataItems)
			{
				if (item.PmId.Equals("Fonts.NormalTextFont"))
				{
                    Services._NormalTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.BiggerTextFont"))
				{
                    Services._BiggerTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.BiggestTextFont"))
				{
                    Services._BiggestTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
				else if (item.PmId.Equals("Fonts.SmallerTextFont"))
				{
					Services._SmallerTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));

					// The smallest size is 70 percent of the smaller font or 3 points less,
					// whichever is smaller, but at least 5: size 12 gives min(9, 8.4) = 8.4, size
					// 6 gives 5.
					float nNewSizeSmallest = Math.Max(5f , Math.Min(Services.SmallerTextFont.Size - 3f , Services.SmallerTextFont.Size * 0.7f));
					Services._SmallestTextFont = new Font(Services.SmallerTextFont.FontFamily, nNewSizeSmallest);

					// This size is 85 percent or 1.5 points less, whichever is smaller, but at
					// least 7: size 12 gives min(10.5, 10.2) = 10.2, size 6 gives 7.
					float nNewSizeSmallerer = Math.Max(7f , Math.Min(Services.SmallerTextFont.Size - 1.5f , Services.SmallerTextFont.Size * 0.85f));
					Services._SmallererTextFont = new Font(Services.SmallerTextFont.FontFamily, nNewSizeSmallerer);
				}
                else if (item.PmId.Equals("Fonts.TaskButtonTextFont"))
                {
                    Services._TaskButtonTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.TaskButtonHotKeyFont"))
                {
                    Services._TaskButtonHotKeyFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.MenuTextFont"))
                {
                    Services._MenuTextFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.MenuHotKeyFont"))
                {
                    Services._MenuHotKeyFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.ButtonFont"))
                {
                    Services._ButtonFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.HeaderTitleFont"))
                {
                    Services._HeaderTitleFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.HeaderNormalFont"))
                {
                    Services._HeaderNormalFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.HeaderBiggerFont"))
                {
                    Services._HeaderBiggerFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.HeaderBiggestFont"))
                {
                    Services._HeaderBiggestFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.MessageDisplayFont"))
                {
                    Services._MessageDisplayFont = WinFormUtils.GetFontFromString(item.GetValue(0));
                }
                else if (item.PmId.Equals("Fonts.WindowSize"))
                {
                    // Two-valued items give the width as their first value and the height as their
                    // second.
                    Services.WindowSize = new Size(item.GetValueInt(0), item.GetValueInt(1));
                }
                else if (item.PmId.Equals("Fonts.WindowState"))
                {
                    Services.WindowState = item.GetValueInt(0);
                }
                else if (item.PmId.Equals("Fonts.BorderLess"))
                {
                    Services.BorderLess = item.GetValueInt(0);
                }
                else if (item.PmId.Equals("Fonts.HeaderHeight"))
                {
                    Services.HeaderHeight = item.GetValueInt(0);
                }
                else if (item.PmId.Equals("Fonts.TaskBarHeight"))
                {
                    Services.TaskBarHeight = item.GetValueInt(0);
                }
                else if (item.PmId.Equals("Fonts.MenuItemSize"))
                {
                    Services.MenuItemSize = new Size(item.GetValueInt(0), item.GetValueInt(1));
                }
                else if (item.PmId.Equals("Fonts.PmMiniTouchKeyboardSize"))
                {
                    PmMiniTouchKeyboard.PreferredSize = new Size(item.GetValueInt(0), item.GetValueInt(1));
                }
            }

            // Raised once after all items are applied, so subscribers see a consistent set of
            // fonts.
            OnFontsChanged(EventArgs.Empty);
		}

		#endregion Internal fonts
		#region WindowSize, WindowState

		/// <summary>
		/// Layout values are public fields filled by the Fonts handler; they keep their default
		/// zero values until the matching item arrives.
		/// </summary>
		public Size WindowSize;
		public int WindowState;
        public int BorderLess;

		#endregion WindowSize, WindowState
        #region HeaderHeight

        public int HeaderHeight;

        #endregion HeaderHeight
        #region TaskBarHeight

        public int TaskBarHeight;

        #endregion TaskBarHeight
        #region MenuItemSize

        public Size MenuItemSize;

        #endregion MenuItemSize

		#endregion Fonts
        #region Process handling

		public ProgressMonitor ProgressMonitor
		{
			[DebuggerStepThrough()]
			get
			{
				return _ProgressMonitor;
			}
		}

		public StatisticalValues StatisticalValues
		{
			[DebuggerStepThrough()]
			get
			{
				return _StatisticalValues;
			}
		}

        #endregion Process handling
        #region Logging handling

		public LogChannel DebugLog
		{
			[DebuggerStepThrough()]
			get
			{
				return _DebugLog;
			}
		}

		public UctlLogListView TimingLog
		{
			[DebuggerStepThrough()]
			get
			{
				return _TimingLog;
			}
		}

		/// <summary>
		/// Returns true only when the entry was written: the timing log must exist and the
		/// verbosity must be below TimingLogVerbosity.
		/// </summary>
		public bool TimingLogAddEntry(int nVerbosity, string sShortText, string sLongText)
		{
			if (TimingLog != null)
			{
				if (nVerbosity < TimingLogVerbosity)
				{
					TimingLog.AddLogEntry(sShortText, sLongText);
					return true;
				}
			}
			return false;
		}

        #endregion Logging handling

        #region MatrixTaskBar
        /// <summary>
        /// Dereferences formMain directly, so SetFormMain must have been called first.
        /// </summary>
        public MatrixTaskBar MatrixTaskBar
        {
            [DebuggerStepThrough()]
            get
            {
                return formMain.MatrixTaskBar;
            }
        }
        #endregion MatrixTaskBar
        #region NavigationController

        /// <summary>
        /// Null while the main form or its task bar is missing, so callers that show PageMessageBox
        /// dialogs depend on both existing.
        /// </summary>
        public NavigationController NavigationController
        {
            [DebuggerStepThrough()]
            get
            {
                NavigationController naviCtrl = null;
                if ((formMain != null) && (formMain.MatrixTaskBar != null))
                {
                    naviCtrl = formMain.MatrixTaskBar.NavigationController;
                }
                return naviCtrl;
            }
        }

        #endregion NavigationController
        #region Path handling

        /// <summary>
        /// ApplicationDir and AppDataDir point to the same normalized root in this class; the
        /// FileDB and log directories are resolved under AppDataDir.
        /// </summary>
        public DirectoryInfo ApplicationDir
        {
            [DebuggerStepThrough()]
            get
            {
                return applicationDir;
            }
        }

        public DirectoryInfo AppDataDir
        {
            [DebuggerStepThrough()]
            get
            {
                return appDataDir;
            }
        }

        public DirectoryInfo PerformanceMonitorDir
        {
            [DebuggerStepThrough()]
            get
            {
                return performanceMonitorDir;
            }
        }

        public DirectoryInfo ResourceDir
        {
            [DebuggerStepThrough()]
            get
            {
                return resourceDir;
            }
        }

        public DirectoryInfo FileDbDir
        {
            [DebuggerStepThrough()]
            get
            {
                return fileDbDir;
            }
        }

		public DirectoryInfo FileDbSystemDir
		{
			[DebuggerStepThrough()]
			get
			{
				return fileDbSystemDir;
			}
		}

        public DirectoryInfo MsdeDbDir
        {
            [DebuggerStepThrough()]
            get
            {
                return _MsdeDbDir;
            }
        }

        public DirectoryInfo FileDbBackupDir
        {
            [DebuggerStepThrough()]
            get
            {
                return fileDbBackupDir;
            }
        }

        public DirectoryInfo LogDir
        {
            [DebuggerStepThrough()]
            get
            {
                return logDir;
            }
        }

        #endregion Path handling


        #region Messaging

        public MessagingService MessagingService
        {
            [DebuggerStepThrough()]
            get
            {
                return messagingService;
            }
        }

        public MessagingService SystemMessagingService
        {
            [DebuggerStepThrough()]
            get
            {
                return systemMessagingService;
            }
        }

        #endregion Messaging

        #region MessageBoxOutput
        /// <summary>
        /// Selects the dialog style used by the error and message helpers; see sMessageBoxOutput
        /// for the accepted value.
        /// </summary>
        public string MessageBoxOutput
        {
            get
            { 
                return sMessageBoxOutput;
            }
            set
            {
                if (sMessageBoxOutput != value)
                {
                    sMessageBoxOutput = value;
                }
            }

        }

		private WindowsEventLogger _WindowsEventLogger = null;

		public WindowsEventLogger WindowsEventLogger
		{
			[DebuggerStepThrough()]
			get
			{
				return _WindowsEventLogger;
			}

			set
			{
				_WindowsEventLogger = value;
			}

		}
			
        #endregion MessageBoxOutput
        #region Internationalization

        public TranslateService TranslateServiceGeneral
        {
            [DebuggerStepThrough()]
            get
            {
                return translateServiceGeneral;
            }
        }

        public TranslateService TranslateServiceMessaging
        {
            [DebuggerStepThrough()]
            get
            {
                return translateServiceMessaging;
            }
        }

        #endregion Internationalization

        /// <summary>
        /// Must run before EndInit, whose OnInitialized subscribes to the form's Closed event, and
        /// before any member that dereferences FormMain.
        /// </summary>
        public void SetFormMain(FormMainBase formMain)
        {
            this.formMain = formMain;
        }

		public FormMainBase FormMain
		{
			[DebuggerStepThrough()]
			get
			{
				return formMain;
			}
		}

		/// <summary>
		/// While non-null, the splash is preferred as dialog owner by the error and message
		/// helpers.
		/// </summary>
		public Form FormSplash
		{
			[DebuggerStepThrough()]
			get
			{
				return formSplash;
			}
			set
			{
				formSplash = value;
			}
		}

		public bool MatrixInitialized
		{
			[DebuggerStepThrough()]
			get
			{
				return bMatrixInitialized;
			}
			// Only the change from false to true acts: it raises MatrixInitializationCompleted and
			// then prunes expired exception files.
			set
			{
				if (bMatrixInitialized != value)
				{
					bMatrixInitialized = value;
					if (bMatrixInitialized)
					{
						OnMatrixInitializationCompleted(EventArgs.Empty);
						RemoveExpiredExceptionMessageFiles();
					}
				}
			}
		}

		public event EventHandler MatrixInitializationCompleted;
		private void OnMatrixInitializationCompleted(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(MatrixInitializationCompleted, this, e);
		}

        public XmlDocument MatrixConfig
        {
            [DebuggerStepThrough()]
            get
            {
                return matrixConfig;
            }
        }

        /// <summary>
        /// Every configuration lookup in this class goes through here, passing the name and default
        /// to XmlUtils.GetAttribute on MatrixConfig's root element; values come back as strings
        /// that callers compare or parse.
        /// </summary>
        public string GetConfigAttribute(string sName, string sDefaultValue)
        {
            XmlNode xn = MatrixConfig.DocumentElement;
            return XmlUtils.GetAttribute(xn, sName, sDefaultValue);
        }
        
		public event EventHandler<EventArgs> MacAddrSelectionRequested = null;
		/// <summary>
		/// Raises MacAddrSelectionRequested through WinFormUtils.FireEventSynchronized.
		/// </summary>
		public void MacAddrSelection()
		{
			WinFormUtils.FireEventSynchronized(MacAddrSelectionRequested, this, EventArgs.Empty);
		}

		/// <summary>
		/// Carries the licence id under test; handlers set Cancel to reject it.
		/// </summary>
		public class VerifyingLicenceIdEventArgs : CancelEventArgs
		{
			public readonly string LicenceId;
			public VerifyingLicenceIdEventArgs(string sLicenceId)
			{
				LicenceId = sLicenceId;
			}
		}

		/// <summary>
		/// Application should verify licence id, by using product code(s), MF.Services.getProductCode()
		/// during initialization. If strong verification fails, set e.Cancel to true.
		/// If persistent storage is required, use pmDataView.
		/// </summary>
		public event EventHandler<VerifyingLicenceIdEventArgs> VerifyingLicenceId;
		/// <summary>
		/// With subscribers their Cancel decides alone; without any, an id of six or more
		/// characters passes and a shorter one, for example five characters, shows a translated
		/// message and fails.
		/// </summary>
		public bool VerifyLicenceId(String sLicenceId)
		{
			if (VerifyingLicenceId != null)
			{
				VerifyingLicenceIdEventArgs ea = new VerifyingLicenceIdEventArgs(sLicenceId);
				WinFormUtils.FireEventSynchronized(VerifyingLicenceId, this, ea);
				return !ea.Cancel;
			}

			if (sLicenceId.Length < 6)
			{
				ShowMessageBox("Matrix Framework", TranslateServiceGeneral.Translate("Der Lizenz-ID muss mindestens 6-stellig sein."));
				return false;
			}

			return true;
		}

        /// <summary>
        /// Each Set_ method stores a fresh DirectoryInfo for the normalized path, so later property
        /// reads always see paths in one normalized form.
        /// </summary>
        internal void Set_AppDataDir(DirectoryInfo dir)
        {
            appDataDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

        internal void Set_ApplicationDir(DirectoryInfo dir)
        {
            applicationDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

        internal void Set_PerformanceMonitorDir(DirectoryInfo dir)
        {
            performanceMonitorDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

        internal void Set_ResourceDir(DirectoryInfo dir)
        {
            resourceDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

        internal void Set_FileDbDir(DirectoryInfo dir)
        {
            fileDbDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

		internal void Set_FileDbSystemDir(DirectoryInfo dir)
		{
			fileDbSystemDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
		}


        internal void Set_FileDbBackupDir(DirectoryInfo dir)
        {
            fileDbBackupDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }

        internal void Set_LogDir(DirectoryInfo dir)
        {
            logDir = new DirectoryInfo(WinFormUtils.GetNormalizedPath(dir.FullName));
        }


        internal void Set_MessagingService(MessagingService ms)
        {
            messagingService = ms;
        }

        internal void Set_SystemMessagingService(MessagingService ms)
        {
            systemMessagingService = ms;
        }


        internal void Set_TranslateServiceGeneral(TranslateService ts)
        {
            translateServiceGeneral = ts;
        }

        internal void Set_TranslateServiceMessaging(TranslateService ts)
        {
            translateServiceMessaging = ts;
        }
        #region Design

		/// <summary>
		/// Header colours can be set directly as well as by the Design handler; the other colours
		/// change only through the Design group.
		/// </summary>
		public Color HeaderBackgroundColor
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderBackgroundColor;
			}
			set
			{
				if (_HeaderBackgroundColor != value)
				{
					_HeaderBackgroundColor = value;
				}

			}
		}

		public Color HeaderForegroundColor
		{
			[DebuggerStepThrough()]
			get
			{
				return _HeaderForegroundColor;
			}
			set
			{
				if (_HeaderForegroundColor != value)
				{
					_HeaderForegroundColor = value;
				}
			}
		}

		public Color BodyBackgroundColor
		{
			[DebuggerStepThrough()]
			get
			{
				return _BodyBackgroundColor;
			}
		}

		public Color BodyForegroundColor
		{
			[DebuggerStepThrough()]
			get
			{
				return _BodyForegroundColor;
			}
		}

		public Color TaskBarBackgroundColor
		{
			[DebuggerStepThrough()]
			get
			{
				return _TaskBarBackgroundColor;
			}
		}
        public Color TaskBarForegroundColor
        {
            [DebuggerStepThrough()]
            get
            {
                return _TaskBarForegroundColor;
            }
        }

        public Color TaskBarSelectedBackgroundColor
        {
            [DebuggerStepThrough()]
            get
            {
                return _TaskBarSelectedBackgroundColor;
            }
        }
        public Color TaskBarSelectedForegroundColor
        {
            [DebuggerStepThrough()]
            get
            {
                return _TaskBarSelectedForegroundColor;
            }
        }

        public Color DialogBoxMessageBackgroundcolor
        {
            [DebuggerStepThrough()]
            get
            {
                return _DialogBoxMessageBackgroundcolor;
            }
        }
        public Color DialogBoxMessageForegroundcolor
        {
            [DebuggerStepThrough()]
            get
            {
                return _DialogBoxMessageForegroundcolor;
            }
        }
        #endregion Design


		#region PmFactory, PmDataManager, PmDataView etc.

        public PmFactory PmFactory
        {
			[DebuggerStepThrough()]
			get
			{
				return pmFactory;
			}
        }

        public PmDataManager PmDataManager
        {
			[DebuggerStepThrough()]
			get
			{
				return pmDataManager;
			}
        }


        public PmDataView PmDataViewForSetup
        {
			[DebuggerStepThrough()]
			get
			{
                return pmDataViewForSetup;
			}
        }

        public PmDataView PmDataViewForOperation
        {
			[DebuggerStepThrough()]
			get
			{
                return pmDataViewForOperation;
			}
        }


        public PmDbDataView PmDbDataView
        {
			[DebuggerStepThrough()]
			get
			{
				return _PmDbDataView;
			}
        }


		/// <summary>
		/// Created lazily on first access and disposed and cleared in Dispose, so an access after
		/// Dispose creates a new one.
		/// </summary>
		public MultiTypesMgr MultiTypesMgr
		{
			[DebuggerStepThrough()]
			get
			{
				if (_MultiTypesMgr == null)
				{
					_MultiTypesMgr = new MultiTypesMgr();
				}
				return _MultiTypesMgr;
			}
		}

		private bool bFontsHandlerAdded = false;

		#endregion PmFactory, PmDataManager, PmDataView etc.


        #region UserInterface

        #region UseTaskButtonsAsFKeys

        public bool UseTaskButtonsAsFKeys
        {
			[DebuggerStepThrough()]
			get
			{
                return bUseTaskButtonsAsFKeys;
			}
			set
			{
                bUseTaskButtonsAsFKeys = value;
			}
        }

        #endregion UseTaskButtonsAsFKeys

        

		#region Hardware functionality support

		public bool DirectX3DPresent
		{
			[DebuggerStepThrough()]
			get
			{
				return _DirectX3DPresent;
			}
			set
			{
				_DirectX3DPresent = value;
			}
		}

		#endregion Hardware functionality support

        #endregion UserInterface

		#region PviCom

		public PviCom PviCom
		{
			[DebuggerStepThrough()]
			get
			{
				return pviCom;
			}
		}

		public PviPmXfer PviPmXfer
		{
			[DebuggerStepThrough()]
			get
			{
				return pviPmXfer;
			}
		}


		/// <summary>
		/// Stores the given instance without checks; the matching getters return null until these
		/// Init methods are called.
		/// </summary>
		public void InitPviCom(PviCom pviCom)
		{	
			this.pviCom = pviCom;
		}

		public void InitPviPmXfer(PviPmXfer pviPmXfer)
		{
			this.pviPmXfer = pviPmXfer;
		}


		public PviServiceCom PviServiceCom
		{
			[DebuggerStepThrough()]
			get
			{
				return pviServiceCom;
			}
		}

		public PviServicePmXfer PviServicePmXfer
		{
			[DebuggerStepThrough()]
			get
			{
				return pviServicePmXfer;
			}
		}


		public void InitPviServiceCom(PviServiceCom pviServiceCom)
		{	
			this.pviServiceCom = pviServiceCom;
		}

		public void InitPviServicePmXfer(PviServicePmXfer pviServicePmXfer)
		{
			this.pviServicePmXfer = pviServicePmXfer;
		}

		#endregion

		#region Constructor

		private bool initializing = false;
		private bool initialized = false;

		/// <summary>
		/// Marks the start of setup for callers that use the ISupportInitialize pattern.
		/// </summary>
		public void BeginInit()
		{
			initializing = true;
		}

		/// <summary>
		/// Raises Initialized before setting initialized, then starts the one-second timer and
		/// creates the touch timer; touch-down is switched on from configuration only when
		/// System.TouchDownEnable holds -1.
		/// </summary>
		public void EndInit()
		{
			initializing = false;
			OnInitialized(EventArgs.Empty);
			initialized = true;

			// Windows Forms timers tick on the thread that created them, so EndInit must run on
			// the UI thread for the tick handlers to touch controls.
			timerSecondCycle = new System.Windows.Forms.Timer();
			timerSecondCycle.Interval = 1000;
			timerSecondCycle.Tick += new EventHandler(timerSecondCycle_Tick);
			timerSecondCycle.Enabled = true;

			timerTouchDown = new System.Windows.Forms.Timer();
			timerTouchDown.Interval = 70;
			if (Services.PmDataViewForSetup.GetIntValue("System.TouchDownEnable", 0) == -1)
			{
				TouchDownEnable = (GetConfigAttribute("UserInterface/TouchDownEnable", "false") == "true");
			}
		}


		System.Windows.Forms.Timer timerSecondCycle = null;
        System.Windows.Forms.Timer timerTouchDown = null;

        /// <summary>
        /// Held in a field for the object's lifetime so the named mutex stays owned and keeps
        /// blocking a second instance.
        /// </summary>
        Mutex pobjMutex;


        #endregion Constructor

        /// <summary>
        /// Checks for a running instance, collects resource assemblies, sets the directories, loads
        /// MatrixConfig.xml, prepares logging, performance monitoring and the optional database
        /// view, and verifies that the FileDB directory is writable.
        /// </summary>
        private MF(DirectoryInfo diAppRootPath)
        {
            bool bCreatedNew = false;
            timerClosing.Elapsed +=new System.Timers.ElapsedEventHandler(timerClosing_Elapsed);

            Assembly eAssembly = Assembly.GetEntryAssembly();

            if (eAssembly != null)
            {
                // The mutex name is the entry assembly's code base with special characters
                // removed, so copies started from different paths do not block each other.
                string sMutexName = Parsing.RemoveSpecialCharacter(eAssembly.CodeBase, true);
                pobjMutex = new Mutex(true, sMutexName, out bCreatedNew);
                // An existing mutex means another instance of this executable is running, so the
                // process is killed after the message.
                if (bCreatedNew == false)
                {
                    MessageBox.Show("The application \n\r" + eAssembly.CodeBase + "\n\ris already running!\n\r\n\rThe execution will be terminated!\n\r\n\r\n\rIf application is started on a network share,\n\rthis message could be caused by insufficient access rights!!", "Attention",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Process.GetCurrentProcess().Kill();
                }
            }

            // Only an explicit root is pushed to NavNode and PmControlBase.
            if (diAppRootPath != null)
            {
                NavNode.ApplicationRootPath = diAppRootPath.FullName;
                PmControlBase.ApplicationRootPath = diAppRootPath.FullName;
            }
            try
            {
                // Every loadable DLL and EXE beside the framework assembly becomes a source of
                // embedded images and cursors; files that fail to load are skipped.
                Assembly ass = GetType().Assembly;
                Uri uri = new Uri(ass.CodeBase);
                string sDirectoryOfAssembly = Path.GetDirectoryName(uri.LocalPath);
                foreach (string sDllFilePath in Directory.GetFiles(sDirectoryOfAssembly, "*.dll"))
                {
                    try
                    {
                        Assembly assemblyDll = Assembly.LoadFrom(Path.Combine(sDirectoryOfAssembly, sDllFilePath));
                        alEmbeddedResourceAssemblies.Add(assemblyDll);
                    }
                    catch { }
                }
                foreach (string sExeFilePath in Directory.GetFiles(sDirectoryOfAssembly, "*.exe"))
                {
                    try
                    {
                        Assembly assemblyExe = Assembly.LoadFrom(Path.Combine(sDirectoryOfAssembly, sExeFilePath));
                        alEmbeddedResourceAssemblies.Add(assemblyExe);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }


            if (diAppRootPath == null)
            {
                string sAppBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                // The default root gets a trailing directory separator. Code that joins file names to
                // ApplicationDir.FullName by plain concatenation depends on it.
                if (!sAppBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    sAppBase += Path.DirectorySeparatorChar;
                }
                diAppRootPath = new DirectoryInfo(sAppBase);
            }

            this.Set_ApplicationDir(diAppRootPath);
            // The app data directory is the same as the root directory.
            DirectoryInfo diAppData = new DirectoryInfo(WinFormUtils.GetNormalizedPath(diAppRootPath.FullName));
            this.Set_AppDataDir(diAppData);
            this.Set_ResourceDir(new DirectoryInfo(Path.Combine(ApplicationDir.FullName, "resources")));

            try
            {
                string sMatrixConfigPath = Path.Combine(this.ResourceDir.FullName, "MatrixConfig.xml");
                if (File.Exists(sMatrixConfigPath))
                {
                    // Clearing the resolver keeps the loader from resolving external DTDs or
                    // entities while loading the configuration.
                    this.MatrixConfig.XmlResolver = null;
                    this.MatrixConfig.Load(sMatrixConfigPath);
                }
            }
            catch (Exception ex)
            {
                // A broken configuration is reported in a message box and startup continues.
                MessageBox.Show("Error in MatrixConfig.xml: " + ex.Message, "Matrix Error");
            }

            // Visual styles are decided here, before the framework creates any form.
            VisualStylesEnabled = (GetConfigAttribute("UserInterface/ApplicationEnableVisualStyles", "false") == "true");

            // defaults first - in case pm presets are deleted we have a valid location
            string sFileDbBaseDir = GetConfigAttribute("FileDB/BaseDir", "FileDB.xml");
            // FileDB directories are relative to the app data directory; by default data and
            // system files share FileDB.xml and backups go to FileDB.Backups.
            this.Set_FileDbDir(new DirectoryInfo(Path.Combine(diAppData.FullName, sFileDbBaseDir)));

            string sFileDbSystemDir = GetConfigAttribute("FileDB/SystemDir", sFileDbBaseDir);
            this.Set_FileDbSystemDir(new DirectoryInfo(Path.Combine(diAppData.FullName, sFileDbSystemDir)));

            string sFileDbBackupDir = GetConfigAttribute("FileDB/BackupDir", "FileDB.Backups");
            this.Set_FileDbBackupDir(new DirectoryInfo(Path.Combine(diAppData.FullName, sFileDbBackupDir)));

            string sFileLogDir = GetConfigAttribute("FileDB/LogDir", "LogFiles");
            // The log directory defaults to LogFiles and is created if missing; creation errors
            // are ignored here.
            this.Set_LogDir(new DirectoryInfo(Path.Combine(diAppData.FullName, sFileLogDir)));
            try
            {
                if (!LogDir.Exists)
                {
                    LogDir.Create();
                    LogDir.Refresh();
                }
            }
            catch
            {
            }

            // Only the exact value true switches log files to asynchronous writing.
            de.dordato.logging.LogFileStorage.WriteAsync = (GetConfigAttribute("Log/WriteAsync", "false").Equals("true"));

            #region Copy local Shudown.exe to \packages\matrix

            // Copies the system's shutdown program into ApplicationDir only when
            // System/CopyShutdownExeFromSystem32 is true.
            if(GetConfigAttribute("System/CopyShutdownExeFromSystem32", "false").Equals("true"))
                CopyShutdownExeFromSystemDir();

            #endregion Copy local Shudown.exe to \packages\matrix

            // Created here so UserManager is non-null for all code that runs after construction.
            userManager = new UserManager();

            // Diagnostics
            PerformanceMonitors.Enabled = (GetConfigAttribute("Diagnostics/PerformanceMonitor", "true") == "true");
            // Performance monitor data lives beside the FileDB directory in PerformanceMonitor; a
            // missing config file is copied from the templates folder beside resources.
            if (PerformanceMonitors.Enabled)
            {
                try
                {
                    string sPerformanceMonitorDir = Path.Combine(FileDbDir.Parent.FullName, "PerformanceMonitor");
                    DirectoryInfo diPerformanceMonitorDir = new DirectoryInfo(sPerformanceMonitorDir);
                    if (!diPerformanceMonitorDir.Exists)
                    {
                        diPerformanceMonitorDir.Create();
                        diPerformanceMonitorDir.Refresh();
                    }
                    this.Set_PerformanceMonitorDir(diPerformanceMonitorDir);

                    string sPerformanceMonitorConfigPath = Path.Combine(diPerformanceMonitorDir.FullName, "PerformanceMonitorConfig.xml");
                    if (!File.Exists(sPerformanceMonitorConfigPath))
                    {
                        string sTemplateDir = Path.Combine(this.ResourceDir.Parent.FullName,"templates");
                        if (Directory.Exists(sTemplateDir))
                        {
                            string sTemplateFilePath = Path.Combine(sTemplateDir, "PerformanceMonitorConfig.xml");
                            FileInfo fiTemplate = new FileInfo(sTemplateFilePath);
                            if (fiTemplate.Exists)
                            {
                                fiTemplate.CopyTo(sPerformanceMonitorConfigPath);
                                FileInfo fiPerformanceMonitorConfig = new FileInfo(sPerformanceMonitorConfigPath);
                                if (fiPerformanceMonitorConfig.Exists)
                                {
                                    // The copy can keep the template's read-only attribute, which
                                    // is cleared so the monitor config can be edited.
                                    fiPerformanceMonitorConfig.IsReadOnly = false;
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
					this.HandleException(ex);
                }
            }

            
            // HMI LogServive
            string sLogStorage = GetConfigAttribute("Log/DebugLogStorage", "TextFile");
            // The retention value is read as a number of days, 3 by default.
            int nExpirationTimeSeconds = Int32.Parse(GetConfigAttribute("Log/DebugRetentionDays", "3"));
            if(sLogStorage == "TextFile")
            {
                _DebugLog = LogService.CreateTextFileLogChannel("Debug", LogDir, TimeSpan.FromDays(nExpirationTimeSeconds));
                // The first debug entry marks the framework start.
                DebugLog.AddLogEntry(new Function("LogOriginator", "MatrixFramework"), new Function("Event", "LifeCycle"), new Function("Message", "Matrix Framework started"));
            }

            #region Optional MSDE-DB

            string sMsdeInstance = GetConfigAttribute("MsdeDb/MsdeInstance", "");
            // The database view is created only when an MSDE instance is configured; its model,
            // preset, connection and data directory all come from MsdeDb attributes, the data
            // directory defaulting to ..\MsdeDb relative to ApplicationDir.
            if (sMsdeInstance != "")
            {
                _PmDbDataView = new PmDbDataView();
                PmDbDataView.PmDataViewName = "DbView";
                PmDbDataView.MsdeInstance = sMsdeInstance;
                PmDbDataView.PmDataModelFilePath = Path.Combine(ResourceDir.FullName, GetConfigAttribute("MsdeDb/DbViewModel", "DbViewModel.xml"));
                string sPresetFile = GetConfigAttribute("MsdeDb/PresetFile", "");
                if (sPresetFile != "")
                {
                    PmDbDataView.AddPresetXmlFile(Path.Combine(ResourceDir.FullName, sPresetFile));
                }
                PmDbDataView.ConnectionString = GetConfigAttribute("MsdeDb/ConnectionString", "");
                PmDbDataView.ConnectionTimeout = PmConversion.ToInt(GetConfigAttribute("MsdeDb/ConnectionTimeout", "60"));
                PmDbDataView.DatabaseName = GetConfigAttribute("MsdeDb/DatabaseName", "");
                string sDataDir = GetConfigAttribute("MsdeDb/DataDir", @"..\MsdeDb");
                _MsdeDbDir = new DirectoryInfo(Path.Combine(ApplicationDir.FullName, sDataDir));
                PmDbDataView.DbFilePath = MsdeDbDir.FullName;
            }

            #endregion Optional MSDE-DB

            #region Is FileDB directory readable and writable?


            // Write probe: the FileDB directory is created if needed and a one-byte file is
            // created and deleted; any failure shows a bilingual message and exits with code 2.
            try
            {
                // Enable extracting MsdeDb and creating FileDB
                if (!FileDbDir.Exists)
                {
                    FileDbDir.Create();
                }
                string sTestFilePath = Path.Combine(FileDbDir.FullName, "WriteTestDummy.txt");
                if (File.Exists(sTestFilePath))
                {
                    File.Delete(sTestFilePath);
                }

                FileStream fsTest = new FileStream(sTestFilePath, FileMode.Create);
                fsTest.WriteByte(0x3c);
                fsTest.Close();
                File.Delete(sTestFilePath);
            }
            catch
            {
                MessageBox.Show(null, "The file DB directory '" + FileDbDir.FullName + "' is not writable for the current user. Check access rights and make sure the current user is allowed to create, change and delete directories and files.\r\n\r\n" +
                    "Das Verzeichnis für die Parameter-Datenbank '" + FileDbDir.FullName + "' ist nicht schreibbar für den aktuellen Benutzer. " + 
                    "Überprüfen Sie die Zugangsberechtigungen und stellen Sie sicher, dass der aktuelle Benutzer Verzeichnisse und Dateien erzeugen, ändern und löschen kann.", "Matrix Message");
                Environment.Exit(2);
            }

            #endregion Is FileDB directory readable and writable?
        }

        /// <summary>
        /// Shuts down DelayedCallback, raises BeforeDisposingMF ignoring handler exceptions, stops
        /// both timers and disposes MultiTypesMgr; it runs from the main form's Closed handler.
        /// </summary>
        public void Dispose()
        {
            try
            {
                DelayedCallback.ShutDown();
            }
            catch { }

            WinFormUtils.FireEventSynchronizedIgnoreExceptions(BeforeDisposingMF, this, EventArgs.Empty);

            try
            {
                if (timerSecondCycle != null)
                {
                    timerSecondCycle.Enabled = false;
                }
            }
            catch { }
            try
            {
                if (timerTouchDown != null)
                {
                    timerTouchDown.Enabled = false;
                }
            }
            catch { }

            if (_MultiTypesMgr != null)
            {
                _MultiTypesMgr.Dispose();
                _MultiTypesMgr = null;
            }
        }

        /// <summary>
        /// Copies the system's Shutdown.exe into ApplicationDir when none is there, or replaces a
        /// local one of different size after backing it up as ShutdownMatrix.exe; errors go through
        /// HandleException.
        /// </summary>
        private void CopyShutdownExeFromSystemDir()
        {
            try
            {
                string systemDir = "";                
                systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

                FileInfo shutDownSrc = new FileInfo(Path.Combine(systemDir, "Shutdown.exe"));
                FileInfo shutDownDst = new FileInfo(Path.Combine(this.ApplicationDir.FullName, "Shutdown.exe"));
                FileInfo shutDownMatrix = new FileInfo(Path.Combine(this.ApplicationDir.FullName, "ShutdownMatrix.exe"));

                // If the system's shutdown.exe differs in size from the local one,
                // a backup of the local one is created and the system's one is copied
                if(shutDownSrc.Exists)
                {
                    if (shutDownDst.Exists)
                    {
                        if (shutDownSrc.Length != shutDownDst.Length)
                        {
                            // The previous backup is deleted first, so the backup always holds the
                            // local copy that is about to be replaced.
                            shutDownMatrix.Delete();
                            shutDownMatrix.Refresh();
                            if (!shutDownMatrix.Exists)
                            {
                                shutDownDst.CopyTo(shutDownMatrix.FullName);
                            }
                            shutDownSrc.CopyTo(shutDownDst.FullName, true);
                        }
                    }
                    else
                    {
                        shutDownSrc.CopyTo(shutDownDst.FullName, false);
                    }
                }

            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        #region Accessors

        /// <summary>
        /// Remaining blink steps: 9 gives ten callbacks 500 ms apart, odd counts red and even
        /// counts cleared, ending cleared after about five seconds.
        /// </summary>
        private int nAccessDeniedBlinkCnt = 0;

        DelayedCallback delayedCallbackAccessDenied = null;

        /// <summary>
        /// A new denial while blinking restarts the count at 9; the callback object is created on
        /// first use and reused afterwards.
        /// </summary>
        private void pmDataView_AccessDenied(object sender, EventArgs e)
        {
            
            if ((formMain.Header is MatrixHeader))
            {
                MatrixHeader matrixHeader = (MatrixHeader)(formMain.Header);
                if (delayedCallbackAccessDenied == null)
                {
                    delayedCallbackAccessDenied = new DelayedCallback();
                    delayedCallbackAccessDenied.Delay = 500;
                    delayedCallbackAccessDenied.Elapsed += new EventHandler(delayedCallbackAccessDenied_Elapsed);
                }
                nAccessDeniedBlinkCnt = 9;
                delayedCallbackAccessDenied.Trigger();
            }

        }

        private void delayedCallbackAccessDenied_Elapsed(object sender, EventArgs e)
        {
            if ((formMain.Header is MatrixHeader))
            {
                MatrixHeader matrixHeader = (MatrixHeader)(formMain.Header);
                // Odd counts paint the label red and even counts restore the default back colour.
                matrixHeader.labelHeaderUser.BackColor = (nAccessDeniedBlinkCnt % 2 == 1) ? Color.Red : Color.Empty;
                if (nAccessDeniedBlinkCnt > 0)
                {
                    nAccessDeniedBlinkCnt--;
					delayedCallbackAccessDenied.Trigger();
                }
            }
        }

        /// <summary>
        /// Routes framework errors: an exception goes to HandleException, otherwise the message
        /// goes to HandleNonFatalError.
        /// </summary>
        private void ErrorHandling_ErrorRaised(object sender, de.dordato.util.ErrorEventArgs e)
        {
            if (e.Exception != null)
            {
                HandleException(e.Exception);
            }
            else
            {
                HandleNonFatalError(e.Message);
            }
        }

        /// <summary>
        /// Navigation callback: starts the program at System.TouchCalibrationToolPath when the file
        /// exists and does nothing otherwise.
        /// </summary>
        public static void StartTouchCalibrationTool(object sender, NavNodeEventArgs e)
        {
            try
            {
                string sTouchCalibrationToolPath = Services.PmDataViewForSetup.GetValue("System.TouchCalibrationToolPath", 0);
                if (File.Exists(sTouchCalibrationToolPath))
                {
                    Process.Start(sTouchCalibrationToolPath);
                }
            }
            catch (Exception ex)
            {
                Services.HandleException(ex);
            }
        }

        /// <summary>
        /// Reports a missing tool with a translated message, through PageMessageBox when
        /// MatrixMessageBox is selected, with the path filling the {0} placeholder.
        /// </summary>
        public void StartTouchCalibrationTool()
        {
            string sTouchCalibrationToolPath = pmDataViewForSetup.GetValue("System.TouchCalibrationToolPath", 0);
            if (File.Exists(sTouchCalibrationToolPath))
            {
                Process.Start(sTouchCalibrationToolPath);
            }
            else
            {
                if (Services.MessageBoxOutput == "MatrixMessageBox")
                {
                    PageMessageBox messageBox = new PageMessageBox();
                    messageBox.MessageBoxButtons = MessageBoxButtons.OK;
                    messageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                    messageBox.MessageBoxTitle = Services.TranslateServiceGeneral.Translate("Achtung!");
                    messageBox.MessageBoxText = Services.TranslateServiceGeneral.Translate("Datei" + "\r\n\r\n"
                        + "{0}" + "\r\n\r\n"
                        + "nicht gefunden!", new de.dordato.util.NameValueList(new string[][] { new string[]{"{0}", sTouchCalibrationToolPath } }));
                    messageBox.FKeyAssignment = "F10";

                    Services.NavigationController.ShowDialogBegin(messageBox, null);
                }
                else
                {
                    MessageBox.Show(Services.TranslateServiceGeneral.Translate("Datei" + "\r\n\r\n"
                        + "{0}" + "\r\n\r\n"
                        + "nicht gefunden!", new de.dordato.util.NameValueList(new string[][] { new string[]{"{0}", sTouchCalibrationToolPath } }))
                        , Services.TranslateServiceGeneral.Translate("Achtung!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        /// <summary>
        /// Starts the program at System.PostFinishCommandPath if it exists; a failed start is
        /// logged as L0001 with the quoted message and stack trace rather than opening a dialog
        /// during shutdown.
        /// </summary>
        private void StartPostFinishCommand()
        {
            string sPostFinishCommandPath = pmDataViewForSetup.GetValue("System.PostFinishCommandPath", 0);
            if (File.Exists(sPostFinishCommandPath))
            {
                try
                {
                    Process.Start(sPostFinishCommandPath);
                }
                catch (Exception ex)
                {
                    string sExceptionMessage = de.dordato.util.Parsing.getQuotedString(ex.Message + Environment.NewLine + ex.StackTrace);
                    Services.MessagingService.CreateLogMessage("L0001"/*Log message*/, "Text=" + "StartPostFinishCommand" + "(" + sExceptionMessage + ")" + @";");
                }

            }
        }


        #endregion Accessors



        private bool bStartPostFinishCommand = false;

        /// <summary>
        /// Runs once the main form has closed: the post-finish command only when FinishApplication
        /// armed it, then Dispose.
        /// </summary>
        private void formMain_Closed(object sender, EventArgs e)
        {
            if (bStartPostFinishCommand)
            {
                StartPostFinishCommand();
            }
            Dispose();
        }



        public event EventHandler BeforeDisposingMF;

        private delegate void CloseDelegate();

    }
}
