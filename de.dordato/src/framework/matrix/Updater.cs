using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;

using PmCore = de.dordato.pm.core;
using Util = de.dordato.util;
using Winforms = de.dordato.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Summary description for Updater.
	/// </summary>
	public class Updater
	{
		public string	ManifestFileLocation = ""; // might be empty

		#region Variables

		DirectoryInfo _TempDir = null;
		string sDownloadSourceFileFullName = "";
		string sDownloadTargetFileFullName = "";

		string _AvailableVersion = "";
		string _ApplicationName = "";
		string _UpdateLocation = "";
		string _UpdateFileName = "";
		string _UpdateHints = "";
		string _LastCompatibleVersion = "";

		#endregion Variables

		public Updater()
		{
		}

		public void Dispose()
		{
		}

		#region Events

		public event de.dordato.util.StringEventHandler StatusChanged;

		protected virtual void OnStatusChanged(Util.StringEventArgs e)
		{
			de.dordato.winforms.WinFormUtils.FireEventSynchronized(
				StatusChanged, this, e);
		}

		#endregion Events

		#region Update

		public delegate void CbAdditionalTasks(Util.ProgressMonitor progMon,
			ref string sDownloadSourceFileFullName, ref string sDownloadTargetFileFullName,
			DirectoryInfo diTempDir, string sManifestFileLocation);

		public void CheckForNewUpdates()
		{
			
			// versucht die aktuelle Versionsdatei vom "UpdateLocation" 
			//	herunterzuladen, das Ergebnis dieser Suche wird duekt in
			//	dieser Klasse gepeichert.

			_AvailableVersion = "";
			_ApplicationName = "";
			_UpdateLocation = "";
			_UpdateFileName = "";
			_UpdateHints = "";
			_LastCompatibleVersion = "";
			
			// aktuelles Temp-Verzeichnis versorgen
			this.TempDir.Refresh();

			// ggf. das temp-Verzeichnis loeschen
			if(this.TempDir.Exists)
			{
				Util.IO.DeleteDir(this.TempDir, true, true, true, true, false);
			}
			this.TempDir.Create();

			
			string	sUpdateManifestFileName = @"Manifest.xml";
			string	sDownloadSourceManifestFileFullName 
				= Path.Combine(this.ManifestFileLocation,  sUpdateManifestFileName);
			string	sDownloadTargetManifestFileFullName 
				= Path.Combine(TempDir.FullName,  sUpdateManifestFileName);


			// download the manifest file
			DownloadFile(sDownloadSourceManifestFileFullName,
				sDownloadTargetManifestFileFullName, null);

			// check if manifest file was downloaded sucessfully,
			// if so: parse it
			if(File.Exists(sDownloadTargetManifestFileFullName))
			{
				// load the file into xml selector
				XmlDocument xmlDocSelector = new XmlDocument();

				xmlDocSelector.Load(sDownloadTargetManifestFileFullName);
				// parse the downloaded manifest file
				ParseManifestFile(xmlDocSelector.DocumentElement);
			}
		}

		/// <summary>
		/// gets a temporary directory in ${ApplicationDir}/../Temp/
		/// </summary>
		public DirectoryInfo TempDir
		{
			get
			{
				if(_TempDir == null)
				{
					_TempDir = new DirectoryInfo(Path.Combine(
						MF.Services.ApplicationDir.Parent.FullName, "Temp") );
				}
				return _TempDir;
			}
			set
			{
				if(!Object.Equals(value, _TempDir))
				{
					_TempDir = value;
				}
			}
		}

		public void UpdateSystemBG(object oArgs)
		{
			FormProgressMonitor FrmProgMon =  oArgs as FormProgressMonitor;
			CbAdditionalTasks CbAdditionalTaskCallback = null;

			if(FrmProgMon == null)
			{
				object[] arguments = oArgs as object[];
				FrmProgMon = arguments[0] as FormProgressMonitor;
				if(arguments.Length > 1)
				{
					CbAdditionalTaskCallback = arguments[1] as CbAdditionalTasks;
				}
			}

			if(FrmProgMon != null)
			{
				Util.ProgressMonitor progMon = FrmProgMon.ProgressMonitor;

				try
				{
					System.Threading.Thread.Sleep(500);

					progMon.BeginTask("Update Application", 10);
					try
					{


						progMon.BeginTask("Download-Verzeichnis holen", 2);

						// download the zipped files from server into temp path
						try
						{
							progMon.PerformStep();

							// mache den file-Download

							sDownloadSourceFileFullName
								= Path.Combine(
								Path.Combine(ManifestFileLocation, _UpdateLocation), 
								_UpdateFileName);
							
							sDownloadTargetFileFullName 
								= Path.Combine(TempDir.FullName,  _UpdateFileName);

							DownloadFile(sDownloadSourceFileFullName, 
								sDownloadTargetFileFullName, progMon);
						}
						finally
						{
							progMon.EndTask();
						}

						//* zip-File auspacken
						progMon.BeginTask("Zip-Datei auspacken", 2);
						try
						{
							progMon.PerformStep();

							// ist der FileName ein Zip-File?
							PmCore.ZipUtils.WriteZipFile2Dir(
								sDownloadTargetFileFullName, _TempDir.CreateSubdirectory("bin").FullName);
						}
						finally
						{
							progMon.EndTask();
						}

						//* remove the zip-File from temp-Path
						progMon.BeginTask("Zip-Datei löschen", 2);
						try
						{
							progMon.PerformStep();

							File.Delete(sDownloadTargetFileFullName);
						}
						finally
						{
							progMon.EndTask();
						}

						//* Rufe optional, noch eine Additional .. funktion auf.
						if(CbAdditionalTaskCallback != null)
						{
							CbAdditionalTaskCallback(progMon, ref this.sDownloadSourceFileFullName,
								ref this.sDownloadTargetFileFullName, this.TempDir, this.ManifestFileLocation);
						}
						
						//* lösche die alten Backups
						progMon.BeginTask("Alte Sicherungskopien löschen", 2);
						try
						{
							progMon.PerformStep();


							DirectoryInfo diWorking = MF.Services.ApplicationDir.Parent;


							// Ermittle alle DirInfo's des Programm-Root-Verzeichnisses,
							// die auf _<Version>.* enden,
							// sortiert sich nach Versionsnummer
							DirectoryInfo[] diOldVersions = diWorking.GetDirectories(MF.Services.ApplicationDir.Name+"_?.?.????.*");
							long[] nVersions = new long[diOldVersions.Length];
							for(int i=0;i<nVersions.Length;i++)
							{
								nVersions[i] = GetVersionFromString(diOldVersions[i].Name.Substring(MF.Services.ApplicationDir.Name.Length + 1));
							}
							Array.Sort(nVersions, diOldVersions);


							// Lösche bis nur soviele Versionen übrigbleiben,
							// wie in der Konfig-Datei (/Update/Backups) angegeben ist.

							int DeleteCount = Math.Max(1,  PmCore.PmConversion.ToInt(
								MF.Services.GetConfigAttribute(@"Update/Backups", @"2")) );
							for(int i=0; i <= diOldVersions.Length - DeleteCount; i++)
							{
								progMon.BeginTask("Lösche " + diOldVersions[i].Name, 2);
								try
								{
									progMon.PerformStep();

									diOldVersions[i].Delete(/*Delete recursive inkl. Subdirs*/true);
								}
								finally
								{
									progMon.EndTask();
								}
							}
						}
						catch(Exception exc)
						{
							// Fehler rausgeschmissen, falls das Löschen der
							//	alten Versionen fehlschlarg war,
							//	d.h. die Datei noch irgendwo gelockt war wegen Lesezugriff
							MF.Services.HandleException(exc);
						}
						finally
						{																						
							progMon.EndTask();
						}

						//* Backup von altem System und "Ersetzen" des Programms
						Process Proc = null;
						progMon.BeginTask("Aktuelles Programmverzeichnis sichern", 2);
						try
						{
							progMon.PerformStep();


							DirectoryInfo StartDir = MF.Services.ApplicationDir;

							string     pStrArgs		= 
								@"""" // begin filename
								+ MF.Services.ApplicationDir.FullName
								+ @"."" """ // end of filename
								+  Path.Combine(StartDir.Parent.FullName, StartDir.Name
								+ "_" + MF.Services.FormMain.ApplicationVersion)
								+ @""" /s /i /e /r /h /y ";

							Proc = Process.Start("xcopy", pStrArgs);
							Proc.WaitForExit();
						}
						finally
						{
							progMon.EndTask();
						}

						if(Proc != null && Proc.ExitCode == 0)
						{
							string startDelayedFile = Path.Combine(Path.Combine(_TempDir.FullName, "bin"), "StartDelayed.exe");

							if(File.Exists(startDelayedFile))
							{
								OnStatusChanged(new Util.StringEventArgs(MF.Services.TranslateServiceGeneral.Translate("Die Anwendung wird beendet und neu gestartet")));

								Winforms.DelayedCallback call = new de.dordato.winforms.DelayedCallback();
								call.Delay = 1000;
								call.Elapsed +=
									new EventHandler(this.delayedCallbackRestartApp_Elapsed);
								call.Trigger();

								FrmProgMon.CloseSafely(System.Windows.Forms.DialogResult.OK);

								return;
							}
							else
							{
								FrmProgMon.AbortMessage = MF.Services.TranslateServiceGeneral.Translate("Die Datei " + startDelayedFile + " ist nicht im Verzeichnis!");
							}
						}
						else // xcopy-Fehler
						{
							FrmProgMon.AbortMessage = MF.Services.TranslateServiceGeneral.Translate("Fehler beim Erstellen des Backups mit 'XCOPY'.") + "\r\n\r\n"
								+ MF.Services.TranslateServiceGeneral.Translate("Rückgabewert") + ": " + Proc.ExitCode.ToString();
						}
					}
					finally
					{																						
						progMon.EndTask();
					}
				}
				
				catch(Exception e)
				{
					FrmProgMon.AbortMessage 
						= MF.Services.TranslateServiceGeneral.Translate( "Der Updateprozess wurde fehlerhaft abgebrochen!")
							+ "\r\n\r\n" + e.ToString();	// ganze e-Str ausgeben
				}
				 
				sDownloadTargetFileFullName = "";
				sDownloadSourceFileFullName = "";

				// signalize User that the Update-Dialog should close itself
				FrmProgMon.CloseSafely(System.Windows.Forms.DialogResult.Abort);

			}
		}

		/// <summary>
		/// Updates the software from the specified server.
		/// </summary>
		public void UpdateSystem()
		{
			MF.Services.FormMain.Cursor = System.Windows.Forms.Cursors.WaitCursor;

			// Abruf des Updates vom Server auf Temp
			sDownloadSourceFileFullName
				= Path.Combine(
				Path.Combine(ManifestFileLocation, _UpdateLocation), 
				_UpdateFileName);
							
			sDownloadTargetFileFullName 
				= Path.Combine(TempDir.FullName,  _UpdateFileName);

			// download the zipped files from server into temp path
			DownloadFile(sDownloadSourceFileFullName,
				sDownloadTargetFileFullName, null);

			// ist der FileName ein Zip-File
			PmCore.ZipUtils.WriteZipFile2Dir(
				sDownloadTargetFileFullName, TempDir.CreateSubdirectory("bin").FullName);

			File.Delete(sDownloadTargetFileFullName);


			// remove old, spurlose Backups
			try
			{
				DirectoryInfo diWorking = MF.Services.ApplicationDir.Parent;

				// Ermittle alle DirInfo's des Programm-Root-Verzeichnisses,
				// die auf _<Version>.* enden,
				// sortiert sich nach Versionsnummer
				DirectoryInfo[] diOldVersions = diWorking.GetDirectories(MF.Services.ApplicationDir.Name+"_?.?.????.*");
				long[] nVersions = new long[diOldVersions.Length];
				for(int i=0;i<nVersions.Length;i++)
				{
					nVersions[i] = GetVersionFromString(diOldVersions[i].Name.Substring(MF.Services.ApplicationDir.Name.Length + 1));
				}
				Array.Sort(nVersions, diOldVersions);



				// Lösche bis nur soviele Versionen übrigbleiben,
				// wie in der Konfig-Datei (/Update/Backups) angegeben ist.

				int DeleteCount = Math.Max(+1,  PmCore.PmConversion.ToInt(
					MF.Services.GetConfigAttribute(@"Update/Backups", @"2")) );
				for(int i=0; i <= diOldVersions.Length - DeleteCount; i++)
				{
					diOldVersions[i].Delete(/*Delete recursive inkl. Subdirs*/true);
				}
			}
			catch(Exception e)
			{
				MF.Services.HandleException(e);
			}



			// Bakup von altem System und "Ersetzen" des Programms
			DirectoryInfo StartDir = MF.Services.ApplicationDir;

			string     pStrArgs		= @"""" // begin filename
				+ MF.Services.ApplicationDir.FullName
				+ @"."" """ // end of filename
				+  Path.Combine(StartDir.Parent.FullName, StartDir.Name 
				+ "_" + MF.Services.FormMain.ApplicationVersion)
				+ @""" /s /i /e /r /h /y ";

			Process Proc = Process.Start("xcopy", pStrArgs);
			Proc.WaitForExit();

			if(Proc.ExitCode == 0)
			{

				string startDelayedFile = Path.Combine(Path.Combine(TempDir.FullName, "bin"),
					"StartDelayed.exe");

				if(File.Exists(startDelayedFile))
				{
					OnStatusChanged(new Util.StringEventArgs(MF.Services.TranslateServiceGeneral.Translate("Die Anwendung wird beendet und neu gestartet")));

					Winforms.DelayedCallback call = new de.dordato.winforms.DelayedCallback();
					call.Delay = 1000;
					call.Elapsed +=
						new EventHandler(this.delayedCallbackRestartApp_Elapsed);
					call.Trigger();
				}
				else
				{
					throw new ApplicationException("File '" + startDelayedFile +  "' not found.");
				}
			}
			else // xcopy-Fehler
			{
				throw new ApplicationException("Error while creating backup via 'XCOPY'. Return value was " + Proc.ExitCode.ToString() + ".");
			}

			sDownloadTargetFileFullName = "";
			sDownloadSourceFileFullName = "";
		}

		private void delayedCallbackRestartApp_Elapsed(object sender, EventArgs e)
		{
			string sUpdateDir = Path.Combine(TempDir.FullName, "bin");
			string sApplicationDir = MF.Services.ApplicationDir.FullName;

			// abschliessenden Backslash entfernen
			if(sApplicationDir.EndsWith("\\"))
			{
				sApplicationDir = sApplicationDir.Remove(sApplicationDir.LastIndexOf("\\"), 1);
			}
			if(sUpdateDir.EndsWith("\\"))
			{
				sUpdateDir = sUpdateDir.Remove(sUpdateDir.LastIndexOf("\\"), 1);
			}

			MF.Services.FinishAndRestartApplicationForUpdate("Update", sUpdateDir, sApplicationDir);
		}

		#endregion Update

		#region Helping Functions

		/// <summary>
		/// Liefert "true", falls ein UpdateFile sich im Aktuellen Verzeichnis 
		/// befindet und die Version aktueller ist.
		/// </summary>
		/// <returns></returns>
		public bool IsNewerVersionAvailable()
		{
			// aktuelle Version ist neuer
			long higherVers	= GetVersionFromString(_AvailableVersion);

			long lowerVers	= GetVersionFromString(MF.Services.FormMain.ApplicationVersion);

			if(higherVers > lowerVers) 
				return true; // true;
			else
				return false;
		}

		/// <summary>
		/// Liefert "true", falls das aktuell heruntergeladene Update noch kompatibel ist
		/// zur aktuellen Version.
		/// </summary>
		/// <returns></returns>
		public bool IsNewVersionCompatible()
		{
			// aktuelle Version ist neuer
			long higherVers	= GetVersionFromString(MF.Services.FormMain.ApplicationVersion);

			long lowerVers	= GetVersionFromString(_LastCompatibleVersion);
		
			if(higherVers >= lowerVers) 
				return true; // true;
			else
				return false;
		}

		private long GetVersionFromString(string sVersion)
		{
			string[] strVers = de.dordato.util.Parsing.getStringsFromTokenString(sVersion, '.');
			int[] iVersionTable = new int[4];
			long versionAsNumber = 0;

			// analyze the version string into an array
			for(int i=0;i<4;i++)
			{
				if(i < strVers.Length)
				{
					iVersionTable[i] = PmCore.PmConversion.ToInt(strVers[i]);
				}
				else
				{
					iVersionTable[i] = 0;
				}
			}
			// Prüft ob es einen Overflow gibt.
			if(iVersionTable[0] <= 99
				&& iVersionTable[1] <= 99
				&& iVersionTable[2] <= 9999
				&& iVersionTable[3] <= 99999)
			{
				// format: 00.00.0000.00000
				versionAsNumber 
					= iVersionTable[0] * (long)100000 * (long)10000 * (long)100
					+ iVersionTable[1] * (long)100000 * (long)10000
					+ iVersionTable[2] * (long)100000
					+ iVersionTable[3];
			}
			else
			{
				throw new ArgumentException("Illegal version number: must be like '00.00.0000.00000'");
			}
			return versionAsNumber;
		}





		/// <summary>
		/// recursively parses an XmlElement of a manifest
		/// </summary>
		/// <param name="element"></param>
		private void ParseManifestFile(XmlElement element)
		{
			try
			{
				// build a name-value list of the element's attributes
				Util.NameValueList	valueList = new Util.NameValueList();

				XmlNamedNodeMap		atts = element.Attributes;

				for(int i=0;i<atts.Count;i++)
				{
					// get name, search value, add to list
					string name = atts.Item(i).Name;
					string val  = atts.GetNamedItem(name).Value;

					valueList[name] = val;
				}
				if(element.Name.Equals("ServerApplicationInfo"))
				{
				}
				else if(element.Name.Equals("ApplicationName"))
				{
					_ApplicationName = element.InnerText;
				}
				else if(element.Name.Equals("AvailableVersion"))
				{
					_AvailableVersion = element.InnerText;
				}
				else if(element.Name.Equals("LastCompatibleVersion"))
				{
					_LastCompatibleVersion = element.InnerText;
				}
				else if(element.Name.Equals("UpdateHints"))
				{
					_UpdateHints = element.InnerText;
				}
				else if(element.Name.Equals("UpdateLocation"))
				{
					_UpdateLocation = element.InnerText;
				}
				else if(element.Name.Equals("Files"))
				{
				}
				else if(element.Name.Equals("File"))
				{
					_UpdateFileName = valueList.GetProperty("Name", "");
				}

				XmlNodeList nodes = element.ChildNodes;
				foreach(XmlNode node in nodes)
				{
					if(node is XmlElement)
					{
						XmlElement subElement = (XmlElement) node;
						ParseManifestFile(subElement);
					}
				}
			}
			catch(Exception e)
			{
				MF.Services.HandleException(e);
			}
		}

		#endregion Helping Functions

		#region Properties

		public string AvailableVersion
		{
			get
			{
				return _AvailableVersion;
			}
		}
		public string ApplicationName
		{
			get
			{
				return _ApplicationName;
			}
		}
		public string UpdateLocation
		{
			get
			{
				return _UpdateLocation;
			}
		}
		public string UpdateFileName
		{
			get
			{
				return _UpdateFileName;
			}
		}
		public string UpdateHints
		{
			get
			{
				return _UpdateHints;
			}
		}
		public string LastCompatibleVersion
		{
			get
			{
				return _LastCompatibleVersion;
			}
		}

		#endregion Properties

		#region Datei downloaden

		public void DownloadFile(string sDownloadFile, string sSaveFile, 
			Util.ProgressMonitor progMon)
		{
			// Wenn die zu schreibende Datei bereits existiert, diese löschen
				
			if(File.Exists(sSaveFile))
			{
				int iAttribute = (int)File.GetAttributes(sSaveFile) & (int)0xFFF8;
				File.SetAttributes(sSaveFile, (FileAttributes)iAttribute);
				File.Delete(sSaveFile);
			}
				
			// Verhalten je nach heruntergeladenem Fileart

			if(File.Exists(sDownloadFile)) // File == vorhanden File
			{
				File.Copy(sDownloadFile, sSaveFile);
			}
			else // File == Webressource
			{
				WebClient myWebClient = new WebClient();
				myWebClient.Proxy = (IWebProxy)MF.Services.GetWebProxy();
				myWebClient.DownloadFile(new Uri(sDownloadFile), sSaveFile);
			}
		}
		#endregion Datei downloaden
	}
}
