using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Generic;
using BR.AN.PviServices;

using de.dordato.util;
using de.dordato.util.Win32;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.messaging;
using de.dordato.interfaces;
using de.dordato.tl;
using de.dordato.winforms;
using static de.dordato.winforms.StateMgr;

namespace de.dordato.framework.matrix {
	public class FormMainBase : Form {
		#region More Designer Generated Code
		private string _ApplicationVersion = null;
		private bool bState0600FirstTime = true;
		#endregion

		public FormMainBase() {
            InitializeComponent();
        }

		#region Interface for derived classes
		
		public virtual string ApplicationShortName {
			get { throw new NotImplementedException(); }
		}
		public string ApplicationVersion {
			get {
				if (_ApplicationVersion == null) {
					System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
					_ApplicationVersion = assembly.GetName().Version.ToString();
				}

				return _ApplicationVersion;
			}
		}		
		public virtual de.dordato.tl.winforms.WinFormTranslator WinFormTranslator {
			get { throw new NotImplementedException(); }
		}
		public virtual de.dordato.pm.winforms.PmTouchInputMgr PmTouchInputMgr {
			get { throw new NotImplementedException(); }
		}
		public virtual MatrixTaskBar MatrixTaskBar {
			get { throw new NotImplementedException(); }
		}
		public virtual Header Header {
			get { throw new NotImplementedException(); }
		}
		public virtual MatrixHeader MatrixHeader {
			get { throw new NotImplementedException(); }
		}
		public virtual System.Windows.Forms.HelpProvider HelpProvider {
			get { throw new NotImplementedException(); }
		}
		#endregion

		public event EventHandler ApplicationDisposing;
		protected void OnApplicationDisposing(EventArgs e) {
			WinFormUtils.FireEvent(
				ApplicationDisposing,//EventHandler
				this,//object sender
				e//EventArgs e
			);
		}

		protected void DriveCycle1Sec() {
			MF.Services.DriveCycle1Sec();
		}

		protected void FinishApplication(bool bForcedByWndMsgLp) {
			MF.Services.FinishApplication(bForcedByWndMsgLp);
		}

		protected void Set_MessagingService(MessagingService ms) {//children call this
			MF.Services.Set_MessagingService(ms);
		}

		protected void Set_SystemMessagingService(MessagingService ms) {//children call this
			MF.Services.Set_SystemMessagingService(ms);
		}

		protected void RegisterJobsAtStateMgr() {//children call this
            MF.Services.StateMgr.CurrentStateChanged += new System.EventHandler(this.StateMgr_CurrentStateChanged);

			MF.Services.StateMgr.AddJob(new Job(200, new Job.DlgInit(StateMgr_0200_Init), new Job.DlgDeInit(StateMgr_0200_DeInit), ""));//init system messaging
            MF.Services.StateMgr.AddJob(new Job(300, new Job.DlgInit(StateMgr_0300_Init), new Job.DlgDeInit(StateMgr_0300_DeInit), ""));//init pm
            MF.Services.StateMgr.AddJob(new Job(350, new Job.DlgInit(StateMgr_0350_Init), new Job.DlgDeInit(StateMgr_0350_DeInit), ""));
            MF.Services.StateMgr.AddJob(new Job(450, new Job.DlgInit(StateMgr_0450_Init), new Job.DlgDeInit(StateMgr_0450_DeInit), ""));//init matrix task bar
            MF.Services.StateMgr.AddJob(new Job(500, new Job.DlgInit(StateMgr_0500_Init), new Job.DlgDeInit(StateMgr_0500_DeInit), ""));
            MF.Services.StateMgr.AddJob(new Job(550, new Job.DlgInit(StateMgr_0550_Init), new Job.DlgDeInit(StateMgr_0550_DeInit), ""));
            MF.Services.StateMgr.AddJob(new Job(600, new Job.DlgInit(StateMgr_0600_Init), new Job.DlgDeInit(StateMgr_0600_DeInit), ""));
            MF.Services.StateMgr.AddJob(new Job(700, new Job.DlgInit(StateMgr_0700_Init), new Job.DlgDeInit(StateMgr_0700_DeInit), ""));//init pvi
            MF.Services.StateMgr.AddJob(new Job(800, new Job.DlgInit(StateMgr_0800_Init), new Job.DlgDeInit(StateMgr_0800_DeInit), ""));
            MF.Services.StateMgr.AddJob(new Job(900, new Job.DlgInit(StateMgr_0900_Init), new Job.DlgDeInit(StateMgr_0900_DeInit), ""));
		}

		private void StateMgr_CurrentStateChanged(object sender, EventArgs e) {
			if (MF.Services.StateMgr.CurrentState != MF.Services.StateMgr.RequestedState) {
				if (MF.Services.ProgressMonitor.TaskCount < 1) {
					MF.Services.ProgressMonitor.BeginTask("", 10);
				} else { 
					MF.Services.ProgressMonitor.PerformStep();
				}
			} else {
				MF.Services.ProgressMonitor.EndTask();
			}
		}

		private bool StateMgr_0200_DeInit() {//deinit System Messaging
			try {
				if (MF.Services != null) {
					if (MF.Services.WindowsEventLogger != null) {
						MF.Services.WindowsEventLogger.DeInitialize();
					}
					MF.Services.MessagingService.RemoveMessagingService(MF.Services.SystemMessagingService);
					MF.Services.SystemMessagingService.Stop();
					MF.Services.SystemMessagingService.DeInitialize();
                    Set_SystemMessagingService(null);
					MF.Services.MessagingService.Stop();
					MF.Services.MessagingService.DeInitialize();
                    Set_MessagingService(null);
					if ((MF.Services.PviCom != null) && MF.Services.PviCom.IsPresent) {
						try {
							MF.Services.PviCom.DeInit();
						} catch {
						}
						MF.Services.PviCom.Dispose();
					}
				}
			} catch {
			}
			try {
				TranslateService ts = TranslateServiceRegistry.Instance[""];
				TranslateServiceRegistry.Instance.Remove("");
				ts.DeInitialize();
			} catch {
			}
			return(true);
		}
		private bool StateMgr_0200_Init() {//init System Messaging
			for (int i = 0; i < MF.Services.additionalStartMenuFiles.Length; ++i) {
				string filename = (string)MF.Services.additionalStartMenuFiles[i];
				MF.Services.FormMain.MatrixTaskBar.AddMenuXmlFile(filename);
			}
			try {						//add test start menu structure if present
				FileInfo[] fileInfos = MF.Services.ResourceDir.GetFiles("Test*MenuStructure.xml");//test0, test1, test2 ...
				for (int i = 0; i < fileInfos.Length; ++i) {
					MF.Services.FormMain.MatrixTaskBar.AddMenuXmlFile(fileInfos[i].Name);
				}
			} catch {//files are optional, so do not make any error message
				return (false);
			}
			try {
				MF.Services.FormMain.MatrixTaskBar.PreInit(null);
			} catch (Exception ex) {
				throw new ApplicationException("Exception creating Matrix FormMain: " + ex.Message, ex);
			}

			Utils.InvalidateEmbeddedResourceAssemblies();

			try {//disable keys Alt+Tab, Alt+Escape, Alt+F4, Ctrl+Esc
				bool disableAltKey = MF.Services.GetConfigAttribute("UserInterface/DisableAltKey", "false").Equals("true");
				if (disableAltKey) {
					ApiCalls.DisableAltKey();
				}
			} catch {
			}
			MF.Services.MessageBoxOutput = MF.Services.GetConfigAttribute("UserInterface/MessageBoxOutput", "MatrixMessageBox");
			MF.Services.FormMain.MatrixTaskBar.TaskButtonWordWrap = MF.Services.GetConfigAttribute("UserInterface/TaskButtonWordWrap", "false").Equals("true");
			MF.Services.FormMain.MatrixTaskBar.Borderwidth = PmConversion.ToInt(MF.Services.GetConfigAttribute("UserInterface/TaskButtonBorderWidth", "0"));
			MF.Services.FormMain.MatrixTaskBar.Spacing = PmConversion.ToInt(MF.Services.GetConfigAttribute("UserInterface/TaskButtonSpacing", "0"));
			MF.Services.FormMain.MatrixTaskBar.InvertSelectedTaskButton = MF.Services.GetConfigAttribute("UserInterface/InvertSelectedTaskButton", "false").Equals("true");
			try {
				CombinedTranslateService ts = new CombinedTranslateService();
				MF.Services.Set_TranslateServiceGeneral(ts);
				for (int i = 0; i < MF.Services.additionalGeneralTextFiles.Length; ++i) {
					string filename = (string)MF.Services.additionalGeneralTextFiles[i];
					string fullName = System.IO.Path.Combine(MF.Services.ResourceDir.FullName, filename);
					try {
						if (!File.Exists(fullName)) {
							MF.Services.HandleNonFatalError("File '" + fullName + "' not found.");
						} else {
							TlxTranslator translator = new TlxTranslator();
							translator.TlxPackage.ReadXml(fullName);
							translator.NativeLocale = "de";
							translator.CreateNewEntryIfNotFound = true;
							ts.AddTranslator(translator);
						}
					} catch (Exception ex) {
						throw new ApplicationException("Exception loading TLX file '" + fullName + "': " + ex.Message, ex);
					}
				}
				TranslateServiceRegistry.Instance.Add("MatrixGeneral", MF.Services.TranslateServiceGeneral);
				TranslateServiceRegistry.Instance.Add("", MF.Services.TranslateServiceGeneral);
			} catch (Exception ex) {
				throw new ApplicationException("Exception creating Matrix FormMain: " + ex.Message, ex);
			}

			try {
				CombinedTranslateService ts = new CombinedTranslateService();
				MF.Services.Set_TranslateServiceMessaging(ts);
				for (int i = 0; i < MF.Services.additionalMessageTextFiles.Length; ++i) {
					string filename = (string)MF.Services.additionalMessageTextFiles[i];
					string fullName = System.IO.Path.Combine(MF.Services.ResourceDir.FullName, filename);
					try {
						if (!File.Exists(fullName)) {
							MF.Services.HandleNonFatalError("File '" + fullName + "' not found.");
						} else {
							TlxTranslator translator = new TlxTranslator();
							translator.TlxPackage.ReadXml(fullName);
							translator.NativeLocale = "de";
							translator.CreateNewEntryIfNotFound = true;
							ts.AddTranslator(translator);
						}
					} catch (Exception ex) {
						throw new ApplicationException("Exception loading TLX file '" + fullName + "': " + ex.Message, ex);
					}
				}
				TranslateServiceRegistry.Instance.Add("MatrixMessaging", MF.Services.TranslateServiceMessaging);
			} catch (Exception ex) {
				throw new ApplicationException("Exception creating Matrix FormMain: " + ex.Message, ex);
			}

			MF.Services.Set_MessagingService(new MessagingService(MF.Services.FormMain.ApplicationShortName, 200));
			DefaultMessagingService.SingleInstance = MF.Services.MessagingService;
			MF.Services.MessagingService.TranslateService = MF.Services.TranslateServiceMessaging;//-> CpdDataItems fire message with screen name
			MF.Services.MessagingService.Initialize();
			MF.Services.MessagingService.Start();
			MF.Services.Set_SystemMessagingService(new MessagingService("MatrixSystem", 200));
			MF.Services.MessagingService.AddMessagingService(MF.Services.SystemMessagingService);
			MF.Services.SystemMessagingService.Initialize();
			MF.Services.SystemMessagingService.Start();
			if (MF.Services.GetConfigAttribute("Messaging/WindowsEventLogger/Enabled", "false") == "true") {
				MF.Services.WindowsEventLogger = new WindowsEventLogger();
				MF.Services.WindowsEventLogger.Initialize(MF.Services.MessagingService);
				MF.Services.WindowsEventLogger.Enabled = true;
			}

			return (true);
		}

		private bool StateMgr_0300_DeInit() {
			return (true);
		}

		private bool StateMgr_0300_Init() {//init Pm
            try {
                MF.Services.BeginInit();

				PmDataView opView = MF.Services.PmDataViewForOperation;
				opView.PmDataViewName = "OperationView";
				opView.ExcludedCategories.AddRange(MF.Services.saExcludedCategories);
				PmDataView setupView = MF.Services.PmDataViewForSetup;
				setupView.PmDataViewName = "SetupView";
				setupView.ExcludedCategories.AddRange(MF.Services.saExcludedCategories);
                PmConversion.StaticPmDataView = setupView;//ToDouble uses PmConversion.StaticPmDataView

                try {

					PmDataView[] pmDataViews;
					if (MF.Services.PmDbDataView != null) {
						pmDataViews = new PmDataView[] {setupView, opView, MF.Services.PmDbDataView};
					} else {
						pmDataViews = new PmDataView[] {setupView, opView};
					}

                    foreach (PmDataView pmDataView in pmDataViews) {
						de.dordato.pm.core.Unit.SetStdUnitsAtPmDataView(pmDataView);
					}

					PmDataManager pmDataManager = MF.Services.PmDataManager;
					pmDataManager.InitForFileDb(MF.Services.FileDbDir.FullName, MF.Services.FileDbSystemDir.FullName);
					for (int i = 0; i < MF.Services.additionalPmDataModels.Length; ++i) {
						string filename = (string)MF.Services.additionalPmDataModels[i];
						FileInfo fi = new FileInfo(System.IO.Path.Combine(MF.Services.ResourceDir.FullName, filename));
						pmDataManager.AddModelXmlFile(fi.FullName);
					}
					FileInfo[] fileInfos = MF.Services.ResourceDir.GetFiles("Test*PmDataModel.xml");//test0, test1, test2 ...
					foreach (FileInfo fi in fileInfos) {
						pmDataManager.AddModelXmlFile(fi.FullName);
					}

					pmDataManager.LoadDataModel();

					for (int i = 0; i < MF.Services.additionalPresetFiles.Length; ++i) {
						string filename = (string)MF.Services.additionalPresetFiles[i];
						FileInfo fi = new FileInfo(System.IO.Path.Combine(MF.Services.ResourceDir.FullName, filename));
						pmDataManager.AddPresetXmlFile(fi.FullName);
					}
					fileInfos = MF.Services.ResourceDir.GetFiles("Test*Presets.xml");//test0, test1, test2 ...
					foreach (FileInfo fi in fileInfos) {
						pmDataManager.AddPresetXmlFile(fi.FullName);
					}
					StopWatches.Instance.LogLapTimeSpan("FormMain", "Load Data Model");

					StopWatches.Instance.Reset("FM.LdPars");
					PmFactory pmFactory = MF.Services.PmFactory;
					pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);
					string opViewport = MF.Services.GetConfigAttribute("PM/OperationViewport", "OperationViewport");
					pmFactory.CreatePmDataViewport("OperationViewport", "MatrixPmDataManager", "");
					opView.InitDistributed(pmFactory, opViewport, "MatrixPmDataManager");
					StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "OpView Init");
					try {

						opView.LoadAll();

						StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "OpView.LoadAll");
						try {							// Backup file database:
							DirectoryInfo backupDir = MF.Services.FileDbBackupDir;
							int backupDepth = PmConversion.ToInt(MF.Services.GetConfigAttribute("FileDB/BackupDepth", "10"));
							if ((backupDir != null) && (backupDepth > 0)) {
								if (!backupDir.Exists) {
									backupDir.Create();
								}
								string bakFile = DateTime.Now.ToString("yyyyMMddTHHmmss")
									+ "_FileDb.zip";
								string bakPath = System.IO.Path.Combine(backupDir.FullName, bakFile);
								// (If the file db and system dir are the same, only the file db dir is backed up, otherwise both FileDB/ApplicationSystemDir and FileDB/ApplicationDir are backed up.)
								if (MF.Services.FileDbDir.FullName != MF.Services.FileDbSystemDir.FullName) {
									ZipUtils.WriteDir2ZipFile(new string[] {
										MF.Services.FileDbDir.FullName,
										MF.Services.FileDbSystemDir.FullName
									}, bakPath);
								} else {
									ZipUtils.WriteDir2ZipFile(new string[] {
										MF.Services.FileDbDir.FullName
									}, bakPath);
								}
								FileInfo[] bakFileInfos = backupDir.GetFiles("*_FileDb.zip");
								string[] saFileNames = new string[bakFileInfos.Length];
								for (int i = 0; i < saFileNames.Length; ++i) {
									saFileNames[i] = bakFileInfos[i].Name;
								}
								Array.Sort(saFileNames, bakFileInfos);
								for (int i = 0; i < bakFileInfos.Length - backupDepth; ++i) {//delete files that exceed backup depth
									bakFileInfos[i].Delete();
								}
							}
							StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "FileDbBackup");
						} catch (Exception ex) {
							MF.Services.HandleException(ex);
						}
					} catch (Exception exLoadAll) {
						MF.Services.MessagingService.CreateLogMessage("S1001", "Text=\"" + exLoadAll.Message + ". " + exLoadAll.StackTrace + "\";");
						DirectoryInfo backupDir = MF.Services.FileDbBackupDir;
						if ((backupDir != null) && (backupDir.Exists)) {
							FileInfo[] bakFileInfos = backupDir.GetFiles("*_FileDb.zip");
							string[] saFileNames = new string[bakFileInfos.Length];
							for (int i = 0; i < saFileNames.Length; ++i) {
								saFileNames[i] = bakFileInfos[i].Name;
							}
							Array.Sort(saFileNames, bakFileInfos);
							if (bakFileInfos.Length != 0) {
								DialogResult dr = System.Windows.Forms.MessageBox.Show(
									 (IWin32Window)null//IWin32Window owner
									, "Parameter database is corrupt. This is a serious error. Please inform your system administrator!\r\n\r\n\r\nError details: "
										+ exLoadAll.Message + "\r\n\r\nRestore last good backup?"
									, MF.Services.FormMain.ApplicationShortName//caption
									, MessageBoxButtons.OKCancel//MessageBoxButtons buttons
								);
								if (dr == DialogResult.OK) {
									string bakPath = bakFileInfos[bakFileInfos.Length - 1].FullName;//latest backup
									ZipUtils.WriteZipFile2Dir(bakPath, MF.Services.FileDbDir.Parent.FullName);
									opView.LoadAll();
								}
							}
						}
					}

					opView.TranslateServiceName = "MatrixGeneral";//do not hook up before LoadAll so that some exceptions like NoTranslationFound are not fired on startup

					string svp = MF.Services.GetConfigAttribute("PM/SetupViewport", "SetupViewport");
					pmFactory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");
					setupView.InitDistributed(pmFactory, svp, "MatrixPmDataManager");
					if (svp != opViewport) {
						StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "SetupView Init");
						setupView.LoadAll();
						StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "SetupView.LoadAll");
					}

					setupView.TranslateServiceName = "MatrixGeneral";//do not hook up before LoadAll so that some exceptions like NoTranslationFound are not fired on startup

					MF.Services.InitPm();
					StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "InitPm");

					PmDbDataView pmDbDataView = MF.Services.PmDbDataView;
					if (pmDbDataView != null) {//database
						StopWatches.Instance.Reset("PmDbDataView Init");
						pmDbDataView.TranslateServiceName = "MatrixGeneral";//do not hook up before LoadAll so that some exceptions like NoTranslationFound are not fired on startup

						try {
							if (!pmDbDataView.StartService()) {
								throw new ApplicationException("Could not start '" + pmDbDataView.MsdeServiceName + "' service for DbView");
							}
						} catch (Exception ex) {
							MF.Services.HandleException(ex);
						}
						StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "StartService");

						bool connected;
						pmDbDataView.InitForOdbc(out connected);
						StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "InitForOdbc");
						if (connected) {
							try {
								pmDbDataView.LoadAll();
								StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "LoadAll");
							} catch (Exception) {
								connected = false;
							}
						}
						string backupDir = (MF.Services.FileDbBackupDir != null) ? MF.Services.FileDbBackupDir.FullName : null;
						if (connected) {//still connected
							try {
								if (backupDir != null) {
									pmDbDataView.BackupDatabase(backupDir);
								}
								StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "BackupDatabase");
							} catch (Exception ex) {
								DialogResult dr = System.Windows.Forms.MessageBox.Show(
									 (IWin32Window)null//IWin32Window owner
									, "Parameter database could not be saved to backup location.\r\n\r\n" +
									  "If this error occurs repeatedly, please inform your system administrator!\r\n\r\n\r\n" +
									  "Details: " + ex.Message
									, MF.Services.FormMain.ApplicationShortName//caption
									, MessageBoxButtons.OK//MessageBoxButtons buttons
								);
							}
						} else {
							if ((backupDir != null) && pmDbDataView.GetBackupsExist(backupDir)) {
								DialogResult dr = System.Windows.Forms.MessageBox.Show(
									 (IWin32Window)null//IWin32Window owner
									, "Parameter database is corrupt. This is a serious error. Please inform your system administrator!\r\n\r\nRestore last good backup?"
									, MF.Services.FormMain.ApplicationShortName//caption
									, MessageBoxButtons.OKCancel//MessageBoxButtons buttons
								);
								if (dr == DialogResult.OK) {
									pmDbDataView.RestoreDatabase(backupDir);
									pmDbDataView.LoadAll();
								} else {
									System.Environment.Exit(2);//do not allow Matrix start
								}
							} else {
								DialogResult dr = System.Windows.Forms.MessageBox.Show(
									 (IWin32Window)null//IWin32Window owner
									, "Parameter database is corrupt. This is a serious error. Please inform your system administrator!\r\n\r\nBackups are not all available. Create empty database?"
									, MF.Services.FormMain.ApplicationShortName//caption
									, MessageBoxButtons.OKCancel//MessageBoxButtons buttons
								);
								if (dr == DialogResult.OK) {
									pmDbDataView.CreateDatabases(out connected);
									if (connected) {
										pmDbDataView.LoadAll();
									} else {
										throw new ApplicationException("Could not create databases.");//do not allow Matrix start
									}
								} else {
									System.Environment.Exit(2);//do not allow Matrix start
								}
							}
						}
						StopWatches.Instance.LogTotalTime("PmDbDataView Init");
					}
					StopWatches.Instance.LogTotalTime("FM.LdPars");
				} catch (Exception ex) {
					throw new ApplicationException("Exception creating Matrix FormMain: " + ex.Message, ex);
				}
				try {
					string patchFileFullName = System.IO.Path.Combine(MF.Services.PmDataManager.GetBaseDir("System").FullName, "Patch.dat");
					if (File.Exists(patchFileFullName)) {
						Stream fs = new FileStream(patchFileFullName, FileMode.Open, FileAccess.Read);
						Dictionary<string, PmDataManager.TypeAndPmDataItems> zonePmDataItemsPerType = new Dictionary<string, PmDataManager.TypeAndPmDataItems>();
						PmDataItem[] unrecognizedPmDataItems;
						UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgss;
						if (MF.Services.PmDataManager.TryReadMatrixTextStream(fs, zonePmDataItemsPerType, out unrecognizedPmDataItems, out unknownPmDataLoadedEventArgss)) {
							foreach (string type in zonePmDataItemsPerType.Keys) {
								MF.Services.PmDataViewForSetup.PmDataViewport.PmData_FromPmDataView(null, new PmDataEventArgs(zonePmDataItemsPerType[type].PmDataItems));
							}
						}
					}
				} catch {
					//no patches available
				}
                MF.Services.EndInit();
                MF.Services.MatrixInitialized = true;
            } catch (Exception ex) {
                MF.Services.HandleException(ex);
                MF.Services.FinishApplication();
            }

            return (true);
		}

		private bool StateMgr_0350_DeInit() {
			return (true);
		}

		private bool StateMgr_0350_Init() {//apply Patch-Dat
			try {
				try {
					string patchFileFullName = System.IO.Path.Combine(MF.Services.PmDataManager.GetBaseDir("System").FullName, "Patch.dat");
					if (File.Exists(patchFileFullName)) {
						Stream fs = new FileStream(patchFileFullName, FileMode.Open, FileAccess.Read);
						Dictionary<string, PmDataManager.TypeAndPmDataItems> pmDataItemsPerType = new Dictionary<string, PmDataManager.TypeAndPmDataItems>();
						PmDataItem[] unrecognizedPmDataItems;
						UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgss;
						if (MF.Services.PmDataManager.TryReadMatrixTextStream(fs, pmDataItemsPerType, out unrecognizedPmDataItems, out unknownPmDataLoadedEventArgss)) {
							foreach (string type in pmDataItemsPerType.Keys) {
								if (pmDataItemsPerType[type].Type.Length == 0) {//Type ""//Pm
									MF.Services.PmDataViewForSetup.PmDataViewport.PmData_FromPmDataView(null, new PmDataEventArgs(pmDataItemsPerType[type].PmDataItems));
								}
							}
						}
					}
				} catch {
					//no patches available
				}
			} catch (Exception ex) {
				MF.Services.HandleException(ex);
				MF.Services.FinishApplication();
			}
			return (true);
		}

		
		private bool StateMgr_0450_DeInit() {//init MatrixTaskBar
			return (true);
		}

		private bool StateMgr_0450_Init() {//init MatrixTaskBar
			string autoUserLogOnName = MF.Services.PmDataViewForSetup.GetValue("System.AutoUserLogOnName", 0);
			if (autoUserLogOnName != "") {
				try {
					MF.Services.UserManager.UserLogOn(autoUserLogOnName, "");
				} catch (Exception ex) {
					MF.Services.HandleException(ex);
				}
			}
			try {
				MF.Services.FormMain.MatrixTaskBar.Init(null, true);
			} catch (Exception ex) {
				MF.Services.HandleException(ex);
				MF.Services.FinishApplication();
			}
			return (true);
		}

		private bool StateMgr_0500_DeInit() {
			return (true);
		}
		private bool StateMgr_0500_Init() {
			return (true);
		}

		private bool StateMgr_0550_DeInit() {
			return (true);
		}

		private bool StateMgr_0550_Init() {//apply HarcodedPostProcess-Dat, Patch-Dat is already done
			try {
				try {
					string patchFileFullName = System.IO.Path.Combine(MF.Services.PmDataManager.GetBaseDir("System").FullName, "Patch.dat");
					if (File.Exists(patchFileFullName)) {
						Stream fs = new FileStream(patchFileFullName, FileMode.Open, FileAccess.Read);
						Dictionary<string, PmDataManager.TypeAndPmDataItems> pmDataItemsPerType = new Dictionary<string, PmDataManager.TypeAndPmDataItems>();
						PmDataItem[] unrecognizedPmDataItems;
						UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgss;
						if (MF.Services.PmDataManager.TryReadMatrixTextStream(fs, pmDataItemsPerType, out unrecognizedPmDataItems, out unknownPmDataLoadedEventArgss)) {
							foreach (string type in pmDataItemsPerType.Keys) {
								if (pmDataItemsPerType[type].Type.Length > 0) {//Type <> ""//HardcodedPostProcess
									MF.Services.PmDataViewForSetup.PmDataViewport.PmData_FromPmDataView(null, new PmDataEventArgs(pmDataItemsPerType[type].PmDataItems));
								}
							}
						}
					}
				} catch {
					//no patches available
				}
			} catch (Exception ex) {
				MF.Services.HandleException(ex);
				MF.Services.FinishApplication();
			}
			
			return (true);
		}

		private bool StateMgr_0600_DeInit() {
			return (true);
		}

		private bool StateMgr_0600_Init() {
			if (MF.Services.NavigationController.IsNavigationSuspended) {
				return (false);
			} else {
				try {
					MF.Services.FormMain.MatrixTaskBar.Init(null, false);
				} catch (Exception ex) {
					MF.Services.HandleException(ex);
					MF.Services.FinishApplication();
				}
				try {//rebuild language menu from the available locales
					NavNode tmpNavNode = MF.Services.FormMain.MatrixTaskBar.NavigationController.GetNavNodeByNavId("Language");
					if (tmpNavNode != null) {
						bool hideLanguageHotkeys = MF.Services.GetConfigAttribute("UserInterface/HideLanguageHotkeys", "false") == "true";
						tmpNavNode.RemoveAllNodes();
						string[] avaLocales = MF.Services.TranslateServiceGeneral.AvailableLocales;
						string[] avaNativeNames = MF.Services.TranslateServiceGeneral.AvailableNativeNames;
						int numLang = 1;
						for (int i = 0; i < avaLocales.Length; i++) {//langues from translationService.availableLocales (no synonyms)
							string langName = avaNativeNames[i] + " (" + avaLocales[i] + ")";
							NavNode navNode = new NavNode("MenuItem", (NameValueList)tmpNavNode.Properties.Clone());
							navNode.PutProperty("Text", langName);
							navNode.PutProperty("NonTranslatable", "true");
							navNode.PutProperty("HotKey", hideLanguageHotkeys ? "" : numLang.ToString());
							navNode.PutProperty("NavId", avaLocales[i]);
							navNode.PutProperty("Image", "Locale_" + avaLocales[i] + ".jpg");
							navNode.Init();
							tmpNavNode.AddNode(navNode);
							numLang++;
						}
					}
				} catch (Exception ex) {
					MF.Services.HandleException(ex);
				}

				MF.Services.TranslateServiceGeneral.FireTranslateLanguageChanged();//-> PmDataitCools update

				if (bState0600FirstTime) {
					if (MF.Services.NavigationController.IsNavigationSuspended) {
						return (false);
					} else {
						bState0600FirstTime = false;
						MF.Services.FormMain.MatrixTaskBar.NavigateToAutoStart();
					}
				}
				return (true);
			}
		}

		private bool StateMgr_0700_DeInit() {
			return (true);
		}

		private bool StateMgr_0700_Init() {//init System PviCom
			PmDataView pmDataViewForOperation = MF.Services.PmDataViewForOperation;
			PmDataView pmDataViewForSetup = MF.Services.PmDataViewForSetup;

			if (MF.Services.GetConfigAttribute("BuRPvi/PviCom", "false").Equals("true")) {
				if (MF.Services.PviCom == null) {
					PviCom pviCom = new PviCom();
					pviCom.BeginInit();
					pviCom.Interface = "";
					pviCom.PviCacheDir = "C:\\Temp\\BuRCache";
					pviCom.ResponseTimeout = int.Parse(MF.Services.GetConfigAttribute("BuRPvi/ResponseTimeout", "1000"));

					pviCom.PviWatchDog = false;
					pviCom.PviWatchDogCycle = 1000;
					pviCom.PviWatchDogTimeOutStartUp = 20000;
					pviCom.PviWatchDogTimeOutApplicationRunning = 5000;

					pviCom.PviError += new StringEventHandler(pviCom_PviError);
					pviCom.EndInit();

					PviPmXfer pviPmXfer;
					try {
						string pviLine = pmDataViewForSetup.GetValue("System.PviLine", 0);
						if (pviLine == "MININET") {
							pviCom.PviLineType = PviCom.PviLine.MININET;
						} else {
							pviCom.PviLineType = PviCom.PviLine.INA2000;
						}

						string pviInterface = pmDataViewForSetup.GetValue("System.PviInterface", 0);
						pviCom.Interface = pviInterface;

						pviCom.SourceStationNumber = pmDataViewForSetup.GetValue("System.PviSourceStationNumber", 0);

						pviCom.TargetStationNumber = pmDataViewForSetup.GetValue("System.PviTargetStationNumber", 0);

						bool automaticIpAdress = pmDataViewForSetup.GetValue("System.PviGetAutomaticIpAdress", 0).Equals("1");
						pviCom.AutomaticIpAdress = automaticIpAdress;

						string ipAdress = "";
						int[] iAdress = new int[4];
						if (!automaticIpAdress) {
							for (int a = 0; a < iAdress.Length; a++) {
								iAdress[a] = Convert.ToInt32(pmDataViewForSetup.GetValue("System.PviPlcIpAdress", a));
								ipAdress += iAdress[a].ToString();
								if (a < (iAdress.Length - 1)) {
									ipAdress += ".";
								}
							}
							pviCom.PviPlcIpAdress = ipAdress;
						}

						pviCom.PviPlcTcpUdpPort = pmDataViewForSetup.GetValue("System.PviPlcTcpUdpPort", 0);

						string cacheDir = pmDataViewForSetup.GetValue("System.PviCacheDir", 0);
						string mainAppDir = MF.Services.ApplicationDir.FullName;
						pviCom.PviCacheDir = System.IO.Path.Combine(mainAppDir, cacheDir);
						if (!Directory.Exists(pviCom.PviCacheDir)) {
							Directory.CreateDirectory(pviCom.PviCacheDir);
						}

						string pviWatchDog = pmDataViewForSetup.GetValue("BuRPvi.PviWatchDog", 0);
						if (!pviInterface.Equals("") && pviWatchDog.Equals("1")) {
							pviCom.PviWatchDog = true;
							pviCom.PviWatchDogCycle = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogCycle", 0));
							pviCom.PviWatchDogTimeOutStartUp = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogTimeOutStartUp", 0));
							pviCom.PviWatchDogTimeOutApplicationRunning = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogTimeOutApplicationRunning", 0));
						} else {
							pviCom.PviWatchDog = false;
						}
					} catch (Exception ex) {
						MF.Services.HandleException(ex);
					}
					pviCom.Init();

					pviPmXfer = new PviPmXfer();
					pviPmXfer.PviCom = pviCom;
					try {//start initial transaction of pvi
						if (pviCom.Interface != "none") {
							pviPmXfer.TransactionStart("FirstSystemStartPviTransaction");
						}
					} catch (Exception ex) {
						ErrorHandling.Raise(ex);
					}
					pviPmXfer.initialize(pmDataViewForOperation);

					MF.Services.InitPviCom(pviCom);
					MF.Services.InitPviPmXfer(pviPmXfer);
				}
			} else if (MF.Services.GetConfigAttribute("BuRPvi/PviServiceCom", "false").Equals("true")) {
				CreatePviServiceCom(MF.Services.GetConfigAttribute("BuRPvi/PviServicePmXfer", "false").Equals("true"), pmDataViewForSetup, pmDataViewForOperation);
			}
			return (true);
		}

		private bool StateMgr_0800_DeInit() {
			return (true);
		}

		private bool StateMgr_0800_Init() {
			return (true);
		}

		private bool StateMgr_0900_DeInit() {
			return (true);
		}

		private bool StateMgr_0900_Init() {
			return (true);
		}

		private void CreatePviServiceCom(bool bPviServicePmXfer, PmDataView pmDataViewForSetup, PmDataView pmDataViewForOperation) {
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviServicePmXfer.Begin");
			if (MF.Services.PviServiceCom == null) {
				PviServiceCom pviServiceCom = new PviServiceCom();
				pviServiceCom.BeginInit();
				pviServiceCom.EndInit();
					if (bPviServicePmXfer) {
						PviServicePmXfer pviServicePmXfer = new PviServicePmXfer();
						pviServicePmXfer.PviServiceCom = pviServiceCom;

						PviCpuObjectParam pviCpuObjectParam = null;
						try {
							string pviInterface = pmDataViewForSetup.GetValue("System.PviInterface", 0);
							DeviceType? pviComType = null;
							int pviBaudRate = 57600;//default for active connection to plc
							byte comPort = (byte)1;		//z.B. 1
							if (pviInterface == "none") {
								//no connection to plc
							} else if (pviInterface == "COM1") {
								pviComType = DeviceType.SerialPort;
								comPort = (byte)1;
							} else if (pviInterface == "COM2") {
								pviComType = DeviceType.SerialPort;
								comPort = (byte)2;
							} else if (pviInterface == "COM3") {
								pviComType = DeviceType.SerialPort;
								comPort = (byte)3;
							} else if (pviInterface == "COM4") {
								pviComType = DeviceType.SerialPort;
								comPort = (byte)4;
							} else if (pviInterface == "CAN") {
								pviComType = DeviceType.Can;
								throw new NotImplementedException("Can interface is not jet implemented!");
							} else if (pviInterface == "TCPIP") {
								pviComType = DeviceType.TcpIp;
							}
							if (pviComType == DeviceType.TcpIp) {
								string sourceStationNumber = pmDataViewForSetup.GetValue("System.PviSourceStationNumber", 0);
								byte udpLocalPort = 0;
								byte.TryParse(sourceStationNumber, out udpLocalPort);
								string targetStationNumber = pmDataViewForSetup.GetValue("System.PviTargetStationNumber", 0);
								int plcStation = -1;
								int.TryParse(targetStationNumber, out plcStation);
								bool automaticIpAdress = pmDataViewForSetup.GetValue("System.PviGetAutomaticIpAdress", 0).Equals("1");
								string plcIpAdress = "";
								int[] iAdress = new int[4];
								if (!automaticIpAdress) {
									for (int a = 0; a < iAdress.Length; a++) {
										iAdress[a] = Convert.ToInt32(pmDataViewForSetup.GetValue("System.PviPlcIpAdress", a));
										plcIpAdress += iAdress[a].ToString();
										if (a < (iAdress.Length - 1)) {										//Nach dem ersten Block wird nen Punkt
											//in die IP-Adresse eingefügt
											plcIpAdress += ".";
										}
									}
								}
								string tcpUdpPort = pmDataViewForSetup.GetValue("System.PviPlcTcpUdpPort", 0);
								uint plcPort = 11159;
								uint.TryParse(tcpUdpPort, out plcPort);
								int pviResponseTimeout = pmDataViewForSetup.GetIntValue("System.PviResponseTimeout", 0);

								pviCpuObjectParam = new PviCpuObjectParam("MatrixPviCpu", DeviceType.TcpIp, plcStation, udpLocalPort, plcIpAdress, plcPort, pviResponseTimeout);
							} else if (pviComType == DeviceType.SerialPort) {
								pviCpuObjectParam = new PviCpuObjectParam("MatrixPviCpu", DeviceType.SerialPort, pviBaudRate, comPort);
							}
						} catch (Exception ex) {
							MF.Services.HandleException(ex);
						}

						pviServicePmXfer.Initialize(pmDataViewForOperation, pviCpuObjectParam);
						MF.Services.InitPviServicePmXfer(pviServicePmXfer);
						PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviServicePmXfer.Done");
					}
					MF.Services.InitPviServiceCom(pviServiceCom);
					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviService.Done");
			}
		}

		void pviServiceCom_PviServiceConnected(object sender, PviEventArgs e) {
		}

		void pviServiceCom_PviError(object sender, PviEventArgs e) {
			try {
				de.dordato.messaging.Message message = MF.Services.SystemMessagingService.GetMessage("E0001");
				if (message != null) {//don't fire existing message twice
					MF.Services.SystemMessagingService.ActivateMessage("E0001");
				} else {
					MF.Services.SystemMessagingService.CreateActiveMessage("E0001", 4, "", 5000);//S0001 clear message after 5 sec
				}
			} catch {
			}
		}

		private void pviCom_PviError(object sender, StringEventArgs e) {
			try {
				if (e.Data.Equals("PVI-Timeout")) {
					if (MF.Services.SystemMessagingService != null) {
						de.dordato.messaging.Message message = MF.Services.SystemMessagingService.GetMessage("E0001");
						if (message != null) {//don't fire existing error message twice
							MF.Services.SystemMessagingService.ActivateMessage("E0001");
						} else {
							MF.Services.SystemMessagingService.CreateActiveMessage("E0001", 4, "", 5000);//S0001 clear message after 5 sec
						}
					}
				}
			} catch {
			}
		}

		#region PmData update
		public void UpdateLocales() {
			try {
				string currUserName = MF.Services.UserManager.CurrentUser;
				string[] saCurrLoc = MF.Services.PmDataViewForSetup.GetValues("User[" + currUserName + "].PreferredLocale");
				if (!Utils.ArraysEquals(MF.Services.CurrentLocales, saCurrLoc)) {
					string[] oldLocales = new string[0];
					try {
						MF.Services.FormMain.Cursor = Cursors.WaitCursor;
						MF.Services.TranslateServiceGeneral.CurrentLocales = saCurrLoc;
						MF.Services.TranslateServiceGeneral.FireTranslateLanguageChanged();

						MF.Services.TranslateServiceMessaging.CurrentLocales = saCurrLoc;
						MF.Services.TranslateServiceMessaging.FireTranslateLanguageChanged();

						//set CurrentLocales property on touchInputMgr
						MF.Services.MatrixTaskBar.NavigationController.TouchInput.Locale = saCurrLoc[0];

						oldLocales = new string[saCurrLoc.Length];
						saCurrLoc.CopyTo(oldLocales, 0);
						MF.Services.CurrentLocales = oldLocales;
						MF.Services.MatrixTaskBar.ResetDynamicButtons();
					} finally {
						MF.Services.FormMain.Cursor = Cursors.Default;
					}
				}
			} catch (Exception ex) {
				MF.Services.HandleException(ex);
			}
		}
		#endregion

		#region help
		#region PmData access field: "VisibleFor"
		private void ParseMenuTree_VisibleFor(NavNode rootNavNode) {
			foreach (NavNode childNavNode in rootNavNode.ChildNodes) {
				int currUserAccLevel = 0;
				currUserAccLevel = MF.Services.PmDataViewForSetup.GetIntValue("User[" + MF.Services.UserManager.CurrentUser + "].AccessLevel", 0);

				string visibleFor = childNavNode.Properties.GetProperty("VisibleFor", "NotPresent");

				if (visibleFor != "NotPresent") {
					string[] usrAccLevelsStrings = Parsing.getStringsFromTokenString(visibleFor, ';');
					try {
						bool visAccLevelFound = false;
						string currVisibleState = childNavNode.GetOriginalProperty("Visible", "NotPresent");//original property not included in navigation controller cloning process
						if (currVisibleState == "NotPresent") {//only touch initial visibility states
							if (visibleFor == "") {//empty -> visible for all users
								visAccLevelFound = true;
							} else {
								for (int i = 0; i < usrAccLevelsStrings.Length; ++i) {
									int accLevel = PmConversion.ToInt(usrAccLevelsStrings[i]);
									if (currUserAccLevel == accLevel) {
										visAccLevelFound = true;
										break;
									}
								}
							}
							if (visAccLevelFound) {
								childNavNode.PutProperty("Visible", "true");
							} else {
								childNavNode.PutProperty("Visible", "false");
							}
						}
					} catch (Exception ex) {
						MF.Services.HandleException(ex);
					}
				}
				ParseMenuTree_VisibleFor(childNavNode);
			}
		}
		#endregion

		protected void LogOnCurrentUser(object sender, EventArgs e) {
			if (sender != null) {
				int prevUserAccLevel = MF.Services.UserManager.GetAccessLevel(MF.Services.UserManager.PreviousUser);
				if ((MF.Services.UserManager.CurrentUser == "") || (prevUserAccLevel > MF.Services.UserManager.CurrentUserAccessLevel)) {
					MF.Services.NavigationController.ClearPreviousNodes();
					MF.Services.NavigationController.ClearCallStack();
					MF.Services.NavigationController.NavigateTo("", true);//clear screen
				}
			}

			try {
				string currUserName = MF.Services.UserManager.CurrentUser;
				string fullName = MF.Services.PmDataViewForSetup.GetValue("User[" + currUserName + "].FullName", 0);
				int accessLevel = MF.Services.PmDataViewForSetup.GetIntValue("User[" + currUserName + "].AccessLevel", 0);
				MF.Services.PmDataViewForSetup.LogOnUser(currUserName, accessLevel);
				MF.Services.PmDataViewForSetup.RequestWriteAccess();
				MF.Services.PmDataViewForOperation.LogOnUser(currUserName, accessLevel);
				if (MF.Services.PmDbDataView != null) {
					MF.Services.PmDbDataView.LogOnUser(currUserName, accessLevel);
				}
                MF.Services.MultiTypesMgr.LogOnUser(currUserName, accessLevel);
				PmControlBase.CurrentUserAccessLevel = accessLevel;
				NavNode.CurrentUserAccessLevel = accessLevel;
				if (Header != null) {
					Header.User = MF.Services.UserManager.CurrentUserDisplayName;
				}
				UpdateLocales();//set final locales if currentUser changed
			} catch (Exception ex) {
				MF.Services.HandleException(ex);
			}
			ParseMenuTree_VisibleFor(MF.Services.NavigationController.RootNode);

			MF.Services.MatrixTaskBar.InitVisualControls();
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		///Required method for Designer support - do not modify the
		///contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// FormMainBase
			// 
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "FormMainBase";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
