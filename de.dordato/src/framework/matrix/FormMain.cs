using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using de.dordato.framework.matrix;
using de.dordato.util;
using de.dordato.interfaces;
using de.dordato.pm.core;
using de.dordato.winforms;
using de.dordato.tl;
using de.dordato.tl.winforms;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class FormMain : FormMainBase
	{
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ToolTip toolTip1;
		protected WinFormTranslator winFormTranslator;

		private System.Windows.Forms.Timer timer1s;

		private System.Windows.Forms.Panel panelNavigationContainer;
		private PmDataGroup pmDataGroupUser;
		private PmDataGroup pmDataGroupMachine;
		private PmDataGroup pmDataGroupSystem;
		private System.Windows.Forms.Timer timerDelayedLoad;
		private HelpProvider helpProvider;
		private MatrixTaskBar matrixTaskBar;
		private System.Windows.Forms.Panel panelHeaderContainer;
		private System.Windows.Forms.Panel panelContentBG;
		private System.Windows.Forms.ProgressBar progressBarGlobal;

		private string _ApplicationShortName;
		private Header _Header = null;
		private bool bHeaderIsMatrixHeader = false;
		private PmDataGroup pmDataGroupUserSortingMode;
		private bool bEloRtBtnHidden = false;
		private IntPtr ptrEloRtBtnMainWindowHandle = IntPtr.Zero;
		private bool bActivatedFirst = true;

		public FormMain()
		{
			// Set default synchronize object for ErrorHandling (for invokes)
			WinFormUtils.DefaultSynchronizeInvoke = this;	

			// Create the Services Object and set the new FormMain!.
			MF.Services.SetFormMain(this);

			InitializeComponent();
		}

		public FormMain(string applicationShortName, string[] additionalPmDataModels, string[] additionalPresetFiles, string[] additionalStartMenuFiles, string[] additionalGeneralTextFiles,
			string[] additionalMessageTextFiles, string[] saExcludedCategories)
			: this()
		{
			Init(applicationShortName, additionalPmDataModels, additionalPresetFiles, additionalStartMenuFiles, additionalGeneralTextFiles,
				additionalMessageTextFiles, saExcludedCategories, null);
		}

		public void Init(string applicationShortName, string[] additionalPmDataModels, string[] additionalPresetFiles, string[] additionalStartMenuFiles,
			string[] additionalGeneralTextFiles, string[] additionalMessageTextFiles, string[] saExcludedCategories, Header header)
		{
			// dispose the form on exceptions only if configured
			bool useExceptionHandling = MF.Services.GetConfigAttribute("System/EnableDisposeInFormMainInitOnException", "true") == "true";

			// Create the Performance Monitor instance and set the object to be monitored.
			PerformanceMonitors.Instance.Init(this, MF.Services.PerformanceMonitorDir);

			// Set the caption of the form to the application-specific text.
			this.Text = applicationShortName;

			// set the header
			if (header == null)
			{
				// A header that is already set is kept when Init runs without one; a new
				// MatrixHeader is created only if none exists yet.
				if (_Header == null)
				{
					_Header = new MatrixHeader();
				}
			}
			else
			{
				// The header is later added to a panel as a Control, so a non-Control
				// implementation is rejected here, before any services start.
				if( header is Control)
				{
					_Header = header;
				}
				else
				{
					throw new ApplicationException("The type of the \"Header\" is not a  'Control'!");
				}
			}

			// remember if the header is a matrix header
			bHeaderIsMatrixHeader = _Header is MatrixHeader;

			// Start the measuring of the start time of the application.
			StopWatches.Instance.Reset("ApplicationStart");

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Begin");

			// Remember the value for ApplicationShortName
			_ApplicationShortName = applicationShortName;

			// Set event handler for application exceptions
			ErrorHandling.ErrorRaised += new de.dordato.util.ErrorEventHandler(ErrorHandling_ErrorRaised);

			// Start progress monitor with 40 steps
			MF.Services.ProgressMonitor.BeginTask("Initialize Matrix", 40);			

			///////////////////////////////////////////////////////////////////////////////////
			// Main Part


			MF.Services.UserManager.CurrentUserChanged += new EventHandler(LogOnCurrentUser);


			// add Start Menu configuration
			foreach (string sStartMenuConfigFile in additionalStartMenuFiles)
			{
				// Explicit menu files are registered before the auto-discovered resource files, so
				// the configured ones are added first.
				matrixTaskBar.AddMenuXmlFile(sStartMenuConfigFile);
			}

			// Search for Start Menu configurations in "resource" directory.
			// Every file that matches "Test*MenuStructure.xml" is added automatically.
			// This is needed to find and automatically include the default configuration that is distributed with here in the 'Matrix' project and it's resources.
			FileInfo[] aFileInfo = MF.Services.ResourceDir.GetFiles("Test*MenuStructure.xml");
			foreach (FileInfo fileInfo in aFileInfo)
			{
				// Only the file name is passed here, while the model and preset loops below pass
				// full paths.
				matrixTaskBar.AddMenuXmlFile(fileInfo.Name);
			}

			// INIT pre-load of navigatables.
			// compile a list of MenuStructures, which can be loaded on forehand
			try
			{
				matrixTaskBar.PreInit(MF.Services.ProgressMonitor);

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.matrixTaskBar.PreInit.Done");
			}
			catch (Exception exception)
			{
				// With the configuration flag on, the form disposes itself before rethrowing.
				// Dispose errors are swallowed so that the original exception is the one that is
				// reported.
				if (useExceptionHandling)
				{
					try
					{
						// handle the exception in a more user friendly way, basically instead crashing.
						this.Dispose();
					}
					catch
					{
					}
				}
				throw new ApplicationException("Exception creating Matrix FormMain: " + exception.Message, exception);
			}

			// Before an initialization with InitializeComponent() - calling all the embedded resources
			// could be invalidated.
			Utils.InvalidateEmbeddedResourceAssemblies();

			MF.Services.ProgressMonitor.PerformStep();	// update progress monitor.

			// step 1: Full measuring of the time used in the initialization procedure - stop and reset the StopWatch objects called FormMain.
			StopWatches.Instance.Reset("FormMain");

			// This is necessary to load the PviCom.dll at run-time once, we must
			// use a variable instead of the configuration call in the "if"
			// statement otherwise there is a Jit compile error with .Net 1.0
			bool bPviPresent = MF.Services.GetConfigAttribute("BuRPvi/PviCom", "false").Equals("true");
			// Read before any PM data is loaded; later decides between the PviCom branch and the
			// PviService branch, and PviCom wins when both are set.
			bool bPviServicePresent = MF.Services.GetConfigAttribute("BuRPvi/PviServiceCom", "false").Equals("true");
			bool bPviServicePmXfer = MF.Services.GetConfigAttribute("BuRPvi/PviServicePmXfer", "false").Equals("true");

			// disable alt key?
			try
			{
				// A failure to disable the Alt key is ignored so that startup goes on.
				bool disableAltKey = MF.Services.GetConfigAttribute("UserInterface/DisableAltKey", "false").Equals("true");

				if (disableAltKey)
				{
					de.dordato.util.Win32.ApiCalls.DisableAltKey();
				}
			}
			catch { }

			// set MessageBox Output
			MF.Services.MessageBoxOutput = MF.Services.GetConfigAttribute("UserInterface/MessageBoxOutput", "MatrixMessageBox");
			matrixTaskBar.TaskButtonWordWrap = MF.Services.GetConfigAttribute("UserInterface/TaskButtonWordWrap", "false").Equals("true");
			// An empty or non-numeric setting goes through PmConversion.ToInt; the default string
			// "0" applies only when the attribute is missing.
			matrixTaskBar.Borderwidth = PmConversion.ToInt(MF.Services.GetConfigAttribute("UserInterface/TaskButtonBorderWidth", "0"));
			matrixTaskBar.Spacing = PmConversion.ToInt(MF.Services.GetConfigAttribute("UserInterface/TaskButtonSpacing", "0"));
			matrixTaskBar.InvertSelectedTaskButton =  MF.Services.GetConfigAttribute("UserInterface/InvertSelectedTaskButton", "false").Equals("true");

			// Start progress monitor sub task with 20 more steps
			MF.Services.ProgressMonitor.BeginTask("Initialize PM", 20);

			MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

			// System PmDataView/Setups.

			PmDataView pmDataViewForOperation = MF.Services.PmDataViewForOperation;
			pmDataViewForOperation.PmDataViewName = "OperationView";
			// Both views get the same excluded categories. AddRange throws if saExcludedCategories
			// is null; the parameterless constructor does not call Init.
			pmDataViewForOperation.ExcludedCategories.AddRange(saExcludedCategories);

			PmDataView pmDataViewForSetup = MF.Services.PmDataViewForSetup;
			pmDataViewForSetup.PmDataViewName = "SetupView";
			pmDataViewForSetup.ExcludedCategories.AddRange(saExcludedCategories);

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.CreateAndRegisterPmDataViews.Done");

			// Set the global static read-only instance of PmDataView, which is used for all conversions.
			PmConversion.StaticPmDataView = pmDataViewForSetup;


			MF.Services.BeginInit();

			// End progress monitor sub task
			MF.Services.ProgressMonitor.EndTask();


			// Local services
			// Start progress monitor sub task with 20 more steps
			MF.Services.ProgressMonitor.BeginTask("Initialize Messaging", 20);

			// Messaging is needed for the log on.
			// > Init of Messaging
			MF.Services.Set_MessagingService(new de.dordato.messaging.MessagingService(ApplicationShortName, 200));
			// The static single instance is set before Initialize, so code that runs during
			// initialization already finds the service.
			de.dordato.messaging.DefaultMessagingService.SingleInstance = MF.Services.MessagingService;
			MF.Services.MessagingService.Initialize();
			MF.Services.MessagingService.Start();


			// In addition to the custom messaging service, the system messafing service is used to show
			// system critical messages like lost pvi connection. It is defined as a second messaging service
			// that always will be added to the main messaging service.

			MF.Services.Set_SystemMessagingService(new de.dordato.messaging.MessagingService("MatrixSystem", 200));

			// must be performed before the two Initialize calls
			MF.Services.MessagingService.AddMessagingService(MF.Services.SystemMessagingService);

			MF.Services.SystemMessagingService.Initialize();
			MF.Services.SystemMessagingService.Start();

			// Exactly "true" enables the event logger; other spellings such as "True" leave it
			// off.
			if (MF.Services.GetConfigAttribute("Messaging/WindowsEventLogger/Enabled", "false") == "true")
			{
				MF.Services.WindowsEventLogger = new de.dordato.messaging.WindowsEventLogger();
				MF.Services.WindowsEventLogger.Initialize(MF.Services.MessagingService);
				MF.Services.WindowsEventLogger.Enabled = true;
			}
			StopWatches.Instance.LogLapTimeSpan("FormMain", "LocalServices Setup");

			// End progress monitor sub task
			MF.Services.ProgressMonitor.EndTask();


			// Start progress monitor sub task with 20 more steps
			MF.Services.ProgressMonitor.BeginTask("Initialize Texts", 20);

			// Text needed e.g for pmDataModels
			// > Init of Text
			try
			{
				// A missing general text file is reported as a non-fatal error and skipped. A file
				// that exists but fails to load aborts Init.
				CombinedTranslateService translateService = new CombinedTranslateService();
				MF.Services.Set_TranslateServiceGeneral(translateService);

				foreach (string sGeneralTextFile in additionalGeneralTextFiles)
				{
					string sTextFile = Path.Combine(MF.Services.ResourceDir.FullName, sGeneralTextFile);
					try
					{
						if (!File.Exists(sTextFile))
						{
							MF.Services.HandleNonFatalError("File '" + sTextFile + "' not found.");
						}
						else
						{
							TlxTranslator tlxTranslator1 = new TlxTranslator();
							tlxTranslator1.TlxPackage.ReadXml(sTextFile);
							// Every translator is marked with "de" as its native locale, and
							// unknown keys create new entries instead of failing.
							tlxTranslator1.NativeLocale = "de";
							tlxTranslator1.CreateNewEntryIfNotFound = true;
							translateService.AddTranslator(tlxTranslator1);
						}
					}
					catch (Exception exception)
					{
						throw new ApplicationException("Exception loading TLX file '" + sTextFile + "': " + exception.Message, exception);
					}
				}

				de.dordato.tl.TranslateServiceRegistry.Instance.Add("MatrixGeneral", MF.Services.TranslateServiceGeneral);
				// The empty key registers the general translator as the registry default. Dispose
				// removes this entry again.
				de.dordato.tl.TranslateServiceRegistry.Instance.Add("", MF.Services.TranslateServiceGeneral);  // default translate service is the general text translator
			}
			catch (Exception exception)
			{
				if (useExceptionHandling)
				{
					try
					{
						// handle the exception in a more user friendly way, basically instead crashing.
						this.Dispose();
					}
					catch
					{
					}
				}
				throw new ApplicationException("Exception creating Matrix FormMain: " + exception.Message, exception);
			}

			MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

			try
			{
				// The messaging translator is built like the general one but is registered only
				// under "MatrixMessaging", never as the default.
				CombinedTranslateService translateService = new CombinedTranslateService();
				MF.Services.Set_TranslateServiceMessaging(translateService);

				foreach (string sMessageTextFile in additionalMessageTextFiles)
				{
					string sTextFile = Path.Combine(MF.Services.ResourceDir.FullName, sMessageTextFile);
					try
					{
						if (!File.Exists(sTextFile))
						{
							MF.Services.HandleNonFatalError("File '" + sTextFile + "' not found.");
						}
						else
						{
							TlxTranslator tlxTranslator1 = new TlxTranslator();
							tlxTranslator1.TlxPackage.ReadXml(sTextFile);
							tlxTranslator1.NativeLocale = "de";
							tlxTranslator1.CreateNewEntryIfNotFound = true;
							translateService.AddTranslator(tlxTranslator1);
						}
					}
					catch (Exception exception)
					{
						throw new ApplicationException("Exception loading TLX file '" + sTextFile + "': " + exception.Message, exception);
					}
				}

				de.dordato.tl.TranslateServiceRegistry.Instance.Add("MatrixMessaging", MF.Services.TranslateServiceMessaging);
			}
			catch (Exception exception)
			{
				if (useExceptionHandling)
				{
					try
					{
						// handle the exception in a more user friendly way, basically instead crashing.
						this.Dispose();
					}
					catch
					{
					}
				}
				throw new ApplicationException("Exception creating Matrix FormMain: " + exception.Message, exception);
			}

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Services.Done");

			MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

			StopWatches.Instance.LogLapTimeSpan("FormMain", "InitTranslationService");

			// End progress monitor sub task
			MF.Services.ProgressMonitor.EndTask();


			// Start progress monitor sub task with 20 more steps
			MF.Services.ProgressMonitor.BeginTask("Load Data Model", 20);


			// Load the data model now.

			try
			{
				PmDataView [] apmDataViews;

				// Select the PmDataView that are going to be reconfigured
				// Only reconfigure the data views here that where configured
				// at the startup of the application.
				if (MF.Services.PmDbDataView != null)
				{
					apmDataViews = new PmDataView [] {pmDataViewForSetup, pmDataViewForOperation, MF.Services.PmDbDataView};
				}
				else
				{
					apmDataViews = new PmDataView [] {pmDataViewForSetup, pmDataViewForOperation};
				}

				// Standard Units.
				foreach (PmDataView pmDataView in apmDataViews)
				{
					Unit.SetStdUnitsAtPmDataView(pmDataView);
				}

				// > Init the PmDataManager.
				PmDataManager pmDataManager = MF.Services.PmDataManager;
				// The FileDb directories must be set on the manager before any model file is
				// added.
				pmDataManager.InitForFileDb (MF.Services.FileDbDir.FullName, MF.Services.FileDbSystemDir.FullName);

				// Load the standard models, that are configured in the configurations file
				foreach (string sPmDataModelFile in additionalPmDataModels)
				{
					// Model paths are relative to the resource directory. Configured models are
					// added before those that match "Test*PmDataModel.xml".
					FileInfo fileInfo = new FileInfo(Path.Combine(MF.Services.ResourceDir.FullName, sPmDataModelFile));
					pmDataManager.AddModelXmlFile(fileInfo.FullName);
				}

				// Search for models in "resource" directory.
				// Every file that matches "Test*PmDataModel.xml" is added automatically.
				// This is needed to find and automatically include the default configuration that is distributed with here in the 'Matrix' project and it's resources.
				aFileInfo = MF.Services.ResourceDir.GetFiles("Test*PmDataModel.xml");
				foreach (FileInfo fileInfo in aFileInfo)
				{
					pmDataManager.AddModelXmlFile(fileInfo.FullName);
				}

				// Load the repository.
				pmDataManager.LoadDataModel();

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.LoadDataModel.Done");

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				// > Init any presets.

				foreach (string sPmPresetFile in additionalPresetFiles)
				{
					FileInfo fileInfo = new FileInfo(Path.Combine(MF.Services.ResourceDir.FullName, sPmPresetFile));
					pmDataManager.AddPresetXmlFile(fileInfo.FullName);
				}

				// Search for Presets in "resource" directory.
				// Every file that matches "Test*Presets.xml" is added automatically.
				// This is needed to find and automatically include the default configuration that is distributed with here in the 'Matrix' project and it's resources.
				aFileInfo = MF.Services.ResourceDir.GetFiles("Test*Presets.xml");
				foreach (FileInfo fileInfo in aFileInfo)
				{
					pmDataManager.AddPresetXmlFile(fileInfo.FullName);
				}

				StopWatches.Instance.LogLapTimeSpan("FormMain", "Load Data Model");


				// INIT of PM.
				// load all PM items in the setup.
				MF.Services.ProgressMonitor.EndTask();
				MF.Services.ProgressMonitor.BeginTask("Load Parameters", 20);

				// step 2: StopWatch to measure the initialization time of the parameters from the FileDB or ODBC in detail
				StopWatches.Instance.Reset("FM.LdPars");

				// Create a pmDataFactory.
				PmFactory pmFactory = MF.Services.PmFactory;
				// The name "MatrixPmDataManager" registered here must match the manager name used
				// by both viewports and InitDistributed calls below.
				pmFactory.AddPmDataManager("MatrixPmDataManager", pmDataManager);

				// Create and init the operation viewport.
				// Use the last operation view settings.
				string operationViewport = MF.Services.GetConfigAttribute("PM/OperationViewport", "OperationViewport");
				pmFactory.CreatePmDataViewport("OperationViewport", "MatrixPmDataManager", "");
				pmDataViewForOperation.InitDistributed(pmFactory, operationViewport, "MatrixPmDataManager");

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.OperationView.InitDistributed.Done");

				StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "OpView Init");

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				// Only a failure in LoadAll of the operation view or in backing it up reaches the
				// recovery handler; errors while making the backup are reported and startup goes
				// on.
				try
				{
					// Emergy Exit: if something goes wrong while opening the FileDb backup it will crash, by now
					pmDataViewForOperation.LoadAll();

					StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "OpView.LoadAll");

					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.OperationView.LoadAll.Done");


					//
					// Create Backup of FileDB ############################################
					//

					try
					{
						DirectoryInfo directoryInfo = MF.Services.FileDbBackupDir;
						int depth = PmConversion.ToInt(MF.Services.GetConfigAttribute("FileDB/BackupDepth", "10"));

						// make sure a backup directory exists and
						if (directoryInfo != null && depth > 0)
						{
							if (!directoryInfo.Exists)
							{
								directoryInfo.Create();
							}

							// create backup file
							string sBackupZipFilename = DateTime.Now.ToString("yyyyMMddTHHmmss") + "_FileDb.zip";
							string sBackupZipFilePath = Path.Combine(directoryInfo.FullName, sBackupZipFilename);
							// When the system directory equals the data directory it is zipped
							// only once, so the archive does not hold the same tree twice.
							if (MF.Services.FileDbDir.FullName != MF.Services.FileDbSystemDir.FullName)
								ZipUtils.WriteDir2ZipFile(new string[] {MF.Services.FileDbDir.FullName, MF.Services.FileDbSystemDir.FullName}, sBackupZipFilePath);
							else
								ZipUtils.WriteDir2ZipFile(new string[] {MF.Services.FileDbDir.FullName}, sBackupZipFilePath);

							// delete old backup files
							// sort existing files by date and delete the surplus
							FileInfo[] existingFiles = directoryInfo.GetFiles("*_FileDb.zip");
						
							string[] strings = new string[existingFiles.Length];
							for (int i = 0; i < strings.Length; i++)
							{
								strings[i] = existingFiles[i].Name;
							}

							// Array.Sort keys the file array by name; the timestamp prefix
							// "yyyyMMddTHHmmss" sorts lexically in time order, so index 0 is the
							// oldest backup and the newest comes last.
							Array.Sort(strings, existingFiles);

							// Deletes the oldest files until only "depth" remain. Example: 13
							// backups and depth 10 delete indices 0 to 2. With depth 10 and 4
							// files the bound is negative and nothing is deleted.
							for (int i = 0; i < existingFiles.Length - depth; i++)
							{
								existingFiles[i].Delete();
							}
						}

						StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "FileDbBackup");
					}
					catch (Exception exception)
					{
						// ignore error and continue, just throw the exception
						MF.Services.HandleException(exception);
					}
				}
				catch (Exception exception)
				{
					// error: sth wrent wrong while opening the FileDb and perhaps not a configuration/the whole filedb is broken
					MF.Services.MessagingService.CreateLogMessage("S1001", "Text=\"" + exception.Message + ". " + exception.StackTrace + "\";");

					// create directory info oBject for the backup directory
					DirectoryInfo directoryInfo = MF.Services.FileDbBackupDir;

					// Runs only when LoadAll of the operation view threw; a failure while creating
					// a backup is handled separately above and never reaches this block.
					if (directoryInfo != null && directoryInfo.Exists)
					{
						// sort existing files by date and delete the surplus
						FileInfo[] existingFiles = directoryInfo.GetFiles("*_FileDb.zip");
						string[] strings = new string[existingFiles.Length];
						for (int i = 0; i < strings.Length; i++)
						{
							strings[i] = existingFiles[i].Name;
						}

						Array.Sort(strings, existingFiles);

						// With no backups present, or when the user cancels, startup goes on with
						// whatever the operation view managed to load.
						if (existingFiles.Length != 0)
						{
							if (MessageBox.Show(
								null,
								"Parameter database is corrupt. " +
										"This is a serious error. " +
										"Please inform your system administrator!\r\n\r\n\r\n" +
										"Error details: " + exception.Message + "\r\n\r\n" +
										"Restore last good backup?",
								MF.Services.FormMain.ApplicationShortName,
								MessageBoxButtons.OKCancel) == DialogResult.OK)
							{
								// After the sort the newest backup is the last file.
								FileInfo fileInfo = existingFiles[existingFiles.Length - 1];
								string newFileDbPath = fileInfo.FullName;
								// The archive is extracted into the parent of the FileDb
								// directory, so the directory names stored in the zip recreate the
								// FileDb folder in place.
								de.dordato.pm.core.ZipUtils.WriteZipFile2Dir(newFileDbPath, MF.Services.FileDbDir.Parent.FullName);
								// A second failure here is not caught locally; it reaches the
								// outer handler and aborts Init with an ApplicationException.
								pmDataViewForOperation.LoadAll();
							}
						}
					}
				}

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				// Eigentlich wird der Übersetzungsdienst in den Setups gebraucht. Somit setzen wir ihn erst hier.
				pmDataViewForOperation.TranslateServiceName = "MatrixGeneral";

				string setupViewport = MF.Services.GetConfigAttribute("PM/SetupViewport", "SetupViewport");

				// Create and init the setup viewport.
				// Use the last setup view settings.
				pmFactory.CreatePmDataViewport("SetupViewport", "MatrixPmDataManager", "");
				pmDataViewForSetup.InitDistributed(pmFactory, setupViewport, "MatrixPmDataManager");

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.SetupView.InitDistributed.Done");

				StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "SetupView Init");

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				// Unlike the operation view, a failure loading the setup view has no recovery path
				// and aborts Init.
				pmDataViewForSetup.LoadAll();

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.SetupView.InitDistributed.Done");

				StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "SetupView.LoadAll");


				// Formulas and stuff.

				// after loading the setup values, the setup view needs some translation
				pmDataViewForSetup.TranslateServiceName = "MatrixGeneral";

				// Here you can initialize your custom formulas
				MF.Services.InitPm();

				StopWatches.Instance.LogLapTimeSpan("FM.LdPars", "InitPm");



				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				
				// Database is configured
				// This needs to be done after MF.Services.InitPm()!

				// Test if we need to init the database.
				// It has to be sure that the translation service name is set anyway.
				PmDbDataView pmDbDataView = MF.Services.PmDbDataView;
				if (pmDbDataView != null)
				{
					StopWatches.Instance.Reset("PmDbDataView Init");

					pmDbDataView.TranslateServiceName = "MatrixGeneral";

                    bool bSuccess;

					try
					{					
						// start the database service for access
						if (!pmDbDataView.StartService())
						{
							throw new ApplicationException("Could not start '" + pmDbDataView.MsdeServiceName + "' service for DbView");
						}
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						MF.Services.HandleException(exception);
					}

					StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "StartService");

					// currently using Odbc for Access of the data, but there could be other things to do in MF.Services.PmDbDataView.Init
					pmDbDataView.InitForOdbc(out bSuccess);
					StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "InitForOdbc");

					// A failed LoadAll is turned into bSuccess = false, which leads into the
					// restore-or-create dialog below.
					if (bSuccess)
					{
						try
						{
							// load all parameters to check for errors
							pmDbDataView.LoadAll();

							StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "LoadAll");
						}
						catch (Exception)
						{
							// success accessing the database was == false
							bSuccess = false;
						}
					}
				
					string dbBackupLocation = (MF.Services.FileDbBackupDir != null) ? MF.Services.FileDbBackupDir.FullName : null;	// same location as the FileDB
					// Only a database that opened and loaded without error is backed up, so a
					// broken one never replaces the stored backups.
					if (bSuccess)
					{
						// backup database
						try
						{
							//  blocks until complete
							if (dbBackupLocation != null)
							{
								pmDbDataView.BackupDatabase(dbBackupLocation);
							}

							StopWatches.Instance.LogLapTimeSpan("PmDbDataView Init", "BackupDatabase");
						}
						catch (Exception exception)
						{
							MessageBox.Show(null,
											"Parameter database could not be saved to backup location.\r\n\r\n" +
													"If this error occurs repeatedly, please inform your system administrator!\r\n\r\n\r\n" +
													"Details: " + exception.Message,
											MF.Services.FormMain.ApplicationShortName,
											MessageBoxButtons.OK);
						}
					}
					else
					{
						// ask the user what to do?

						// do backups exist?
						if ((dbBackupLocation != null) && pmDbDataView.GetBackupsExist(dbBackupLocation))
						{
							// restore and try again

							if (MessageBox.Show(null,
								"Parameter database is corrupt. This is a serious error. " +
								"Please inform your system administrator!\r\n\r\n" +
								"Restore last good backup?",
								MF.Services.FormMain.ApplicationShortName,
								MessageBoxButtons.OKCancel) == DialogResult.OK)
							{
								// try it, throw exception if sth is wrong again
								pmDbDataView.RestoreDatabase(dbBackupLocation);
								pmDbDataView.LoadAll();
							}
							else
							{
								// actually we should exit here, because there is no application database --> crash has to be done by Matrix
								// alternative: start the application looking for the system database
								Environment.Exit(2);
							}
						}
						else
						{
							// create new and try again

							if (MessageBox.Show(null,
								"Parameter database is corrupt. This is a serious error. " +
								"Please inform your system administrator!\r\n\r\n" +
								"Backups are not all available. Create empty database?",
								MF.Services.FormMain.ApplicationShortName,
								MessageBoxButtons.OKCancel) == DialogResult.OK)
							{
								// try it, throw exception if sth is wrong again
								pmDbDataView.CreateDatabases(out bSuccess);

								// If creating the database fails, Init aborts through the outer
								// handler.
								if (bSuccess)
									pmDbDataView.LoadAll();
								else
									throw new ApplicationException("Could not create databases.");								
							}
							else
							{
								Environment.Exit(2);
							}
						}
					}
					StopWatches.Instance.LogTotalTime("PmDbDataView Init");
				}

				StopWatches.Instance.LogTotalTime("FM.LdPars");

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.Pm.Done");


				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

			}
			catch (Exception exception)
			{
				// Every failure in the data model stage is wrapped, but unlike the earlier stages
				// the form is not disposed here.
				throw new ApplicationException("Exception creating Matrix FormMain: " + exception.Message, exception);
			}

			StopWatches.Instance.LogLapTimeSpan("FormMain", "LoadParameters");



			// Initialize the PVI-COM-Objekt.
			// Start progress monitor sub task with 10 more steps.
			// Check if PVI should be used.
			if (bPviPresent)
			{
				// PviCom is created only once; when MF.Services already holds one, this block is
				// skipped.
				if (MF.Services.PviCom == null)
				{
					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PVI.Begin");

					MF.Services.ProgressMonitor.EndTask();
					MF.Services.ProgressMonitor.BeginTask("Initialize PVI", 10);

					// Create a new BuRPviCom object.
					PviCom pviCom = new PviCom();

					MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

					// Initialize and init the BuRPviCom object.
					pviCom.BeginInit();


					// System Parameters:		System.PviLineType	or
					//							System.PviInterface:
					//							COM1
					//							COM2
					//							COM3
					//							COM4
					//							none

					pviCom.Interface = "";
					pviCom.PviCacheDir = @"C:\Temp\BuRCache";
					// int.Parse throws on a non-numeric timeout setting, and that exception is not
					// caught here.
					pviCom.ResponseTimeout = int.Parse(MF.Services.GetConfigAttribute("BuRPvi/ResponseTimeout", "1000"));
					pviCom.PviWatchDog = false;
					pviCom.PviWatchDogCycle = 1000;
					pviCom.PviWatchDogTimeOutStartUp = 20000;
					pviCom.PviWatchDogTimeOutApplicationRunning = 5000;

					pviCom.PviError += new StringEventHandler(pviCom_PviError);

					pviCom.EndInit();

					try
					{
						// Get the Can definition.
						MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

						// System.PviLine definiert die zu benutzende PVI-Leitung.
						string pviLine = pmDataViewForSetup.GetValue("System.PviLine", 0);
						// Any value other than "MININET" selects INA2000, including an empty
						// value.
						if (pviLine == "MININET")
						{
							pviCom.PviLineType = PviCom.PviLine.MININET;		// The Mininet line and not the INA2000 should be used.
						}
						else
						{
							pviCom.PviLineType = PviCom.PviLine.INA2000;		// The Ina2000 line and not the Mininet should be used.
						}

						// System.PviInterface definiert die zu benutzende COM-Schnittstelle.
						// Es werden die Werte "none","COM1","COM2","COM3" und "COM4" verwendet.
						string pviInterface = pmDataViewForSetup.GetValue("System.PviInterface",0);
						pviCom.Interface = pviInterface;


						string pviSourceStationNumber = pmDataViewForSetup.GetValue("System.PviSourceStationNumber", 0);
						pviCom.SourceStationNumber = pviSourceStationNumber;

						string pviTargetStationNumber = pmDataViewForSetup.GetValue("System.PviTargetStationNumber", 0);
						pviCom.TargetStationNumber = pviTargetStationNumber;

						bool pviAutomaticIpAdress = pmDataViewForSetup.GetValue("System.PviGetAutomaticIpAdress", 0).Equals("1");
						pviCom.AutomaticIpAdress = pviAutomaticIpAdress;

						string pviPlcIpAdress = "";
						int[] pviPlcIpAdressSplitted = new int[4];
						if (!pviAutomaticIpAdress )
						{
							for (int t = 0; t < pviPlcIpAdressSplitted.Length; t++)
							{
								pviPlcIpAdressSplitted[t] = Convert.ToInt32(pmDataViewForSetup.GetValue("System.PviPlcIpAdress", t));
								pviPlcIpAdress = pviPlcIpAdress + pviPlcIpAdressSplitted[t].ToString();
								if (t < pviPlcIpAdressSplitted.Length - 1)
								{
									pviPlcIpAdress = pviPlcIpAdress + ".";
								}
							}
							pviCom.PviPlcIpAdress = pviPlcIpAdress;
						}

						string pviPlcTcpUdpPort = pmDataViewForSetup.GetValue("System.PviPlcTcpUdpPort", 0);
						pviCom.PviPlcTcpUdpPort = pviPlcTcpUdpPort;


						// Test existence of the PVI-Cache-Directory.
						string pviCacheDir = pmDataViewForSetup.GetValue("System.PviCacheDir", 0);
						string applicationDir = MF.Services.ApplicationDir.FullName;
						pviCom.PviCacheDir = System.IO.Path.Combine(applicationDir, pviCacheDir);
						if (!Directory.Exists(pviCom.PviCacheDir))
						{
							Directory.CreateDirectory(pviCom.PviCacheDir);
						}

						// Get the watchdog parameters.
						string pviWatchDog = pmDataViewForSetup.GetValue("BuRPvi.PviWatchDog", 0);
						// The watchdog is only enabled when an interface is configured and the
						// parameter is "1"; otherwise the defaults set above are kept.
						if (!pviInterface.Equals("") && pviWatchDog.Equals("1"))
						{
							pviCom.PviWatchDog = true;
							pviCom.PviWatchDogCycle = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogCycle", 0));
							pviCom.PviWatchDogTimeOutStartUp = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogTimeOutStartUp", 0));
							pviCom.PviWatchDogTimeOutApplicationRunning = PmConversion.ToInt(pmDataViewForSetup.GetValue("BuRPvi.PviWatchDogTimeOutApplicationRunning", 0));
						}
						else
						{
							pviCom.PviWatchDog = false;
						}
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						MF.Services.HandleException(exception);
					}

					// Init the BuRPviCom object and establish the Connection
					pviCom.Init();

					MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

					// Create BuRPviPmXfer object.
					PviPmXfer pviPmXfer = new PviPmXfer();
					pviPmXfer.PviCom = pviCom;

					try
					{
						// No start transaction is opened when the interface is "none". An empty
						// interface is not treated as "none" here.
						if (pviCom.Interface != "none")
						{
                            pviPmXfer.TransactionStart("FirstSystemStartPviTransaction");
						}
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}

					// Start the PVI-Communication should wait until initialized.
					pviPmXfer.initialize(pmDataViewForOperation);


					// PviCom is registered with the services only after the transfer object is
					// initialized.
					MF.Services.InitPviCom(pviCom);
					MF.Services.InitPviPmXfer(pviPmXfer);

					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PVI.Done");
				}
			}
			else if ( bPviServicePresent )	// PVI Service used
			{
				CreatePviServiceCom(bPviServicePmXfer, pmDataViewForSetup, pmDataViewForOperation);
			}

			// End progress monitor sub task
			MF.Services.ProgressMonitor.EndTask();
			
			
			// sub task
            MF.Services.ProgressMonitor.BeginTask("End Init", 10);

			// EndInit closes the BeginInit above and runs after all PM data and the PVI connection
			// are set up.
			MF.Services.EndInit();


			// Set header.
			if (_Header != null)
			{
				this.panelHeaderContainer.Controls.Clear();
				// Any controls already in the panel are removed, so only one header is ever shown.
				this.panelHeaderContainer.Controls.Add((Control)_Header);
				((Control)_Header).Dock = DockStyle.Fill;
			}

			// set messaging
			MF.Services.MessagingService.TranslateService = MF.Services.TranslateServiceMessaging;
			
			// new message is here
			if (bHeaderIsMatrixHeader)
			{
				((MatrixHeader)_Header).MessageDisplayMain.MessagingService = MF.Services.MessagingService;
				((MatrixHeader)_Header).MessageDisplayMain.MessageAppearanceChanged += new EventHandler(MessageDisplayMain_MessageAppearanceChanged);
			}

			StopWatches.Instance.LogLapTimeSpan("FormMain", "InitializeComponent");


			// End progress monitor
			MF.Services.ProgressMonitor.EndTask();




			// Navigation
			// Start progress monitor
			MF.Services.ProgressMonitor.BeginTask("Load Navigation", 10);

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.LoadNavigation.Begin");

			string errorDetails = "";

			// Navigation

			// Initialize the MenuTree.
			try
			{
				// errorDetails names the step that was running, and that name goes into the
				// exception message.
				errorDetails = "MatrixTaskBar.Init";
				matrixTaskBar.Init(MF.Services.ProgressMonitor);

				errorDetails = "MatrixTaskBar.PmTouchInputMgr";
				pmTouchInputMgr = new PmTouchInputMgr();
				pmTouchInputMgr.TranslateService = MF.Services.TranslateServiceGeneral;
				matrixTaskBar.NavigationController.TouchInput = pmTouchInputMgr;
				// The touch input manager goes behind all other controls. Its bounds follow the
				// navigation panel on resize.
				this.Controls.Add(pmTouchInputMgr);
				pmTouchInputMgr.SendToBack();

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.MatrixTaskBar.Done");
			}
			catch (Exception exception)
			{
				PerformanceMonitors.Instance.Stop("MatrixSystem");

				if (useExceptionHandling)
				{
					try
					{
						// handle the exception in a more user friendly way, basically instead crashing.
						this.Dispose();
					}
					catch
					{
					}
				}
				throw new ApplicationException("Exception creating Matrix FormMain(" + errorDetails + "): " +  exception.Message, exception);
			}


			StopWatches.Instance.LogLapTimeSpan("FormMain", "Load Navigation");

			// End progress monitor.
			MF.Services.ProgressMonitor.EndTask();


			// Start progress monitor
			MF.Services.ProgressMonitor.BeginTask("Distribute Data", 10);

			// Enable data groups.
			try
			{
				NavNode navNodeLanguage = matrixTaskBar.NavigationController.GetNavNodeByNavId("Language");
				if (navNodeLanguage != null)
				{
					bool bHideLanguageHotkeys = MF.Services.GetConfigAttribute("UserInterface/HideLanguageHotkeys", "false") == "true";

					// The language menu is rebuilt from the translator's locales. The two arrays
					// are read by the same index and must have matching lengths.
					navNodeLanguage.RemoveAllNodes();
					string[] saAvailableLocales = MF.Services.TranslateServiceGeneral.AvailableLocales;
					string[] saAvailableNativeNames = MF.Services.TranslateServiceGeneral.AvailableNativeNames;
					int i = 1;
					for (int t = 0; t < saAvailableLocales.Length; t++)
					{
						string sMenuEntry = saAvailableNativeNames[t] + " (" + saAvailableLocales[t] + ")";

						NavNode navNode = new NavNode("MenuItem", (NameValueList)navNodeLanguage.Properties.Clone());
						navNode.PutProperty("Text", sMenuEntry);
						navNode.PutProperty("NonTranslatable", "true");
						// Hotkeys are numbered from 1 in locale order. Example: the third locale
						// gets "3" unless hotkeys are hidden.
						navNode.PutProperty("HotKey", bHideLanguageHotkeys?"":i.ToString());
						navNode.PutProperty("NavId", saAvailableLocales[t]);
						navNode.PutProperty("Image", "Locale_" + saAvailableLocales[t] + ".jpg");
						navNode.Init();
						navNodeLanguage.AddNode(navNode);
						i++;
					}
				}
			}
			catch (Exception exception)
			{
				// continue with general exception handling, so a wrong configuration is handled by the matrix framework
				MF.Services.HandleException(exception);
			}

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.LoadNavigation.End");

			// The data groups are enabled only after the navigation exists, because their handlers
			// rebuild menu nodes.
			pmDataGroupUser.Enabled = true;
			pmDataGroupUserSortingMode.Enabled = true;
			pmDataGroupMachine.Enabled = true;
			pmDataGroupSystem.Enabled = true;

			MF.Services.DesignChanged += new EventHandler(localServices_DesignChanged);
			MF.Services.FontsChanged += new EventHandler(localServices_FontsChanged);


			//
			// Patch nach Installation ausführen ####################################
			//
			try
			{
				// If Patch.dat exists in the System base directory, its items are pushed into the
				// setup viewport. Any error is ignored.
				String patchfile = Path.Combine(MF.Services.PmDataManager.GetBaseDir("System").FullName, "Patch.dat");
				if (File.Exists(patchfile))
				{
					// The stream is never closed in this block.
					Stream s = new FileStream(patchfile, FileMode.Open, FileAccess.Read);
					Dictionary<String, de.dordato.pm.core.PmDataManager.TypeAndPmDataItems> loadedObjects = new  Dictionary<string, de.dordato.pm.core.PmDataManager.TypeAndPmDataItems>();
					PmDataItem[] pmDataItems;
					de.dordato.pm.core.UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs;
					if (MF.Services.PmDataManager.TryReadMatrixTextStream(s, loadedObjects, out pmDataItems, out unknownPmDataLoadedEventArgs))
					{
						foreach (String key in loadedObjects.Keys)
						{
							MF.Services.PmDataViewForSetup.PmDataViewport.PmData_FromPmDataView(null, new PmDataEventArgs(loadedObjects[key].PmDataItems));
						}
					}
				}
			}
			catch {}

			StopWatches.Instance.LogLapTimeSpan("FormMain", "Distribute Data");

			// End progress monitor
			MF.Services.ProgressMonitor.EndTask();

			MF.Services.ProgressMonitor.BeginTask("Matrix ready", 10);
			// Finish the counting the initialization time of the application
			StopWatches.Instance.LogTotalTime("FormMain");

			// The user menu is rebuilt when a User selector is deleted, and not only when a User
			// item changes.
			MF.Services.PmDataViewForSetup.AddSelectorValueDeletedEventHandler("User", new StringEventHandler(UserSelectorValueDeleted));

			// A timer is need to support real-time values.
			timer1s.Enabled = true;

			// Matrix MatrixTaskBar is initialized now.
			MF.Services.MatrixInitialized = true;
			matrixTaskBar.NavigateToAutoStart();

			// One EndTask closes "Matrix ready" and the next closes the outer "Initialize Matrix"
			// task.
			MF.Services.ProgressMonitor.EndTask();
            
			// Finish progress monitor for application start
			MF.Services.ProgressMonitor.EndTask();

			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.End");
		}

		private void CreatePviServiceCom(bool bPviServicePmXfer, PmDataView pmDataViewForSetup, PmDataView pmDataViewForOperation)
		{
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviServicePmXfer.Begin");

			// The PviService connection is created only once per services instance.
			if (MF.Services.PviServiceCom == null)
			{
				// Start progress monitor sub task with 10 more steps.
				MF.Services.ProgressMonitor.EndTask();
				MF.Services.ProgressMonitor.BeginTask("Initialize PviService", 10);

				PviServiceCom pviServiceCom = new PviServiceCom();

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor

				// Initialize and init the BuRPviCom object.
				pviServiceCom.BeginInit();

				pviServiceCom.EndInit();

				MF.Services.ProgressMonitor.PerformStep();	// update progress monitor
                
				
				if (bPviServicePmXfer)
				{

					PviServicePmXfer pviServicePmXfer = new PviServicePmXfer();
					pviServicePmXfer.PviServiceCom = pviServiceCom;


					PviCpuObjectParam pviCpuObjectParam = null;

					try
					{
						string pviInterface = pmDataViewForSetup.GetValue("System.PviInterface", 0);
						BR.AN.PviServices.DeviceType pviDeviceType = BR.AN.PviServices.DeviceType.UNKNOWN;
						// A COM interface gets the fixed baud rate and a station number taken from
						// the port number, COM1 to COM4 giving 1 to 4.
						int pviBaudRate = 57600;
						byte pviStationNumber = 1;
						// With "none", an unknown interface, or CAN, the parameter stays null and
						// Initialize receives null.
						if (pviInterface == "none")
						{
						}
						else if (pviInterface == "COM1")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.COM;
							pviStationNumber = 1;
						}
						else if (pviInterface == "COM2")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.COM;
							pviStationNumber = 2;
						}
						else if (pviInterface == "COM3")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.COM;
							pviStationNumber = 3;
						}
						else if (pviInterface == "COM4")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.COM;
							pviStationNumber = 4;
						}
						else if (pviInterface == "CAN")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.CAN;

							throw new NotImplementedException("Can interface is not jet implemented!");

						}
						else if (pviInterface == "TCPIP")
						{
							pviDeviceType = BR.AN.PviServices.DeviceType.ETHERNET;

							string pviSourceStationNumber = pmDataViewForSetup.GetValue("System.PviSourceStationNumber", 0);
							byte sourceStationNumber = 0;
							// A failed parse leaves the source station at 0 and the target at -1,
							// because TryParse writes the default on failure.
							Byte.TryParse(pviSourceStationNumber, out sourceStationNumber);

							string pviTargetStationNumber = pmDataViewForSetup.GetValue("System.PviTargetStationNumber", 0);
							int targetStationNumber = -1;
							int.TryParse(pviTargetStationNumber, out targetStationNumber);

							bool pviAutomaticIpAdress = pmDataViewForSetup.GetValue("System.PviGetAutomaticIpAdress", 0).Equals("1");

							string pviPlcIpAdress = "";
							int[] pviPlcIpAdressSplitted = new int[4];
							if (!pviAutomaticIpAdress )
							{
								for (int t = 0; t < pviPlcIpAdressSplitted.Length; t++)
								{
									pviPlcIpAdressSplitted[t] = Convert.ToInt32(pmDataViewForSetup.GetValue("System.PviPlcIpAdress", t));
									pviPlcIpAdress = pviPlcIpAdress + pviPlcIpAdressSplitted[t].ToString();
									if (t < pviPlcIpAdressSplitted.Length - 1)
									{
										pviPlcIpAdress = pviPlcIpAdress + ".";
									}
								}
							}

							string pviPlcTcpUdpPort = pmDataViewForSetup.GetValue("System.PviPlcTcpUdpPort", 0);
							UInt32 plcTcpUdpPort = 11159;
							// The port starts at 11159, but a failed TryParse overwrites it with 0
							// and does not keep 11159.
							UInt32.TryParse(pviPlcTcpUdpPort, out plcTcpUdpPort);

							// milliseconds for the response timeout
							int pviResponseTimeout = pmDataViewForSetup.GetIntValue("System.PviResponseTimeout", 0);

							pviCpuObjectParam = new PviCpuObjectParam("MatrixPviCpu", pviDeviceType,
								targetStationNumber, sourceStationNumber, pviPlcIpAdress, plcTcpUdpPort, pviResponseTimeout);
						}

						if (pviDeviceType == BR.AN.PviServices.DeviceType.COM)
						{
							pviCpuObjectParam = new PviCpuObjectParam("MatrixPviCpu", pviDeviceType, pviBaudRate, pviStationNumber);
						}
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						MF.Services.HandleException(exception);
					}

					pviServicePmXfer.Initialize(pmDataViewForOperation, pviCpuObjectParam);


					MF.Services.InitPviServicePmXfer(pviServicePmXfer);

					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviServicePmXfer.Done");
				}

				// PviServiceCom is registered whether or not a transfer object was created.
				MF.Services.InitPviServiceCom(pviServiceCom);

				PerformanceMonitors.Instance.AddEntry("MatrixSystem", "FormMain.Init.PviService.Done");
			}
		}

		private void pviServiceCom_PviServiceConnected(object sender, BR.AN.PviServices.PviEventArgs e)
		{
		}

		/// <summary>
		/// get PVI error messages and display messages in the messaging area
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pviServiceCom_PviError(object sender, BR.AN.PviServices.PviEventArgs e)
		{
			try
			{
				de.dordato.messaging.Message msg = MF.Services.SystemMessagingService.GetMessage("E0001");

				// Create the first message!
				if (msg != null)
				{
					// Message E0001 exists. Activate again.
					MF.Services.SystemMessagingService.ActivateMessage("E0001");
				}
				else
				{
					// Create message E0001 with "ActiveMessageCreation".
					MF.Services.SystemMessagingService.CreateActiveMessage("E0001", 4, "", 5000);
				}
			}
			catch {}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// This is raised before the components and the Alt key are released, so handlers
				// still see the form before base disposal.
				OnApplicationDisposing(EventArgs.Empty);

				if (components != null)
				{
					components.Dispose();
				}

				// Undoes the DisableAltKey call made in Init. It runs even when that call never
				// ran.
				de.dordato.util.Win32.ApiCalls.EnableAltKey();
			}

			base.Dispose(disposing);

			if (disposing)
			{
				// Each shutdown part has its own catch, so a failure in messaging cleanup does not
				// skip removing the translator.
				try
				{
					if (MF.Services != null)
					{
						if (MF.Services.WindowsEventLogger != null)
						{
							MF.Services.WindowsEventLogger.DeInitialize();
						}

						// The system service is detached from the main messaging service before
						// either is stopped, which mirrors the attach order in Init.
						MF.Services.MessagingService.RemoveMessagingService(MF.Services.SystemMessagingService);
						MF.Services.SystemMessagingService.Stop();
						MF.Services.SystemMessagingService.DeInitialize();
						MF.Services.Set_SystemMessagingService(null);

						MF.Services.MessagingService.Stop();
						MF.Services.MessagingService.DeInitialize();
						MF.Services.Set_MessagingService(null);

						// PviCom is disposed here only when it is present. PviServiceCom is not
						// disposed in this method.
						if (MF.Services.PviCom != null && MF.Services.PviCom.IsPresent)
						{
							MF.Services.PviCom.Dispose();
						}
					}
				}
				catch
				{
				}

				try
				{
					// Removes the default translator registered under the empty key in Init and
					// deinitializes it. The "MatrixGeneral" and "MatrixMessaging" entries stay in
					// the registry.
					TranslateService translateService = de.dordato.tl.TranslateServiceRegistry.Instance[""];
					de.dordato.tl.TranslateServiceRegistry.Instance.Remove("");
					translateService.DeInitialize();
				}
				catch
				{
				}
			}
		}

		protected override void OnLoad(System.EventArgs e)
		{
			if (MF.Services != null)
			{
				SetApplicationDesign();
				winFormTranslator.StartTranslate();

				MF.Services.ProgressMonitor.ProgressChanged += new EventHandler(ProgressMonitor_ProgressChanged);

				base.OnLoad(e);

				// gleich einloggen?
				string logOnUserName = MF.Services.PmDataViewForSetup.GetValue("System.AutoUserLogOnName", 0);
				// An empty name skips auto logon; the password is always the empty string.
				if (logOnUserName != "")
				{
					try
					{
						MF.Services.UserManager.UserLogOn(logOnUserName, "");
					}
					catch (Exception exception)
					{
						MF.Services.HandleException(exception);
					}
				}

				// move Set Application Fonts
				SetApplicationFonts();

				// start delay to delay the input to working area
				timerDelayedLoad.Enabled = true;

				if (MF.Services.GetConfigAttribute("UserInterface/CallDoEvents", "false") == "true")
				{
					WinFormUtils.DoEventsEnabled = true;
				}

				// Was performed before.
				ControlEloRightMousebuttonTool(false);            
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// With CloseImmediately on, an irregular close hands off to FinishApplication, and the
			// base closing is skipped.
			bool closeImmediately = MF.Services.GetConfigAttribute("UserInterface/CloseImmediately", "false") == "true";
			if (closeImmediately)
			{
				if(MF.Services.IsClosingRegularly)
				{
					base.OnClosing(e);
				}
				else
				{
					MF.Services.FinishApplication(true);
				}
			}
			else
			{
				try
				{
					NavNode navNodeShutDown = MF.Services.NavigationController.GetNavNodeByNavId("ShutDown");

					// A close that was not started by the application is cancelled and redirected
					// to the ShutDown page, if that page exists.
					if (navNodeShutDown != null && !MF.Services.IsClosingRegularly)
					{
						MF.Services.NavigationController.NavigateTo(navNodeShutDown.FullNavId);
						e.Cancel = true;
					}
					else
					{
						base.OnClosing(e);
					}
				}
				catch
				{
				}
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			try
			{
				base.OnClosed (e);
			}
			catch
			{
			}

			try
			{
				// Was performed before.
				ControlEloRightMousebuttonTool(true);
			}
			catch
			{
			}
		}

		private void panelNavigationContainer_Resize(object sender, System.EventArgs e)
		{
			// The bounds stretch from the panel's top to the bottom of the form, so they also
			// cover the task bar area.
			Rectangle rectangle = new Rectangle(this.panelNavigationContainer.Bounds.X, this.panelNavigationContainer.Bounds.Y,
				this.panelNavigationContainer.Bounds.Width,
				this.ClientSize.Height - this.panelNavigationContainer.Bounds.Y);
			if (pmTouchInputMgr != null)
			{
				pmTouchInputMgr.Bounds = rectangle;
			}

			if (Visible == true)
			{
				ControlEloRightMousebuttonTool(false);
			}
		}

        
		private void ControlEloRightMousebuttonTool(bool bClosed)
		{
			// Show or hide the control area of the Elo Right Mouse Button Tool, just if the
			// tool is to be controlled by the MMI.
			if (   this.WindowState != FormWindowState.Minimized && !bEloRtBtnHidden ) 
			{

				// The handle is reset before the search. If no matching process is found, the
				// restore branch later skips ShowWindowAsync because the handle stays zero.
				ptrEloRtBtnMainWindowHandle = IntPtr.Zero;
	            
				try
				{
					Process[] processes = Process.GetProcesses();
					foreach (Process process in processes)
					{
						// Matching is on the process name in upper case. If several processes
						// match, the handle of the last one is kept for the restore.
						if (process.ProcessName.ToUpperInvariant() == "ELORTBTN")
						{
							ptrEloRtBtnMainWindowHandle = process.MainWindowHandle;
							// 0 and 9 are the Win32 ShowWindow codes SW_HIDE and SW_RESTORE.
							de.dordato.util.Win32.ApiCalls.ShowWindowAsync(ptrEloRtBtnMainWindowHandle, 0);
						}
					}
				}
				catch
				{
				}

				// The flag is set even when the search threw or found nothing, so no further
				// search happens until the restore branch clears it.
				bEloRtBtnHidden = true;
			}

			else if (   ((this.WindowState == FormWindowState.Minimized || this.Visible == false)
						|| bClosed) && bEloRtBtnHidden   ) {

				try
				{
					if (ptrEloRtBtnMainWindowHandle != IntPtr.Zero)
						de.dordato.util.Win32.ApiCalls.ShowWindowAsync(ptrEloRtBtnMainWindowHandle, 9);
				}
				catch
				{
				}

				bEloRtBtnHidden = false;
			}
		}

		private PmTouchInputMgr pmTouchInputMgr;
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			this.panelNavigationContainer = new System.Windows.Forms.Panel();
			this.progressBarGlobal = new System.Windows.Forms.ProgressBar();
			this.timer1s = new System.Windows.Forms.Timer(this.components);
			this.pmDataGroupUser = new de.dordato.pm.winforms.PmDataGroup(this.components);
			this.pmDataGroupUserSortingMode = new de.dordato.pm.winforms.PmDataGroup(this.components);
			this.pmDataGroupMachine = new de.dordato.pm.winforms.PmDataGroup(this.components);
			this.pmDataGroupSystem = new de.dordato.pm.winforms.PmDataGroup(this.components);
			this.timerDelayedLoad = new System.Windows.Forms.Timer(this.components);
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.matrixTaskBar = new de.dordato.framework.matrix.MatrixTaskBar();
			this.panelHeaderContainer = new System.Windows.Forms.Panel();
			this.panelContentBG = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			this.panelNavigationContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupUser)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupUserSortingMode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupMachine)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).BeginInit();
			this.panelContentBG.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolTip1
			// 
			this.toolTip1.ShowAlways = true;
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			this.winFormTranslator.AfterLanguageChange += new System.EventHandler(this.winFormTranslator_AfterLanguageChange);
			// 
			// panelNavigationContainer
			// 
			this.panelNavigationContainer.Controls.Add(this.progressBarGlobal);
			this.panelNavigationContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelNavigationContainer.Location = new System.Drawing.Point(0, 0);
			this.panelNavigationContainer.Name = "panelNavigationContainer";
			this.panelNavigationContainer.Size = new System.Drawing.Size(640, 397);
			this.panelNavigationContainer.TabIndex = 12;
			this.panelNavigationContainer.Resize += new System.EventHandler(this.panelNavigationContainer_Resize);
			// 
			// progressBarGlobal
			// 
			this.progressBarGlobal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBarGlobal.Location = new System.Drawing.Point(8, 355);
			this.progressBarGlobal.Name = "progressBarGlobal";
			this.progressBarGlobal.Size = new System.Drawing.Size(624, 21);
			this.progressBarGlobal.TabIndex = 13;
			// 
			// timer1s
			// 
			this.timer1s.Interval = 1000;
			this.timer1s.Tick += new System.EventHandler(this.timer1s_Tick);
			// 
			// pmDataGroupUser
			// 
			this.pmDataGroupUser.PmDataViewName = "SetupView";
			this.pmDataGroupUser.PmId = "User";
			this.pmDataGroupUser.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupUser_PmData);
			// 
			// pmDataGroupUserSortingMode
			// 
			this.pmDataGroupUserSortingMode.PmDataViewName = "SetupView";
			this.pmDataGroupUserSortingMode.PmId = "UserSortingMode";
			this.pmDataGroupUserSortingMode.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupUserSortingMode_PmData);
			// 
			// pmDataGroupMachine
			// 
			this.pmDataGroupMachine.PmDataViewName = "SetupView";
			this.pmDataGroupMachine.PmId = "Machine";
			this.pmDataGroupMachine.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupMachine_PmData);
			// 
			// pmDataGroupSystem
			// 
			this.pmDataGroupSystem.PmDataViewName = "SetupView";
			this.pmDataGroupSystem.PmId = "System";
			this.pmDataGroupSystem.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupSystem_PmData);
			// 
			// timerDelayedLoad
			// 
			this.timerDelayedLoad.Interval = 2000;
			this.timerDelayedLoad.Tick += new System.EventHandler(this.timerDelayedLoad_Tick);
			// 
			// matrixTaskBar
			// 
			this.matrixTaskBar.AlignVertically = false;
			this.matrixTaskBar.Borderwidth = 2;
			this.matrixTaskBar.ControlNavigationTarget = true;
			this.matrixTaskBar.DialogNormalFKeys = null;
			this.matrixTaskBar.DisableModifierKeys = false;
			this.matrixTaskBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.matrixTaskBar.HideCaptions = false;
			this.matrixTaskBar.InvertSelectedTaskButton = false;
			this.matrixTaskBar.Location = new System.Drawing.Point(0, 452);
			this.matrixTaskBar.MenuItemSize = new System.Drawing.Size(240, 60);
			this.matrixTaskBar.MenuXOffset = 8;
			this.matrixTaskBar.Name = "matrixTaskBar";
			this.matrixTaskBar.NavigatableContainer = this.panelNavigationContainer;
			this.matrixTaskBar.SelectedBackColor = System.Drawing.Color.Empty;
			this.matrixTaskBar.SelectedForeColor = System.Drawing.Color.Empty;
			this.matrixTaskBar.Size = new System.Drawing.Size(640, 28);
			this.matrixTaskBar.Spacing = 2;
			this.matrixTaskBar.TabIndex = 15;
			this.matrixTaskBar.TranslateServiceName = "MatrixGeneral";
			this.matrixTaskBar.Selected += new de.dordato.util.StringEventHandler(this.matrixTaskBar_Selected);
			this.matrixTaskBar.AfterNavigatableActivated += new de.dordato.util.StringEventHandler(this.matrixTaskBar_AfterNavigatableActivated);
			// 
			// panelHeaderContainer
			// 
			this.panelHeaderContainer.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeaderContainer.Location = new System.Drawing.Point(0, 0);
			this.panelHeaderContainer.Name = "panelHeaderContainer";
			this.panelHeaderContainer.Size = new System.Drawing.Size(640, 55);
			this.panelHeaderContainer.TabIndex = 16;
			// 
			// panelContentBG
			// 
			this.panelContentBG.Controls.Add(this.panelNavigationContainer);
			this.panelContentBG.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelContentBG.Location = new System.Drawing.Point(0, 55);
			this.panelContentBG.Name = "panelContentBG";
			this.panelContentBG.Size = new System.Drawing.Size(640, 397);
			this.panelContentBG.TabIndex = 17;
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.panelContentBG);
			this.Controls.Add(this.panelHeaderContainer);
			this.Controls.Add(this.matrixTaskBar);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "FormMain";
			this.Text = "Matrix Framework";
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			this.panelNavigationContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupUser)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupUserSortingMode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupMachine)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).EndInit();
			this.panelContentBG.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public override string ApplicationShortName
		{
			get
			{
				return _ApplicationShortName;
			}
		}

		public override Header Header
		{
			get
			{
				return _Header;
			}
		}
		
		public override MatrixHeader MatrixHeader
		{
			get
			{
				if (bHeaderIsMatrixHeader) return (MatrixHeader)_Header;
				else return null;
			}
		}

		public override MatrixTaskBar MatrixTaskBar
		{
			get
			{
				return matrixTaskBar;
			}
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The parameterless constructor does not call Init, so a form started this way runs
			// without any initialized services.
			Application.Run(new FormMain());
		}

		// for internal use
		// might be not a good solution, because it belongs to another assembly
		public Timer CreateTimer()
		{
			// The timer belongs to the form's container and is disposed with the form.
			Timer timer = new Timer(components);
			return timer;
		}

		public override HelpProvider HelpProvider
		{
			get
			{
				return helpProvider;
			}
		}

		public override WinFormTranslator WinFormTranslator
		{
			get
			{
				return winFormTranslator;
			}
		}

		// ################ private part ################	
		private void SetApplicationDesign()
		{
			this.matrixTaskBar.BackColor = MF.Services.TaskBarBackgroundColor;
			this.matrixTaskBar.ForeColor = MF.Services.TaskBarForegroundColor;
			this.matrixTaskBar.SelectedBackColor = MF.Services.TaskBarSelectedBackgroundColor;
			this.matrixTaskBar.SelectedForeColor = MF.Services.TaskBarSelectedForegroundColor;

			this.panelContentBG.BackColor = panelNavigationContainer.BackColor = MF.Services.BodyBackgroundColor;
			this.panelContentBG.ForeColor = panelNavigationContainer.ForeColor = MF.Services.BodyForegroundColor;
		}

		private void SetApplicationFonts()
		{
			this.matrixTaskBar.Font = MF.Services.TaskButtonTextFont;
			this.matrixTaskBar.TaskButtonHotKeyFont = MF.Services.TaskButtonHotKeyFont;
			this.matrixTaskBar.MenuTextFont = MF.Services.MenuTextFont;
			this.matrixTaskBar.MenuHotKeyFont = MF.Services.MenuHotKeyFont;

			this.panelNavigationContainer.Font = MF.Services.NormalTextFont;

			// BorderLess 0 selects a sizable frame; any other value removes the border.
			this.FormBorderStyle = MF.Services.BorderLess == 0 ?  FormBorderStyle.Sizable :  FormBorderStyle.None;

			if (!MF.Services.WindowSize.IsEmpty)
			{
				// The window always starts at 0,0 and is clamped to the working area. Example:
				// 1280x1024 requested on a 1024x768 area gives 1024x768.
				this.Bounds = new Rectangle(new Point(0, 0), new Size(Math.Min(MF.Services.WindowSize.Width, Screen.GetWorkingArea(this).Width),
					Math.Min(MF.Services.WindowSize.Height, Screen.GetWorkingArea(this).Height)));

				this.matrixTaskBar.Height = MF.Services.TaskBarHeight;
				// The menu item width is capped at a third of the window. Example: a 1024 wide
				// window allows at most 341.
				this.matrixTaskBar.MenuItemSize = new Size(Math.Min(MF.Services.MenuItemSize.Width, this.Bounds.Width / 3), MF.Services.MenuItemSize.Height);

				this.panelHeaderContainer.Height = MF.Services.HeaderHeight;
			}
		}

		private void timer1s_Tick(object sender, System.EventArgs e)
		{
			int ticks = System.Environment.TickCount;
			if (_Header != null)
			{
				_Header.DateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			}

			// Only the time to update the header clock is measured; DriveCycle1Sec is not
			// included.
			int ticks2 = System.Environment.TickCount - ticks;

			MF.Services.DriveCycle1Sec();

			MF.Services.StatisticalValues["FormMain.timer1s_Tick"].AddValue(ticks2);
		}

		private void UserSelectorValueDeleted(object sender, de.dordato.util.StringEventArgs e)
		{
			BuildUserMenuList();
		}

		private void pmDataGroupUser_PmData(object sender, PmDataEventArgs e)
		{
			BuildUserMenuList();
		}

		private void pmDataGroupUserSortingMode_PmData(object sender, PmDataEventArgs e)
		{
			BuildUserMenuList();
		}

		private void BuildUserMenuList()
		{
			// make sure language selection and the AccessLevel order of the users are updated
			UpdateLocales();
			// Locales and the header user are refreshed before the menu is rebuilt, so they show
			// the current user data.
			LogOnCurrentUser(null, EventArgs.Empty);

			string[] selectors = MF.Services.PmDataViewForSetup.GetSelectorValues("User");

			selectors = SortUserByAccessLevel(selectors);

			int i = 1;

			// Menü-Knoten "UserLogOn"
			NavNode navNodeRoot = this.matrixTaskBar.NavigationController.GetNavNodeByNavId("UserLogOn");
			if (navNodeRoot != null)
			{
				navNodeRoot.RemoveAllNodes();

				foreach (string s in selectors)
				{
					string userSelector = "User[" + s + "]";
					string sFullName = MF.Services.PmDataViewForSetup.GetValue(userSelector + ".FullName", 0);
					// Shows "FullName (id)", or the bare id if there is no full name. Example: "Jo
					// Day (op1)".
					string text = sFullName.Equals("") ? s : sFullName + " (" + s + ")";

					NavNode navNode = new NavNode("MenuItem", (NameValueList)navNodeRoot.Properties.Clone());
					navNode.PutProperty("Text", text);
					navNode.PutProperty("NonTranslatable", "true");
					navNode.PutProperty("HotKey", i.ToString());
					navNode.PutProperty("NavId", s);
					navNode.PutProperty("Image", s + ".jpg");

					// MenuItem must at least show the UserLogOnDialog
					if (navNodeRoot.GetProperty("Navigatable") == "")
					{
						navNode.PutProperty("Navigatable", typeof (PageUserLogOnDialog).FullName);
						navNode.PutProperty("AssemblyFile", typeof (PageUserLogOnDialog).Assembly.ManifestModule.Name);
					}

					navNode.Init();
					navNodeRoot.AddNode(navNode);

					i++;
				}

				// Connect MenuNodes
				foreach (NavNode navNode in navNodeRoot.ChildNodes)
				{
					// Failures to connect single nodes are ignored, so one bad entry does not hide
					// the rest.
					try
					{
						navNode.Connect();
					}
					catch
					{
					}
				}
			}
		}


		/// <summary>
		/// Sort the user configurations by access level.
		/// </summary>
		/// <param name="selectors"></param>
		/// <returns></returns>
		private string[] SortUserByAccessLevel(string[] selectors)
		{
			// create a simple list
			List<string> sortedSelectors = new List<string>();

			// create an array with 10 lists for each AccessLevel
			List<List<string>> aliSelectors = new List<List<string>>();
			int userSortingMode = MF.Services.PmDataViewForSetup.GetIntValue("UserSortingMode", 0);

			// Mode 1 returns the selectors in the order GetSelectorValues delivers them. Every
			// other value groups users by access level in ascending order and sorts names within
			// each group. Example: users B(2), A(2), C(0) come out as C, A, B.
			if (userSortingMode == 1)
			{
				// alphabetical sorting
				return selectors;
			}
			else
			{
				// normal sorting by access level
				// create array
				for (int i = 0; i < 10; i++)
				{
					aliSelectors.Add(new List<string>());
				}

				// store users in lists

				foreach (string s in selectors)
				{
					string userSelector = "User[" + s + "]";
					int iAccessLevel = MF.Services.PmDataViewForSetup.GetIntValue(userSelector + ".AccessLevel", 0);

					// AccessLevel must be within 0 to 9. Any other value makes the list index
					// throw, and this method has no handler.
					aliSelectors[iAccessLevel].Add(s);
				}
			
				// put everything together in again
				for (int i = 0; i < 10; i++)
				{
					// List.Sort orders the names by the current culture's string comparison.
					aliSelectors[i].Sort();

					sortedSelectors.AddRange( aliSelectors[i].ToArray() );
				}

				return sortedSelectors.ToArray();
			}
		}

		/// <summary>
		/// Recursive method to parse the menu tree.
		/// "VisibleFor" is teh accesslevel, similar to the "Status" is for NavigationController.
		/// If VisibleFor==NotPresent, then the visibility is not defined
		/// If VisibleFor=="", then the node is visible for all
		/// </summary>
		private void ParseMenuTree_VisibleFor(NavNode rootNavNode)
		{
			// The node's own VisibleFor decides its visibility. The recursion then covers every
			// descendant, whether or not the parent is visible.
			foreach (NavNode navNode in rootNavNode.ChildNodes)
			{
				// Reads the current user's access level again for every child node; the result is
				// the same each time.
				int accessLevel = MF.Services.PmDataViewForSetup.GetIntValue("User[" + MF.Services.UserManager.CurrentUser + "].AccessLevel", 0);
				string visibleFor = navNode.Properties.GetProperty("VisibleFor", "NotPresent");
				if (visibleFor != "NotPresent")
				{
					string[] aVisibleFor = de.dordato.util.Parsing.getStringsFromTokenString(visibleFor, ';');
					try
					{
						bool visible = false;
						// only override if not explicitely set
						string origVisible = navNode.GetOriginalProperty("Visible", "NotPresent");
						// A Visible property set explicitly in the menu definition always wins
						// over VisibleFor.
						if (origVisible == "NotPresent")
						{
							if (visibleFor == "")
							{
								visible = true;
							}
							else
							{
								// first to be compared simple to the accesslevel as a value (1, 2, ..., 9)
								for (int i = 0; i < aVisibleFor.Length; i++)
								{
									// Every entry separated by ';' is compared as an integer.
									// Example: "3;5" shows the node for access levels 3 and 5
									// only.
									int accessLevelEntry = de.dordato.pm.core.PmConversion.ToInt(aVisibleFor[i]);
									if (accessLevel == accessLevelEntry)
									{
										visible = true;
										break;
									}
								}
							}
							if (visible)
							{
								// all other NavNodes that might have been hidden before must be displayed again here; they set to visible false if not visible
								navNode.PutProperty("Visible", "true");
							}
							else
							{
								navNode.PutProperty("Visible", "false");
							}
						}
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						MF.Services.HandleException(exception);
					}
				}

				ParseMenuTree_VisibleFor(navNode);
			}
		}

		private void pmDataGroupSystem_PmData(object sender, PmDataEventArgs e)
		{
			foreach (PmDataItem pmDataItem in e.PmDataItems)
			{
				if (pmDataItem.PmId == "System.UseTouchInput")
				{
					try
					{
						MF.Services.NavigationController.UseTouchInput = (pmDataItem.GetValue(0) == "1");
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId.Equals("System.DbSettings.ConnectionString") || pmDataItem.PmId == "System.DbType")
				{
					// use the current connection string
					string sConnectionType = MF.Services.PmDataViewForSetup.GetValue("System.DbType", 0);
					// The connection string is picked using the current DbType. Example: type
					// "Odbc" reads System.DbSettings[Odbc].ConnectionString.
					string sConnectionString = MF.Services.PmDataViewForSetup.GetValue("System.DbSettings[" + sConnectionType + "].ConnectionString", 0);
					MF.Services.PmDataManager.OdbcConnectionString = sConnectionString;
					MF.Services.PmDataManager.DbType = sConnectionType;
				}
				else if (pmDataItem.PmId == "System.DisplayMessageId")
				{
					if (bHeaderIsMatrixHeader)
					{
						try
						{
							((MatrixHeader)_Header).MessageDisplayMain.DisplayMessageId = (pmDataItem.GetValue(0) != "0");
						}
						catch (Exception exception)
						{
							// continue with general exception handling, so a wrong configuration is handled by the matrix framework
							ErrorHandling.Raise(exception);
						}
					}
				}
				else if (pmDataItem.PmId == "System.UseTaskButtonsAsFKeys")
				{
					try
					{
						MF.Services.UseTaskButtonsAsFKeys = (pmDataItem.GetValue(0) != "0");
					}
					catch (Exception exception)
					{
						// continue with general exception handling, so a wrong configuration is handled by the matrix framework
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId == "System.LicenceId")
				{
					// Dereferenced without a null check, unlike in timer1s_Tick.
					_Header.MatrixLicenceId = pmDataItem.GetValue(0);
				}
			}
		}

		private void localServices_DesignChanged(object sender, EventArgs e)
		{
			SetApplicationDesign();
		}

		private void localServices_FontsChanged(object sender, EventArgs e)
		{
			SetApplicationFonts();
		}

		private void pmDataGroupMachine_PmData(object sender, PmDataEventArgs e)
		{
			bool bCustomUnitSystemChanged = false;
			foreach (PmDataItem pmDataItem in e.PmDataItems)
			{
				if (pmDataItem.PmId.Equals("Machine.MachineType"))
				{
					_Header.MachineType = pmDataItem.GetValue(0);
				}
				else if (pmDataItem.PmId.Equals("Machine.SerialNr"))
				{
					_Header.SerialNr = pmDataItem.GetValue(0);
				}
				else if (pmDataItem.PmId.Equals("Machine.Logo"))
				{
					try
					{
						// use design specific logo
						string filename = pmDataItem.GetValue(0);
						if (filename != "")
						{
							Image image = MF.Services.GetDesignSpecificImage(filename);
							_Header.Logo = image;
						}
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId.Equals("Machine.CurrentDesign"))
				{
					try
					{
						// Changing the current type and reloading "Design" fires the design
						// handlers, which then repaint.
						MF.Services.PmDataViewForSetup.SetCurrentType("Design", pmDataItem.GetValue(0));
						MF.Services.PmDataViewForSetup.Load("Design");
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId.Equals("Machine.CurrentFonts"))
				{
					try
					{
						MF.Services.PmDataViewForSetup.SetCurrentType("Fonts", pmDataItem.GetValue(0));
						MF.Services.PmDataViewForSetup.Load("Fonts");
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId.Equals("Machine.CurrentUnitSystem"))
				{
					try
					{
						// store at working views
						string currentUnitSystem = pmDataItem.GetValue(0);
						MF.Services.PmDataViewForSetup.CurrentUnitSystem = currentUnitSystem;
						MF.Services.PmDataViewForOperation.CurrentUnitSystem = currentUnitSystem;
						if (MF.Services.PmDbDataView != null)
						{
							MF.Services.PmDbDataView.CurrentUnitSystem = currentUnitSystem;
						}

						// hide custom unit system node, if not used
						if (MF.Services.GetConfigAttribute("UserInterface/HideCustomUnitSystemIfUnused", "false") == "true")
						{
							NavNode [] mediaManagerNavNodes = MF.Services.NavigationController.GetNavNodesByNavigatableType(typeof(PageCustomUnitSystem));
							foreach (NavNode navNodeMediaManager in mediaManagerNavNodes)
							{
								// The pages are visible only when the unit system is "Custom".
								navNodeMediaManager.PutProperty("Visible", currentUnitSystem == "Custom" ? "true" : "false");
							}
						}
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}
				else if (pmDataItem.PmId.StartsWith("Machine.CustomUnitSystem"))
				{
					// Custom unit items are only flagged in the loop and processed once after it,
					// so a batch of items adds the units once.
					bCustomUnitSystemChanged = true;
				}
				else if (pmDataItem.PmId.Equals("Machine.DisableNavigateBack"))
				{
					try
					{
						MF.Services.MatrixTaskBar.UseBrowserNavigationKeys = (pmDataItem.GetValue(0) != "1");
					}
					catch (Exception exception)
					{
						ErrorHandling.Raise(exception);
					}
				}
                else if (pmDataItem.PmId.Equals("Machine.ShowHotKeysInNavigationPosition"))
				{
					this.showHotKeysInNavigationPosition = (pmDataItem.GetValue(0) == "1");
					this.UpdateLabelHeaderNavigationPosition();
				}
			}

			// add here the custom unit system
			if (bCustomUnitSystemChanged)
			{
				try
				{
					string[] siUnitIds = MF.Services.PmDataViewForSetup.GetValues("Machine.CustomUnitSystem.SIUnitID");
					for (int i = 0; i < siUnitIds.Length; i++)
					{
						// Rows with an empty SI unit ID are skipped; all three views get equal
						// units for each remaining row.
						if (siUnitIds[i] != "")
						{
							string unitId = MF.Services.PmDataViewForSetup.GetValue("Machine.CustomUnitSystem.UnitID", i);
							float offsetFromSI = MF.Services.PmDataViewForSetup.GetFloatValue("Machine.CustomUnitSystem.OffsetFromSI", i);
							float factorFromSI = MF.Services.PmDataViewForSetup.GetFloatValue("Machine.CustomUnitSystem.FactorFromSI", i);
							MF.Services.PmDataViewForSetup.AddUnit("Custom", new Unit(siUnitIds[i], unitId, offsetFromSI, factorFromSI));
							MF.Services.PmDataViewForOperation.AddUnit("Custom", new Unit(siUnitIds[i], unitId, offsetFromSI, factorFromSI));
							if (MF.Services.PmDbDataView != null)
							{
								MF.Services.PmDbDataView.AddUnit("Custom", new Unit(siUnitIds[i], unitId, offsetFromSI, factorFromSI));
							}
						}
					}

					// The change event fires only when Custom is the active system; otherwise the
					// units are stored without any notification.
					if (MF.Services.PmDataViewForSetup.GetValue("Machine.CurrentUnitSystem", 0) == "Custom")
					{
						MF.Services.PmDataViewForSetup.FirePmUnitSystemChanged();
					}
				}
				catch (Exception exception)
				{
					ErrorHandling.Raise(exception);
				}
			}
		}

		public void pviCom_PviError(object sender, de.dordato.util.StringEventArgs e)
		{
			try
			{
				// Check result.
				if (e.Data.Equals("PVI-Timeout"))
				{
					de.dordato.messaging.Message msg = MF.Services.SystemMessagingService.GetMessage("E0001");

					// Create the first message!
					if (msg != null)
					{
						// Message E0001 exists. Activate again.
						MF.Services.SystemMessagingService.ActivateMessage("E0001");
					}
					else
					{
						// Create message E0001 with "ActiveMessageCreation".
						MF.Services.SystemMessagingService.CreateActiveMessage("E0001", 4, "", 5000);
					}
				}
			}
			catch {}
		}

		private void matrixTaskBar_Selected(object sender, StringEventArgs e)
		{
			UpdateLabelHeaderNavigationPosition();
		}

		private void matrixTaskBar_AfterNavigatableActivated(object sender, de.dordato.util.StringEventArgs e)
		{
			UpdateLabelHeaderNavigationPosition();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);

			// Runs only on the first activation. The window is minimized and restored around the
			// resize to force a full redraw at 0,0 in the configured size.
			if (bActivatedFirst)
			{
				bActivatedFirst = false;

				// make sure the window is drawn again right in case of an old transparent
				FormWindowState holdWindowState = this.WindowState;
				this.WindowState = FormWindowState.Minimized;
				if (!MF.Services.WindowSize.IsEmpty)
					this.Bounds = new Rectangle(new Point(0, 0),	// upper left corner of the client area
						new Size(MF.Services.WindowSize.Width, MF.Services.WindowSize.Height));
				this.WindowState = holdWindowState;

			}
			// Runs on every activation.
			this.matrixTaskBar.ResetDynamicButtons();
		}

		private bool showHotKeysInNavigationPosition = false;

		internal void UpdateLabelHeaderNavigationPosition()
		{
			try
			{
				NavNode mainNavNode = matrixTaskBar.NavigationController.CurrentNode;
				if (mainNavNode != null)
				{
					TranslateService ts = MF.Services.TranslateServiceGeneral;
					string	hotKey;
					string subNodeText;

					if (mainNavNode.Navigatable != null )
					{
						if (mainNavNode.Navigatable.NavigationHelper.SubNavNode != null )
						{
							NavNode subNavNode = mainNavNode.Navigatable.NavigationHelper.SubNavNode;
						
							// The sub node is joined after the main text. Example: "(2) Setup >
							// (1) Axis".
							subNodeText = " > ";
							if (this.showHotKeysInNavigationPosition) 
							{
								string navSubHotKey = subNavNode.GetProperty("HotKey");
								subNodeText += navSubHotKey == "" ?	"" : "(" + navSubHotKey + ") ";
							}		
							subNodeText += subNavNode.TextIsTranslatable ? ts.Translate(subNavNode.Text, subNavNode.TextReplacements): subNavNode.Text;
						}
						else
							subNodeText = "";
					}
					else	// not supposed to happen
						subNodeText = "";
					
					if (this.showHotKeysInNavigationPosition) 
					{
						string navMainHotKey = mainNavNode.GetProperty("HotKey");
						hotKey = navMainHotKey == "" ?	"" : "(" + navMainHotKey + ") ";
					}
					else
						hotKey = "";

					subNodeText = hotKey + (mainNavNode.TextIsTranslatable ? ts.Translate(mainNavNode.Text, mainNavNode.TextReplacements): mainNavNode.Text) + subNodeText;
                    // Walks upward and puts every ancestor that has text in front; ancestors with
                    // empty text, such as the root, are left out.
                    for (mainNavNode = mainNavNode.ParentNode; mainNavNode != null; mainNavNode = mainNavNode.ParentNode)
					{
						if (mainNavNode.Text.Equals(""))
						{
							// ignore it
						}
						else
						{
							if (this.showHotKeysInNavigationPosition) 
							{
								string navParentHotKey = mainNavNode.GetProperty("HotKey");
								hotKey = navParentHotKey == "" ?	"" : "(" + navParentHotKey + ") ";
							}
							else
								hotKey = "";

							if (mainNavNode.TextIsTranslatable)
							{
								subNodeText = hotKey + ts.Translate( mainNavNode.Text, mainNavNode.TextReplacements) + " > " + subNodeText;
							}
							else
							{
								subNodeText = hotKey + mainNavNode.Text + " > " + subNodeText;
							}
						}
					}

					_Header.NavigationPosition = subNodeText;

				}
				else
				{
					_Header.NavigationPosition = "";
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}
		
		private void winFormTranslator_AfterLanguageChange(object sender, System.EventArgs e)
		{
			string sCurrentUser = MF.Services.UserManager.CurrentUser;
			if (sCurrentUser.Equals(""))
			{
				if (_Header != null)
				{
                    // The German source text is the translation key for the no-user label.
                    _Header.User = MF.Services.TranslateServiceGeneral.Translate("Kein Benutzer");
				}
			}

			UpdateLabelHeaderNavigationPosition();
		}

        private void timerDelayedLoad_Tick(object sender, System.EventArgs e)
		{
			timerDelayedLoad.Enabled = false;
		}

		private void ErrorHandling_ErrorRaised(object sender, de.dordato.util.ErrorEventArgs e)
		{
			// Errors carrying an exception are treated as exceptions; errors without one are
			// reported as non-fatal messages.
			if (e.Exception != null)
			{
				MF.Services.HandleException(e.Exception);
			}
			else
			{
				MF.Services.HandleNonFatalError(e.Message);
			}
		}

		private void ProgressMonitor_ProgressChanged(object sender, System.EventArgs e)
		{
			if (MF.Services.ProgressMonitor.TaskCount > 0)
			{
				// The progress bar starts inside the navigation panel. It is moved onto the form
				// once so it can overlay the task bar, which it takes the bounds of.
				if (progressBarGlobal.Parent != null && progressBarGlobal.Parent != this)
				{
					progressBarGlobal.Parent.Controls.Remove(progressBarGlobal);
				}
				if (progressBarGlobal.Parent == null)
				{
					this.Controls.Add(progressBarGlobal);
				}
				progressBarGlobal.Bounds = this.matrixTaskBar.Bounds;

				progressBarGlobal.BringToFront();
				
				int iCurrent = MF.Services.ProgressMonitor.GetCurrentValue(0);
				int iUpperLimit = MF.Services.ProgressMonitor.GetCompleteValue(0);

				// make sure the displayed value still stays inside of the limits.
				if (iUpperLimit < progressBarGlobal.Value)
				{
                    progressBarGlobal.Value = iCurrent;
					progressBarGlobal.Maximum = iUpperLimit;
				}
				else
				{
					progressBarGlobal.Maximum = iUpperLimit;
					progressBarGlobal.Value = iCurrent;
				}
			}
			else
			{
				// The bar is not hidden when idle; it is sent behind the other controls.
				progressBarGlobal.SendToBack();
			}
			
		}
		
		private void MessageDisplayMain_MessageAppearanceChanged(object sender, EventArgs e)
		{
			// Set colors dynamically to the current MessageAppearance which a Message defines
			de.dordato.messaging.MessageAppearance currentMessageAppearance = ((MatrixHeader)_Header).MessageDisplayMain.CurrentMessageAppearance;
			MF.Services.HeaderBackgroundColor = currentMessageAppearance.HeaderBackColor;
			MF.Services.HeaderForegroundColor = currentMessageAppearance.HeaderForeColor;
			((Control)_Header).BackColor = currentMessageAppearance.HeaderBackColor;
			((Control)_Header).ForeColor = currentMessageAppearance.HeaderForeColor;			
		}

		public override PmTouchInputMgr PmTouchInputMgr
		{
			get
			{
				return this.pmTouchInputMgr;
			}
		}
	}
}
