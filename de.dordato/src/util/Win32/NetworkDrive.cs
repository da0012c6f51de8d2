using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Threading;
using System.Management;
using de.dordato.winforms;

namespace de.dordato.util.Win32
{
    /// <summary>
    /// Helper class for mapping LAN shares as Windows drive letter
    /// </summary>
    public class NetworkDrive
    {
        #region DLLImports

        // Use DLLImport to import the WNetAddConnection2 function from the
        // mpr.dll
        // Instead of returning a specific error, it returns an error code.
        // A non-zero return value indicates failure.
        // See this page (http://msdn.microsoft.com/en-us/library/aa385413(VS.85).aspx)
        // for all the error codes and what each represents.
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2")]
        static extern Int32 WNetAddConnection2(
            ref StructNetResource netResource, // = New StructNetResource
            StringBuilder sbPassword,
            StringBuilder sbUsername,
            int nFlags
            );

        // Simalar to WNetAddConnection2, except it accepts the hWnd as an extra parameter.
        // This would be used mostly in a windows application. The owner window for
        // dialog boxes. If hwndOwner is NULL, any dialog boxes use by the provier
        // are system modal. If hwindOwner is not NULL, the dialog boxes are owner
        // modal.
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection3")]
        static extern Int32 WNetAddConnection3(
            Int32 hWnd,
            ref StructNetResource netResource,
            StringBuilder sbPassword,
            StringBuilder sbUsername,
            int nFlags
            );

        // This call deletes all persistent record of the network connections.
        // Connections that are currently active are left alone, but will not restored
        // on the next logon.
        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2")]
        static extern Int32 WNetCancelConnection2(
            StringBuilder sbName,
            int nFlags,
            int nForce
            );

        // This API provides the standard Universal Naming Convention (UNC) connection
        // dialog. The dialog can be run synchronously in modal or modeless mode, or
        // asynchronously in modeless mode. The function returns immediately but the
        // connections do not take place until the user selects OK in the dialog.
        // If the nFlags has a synchronous mode, the return value is WN_SUCCESS on succesful
        // connection.
        [DllImport("mpr.dll", EntryPoint = "WNetConnectionDialog")]
        static extern Int32 WNetConnectionDialog(
            Int32 hWnd,
            Int32 nType
            );

        // This API provides the standard UNC disconnection dialog. The dialog can be
        // run synchronously in modal or modeless mode, or asynchronously in modeless
        // mode. The fuunction returns immediately but the disconnections do not take
        // palce until the user has selected OK in the dialog.
        [DllImport("mpr.dll", EntryPoint = "WNetDisconnectDialog")]
        static extern Int32 WNetDisconnectDialog(
            Int32 hWnd,
            Int32 nType
            );

        #endregion

        #region Constants

        // Dword that specifies the type of resource to enumerate. If this parameter
        // is 0, all network resources are enumerated. Otherwise, this parameter is
        // one or more of the following values:
        //
        //    0x00000001 - RESOURCETYPE_DISK, disk resources
        //
        //    0x00000002 - RESOURCETYPE_PRINT, print resources
        //
        //    0x00000004 - RESOURCETYPE_RESERVED, reserved
        //
        private const int RESOURCETYPE_DISK = 1;

        // Connect Using a persistent connection. The system persistently attempts to
        // restore the connection at logon.
        private const int CONNECT_UPDATE_PROFILE = 0x1;

        // Connect Interactively. If this option is not set, the system returns an error
        // a connection cannot be made without prompting the user.
        private const int CONNECT_INTERACTIVE = 0x08;

        // Prompt the user for resources and save the results to the persistent profile.
        private const int CONNECT_PROMPT = 0x10;

        // Connect to the resource even if the resource is already remembered.
        private const int CONNECT_REDIRECT = 0x80;

        // Connect to the resource without using the information stored in the .
        private const int CONNECT_COMMANDLINE = 0x800;

        // Save the connection credentials in the credential manager.
        private const int CONNECT_CMD_SAVECRED = 0x1000;

        #endregion

        // does it override an existing connection?
        private bool _force;

        #region handle Mapping events

        public event EventHandler JobFinished; // Event is fired every time a drive is mapped, unsynchronized

        protected void OnJobFinished() {
            // Every path of both worker methods ends here, including early failures. Subscribers
            // should read ErrorText in the handler to tell success from failure.
            WinFormUtils.FireEventSynchronized(this.JobFinished, this, EventArgs.Empty); // typesafe EventArgs.Empty (even static is not CLR-safe!)
        }

        #endregion

        #region Member variables


        // Every non Public Non-static Method uses these instance variables when called
        private string _shareName = "";

        private string _localDrive = "";

        private string _username = "";

        private string _password = "";

        private string _errorText = "";

        // Serializes the queued jobs, because they share the fields above
        private readonly object _jobLock = new object();

        #endregion
        #region Methods

        /// <summary>
        /// The MapDrive Function calls the private WNetAddConnection2 function, and
        /// passes it the required variables. If pvtUserName is passed an empty string,
        /// the function assumes that login credentials are not meant to be passed to
        /// the remote computer, or that they have already been set.
        /// The function does some basic error checking, and assumes that if pvtPassword
        /// or pvtUserName are not empty, they both need to be populated. If they are
        /// they are passed as null.
        /// This function does basic pinging to ensuer that the remote computer is online.
        /// This is done in a seperate non-cancelling thread. Therefore the function
        /// could take 20 seconds +.
        /// </summary>
        /// <param name="sShareName">name of the share to be connected to, UNC-Format</param>
        /// <param name="sLocalDrive">selected local drive letter to be shared</param>
        /// <param name="sUsername">username to access resource (optional)</param>
        /// <param name="sPassword">password to access resource (optional)</param>
        /// <param name="bForce">delete old connections (to the resource) before a new one is created</param>
        public void MapDrive(string sShareName, string sLocalDrive, string sUsername, string sPassword, bool bForce)
        {
            // Each job sets the instance fields and runs while holding one lock, so a second
            // MapDrive or UnMapDrive call does not change the values another job uses.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                lock (_jobLock)
                {
                    _shareName = sShareName;
                    _localDrive = sLocalDrive;
                    _username = sUsername;
                    _password = sPassword;
                    _force = bForce;
                    this.RunMapDrive(state);
                }
            }); // don't cancel running threads (f.e. WNetAddConnection2)
        }

        /// <summary>
        /// public method to UnMap a network drive. (Starts a thread that unmaps a specified
        /// network drive)
        /// </summary>
        /// <param name="localDrive">drive that should be unmapped</param>
        public void UnMapDrive(string localDrive, bool bForce) 
        {
            // This reuses the same fields as MapDrive, so they are set and used while holding
            // the same lock.
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                lock (_jobLock)
                {
                    _localDrive = localDrive;
                    _force = bForce;
                    this.RunUnMapDrive(state);
                }
            }); // don't cancel running threads (f.e. WNetAddConnection2)
        }

        /// <summary>
        /// Get the error message from a failed mapping operation, either by
        /// calling the "MapDrive()" or "UnMapDrive()" function
        /// </summary>
        public string ErrorText { get { return _errorText; } }

        /// <summary>
        /// Run Method to map a drive by use of a static method queued by a threadpool
        /// </summary>
        /// <param name="args">Not in use here</param>
        private void RunMapDrive(object args)
        {
            // This clears the text from the previous job so an empty ErrorText after the event
            // means success.
            _errorText = "";

            // format input data!
            if (_localDrive.Length >= 1) _localDrive = _localDrive.Substring(0, 1) + ":";
            else _localDrive = "";

            // smoke test
            if ((_localDrive == "") || (_shareName == ""))
            {
                // The event is raised even on this early exit, so every queued job signals exactly
                // once.
                _errorText = string.Format("Incomplete information for connecting a network share: local drive letter is '{0}' and share name is '{1}'!", _localDrive, _shareName);
                OnJobFinished();
                return;
            } 

            // ok, connecting network share

            // First try to DISCONNECT any existing connection - this maybe useful (optional)
            StructNetResource structNetResource = new StructNetResource();
            structNetResource.nScope = 2;
            structNetResource.nType = RESOURCETYPE_DISK;
            structNetResource.nDisplayType = 3;     // Generic
            structNetResource.nUsage = 1;

            structNetResource.sRemoteName = _shareName;
            structNetResource.sLocalName = _localDrive;

            // An empty string is turned into null so no explicit credentials are meant to be sent.
            if (_username == "") _username = null;
            if (_password == "") _password = null;

            // we should force a new connection?
            if (_force == true)
            {
                // realize /persist will let Windows remember the drive between sessions.
                try
                {
                    StringBuilder name = new StringBuilder(_localDrive);
                    // Inside this branch _force is always true, so the force argument is always 1.
                    // Flags 0 leaves the user profile untouched.
                    int result = NetworkDrive.WNetCancelConnection2(name, 0, _force ? 1 : 0); // don't persist!
                    if (result > 0)
                    {
                        // 2250 is accepted here as "nothing to disconnect", so the connect step
                        // still runs. Any other positive code ends the job before connecting.
                        if (result != 2250) // network connection does not exist already
                        {
                            _errorText = "System error " + result.ToString() + " (" + ApiCalls.GetSystemErrorMessage(result) + ")";
                            OnJobFinished();
                            return; // should return only, when not connected before
                        }
                    }
                }
                catch
                {
                    // do nothing
                }
            }
            // now connect a network share to a local drive!   
           

            StringBuilder sbPassword = new StringBuilder(_password);
            StringBuilder sbUsername = new StringBuilder(_username);

            // Flags 0 means the connection is not remembered at the next logon.
            Int32 result2 = WNetAddConnection2(
                ref structNetResource, // share and local drive data
                sbPassword,
                sbUsername,
                0       // connection should temporary (not be saved)!
                );

            // Only positive return codes count as failure.
            if (result2 > 0)
                _errorText = "System error " + result2.ToString() + " (" + ApiCalls.GetSystemErrorMessage(result2) + ")";

            OnJobFinished();
        }

        /// <summary>
        /// RunNetworkDrive function executed by a worker thread
        /// </summary>
        private void RunUnMapDrive(object args)
        {
            _errorText = "";

            // format input data!
            if (_localDrive.Length >= 1) _localDrive = _localDrive.Substring(0, 1) + ":";
            else _localDrive = "";

            StringBuilder localDrive = new StringBuilder(_localDrive);

            // _force becomes the force argument, 1 or 0. Flags 0 leaves the profile unchanged.
            int result = NetworkDrive.WNetCancelConnection2(localDrive, 0, _force ? 1 : 0); // don't persist!

            if (result > 0)
            {
                _errorText = "System error " + result.ToString() + " (" + ApiCalls.GetSystemErrorMessage(result) + ")";
            }

            OnJobFinished();
        }

        /// <summary>
        /// The MapDrive Function calls the private WNetAddConnection2 function, and
        /// passes it the required variables. If pvtUserName is passed an empty string,
        /// the function assumes that login credentials are not meant to be passed to
        /// the remote computer, or that they have already been set.
        /// The function does some basic error checking, and assumes that if pvtPassword
        /// or pvtUserName are not empty, they both need to be populated. If they are
        /// they are passed as null.
        /// This function does basic pinging to ensuer that the remote computer is online.
        /// This is done in a seperate non-cancelling thread. Therefore the function
        /// could take 20 seconds +.
        /// Function call WNetAdConnection2 return value on failure, see 
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/system_error_codes__0-499_.asp 
        /// public static is a shared method
        /// </summary>
        /// <param name="frmParentForm">
        /// Form handle for parent form
        /// </param>
        /// <param name="sUsername">
        /// The username used to connect to Server
        /// </param>
        /// <param name="sPassword">
        /// The password for the username
        /// </param>
        /// <param name="sLocalDrive">
        /// The local drive to be assigned (ie "K:").
        /// Note no trailing slash
        /// </param>
        /// <param name="sShareName">
        /// The sharename should be in the form of \\COMPUTERNAME\SHARENAME
        /// There is no trailing slash
        /// </param>
        /// <param name="bForce">
        /// ignore possible errors on unmapping network drive (i.e., drive wasn't mapped)?
        /// </param>
        /// <returns>System error message or empty (succeeded)</returns>
        public static string MapDrive(Form frmParentForm, string sShareName, string sLocalDrive, string sUsername, string sPassword, bool bSaveCredentials, bool bPersistent, bool bForce)
        {
            string result = "";

            Int32 FormHandle = 0;
            // A null form gives handle 0, which selects WNetAddConnection2 and no interactive
            // flags.
            if (frmParentForm != null) FormHandle = frmParentForm.Handle.ToInt32();

            // Format input
            if (sLocalDrive.Length>=1) sLocalDrive = sLocalDrive.Substring(0,1) + ":";
            else sLocalDrive = "";

            // ok, connecting network share

            // First try to DISCONNECT any existing connection - this maybe useful (optional)
            StructNetResource structNetResource = new StructNetResource();
            structNetResource.nScope = 2;
            structNetResource.nType = RESOURCETYPE_DISK;
            structNetResource.nDisplayType = 3;     // Generic
            structNetResource.nUsage = 1;

            structNetResource.sRemoteName = sShareName;
            structNetResource.sLocalName = sLocalDrive;

            // Connection Options flag, default: just redirect the drive
            int flag = 0;
            // Each flag is a distinct bit, so adding them gives the same result as OR-ing them.
            // For example, saving credentials plus persistent gives 0x1001, and with a parent form
            // this becomes 0x1019.
            if (bSaveCredentials) flag = flag + CONNECT_CMD_SAVECRED;
            if (bPersistent) flag = flag + CONNECT_UPDATE_PROFILE;
            // A non-zero handle also selects WNetAddConnection3 below, so the interactive flags
            // always go together with an owner window.
            if (FormHandle > 0) flag = flag +
                CONNECT_INTERACTIVE + // interactive is must is parent form is set ...
                CONNECT_PROMPT;       // there is still no effect 'at all'!!! (WNetAddConnection3()?)

            // Empty credentials are mapped to null, as in the worker path.
            if (sUsername == "") sUsername = null;
            if (sPassword == "") sPassword = null;

            // Now try to (force) connect the drive
            if(bForce)
            {
                try
                {
                    // The returned error string is discarded. A failed disconnect never stops the
                    // connect attempt, and bPersistent also decides whether the forced disconnect
                    // updates the profile.
                    UnMapDrive(sLocalDrive, bPersistent, true);
                }
                catch { } // do nothing, just try to make a clean new connection
            } // force old connection to be erased?

            StringBuilder sbPassword = new StringBuilder(sPassword);
            StringBuilder sbUsername = new StringBuilder(sUsername);

            //  Call the MapDrive local function
            Int32 result2 = 
                    (FormHandle==0)
                ? WNetAddConnection2(
                            ref structNetResource, // share and local drive data
                            sbPassword, 
                            sbUsername, 
                            flag       // connection should temporary (not be saved)!
                            )
                : WNetAddConnection3(
                            FormHandle,
                            ref structNetResource, // share and local drive data
                            sbPassword, 
                            sbUsername, 
                            flag       // connection should temporary (not be saved)!
                            );
          
            // Zero means success and leaves the empty string. Any positive code is turned into its
            // system message text.
            if (result2>0)
                result = ApiCalls.GetSystemErrorMessage(result2); //System error!, same  function call

            return result;
        }

        /// <summary>
        /// finds free drive letters by inspecting the used logical drives in the system
        /// </summary>
        /// <returns>array of free drive letters (f.e. D: ... Z:)</returns>
        public static string[] GetFreeDriveLetters()
        {
            string[] driveNames = System.IO.Directory.GetLogicalDrives(); // "A:\\", "C:\\", "D:\\", ...
            // Check full alphanumerical range
            DriveInfo[] driveInfos = DriveInfo.GetDrives();
            List<string> currentDriveNames = new List<string>(driveInfos.Length);
            // skipped drive letters for A and B, mostly legacy and never used ...
            string[] possibleDrivesNames = new string[] { 
                "D:", "E:", "F:", "G:", "H:", "I:", "J:", "K:", "L:", "M:",
                "N:", "O:", "P:", "Q:", "R:", "S:", "T:", "U:", "V:", "W:", "X:", "Y:", "Z:" };
            // "A:", "B:", "C:" never used, because almost all machines has a A and C drive, don't check it ...
            int maxFreeDrivesCount = possibleDrivesNames.Length - driveInfos.Length; // up to 23 drives can be used, list is initialized minimum() with this value ...
            List<string> freeDriveLetters = new List<string>(maxFreeDrivesCount);

            foreach (DriveInfo drive in driveInfos)
            {
                // String.Replace(..) and String.Remove(..) does not work with '\\' ...
                string driveName = drive.Name.Replace(Path.DirectorySeparatorChar.ToString(), "");
                currentDriveNames.Add(driveName);
            }

            foreach (string possibleDriveName in possibleDrivesNames)
            {
                // A:, B: and C: are never returned, even when they are free, because they are not
                // in the candidate list.
                if (currentDriveNames.Contains(possibleDriveName) != true) // drive name isn't used, so it is free!
                    freeDriveLetters.Add(possibleDriveName);
            }

            // The letters come back in alphabetical order, D: first.
            return freeDriveLetters.ToArray();
        }

        /// <summary>
        /// provides information for a drive name
        /// </summary>
        /// <param name="sDriveLetter">selected drive name</param>
        /// <returns>returns drive info object for selected drive (if found) or null</returns>
        public static DriveInfo GetDriveInfo(string sDriveLetter)
        {
            DriveInfo driveInfo = null;
            if (!string.IsNullOrEmpty(sDriveLetter)) {
                // This normalises to the DriveInfo.Name form. For example, "d" or "d:" becomes
                // "D:\\".
                sDriveLetter = sDriveLetter.Substring(0,1).ToUpper()+":\\";
                DriveInfo[] driveInfos = DriveInfo.GetDrives();
                for (int i = 0; i < driveInfos.Length; i++)
                {
                    // The comparison is done in upper case. If nothing matches, null is returned.
                    if (driveInfos[i].Name.ToUpper() == sDriveLetter)
                        driveInfo = driveInfos[i];

                }

            }
            return driveInfo;
        }

        /// <summary>
        /// gives back all the used drive letters with network connections and the labels (which include f.e. the network path)
        /// </summary>
        /// <param name="saDriveServerPaths">list of server paths for the network drives</param>
        /// <returns>array of volume labels (f.e. D: ... Z:)</returns>
        public static string[] GetUsedDriveLetters(ref string[] saDriveServerPaths)
        {
            DriveInfo[] driveInfos = DriveInfo.GetDrives();
            List<string> currentDriveNames = new List<string>(driveInfos.Length);
            List<string> driveVolumeLabels = new List<string>(driveInfos.Length);
            foreach(DriveInfo drive in driveInfos) {
                // Only network drives are collected, so local and removable letters never appear
                // in the result.
                if (drive.DriveType == DriveType.Network)
                {
                    // String.Replace(..) and String.Remove(..) does not work with '\\' ...
                    string driveName = drive.Name.Replace(Path.DirectorySeparatorChar.ToString(), "");
                    currentDriveNames.Add(driveName);
                    driveVolumeLabels.Add(drive.VolumeLabel);
                }
            }


            // Get drives and service pathes (or by WMI)
            Dictionary<string, string> driveServerAssoc = new Dictionary<string, string>();
            try
            {
                // Setup scope and query
                ManagementScope msc = new ManagementScope();
                // WMI DriveType 4 selects network drives, the same set as DriveType.Network above.
                ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType= 4");

                ManagementObjectSearcher mos = new ManagementObjectSearcher(msc, oq);
                // Get results
                ManagementObjectCollection moc = mos.Get();

                foreach (ManagementObject mo in moc)
                {
                    // DeviceID has the form "K:", matching the names built above. The indexer is
                    // used instead of Add so a repeated key overwrites rather than throws.
                    driveServerAssoc[mo["DeviceID"].ToString()] = mo["ProviderName"].ToString();
                }
            }
            catch { }

            // The two arrays run in parallel: saDriveServerPaths[i] belongs to the returned letter
            // at index i.
            saDriveServerPaths = new string[currentDriveNames.Count]; // custom output parameter: give back all paths at once ...

            for(int i=0; i<currentDriveNames.Count; i++) {
                string devID = currentDriveNames[i];
                string sServerPath;

                // On a miss, TryGetValue sets sServerPath to null, so entries without a WMI match
                // stay null.
                driveServerAssoc.TryGetValue(devID, out sServerPath);
                saDriveServerPaths[i] = sServerPath;
            }

            return currentDriveNames.ToArray();
        }

        /// <summary>
        /// Overload of the GetUsedDriveLetters() method to reduce parameters if not needed ...
        /// </summary>
        /// <returns>array of used network drive letters</returns>
        public static string[] GetUsedDriveLetters()
        {
            // The paths array is only a placeholder for the ref argument and is discarded.
            string[] saDriveServerPaths = new string[0];
            return GetUsedDriveLetters(ref saDriveServerPaths);
        }

        /// <summary>
        /// The UnMapDrive Function Disconnects a specified drive
        /// Uses WNetCancelConnection2()
        /// This is needs to be public for a .Net Class Library
        /// This is Public and Static so that it can be called without creating an Instance
        /// </summary>
        /// <param name="localDrive">
        /// Connected (mapped) drive letter. (ie."K:").
        /// This must be given. No trailing slash
        /// </param>
        /// <param name="persistent">
        /// Takes affect on the users profile
        /// If true it will be remembered next time the users logs in
        /// </param>
        /// <returns>Sucess or failure as string</returns>
        public static string UnMapDrive(string localDrive, bool persistent, bool bForce)
        {
            string result = "";
            int ConnectParam = 0;
            // With persistent set, the profile is updated as well, so the drive is not restored at
            // the next logon.
            if (persistent) ConnectParam += NetworkDrive.CONNECT_UPDATE_PROFILE;
            // No normalisation is done here, so callers must pass the form "K:".
            StringBuilder name = new StringBuilder(localDrive); // specified drive letter
            int result2 = NetworkDrive.WNetCancelConnection2(
                name, // name of the local redirected device
                ConnectParam,       // persists, after reboot, otherwise temporary
                System.Convert.ToInt32(bForce)    // forces disconnection (resource could be locked!)
                );

            // Code 2250 is treated as success, so unmapping a drive that is not connected returns
            // an empty string.
            if ((result2 > 0) && (result2 != 2250)) // no connection exists to the local redirected device (but error is not interesting)
                result = ApiCalls.GetSystemErrorMessage(result2); //System error!, same  function call as for connecting ...

            return result;
        }

        /// <summary>
        /// Creates the standard Windows Form and function to add
        /// a new network drive... Windows -> Connect To -> NetworkDrive Type
        /// </summary>
        /// <param name="frmParentForm">parent form that calls the dialog</param>
        /// <returns>success or failre as String</returns>
        public static string ShowConnectDialog(Form frmParentForm)
        {
            // f.e. call: ShowConnectDialog(this);
            string result = "Parent form is 'null'";
            // Unlike the disconnect dialog, a null parent returns a message and shows no dialog.
            if (frmParentForm != null)
            {
                result = string.Empty;

                // Get the handle for the caller window
                Int32 formHandle = frmParentForm.Handle.ToInt32();

                // Invoke system OpenFileDialog (see http://forums.devx.com/archive/index.php/t-197127.html)
                Int32 result2 = NetworkDrive.WNetConnectionDialog(
                                formHandle, // window handle for owner dialog box
                                RESOURCETYPE_DISK // drive connection option
                                ); // synchronous ..

                // Bring form back to the from after dialog closed (with successfull connection)
                frmParentForm.BringToFront();

                // A positive code, including a cancelled dialog, is returned as message text. Zero
                // leaves the empty string.
                if (result2 > 0) result = ApiCalls.GetSystemErrorMessage(result2); //System error!
                
                // Explanation by MicroSoft C++ (5.2 API):
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/monarch/help/connectiondialog.htm
                // Retrieves NO_ERROR if the connection was made, ERROR_CANCELLED if the user
                // cancelled the dialog box, or ERROR_EXTENDED_ERROR if a network-specific error
                // occurred.
            }
            return result;
        }

        /// <summary>
        /// Create standard windows dialog to disconnect a drive
        /// </summary>
        /// <param name="frmParentForm">parent form that calls the dialog</param>
        /// <returns>sucess or failure or standard errors as String ("" is success)</returns>
        public static string ShowDisconnectDialog(Form frmParentForm)
        {
            string result = "";
            Int32 FormHandle = 0;

            // A null form gives handle 0, so the dialog is shown without an owner.
            if (frmParentForm != null) FormHandle = frmParentForm.Handle.ToInt32(); // can be null, null means 'no owner' for system dialog ..

            // Invoke system OpenFileDialog (see http://forums.devx.com/archive/index.php/t-197127.html)
            Int32 result2 = NetworkDrive.WNetDisconnectDialog(
                            FormHandle, // window handle for owner dialog box (Form is owner of system desktop when null)
                            RESOURCETYPE_DISK // drive connection option
                            ); // synchronous ..

            // Bring form back to the foreground after dialog closed
            if (frmParentForm != null) frmParentForm.BringToFront();

            // http://windowssdkbkup.codeplex.com/SourceControl/latest#Win8SDK/include/ext/WinNetWK.h 
            // ERROR_NO_NETWORK 1222L (L"No network provider accepted the given network path.") Because no dialog box implemented ...
            if (result2 > 0) result = ApiCalls.GetSystemErrorMessage(result2); //System error!

            return result;
        }

        public static bool CheckShareExists(string serverName, string shareName, string userName, string password)
        {
            string errorText;
            // This discards the error text, so a failure to reach the server also just returns
            // false.
            return CheckShareExists(serverName, shareName, userName, password, out errorText);
        }

        public static bool CheckShareExists(string serverName, string shareName, string userName, string password, out string errorText)
        {
            errorText = string.Empty;
            List<string> shareNames = new List<string>();
            try
            {
                ConnectionOptions co = new ConnectionOptions();
                // Packet privacy and impersonation are set before Connect, because the options are
                // fixed when the scope connects.
                co.Authentication = AuthenticationLevel.PacketPrivacy;
                co.Impersonation = ImpersonationLevel.Impersonate;
                co.EnablePrivileges = true;
                // serverName is put directly in front of the namespace path. For example,
                // "\\\\srv" gives "\\\\srv\\root\\cimv2", so it must already include the leading
                // backslashes.
                ManagementScope scope = new ManagementScope(serverName + "\\root\\cimv2", co);
                scope.Connect();

                // Get shares AND spezial shares ...
                SelectQuery oQuery = new SelectQuery("select * from win32_share");

                //Querying
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(scope, oQuery))
                {
                    ManagementObjectCollection oCollection = oSearcher.Get();
                    foreach (ManagementObject oItem in oCollection)
                        shareNames.Add(oItem["Name"].ToString());
                }
            }
            catch (Exception ex)
            {
                // Could not .. error connecting to remote
                errorText = "Exception: " + ex.Message;
            }
            // The match uses List.Contains and is case-sensitive. If an exception occurs, the list
            // is empty, the result is false, and errorText holds the exception message.
            return (shareNames.Contains(shareName));
        }
        #endregion

        /// <summary>
        /// Sequential layout keeps the native NETRESOURCE field order, so fields must not be
        /// reordered, added or removed. The two unused string fields at the end are still needed so
        /// the struct has the full size and layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] // network resource info structure
        private struct StructNetResource {
            public int      nScope;

            public int      nType;

            public int      nDisplayType;

            public int      nUsage;

            public string   sLocalName;

            public string   sRemoteName;

            private readonly string   sComment;

            private readonly string   sProvider;


        };
    }
}
