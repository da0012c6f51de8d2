/*
 * Connects the application to a PLC through a native driver wrapper. Init starts a helper form
 * whose window receives the driver's asynchronous answers, initialises the driver and creates the
 * line, device and CPU or station objects. Variable and task objects are then created and linked
 * through CreateVarObjects, ConnectPviObject and CreateTaskObjects. Every creation goes through
 * CreatePviObject, which runs on the helper form's thread, and PviWndProc sends each create,
 * event/read or write answer to the object found by its index in htPviObjectsByIdx. Handlers
 * waiting for a link are kept per object and called once. A timer links queued objects twenty at a
 * time, and an optional second timer polls the CPU status as a watchdog; Init must run before the
 * create and connect methods, which use PviHelperForm.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
    /// <summary>
    /// Connection to the PLC over the PVI driver (PviXComDll).<br/>
    /// Init creates the line, device and CPU (INA2000) or station (MININET) objects from the
    /// settings; PviObjects are created and linked through it. The driver answers asynchronously
    /// by window messages to PviHelperForm: 1029 create (link), 1026 events and read answers,
    /// 1027 write answers. They are handed here through the form's WndProcDelegate, and the
    /// answers go into the PviObjects named by the event parameter (the object index in
    /// htPviObjectsByIdx).
    /// </summary>
    [ToolboxBitmap(typeof(PviCom)), ToolboxItem(true)]
    public class PviCom : System.ComponentModel.Component, ISupportInitialize
    {
        #region enums, structs and constants
        /// <summary>
        /// Chosen before Init. CreateConnectionObjects builds a station below the device for
        /// MININET and a CPU for INA2000, which is the default value of pviLineType.
        /// </summary>
        public enum PviLine
        {
            MININET,
            INA2000
        }

        /// <summary>
        /// Object types of the driver.
        /// </summary>
        public enum POBJ
        {
            LINE = 1,
            DEVICE = 2,
            STATION = 3,
            CPU = 4,
            TASK = 6,
            VAR_EXTERN = 7
        }

        /// <summary>
        /// Access types of read and write requests.
        /// </summary>
        public enum POBJ_ACC
        {
            /// <summary>
            /// DATA is also what ProcessEvent and ProcessWriteResponse compare
            /// T_RESPONSE_INFO.nType with, to tell value answers from answers to refresh, status,
            /// list or licence reads.
            /// </summary>
            DATA = 1,
            Refresh = 2,
            Status = 3,
            ListTask = 4,
            ListPvar = 5,
            LicenceInfo = 6
        }

        /// <summary>
        /// What an answer of the driver is (PviXGetResponseInfo).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_RESPONSE_INFO
        {
            /// <summary>
            /// The Sequential layout and the field order must match what PviXGetResponseInfo fills
            /// in, and the struct size is passed as Marshal.SizeOf, so adding or reordering fields
            /// would misread every answer.
            /// </summary>
            public int LinkID;
            /// <summary>
            /// Compared with POBJ_MODE_EVENT and POBJ_MODE_READ in ProcessEvent.
            /// </summary>
            public int nMode;
            /// <summary>
            /// For events compared with POBJ_EVENT_DATA, for read answers with a POBJ_ACC value.
            /// </summary>
            public int nType;
            /// <summary>
            /// Used by ProcessEvent only when PviXReadResponse itself returned 0.
            /// </summary>
            public int ErrCode;
            public int Status;
        }

        // T_RESPONSE_INFO.nMode
        private const int POBJ_MODE_EVENT = 1;
        /// <summary>
        /// With this mode, nType is the POBJ_ACC of the request, e.g. Status for a watchdog answer.
        /// </summary>
        private const int POBJ_MODE_READ = 2;
        // T_RESPONSE_INFO.nType of an event
        private const int POBJ_EVENT_DATA = 1;

        // window messages the requests ask for
        private const int WM_PVI_EVENT = 1026;
        /// <summary>
        /// The same numbers must be passed in the requests (RequestWatchDogStatus passes
        /// WM_PVI_EVENT), because PviWndProc only takes these three messages.
        /// </summary>
        private const int WM_PVI_WRITE = 1027;
        private const int WM_PVI_CREATE = 1029;

        // error of the driver when the PLC does not answer
        private const int PVI_ERR_TIMEOUT = 4808;

        /// <summary>
        /// Size of the buffer ReadString allocates per call; the text is taken up to the first zero
        /// byte, or the whole buffer if there is none.
        /// </summary>
        private const int nListBufferSize = 65536;
        #endregion

        #region Delegates
        /// <summary>
        /// Lets CreatePviObject run the constructor on the helper form's thread instead of the
        /// caller's.
        /// </summary>
        private delegate PviObject PviObjectFactory();
        /// <summary>
        /// The delegates below match the signatures of methods that call themselves again through
        /// PviHelperForm.Invoke when called from another thread.
        /// </summary>
        private delegate PviObject CreatePviObjectDelegate(PviObjectFactory factory);
        private delegate bool CreateVarObjectsDelegate(PlcVarProperties plcVarProperties, bool bConnect, PviObjectEventHandler handler);
        private delegate void CreateTaskObjectsDelegate(string sTaskName, PviObjectEventHandler handler);
        private delegate void ConnectPviObjectDelegate(PviObject pviObject, PviObjectEventHandler handler);
        #endregion

        #region Events
        /// <summary>
        /// Carries texts such as "PVI-Timeout", "PVI Read Error #n &lt;object name&gt;" or the
        /// error text of a failed PviXInitialize.
        /// </summary>
        public event StringEventHandler PviError;
        protected virtual void OnPviError(StringEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(PviError, this, e);
        }

        /// <summary>
        /// Raised by SetReadValue after the object's own FireReceivedNewValue.
        /// </summary>
        public event PviObjectEventHandler ReceivedNewValue;
        protected virtual void OnReceivedNewValue(PviObjectEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(ReceivedNewValue, this, e);
        }

        /// <summary>
        /// Raised only for a successful write answer of access type DATA.
        /// </summary>
        public event PviObjectEventHandler TransmittedNewValue;
        protected virtual void OnTransmittedNewValue(PviObjectEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(TransmittedNewValue, this, e);
        }

        /// <summary>
        /// Raised for a successful create answer, before the handlers waiting for that object are
        /// called.
        /// </summary>
        public event PviObjectEventHandler PviObjectConnected;
        protected virtual void OnPviObjectConnected(PviObjectEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(PviObjectConnected, this, e);
        }

        /// <summary>
        /// Raised through PostInitializeFinished at most once per Init, guarded by
        /// bInitializeFinished; DeInit resets the guard so a later Init can raise it again.
        /// </summary>
        public event EventHandler InitializeFinished;
        protected virtual void OnInitializeFinished(EventArgs e)
        {
            WinFormUtils.FireEventSynchronized(InitializeFinished, this, e);
        }
        #endregion

        #region class variables
        private System.ComponentModel.IContainer components = null;

        // Objekte und Tabellen, die PviObject und die Seiten lesen und schreiben
        public int nPviObjectCnt = 0;
        /// <summary>
        /// Handle of the driver instance; 0 while there is no driver, and PviWndProc drops every
        /// message then.
        /// </summary>
        public int nPviInstanceHandle = 0;
        /// <summary>
        /// Object index to object, read under its SyncRoot. The index comes back as nParam of each
        /// driver answer; an answer whose index has no entry is dropped, and a create answer for it
        /// unlinks the new link.
        /// </summary>
        public Hashtable htPviObjectsByIdx = new Hashtable();
        public Hashtable htPviObjectsByName = new Hashtable();
        /// <summary>
        /// GetPviObject looks here only when htPviObjectsByName has no entry for "Task/Var".
        /// </summary>
        public Hashtable htPviStructObjectsByName = new Hashtable();
        /// <summary>
        /// Filled by CreateTaskObjects, one task object per task name, reused on later calls.
        /// </summary>
        public Hashtable htTaskObjectsByTaskName = new Hashtable();
        /// <summary>
        /// Null before Init. Its window receives the answers, and its thread is where all objects
        /// are created and linked.
        /// </summary>
        public PviHelperForm PviHelperForm = null;
        /// <summary>
        /// CreateConnectionObjects sets pviCpu for INA2000 and pviStation for MININET; code needing
        /// the root object takes pviCpu and falls back to pviStation.
        /// </summary>
        public PviObject pviCpu = null;
        public PviObject pviStation = null;
        /// <summary>
        /// Counters of sent and received values and of their errors, raised by the answer handlers.
        /// </summary>
        public Statistics statistics;
        /// <summary>
        /// "none" keeps all objects local, a value starting with "COM" selects a serial line,
        /// anything else TCP/IP.
        /// </summary>
        internal string sInterface = "";

        private PviObject pviLine = null;
        private PviObject pviDevice = null;

        private int initializeDepth = 0;
        /// <summary>
        /// Set even when the driver could not be initialised, so Init does nothing until DeInit
        /// clears it.
        /// </summary>
        private bool bInitialized = false;
        /// <summary>
        /// True only after PviXInitialize returned 0; every driver read and the watchdog check it.
        /// </summary>
        private bool bPresent = false;
        /// <summary>
        /// Set when the root object is linked (or at once for interface "none"); the delayed
        /// connect timer waits for it.
        /// </summary>
        private bool bInitializeFinished = false;
        // Thread that called Init; InitializeFinished is raised there (see PostInitializeFinished)
        private System.Threading.SynchronizationContext initContext = null;

        // Einstellungen
        private PviLine pviLineType = PviLine.INA2000;
        private string sSourceStationNumber = "";
        private string sTargetStationNumber = "";
        private string sPviPlcIpAdress = "";
        private string sPviPlcTcpUdpPort = "";
        private bool bAutomaticIpAdress = false;
        private string sPviCacheDir = "";
        /// <summary>
        /// Passed to PviXInitialize and as " /RT=&lt;ms&gt;" in the device descriptors.
        /// </summary>
        private int nResponseTimeout = 1000;
        private bool bPviWatchDog = false;
        /// <summary>
        /// Period of the watchdog timer in ms; the timer is created only for a positive value.
        /// </summary>
        private int nPviWatchDogCycle = 1000;
        private int nPviWatchDogTimeOutStartUp = 20000;
        /// <summary>
        /// Used after the first status answer; the startup value applies before it.
        /// </summary>
        private int nPviWatchDogTimeOutApplicationRunning = 5000;

        // Handler, die gerufen werden, sobald der Link eines Objekts beantwortet ist
        private Hashtable htConnectHandlersByPviObject = new Hashtable();
        // Objekte, die angelegt, aber (noch) nicht verbunden sind, nach "Task/Variable"
        private Hashtable htNotConnectedPviObjectsByName = new Hashtable();
        // Objekte mit verzögertem Verbinden
        private ArrayList alConnectDelayed = new ArrayList();

        /// <summary>
        /// Thread pool timer, first due after 100 ms and then every 100 ms, from Init to DeInit.
        /// </summary>
        private System.Threading.Timer timerConnectDelayed = null;
        private System.Threading.Timer timerWatchDog = null;
        /// <summary>
        /// TickCount of the last status answer or of the last timeout report. Differences are taken
        /// by subtraction, which stays correct across the wrap of TickCount as long as the interval
        /// is shorter than about 24.8 days.
        /// </summary>
        private int nWatchDogTicks = 0;
        /// <summary>
        /// False until the first status answer; selects the startup or the running timeout.
        /// </summary>
        private bool bWatchDogAnswered = false;
        #endregion

        #region Constructor, Dispose
        public PviCom()
        {
            // The statistics object gets this component, created before any Init.
            statistics = new Statistics(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // DeInit runs only after an Init, so disposing an uninitialised component touches
                // neither driver nor form.
                if (bInitialized)
                {
                    DeInit();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ISupportInitialize, Init, DeInit
        /// <summary>
        /// The settings are set between BeginInit and EndInit; the connection is made by Init.
        /// </summary>
        public void BeginInit()
        {
            initializeDepth++;
        }

        public void EndInit()
        {
            initializeDepth--;
        }

        /// <summary>
        /// Starts the helper form, initialises the driver and creates the line, device and CPU (or
        /// station) objects. The connection is made when the driver answers; then
        /// InitializeFinished is raised. With interface "none" (or without a driver) the objects
        /// stay unconnected: IsPresent is false and values written are read back locally.
        /// </summary>
        public void Init()
        {
            // A second Init is a no-op until DeInit.
            if (bInitialized) return;
            // Captured first, so InitializeFinished can later be posted back to this thread; on a
            // thread without a synchronisation context it stays null and the event is raised
            // directly on the answering thread.
            initContext = System.Threading.SynchronizationContext.Current;
            try
            {
                PviHelperForm = new PviHelperForm();
                // The window procedure is attached before the form is started, so no driver
                // message can arrive without a receiver.
                PviHelperForm.WndProcDelegate = new WndProcDelegate(PviWndProc);
                PviHelperForm.Init();
                // The answers are posted to the helper form's window, which its thread creates (under
                // Mono's X11 driver the calling thread, see PviHelperForm.Init).
                int nStart = Environment.TickCount;
                // Waits at most 5000 ms in 10 ms steps for the window; after that Init goes on
                // even without a handle.
                while (!PviHelperForm.IsHandleCreated && Environment.TickCount - nStart < 5000)
                {
                    System.Threading.Thread.Sleep(10);
                }

                // Case-sensitive comparison: only the exact text "none" selects local operation.
                if (sInterface == "none")
                {
                    // Datenfluss nur im PM: die Objekte bleiben unverbunden, die Initialisierung
                    // ist sofort fertig.
                    bPresent = false;
                    bInitialized = true;
                    CreateConnectionObjects();
                    bInitializeFinished = true;
                    PostInitializeFinished();
                    return;
                }

                int hPvi = 0;
                int nResult;
                string sError = "";
                try
                {
                    // The handle goes to hPvi and is kept only on success; the response timeout is
                    // handed to the driver as well.
                    nResult = PviXComDll.PviXInitialize(out hPvi, nResponseTimeout, 0, "", null);
                    if (nResult != 0) sError = "PviXInitialize Error #" + nResult.ToString();
                }
                catch (Exception e)
                {
                    // e.g. DllNotFoundException: no driver
                    nResult = -1;
                    sError = "PviXInitialize: " + e.Message;
                }
                // Set before the result is checked, so a failed driver start also counts as
                // initialised and Init does not retry.
                bInitialized = true;
                if (nResult != 0)
                {
                    // Without the driver the objects stay unconnected and work locally.
                    bPresent = false;
                    // The connection objects are still created without a driver, so pviCpu or
                    // pviStation exist and later lookups of the root object do not find null.
                    CreateConnectionObjects();
                    OnPviError(new StringEventArgs(sError));
                    ErrorHandling.Raise(ErrorHandling.Level.Warning, "PviCom.Init: " + sError);
                    return;
                }
                nPviInstanceHandle = hPvi;
                bPresent = true;

                CreateConnectionObjects();

                // Started only with a driver; in the "none" and the failure paths no delayed
                // object is ever linked by the timer.
                timerConnectDelayed = new System.Threading.Timer(new System.Threading.TimerCallback(timerConnectDelayed_Tick), null, 100, 100);
                if (bPviWatchDog && nPviWatchDogCycle > 0)
                {
                    // The startup timeout is counted from here, since no status answer has arrived
                    // yet.
                    nWatchDogTicks = Environment.TickCount;
                    bWatchDogAnswered = false;
                    timerWatchDog = new System.Threading.Timer(new System.Threading.TimerCallback(timerWatchDog_Tick), null, nPviWatchDogCycle, nPviWatchDogCycle);
                }
            }
            catch (Exception e)
            {
                // Also marks the component initialised after an unexpected exception, so Dispose
                // will call DeInit.
                bInitialized = true;
                ErrorHandling.Raise(e);
            }
        }

        /// <summary>
        /// Releases the driver and stops the helper form.
        /// </summary>
        public void DeInit()
        {
            // Timers are stopped first, so no tick requests a connect or a status read from a
            // driver being released.
            if (timerConnectDelayed != null)
            {
                timerConnectDelayed.Dispose();
                timerConnectDelayed = null;
            }
            if (timerWatchDog != null)
            {
                timerWatchDog.Dispose();
                timerWatchDog = null;
            }
            if (bPresent)
            {
                bPresent = false;
                try
                {
                    // An exception from the driver is only reported as a warning, so the handle
                    // and the form are still reset below.
                    PviXComDll.PviXDeinitialize(nPviInstanceHandle);
                }
                catch (Exception e)
                {
                    ErrorHandling.Raise(ErrorHandling.Level.Warning, "PviCom.DeInit: " + e.Message);
                }
                nPviInstanceHandle = 0;
            }
            if (PviHelperForm != null)
            {
                // Detached before the form is stopped, so a late driver message is no longer
                // handled here.
                PviHelperForm.WndProcDelegate = null;
                PviHelperForm.DeInit();
            }
            bInitializeFinished = false;
            bInitialized = false;
        }

        /// <summary>
        /// Line, device and CPU (INA2000) or line, device and station (MININET), described from
        /// the settings. They are created on the helper form's thread like all objects.
        /// </summary>
        private void CreateConnectionObjects()
        {
            // With ResponseTimeout 1000 this gives " /RT=1000", with a leading space so it can be
            // appended to other parameters.
            string sRt = " /RT=" + nResponseTimeout.ToString();
            // Interface "COM2" gives "/IF=com2"; any other value, also an empty one, gives
            // "/IF=tcpip". SourceStationNumber "1" then appends " /SA=1".
            bool bSerial = sInterface.ToUpper().StartsWith("COM");
            string sDeviceCd;
            if (bSerial)
            {
                sDeviceCd = "/IF=" + sInterface.ToLower();
            }
            else
            {
                sDeviceCd = "/IF=tcpip";
            }
            if (sSourceStationNumber != "") sDeviceCd += " /SA=" + sSourceStationNumber;

            if (pviLineType == PviLine.MININET)
            {
                const string sLineName = "@Pvi/LnMini";
                // For MININET with TargetStationNumber "5" and timeout 1000 the station descriptor
                // becomes CD="/SN=5 /RT=1000".
                pviLine = CreateConnectionObject(sLineName, POBJ.LINE, "CD=LnMini");
                pviDevice = CreateConnectionObject(sLineName + "/Device", POBJ.DEVICE, "CD=\"" + sDeviceCd + "\"");
                pviStation = CreateConnectionObject(sLineName + "/Device/Station", POBJ.STATION,
                                                    "CD=\"/SN=" + sTargetStationNumber + sRt + "\"");
            }
            else
            {
                const string sLineName = "@Pvi/LnIna2";
                string sCpuCd;
                if (bSerial)
                {
                    // Trim removes the leading space: "/RT=1000".
                    sCpuCd = sRt.Trim();
                }
                else
                {
                    // With the automatic address the PLC is found by its station number.
                    if (bAutomaticIpAdress) sCpuCd = "/DA=" + sTargetStationNumber;
                    else sCpuCd = "/DAIP=" + sPviPlcIpAdress;
                    if (sPviPlcTcpUdpPort != "" && sPviPlcTcpUdpPort != "0") sCpuCd += " /REPO=" + sPviPlcTcpUdpPort;
                    sCpuCd += sRt;
                }
                pviLine = CreateConnectionObject(sLineName, POBJ.LINE, "CD=LnIna2");
                pviDevice = CreateConnectionObject(sLineName + "/Device", POBJ.DEVICE, "CD=\"" + sDeviceCd + "\"");
                pviCpu = CreateConnectionObject(sLineName + "/Device/Cpu", POBJ.CPU, "CD=\"" + sCpuCd + "\"");
            }
        }

        /// <summary>
        /// Goes through CreatePviObject like every other object, so it is built on the helper
        /// form's thread and starts in the PviObjectCreated write state.
        /// </summary>
        private PviObject CreateConnectionObject(string sObjectName, POBJ nObjectType, string sObjectDescriptor)
        {
            return CreatePviObject(delegate
            {
                return new PviObject(this, sObjectName, nObjectType, sObjectDescriptor, "EV=e");
            });
        }

        private void FireInitializeFinished()
        {
            OnInitializeFinished(EventArgs.Empty);
        }

        /// <summary>
        /// The driver may answer before the caller of Init has added its handlers (FormMain starts
        /// PviPmXfer after Init), so InitializeFinished is raised on the caller's thread once that is
        /// free again.
        /// </summary>
        private void PostInitializeFinished()
        {
            // Post queues the call and returns at once, so Init returns before any handler runs.
            if (initContext != null) initContext.Post(delegate { FireInitializeFinished(); }, null);
            else FireInitializeFinished();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read only by Init and CreateConnectionObjects, so changing it after Init has no effect
        /// until DeInit and Init again.
        /// </summary>
        public string Interface
        {
            get
            {
                return sInterface;
            }
            set
            {
                sInterface = (value == null) ? "" : value;
            }
        }

        public PviLine PviLineType
        {
            get
            {
                return pviLineType;
            }
            set
            {
                pviLineType = value;
            }
        }

        public string SourceStationNumber
        {
            get
            {
                return sSourceStationNumber;
            }
            set
            {
                // The station numbers, address and port are trimmed, because they are pasted into
                // descriptors as they are.
                sSourceStationNumber = (value == null) ? "" : value.Trim();
            }
        }

        public string TargetStationNumber
        {
            get
            {
                return sTargetStationNumber;
            }
            set
            {
                sTargetStationNumber = (value == null) ? "" : value.Trim();
            }
        }

        public string PviPlcIpAdress
        {
            get
            {
                return sPviPlcIpAdress;
            }
            set
            {
                sPviPlcIpAdress = (value == null) ? "" : value.Trim();
            }
        }

        public string PviPlcTcpUdpPort
        {
            get
            {
                return sPviPlcTcpUdpPort;
            }
            set
            {
                sPviPlcTcpUdpPort = (value == null) ? "" : value.Trim();
            }
        }

        public bool AutomaticIpAdress
        {
            get
            {
                return bAutomaticIpAdress;
            }
            set
            {
                bAutomaticIpAdress = value;
            }
        }

        public string PviCacheDir
        {
            get
            {
                return sPviCacheDir;
            }
            set
            {
                sPviCacheDir = value;
            }
        }

        /// <summary>
        /// Response timeout of the PLC connection in ms.
        /// </summary>
        public int ResponseTimeout
        {
            get
            {
                return nResponseTimeout;
            }
            set
            {
                nResponseTimeout = value;
            }
        }

        /// <summary>
        /// With the watchdog on, the CPU's status is read every PviWatchDogCycle ms; when no answer
        /// came for PviWatchDogTimeOutStartUp ms (before the first answer) or
        /// PviWatchDogTimeOutApplicationRunning ms (afterwards), PviError reports "PVI-Timeout".
        /// </summary>
        public bool PviWatchDog
        {
            get
            {
                return bPviWatchDog;
            }
            set
            {
                bPviWatchDog = value;
            }
        }

        public int PviWatchDogCycle
        {
            get
            {
                return nPviWatchDogCycle;
            }
            set
            {
                nPviWatchDogCycle = value;
            }
        }

        public int PviWatchDogTimeOutStartUp
        {
            get
            {
                return nPviWatchDogTimeOutStartUp;
            }
            set
            {
                nPviWatchDogTimeOutStartUp = value;
            }
        }

        public int PviWatchDogTimeOutApplicationRunning
        {
            get
            {
                return nPviWatchDogTimeOutApplicationRunning;
            }
            set
            {
                nPviWatchDogTimeOutApplicationRunning = value;
            }
        }

        /// <summary>
        /// The driver is initialised and the objects go to the PLC.
        /// </summary>
        public bool IsPresent
        {
            get
            {
                return bPresent;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return bInitialized;
            }
        }
        #endregion

        #region Licence
        /// <summary>
        /// Licence information of the driver: "&lt;state&gt;;&lt;licence kind&gt;;&lt;on B&amp;R
        /// hardware&gt;;", e.g. "Ok;2;1;". Empty without a driver.
        /// </summary>
        public string GetLicenceInfo()
        {
            // Without a driver nothing is read and the empty text makes IsOnBurPC return false.
            if (!bPresent) return "";
            // Reads with link ID 0 instead of an object's link.
            string sInfo = ReadString(0, POBJ_ACC.LicenceInfo);
            return (sInfo == null) ? "" : sInfo;
        }

        /// <summary>
        /// The driver runs on B&amp;R hardware (third field of the licence information).
        /// </summary>
        public bool IsOnBurPC()
        {
            // "Ok;2;1;" splits into "Ok", "2", "1" and "", so field 2 is "1" and the result is
            // true; an empty text gives one field and false.
            string[] sFields = GetLicenceInfo().Split(';');
            return sFields.Length > 2 && sFields[2] == "1";
        }
        #endregion

        #region Object tables
        public PviObject GetPviObjectByIndex(int nIndex)
        {
            lock (htPviObjectsByIdx.SyncRoot)
            {
                // The key is the boxed int index; an unknown index gives null through the as-cast.
                return htPviObjectsByIdx[nIndex] as PviObject;
            }
        }

        public PviObject GetPviTaskObject(string sTaskName)
        {
            // Null for a name CreateTaskObjects has not created yet.
            return htTaskObjectsByTaskName[sTaskName] as PviObject;
        }

        /// <summary>
        /// The object connected (or being connected) under "TaskName/VarName", or null.
        /// </summary>
        public PviObject GetPviObject(string sTaskName, string sVarName)
        {
            // Task "main" and variable "speed" give the key "main/speed".
            string sKey = sTaskName + "/" + sVarName;
            lock (htPviObjectsByName.SyncRoot)
            {
                PviObject pviObject = htPviObjectsByName[sKey] as PviObject;
                if (pviObject == null) pviObject = htPviStructObjectsByName[sKey] as PviObject;
                return pviObject;
            }
        }

        /// <summary>
        /// An object created but not connected (connect No or Delayed), or null.
        /// </summary>
        public PviObject GetNotConnectedPviObject(string sTaskName, string sVarName)
        {
            lock (htNotConnectedPviObjectsByName.SyncRoot)
            {
                return htNotConnectedPviObjectsByName[sTaskName + "/" + sVarName] as PviObject;
            }
        }

        /// <summary>
        /// All objects whose name contains the filter; an empty filter gives all.
        /// </summary>
        public PviObject[] GetPviObjects(string sFilter)
        {
            ArrayList alPviObjects = new ArrayList();
            lock (htPviObjectsByIdx.SyncRoot)
            {
                foreach (PviObject pviObject in htPviObjectsByIdx.Values)
                {
                    // The Contains check keeps each object once even if it appears under more than
                    // one index; the order follows the hashtable, not creation.
                    if (alPviObjects.Contains(pviObject)) continue;
                    // The filter is a case-sensitive substring of the object name; null and ""
                    // both select every object.
                    if (sFilter == null || sFilter == "" || pviObject.ObjectName.IndexOf(sFilter) >= 0)
                        alPviObjects.Add(pviObject);
                }
            }
            return (PviObject[])alPviObjects.ToArray(typeof(PviObject));
        }

        private void AddNotConnected(PviObject pviObject)
        {
            lock (htNotConnectedPviObjectsByName.SyncRoot)
            {
                // A later object with the same "Task/Var" replaces the earlier one in this table.
                htNotConnectedPviObjectsByName[pviObject.TaskName + "/" + pviObject.VarName] = pviObject;
            }
        }

        private void RemoveNotConnected(PviObject pviObject)
        {
            lock (htNotConnectedPviObjectsByName.SyncRoot)
            {
                string sKey = pviObject.TaskName + "/" + pviObject.VarName;
                // Removes the entry only if it is this very object, so a newer object registered
                // under the same key stays.
                if (htNotConnectedPviObjectsByName[sKey] == pviObject) htNotConnectedPviObjectsByName.Remove(sKey);
            }
        }

        /// <summary>
        /// Queues the object; it is connected once the CPU connection is made.
        /// </summary>
        public void AddConnectDelayed(PviObject pviObject)
        {
            lock (alConnectDelayed.SyncRoot)
            {
                // A second call for the same object is ignored; it is still registered as not
                // connected, so GetNotConnectedPviObject finds it while it waits.
                if (!alConnectDelayed.Contains(pviObject)) alConnectDelayed.Add(pviObject);
            }
            AddNotConnected(pviObject);
        }
        #endregion

        #region Creating and connecting objects
        /// <summary>
        /// All objects are created on the helper form's thread, so that the driver's answer to the
        /// create request is handled only after the object is set up here. A new object has
        /// written nothing yet (PviObjectCreated); a value set before its link is answered is
        /// sent when the link is there (see ProcessCreateResponse).
        /// </summary>
        private PviObject CreatePviObject(PviObjectFactory factory)
        {
            // Invoke blocks until the factory ran on the form's thread; before Init PviHelperForm
            // is null and the factory runs on the caller's thread.
            if (PviHelperForm != null && PviHelperForm.InvokeRequired)
            {
                return (PviObject)PviHelperForm.Invoke(new CreatePviObjectDelegate(CreatePviObject), new object[] { factory });
            }
            PviObject pviObject = factory();
            // NewPviObject returns null for unknown types; the caller then reports the type.
            if (pviObject == null) return null;
            pviObject.nWriteState = (int)PviObject.WriteState.PviObjectCreated;
            // Only objects with a variable name are tracked as not connected; the connection and
            // task objects are left out.
            if (!pviObject.Connected && pviObject.VarName != "") AddNotConnected(pviObject);
            return pviObject;
        }

        /// <summary>
        /// The object class for the PVI variable type of the properties, or null.
        /// </summary>
        private PviObject NewPviObject(PlcVarProperties plcVarProperties)
        {
            // "u32", "time" and "dati" share PviInt32, so SetReadValue reads their four bytes with
            // ToInt32 as a signed value. "f64" and "wstring" have no case and give null.
            switch (plcVarProperties.VarType)
            {
                case "f32":
                    return new PviFloat32(plcVarProperties);
                case "i32":
                case "u32":
                case "time":
                case "dati":
                    return new PviInt32(plcVarProperties);
                case "i16":
                    return new PviInt16(plcVarProperties);
                case "u16":
                    return new PviUInt16(plcVarProperties);
                case "i8":
                    return new PviInt8(plcVarProperties);
                case "u8":
                    return new PviUInt8(plcVarProperties);
                case "boolean":
                    return new PviBool(plcVarProperties);
                case "string":
                    return new PviString(plcVarProperties);
                case "struct":
                    return new PviStruct(plcVarProperties);
            }
            return null;
        }

        /// <summary>
        /// Creates the object of the variable's type and, with bConnect, connects it. The handler
        /// is called once the driver answered the link. Returns false when the object could not
        /// be created or its connect request failed; the handler is not called then.
        /// </summary>
        public bool CreateVarObjects(PlcVarProperties plcVarProperties, bool bConnect, PviObjectEventHandler handler)
        {
            // PviHelperForm is used without a null check, so this method requires a completed
            // Init.
            if (PviHelperForm.InvokeRequired)
            {
                return (bool)PviHelperForm.Invoke(new CreateVarObjectsDelegate(CreateVarObjects),
                                                  new object[] { plcVarProperties, bConnect, handler });
            }
            try
            {
                PviObject pviObject = CreatePviObject(delegate { return NewPviObject(plcVarProperties); });
                if (pviObject == null)
                {
                    OnPviError(new StringEventArgs("PviCom: data type '" + plcVarProperties.VarType + "' of " +
                                                   plcVarProperties.TaskVarName + " is not supported"));
                    return false;
                }
                // Registered before the connect request and taken back if the object did not get
                // connected, so a handler is never left waiting for an answer that will not come.
                if (handler != null) AddConnectHandler(pviObject, handler);
                if (bConnect && !pviObject.Connected) pviObject.ConnectPviObject();
                if (!pviObject.Connected)
                {
                    if (handler != null) RemoveConnectHandler(pviObject);
                    return false;
                }
                // A connected object waits for its create answer, which also removes it from the
                // table; it is removed here already so lookups see it as connected at once.
                RemoveNotConnected(pviObject);
                return true;
            }
            catch (Exception e)
            {
                ErrorHandling.Raise(e);
                return false;
            }
        }

        /// <summary>
        /// Connects an object created before; the handler is called once the link is answered
        /// (at once if it is already there or cannot be made).
        /// </summary>
        public void ConnectPviObject(PviObject pviObject, PviObjectEventHandler handler)
        {
            if (PviHelperForm.InvokeRequired)
            {
                PviHelperForm.Invoke(new ConnectPviObjectDelegate(ConnectPviObject), new object[] { pviObject, handler });
                return;
            }
            // Taken out of the delayed queue so the timer does not link it a second time.
            lock (alConnectDelayed.SyncRoot)
            {
                alConnectDelayed.Remove(pviObject);
            }
            if (handler != null) AddConnectHandler(pviObject, handler);
            if (!pviObject.Connected) pviObject.ConnectPviObject();
            if (pviObject.Connected) RemoveNotConnected(pviObject);
            // Already linked, or no answer will come: report now.
            if (pviObject.LinkID > 0 || !pviObject.Connected || pviObject.ErrorCode != 0)
                FireConnectHandler(pviObject);
        }

        /// <summary>
        /// Creates the task object (the CPU object for "") and calls the handler once its link is
        /// answered; TaskName of the object is the task.
        /// </summary>
        public void CreateTaskObjects(string sTaskName, PviObjectEventHandler handler)
        {
            if (PviHelperForm.InvokeRequired)
            {
                PviHelperForm.Invoke(new CreateTaskObjectsDelegate(CreateTaskObjects), new object[] { sTaskName, handler });
                return;
            }
            PviObject pviTaskObject;
            if (sTaskName == null || sTaskName == "")
            {
                // For "" the existing root object is used and no task object is created; TaskName
                // is not changed then.
                pviTaskObject = (pviCpu != null) ? pviCpu : pviStation;
            }
            else
            {
                lock (htTaskObjectsByTaskName.SyncRoot)
                {
                    pviTaskObject = (PviObject)htTaskObjectsByTaskName[sTaskName];
                    if (pviTaskObject == null)
                    {
                        // The task object is named below the CPU object, e.g.
                        // "@Pvi/LnIna2/Device/Cpu/main", with descriptor "CD=main".
                        string sTaskObjectName = pviCpu.ObjectName + "/" + sTaskName;
                        pviTaskObject = CreatePviObject(delegate
                        {
                            return new PviObject(this, sTaskObjectName, POBJ.TASK, "CD=" + sTaskName, "EV=");
                        });
                        // Cached under the task name, so later calls for the same task reuse the
                        // object and only add their handler.
                        htTaskObjectsByTaskName[sTaskName] = pviTaskObject;
                    }
                }
                pviTaskObject.TaskName = sTaskName;
            }
            if (pviTaskObject == null) return;
            if (handler != null) AddConnectHandler(pviTaskObject, handler);
            // Same rule as in ConnectPviObject: report at once when linked, not connected or
            // failed, otherwise wait for the create answer.
            if (pviTaskObject.LinkID > 0 || !pviTaskObject.Connected || pviTaskObject.ErrorCode != 0)
                FireConnectHandler(pviTaskObject);
        }

        #region typed Get/Create
        public PviFloat32 GetPviFloat32(string sTaskName, string sVarName)
        {
            // The as-cast gives null when the object under that name has another type, e.g. a
            // PviInt16 asked for as PviFloat32.
            return GetPviObject(sTaskName, sVarName) as PviFloat32;
        }

        public PviFloat32 CreatePviFloat32(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            // Each Create method goes through CreatePviObject, so it runs on the helper form's
            // thread and the object starts in the PviObjectCreated write state.
            return (PviFloat32)CreatePviObject(delegate { return new PviFloat32(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviFloat32 CreatePviFloat32(PlcVarProperties plcVarProperties)
        {
            return (PviFloat32)CreatePviObject(delegate { return new PviFloat32(plcVarProperties); });
        }

        public PviInt32 GetPviInt32(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviInt32;
        }

        public PviInt32 CreatePviInt32(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, string sVarType)
        {
            return (PviInt32)CreatePviObject(delegate { return new PviInt32(this, sTaskName, sVarName, nAccessMode, nRefreshRate, sVarType, true); });
        }

        public PviInt32 CreatePviInt32(PlcVarProperties plcVarProperties)
        {
            return (PviInt32)CreatePviObject(delegate { return new PviInt32(plcVarProperties); });
        }

        public PviInt16 GetPviInt16(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviInt16;
        }

        public PviInt16 CreatePviInt16(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            return (PviInt16)CreatePviObject(delegate { return new PviInt16(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviInt16 CreatePviInt16(PlcVarProperties plcVarProperties)
        {
            return (PviInt16)CreatePviObject(delegate { return new PviInt16(plcVarProperties); });
        }

        public PviUInt16 GetPviUInt16(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviUInt16;
        }

        public PviUInt16 CreatePviUInt16(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            return (PviUInt16)CreatePviObject(delegate { return new PviUInt16(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviUInt16 CreatePviUInt16(PlcVarProperties plcVarProperties)
        {
            return (PviUInt16)CreatePviObject(delegate { return new PviUInt16(plcVarProperties); });
        }

        public PviInt8 GetPviInt8(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviInt8;
        }

        public PviInt8 CreatePviInt8(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            return (PviInt8)CreatePviObject(delegate { return new PviInt8(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviInt8 CreatePviInt8(PlcVarProperties plcVarProperties)
        {
            return (PviInt8)CreatePviObject(delegate { return new PviInt8(plcVarProperties); });
        }

        public PviUInt8 GetPviUInt8(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviUInt8;
        }

        public PviUInt8 CreatePviUInt8(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            return (PviUInt8)CreatePviObject(delegate { return new PviUInt8(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviUInt8 CreatePviUInt8(PlcVarProperties plcVarProperties)
        {
            return (PviUInt8)CreatePviObject(delegate { return new PviUInt8(plcVarProperties); });
        }

        public PviBool GetPviBool(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviBool;
        }

        public PviBool CreatePviBool(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate)
        {
            return (PviBool)CreatePviObject(delegate { return new PviBool(this, sTaskName, sVarName, nAccessMode, nRefreshRate, true); });
        }

        public PviBool CreatePviBool(PlcVarProperties plcVarProperties)
        {
            return (PviBool)CreatePviObject(delegate { return new PviBool(plcVarProperties); });
        }

        public PviString GetPviString(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviString;
        }

        public PviString CreatePviString(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, int nLength)
        {
            return (PviString)CreatePviObject(delegate { return new PviString(this, sTaskName, sVarName, nAccessMode, nRefreshRate, nLength, true); });
        }

        public PviString CreatePviString(PlcVarProperties plcVarProperties)
        {
            return (PviString)CreatePviObject(delegate { return new PviString(plcVarProperties); });
        }

        public PviStringUsInt GetPviStringUsInt(string sTaskName, string sVarName)
        {
            return GetPviObject(sTaskName, sVarName) as PviStringUsInt;
        }

        public PviStringUsInt CreatePviStringUsInt(string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, int nLength)
        {
            return (PviStringUsInt)CreatePviObject(delegate { return new PviStringUsInt(this, sTaskName, sVarName, nAccessMode, nRefreshRate, nLength); });
        }
        #endregion

        #region connect handlers and delayed connect
        private void AddConnectHandler(PviObject pviObject, PviObjectEventHandler handler)
        {
            lock (htConnectHandlersByPviObject.SyncRoot)
            {
                // Delegate.Combine with a null entry gives the handler itself; several callers
                // waiting for the same object are all called in the order they registered.
                htConnectHandlersByPviObject[pviObject] =
                    Delegate.Combine((Delegate)htConnectHandlersByPviObject[pviObject], handler);
            }
        }

        private void RemoveConnectHandler(PviObject pviObject)
        {
            lock (htConnectHandlersByPviObject.SyncRoot)
            {
                htConnectHandlersByPviObject.Remove(pviObject);
            }
        }

        /// <summary>
        /// Calls (once) the handlers waiting for the object's link.
        /// </summary>
        private void FireConnectHandler(PviObject pviObject)
        {
            // The handlers are taken out under the lock and called outside it, so a handler may
            // register again without blocking, and each registration fires once.
            Delegate handlers;
            lock (htConnectHandlersByPviObject.SyncRoot)
            {
                handlers = (Delegate)htConnectHandlersByPviObject[pviObject];
                htConnectHandlersByPviObject.Remove(pviObject);
            }
            if (handlers != null)
                WinFormUtils.FireEventSynchronized(handlers, this, new PviObjectEventArgs(pviObject));
        }

        private void timerConnectDelayed_Tick(object state)
        {
            try
            {
                // Nothing is done before the root link is answered or while the queue is empty;
                // the catch keeps an exception, e.g. from a form without a handle, from ending the
                // process on the timer thread.
                if (!bInitializeFinished || alConnectDelayed.Count == 0) return;
                // BeginInvoke queues the connect on the form's thread, where all objects are
                // created and linked.
                PviHelperForm.BeginInvoke(new MethodInvoker(ConnectDelayedObjects));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Connects a part of the delayed objects on each tick, so many of them do not block the
        /// connection at once.
        /// </summary>
        private void ConnectDelayedObjects()
        {
            ArrayList alConnect = new ArrayList();
            lock (alConnectDelayed.SyncRoot)
            {
                // At most 20 objects per 100 ms tick: 250 queued objects are linked in 13 ticks,
                // about 1.3 s.
                int nCount = Math.Min(alConnectDelayed.Count, 20);
                alConnect.AddRange(alConnectDelayed.GetRange(0, nCount));
                alConnectDelayed.RemoveRange(0, nCount);
            }
            foreach (PviObject pviObject in alConnect)
            {
                // An object that could not be connected is not queued again; it stays in the
                // not-connected table.
                if (!pviObject.Connected) pviObject.ConnectPviObject();
                if (pviObject.Connected) RemoveNotConnected(pviObject);
            }
        }
        #endregion
        #endregion

        #region Lists of the PLC
        /// <summary>
        /// Names of the PLC's tasks; the first is "" for the CPU itself (its global variables).
        /// Null without a connection.
        /// </summary>
        public string[] GetTaskNamesFromPlc()
        {
            PviObject pviCpuObject = (pviCpu != null) ? pviCpu : pviStation;
            // A LinkID of 0 or less means the root object's create answer has not arrived or
            // failed.
            if (!bPresent || pviCpuObject == null || pviCpuObject.LinkID <= 0) return null;
            string sList = ReadString(pviCpuObject.LinkID, POBJ_ACC.ListTask);
            if (sList == null) return null;
            ArrayList alTaskNames = new ArrayList();
            alTaskNames.Add("");
            foreach (string sEntry in SplitList(sList))
            {
                // The entry starts with the name; descriptions may follow.
                int nPos = sEntry.IndexOf(' ');
                // An entry "main" without a space is taken whole; otherwise only the part before
                // the first space is the name.
                alTaskNames.Add(nPos < 0 ? sEntry : sEntry.Substring(0, nPos));
            }
            return (string[])alTaskNames.ToArray(typeof(string));
        }

        /// <summary>
        /// The variables of a task ("" for the CPU's global variables), each as
        /// "name VT=.. VL=.. VN=.. SC=.." (PlcVarProperties reads this form).
        /// </summary>
        public string[] GetVarNamesFromTask(string sTaskName)
        {
            PviObject pviTaskObject;
            if (sTaskName == null || sTaskName == "") pviTaskObject = (pviCpu != null) ? pviCpu : pviStation;
            else pviTaskObject = GetPviTaskObject(sTaskName);
            if (!bPresent || pviTaskObject == null || pviTaskObject.LinkID <= 0) return new string[0];
            string sList = ReadString(pviTaskObject.LinkID, POBJ_ACC.ListPvar);
            if (sList == null) return new string[0];
            return SplitList(sList);
        }

        /// <summary>
        /// The members of a struct, each as "struct.member VT=.. VL=.. VN=.. SC=..".
        /// </summary>
        public string[] GetPviObjectNamesFromStruct(PviStruct pviStruct)
        {
            if (!bPresent || pviStruct == null || pviStruct.LinkID <= 0) return new string[0];
            string sList = ReadString(pviStruct.LinkID, POBJ_ACC.ListPvar);
            if (sList == null) return new string[0];
            string[] sMembers = SplitList(sList);
            // The member count is stored in the struct as a side effect of listing it.
            pviStruct.nCount = sMembers.Length;
            return sMembers;
        }

        /// <summary>
        /// PLC data type for a PVI variable type, e.g. "f32" gives "REAL".
        /// </summary>
        public string GetPlcVarTypeByPviVarType(string sPviVarType)
        {
            switch (sPviVarType)
            {
                case "boolean": return "BOOL";
                case "i8": return "SINT";
                case "u8": return "USINT";
                case "i16": return "INT";
                case "u16": return "UINT";
                case "i32": return "DINT";
                case "u32": return "UDINT";
                case "f32": return "REAL";
                // "f64" and "wstring" have a PLC name here although NewPviObject creates no object
                // for them; unknown types come back unchanged.
                case "f64": return "LREAL";
                case "string": return "STRING";
                case "wstring": return "WSTRING";
                case "time": return "TIME";
                case "dati": return "DATE_AND_TIME";
                case "struct": return "STRUCT";
            }
            return sPviVarType;
        }

        /// <summary>
        /// Synchronous read of a text (lists, licence); null after an error, which is reported.
        /// </summary>
        private string ReadString(int nLinkID, POBJ_ACC pObjAcc)
        {
            byte[] pData = new byte[nListBufferSize];
            // A synchronous read on the calling thread; its answer comes back in pData, not as a
            // window message.
            int nResult = PviXComDll.PviXRead(nPviInstanceHandle, nLinkID, (int)pObjAcc, null, 0, pData, pData.Length);
            if (nResult != 0)
            {
                OnPviError(new StringEventArgs("PviXComDll.PviXRead(" + pObjAcc.ToString() + ") Error #" + nResult.ToString()));
                return null;
            }
            int nLength = Array.IndexOf(pData, (byte)0);
            if (nLength < 0) nLength = pData.Length;
            // Decoded with Encoding.Default, the platform's default encoding, not byte by byte as
            // SetReadValue does for strings.
            return Encoding.Default.GetString(pData, 0, nLength);
        }

        private static string[] SplitList(string sList)
        {
            ArrayList alEntries = new ArrayList();
            // Entries are tab-separated; blanks around them are trimmed and empty ones dropped, so
            // "a\t\tb\t" gives { "a", "b" }.
            foreach (string sEntry in sList.Split('\t'))
            {
                string s = sEntry.Trim();
                if (s != "") alEntries.Add(s);
            }
            return (string[])alEntries.ToArray(typeof(string));
        }
        #endregion

        #region Answers of the driver
        /// <summary>
        /// Window procedure of the helper form: takes the driver's messages.
        /// </summary>
        private bool PviWndProc(ref Message WndMsg)
        {
            // Other messages give false; these three give true even when they were not handled.
            if (WndMsg.Msg != WM_PVI_EVENT && WndMsg.Msg != WM_PVI_WRITE && WndMsg.Msg != WM_PVI_CREATE) return false;
            try
            {
                // After DeInit the handle is 0 and late messages are dropped.
                if (nPviInstanceHandle == 0) return true;
                int wParam = WndMsg.WParam.ToInt32();
                int nParam;
                int nDataLen;
                T_RESPONSE_INFO responseInfo = new T_RESPONSE_INFO();
                // wParam identifies the answer in the driver; nParam is the object index the
                // request carried (RequestWatchDogStatus passes PviObjectIndex).
                int nResult = PviXComDll.PviXGetResponseInfo(nPviInstanceHandle, wParam, out nParam, out nDataLen,
                                                             ref responseInfo, Marshal.SizeOf(typeof(T_RESPONSE_INFO)));
                if (nResult != 0) return true;
                // Create answers go to ProcessCreateResponse, write answers to
                // ProcessWriteResponse, and events and read answers to ProcessEvent.
                if (WndMsg.Msg == WM_PVI_CREATE) ProcessCreateResponse(wParam, nParam);
                else if (WndMsg.Msg == WM_PVI_WRITE) ProcessWriteResponse(wParam, nParam, responseInfo);
                else ProcessEvent(wParam, nParam, nDataLen, responseInfo);
            }
            catch (Exception e)
            {
                ErrorHandling.Raise(e);
            }
            return true;
        }

        /// <summary>
        /// Answer to a create request: the link ID goes into the object. A value set while the
        /// link was not there is sent now. The handlers waiting for the object are called, and
        /// the CPU's (station's) link finishes the initialisation.
        /// </summary>
        private void ProcessCreateResponse(int wParam, int nParam)
        {
            PviObject pviObject = GetPviObjectByIndex(nParam);
            // The driver writes the link ID into this array: the object's own field, or for an
            // unknown index a temporary array, so the link can still be released.
            int[] nLinkID = (pviObject != null) ? pviObject.nLinkID : new int[] { -1 };
            int nResult = PviXComDll.PviXCreateResponse(nPviInstanceHandle, wParam, nLinkID);
            if (pviObject == null)
            {
                // The object is gone: release the link.
                if (nResult == 0 && nLinkID[0] > 0) PviXComDll.PviXUnlink(nPviInstanceHandle, nLinkID[0]);
                return;
            }
            pviObject.nErrorCode = nResult;
            // Removed on success and on error, so a failed link is no longer listed as waiting.
            RemoveNotConnected(pviObject);
            if (nResult != 0)
            {
                ReportError(nResult, pviObject, "Create");
            }
            else
            {
                // PviObjectCreated here means nothing was written before the link; the state moves
                // to WriteRequest. A state already at WriteRequest means a value is pending; it is
                // sent now if the object has write access.
                if (pviObject.nWriteState == (int)PviObject.WriteState.PviObjectCreated)
                {
                    pviObject.nWriteState = (int)PviObject.WriteState.WriteRequest;
                }
                else if (pviObject.nWriteState == (int)PviObject.WriteState.WriteRequest &&
                         (pviObject.nAccessMode & (int)PviObject.Access.Write) != 0)
                {
                    // written before the link was there
                    pviObject.doWrite();
                }
                OnPviObjectConnected(new PviObjectEventArgs(pviObject));
            }
            // Also called after an error, so a waiting caller learns the outcome from the object's
            // ErrorCode.
            FireConnectHandler(pviObject);

            // Only a successful link of the root object finishes the initialisation; if it fails,
            // bInitializeFinished stays false and the delayed connect timer never links anything.
            if (nResult == 0 && !bInitializeFinished && (pviObject == pviCpu || (pviCpu == null && pviObject == pviStation)))
            {
                bInitializeFinished = true;
                PostInitializeFinished();
            }
        }

        /// <summary>
        /// Event of a link (new value, error) or answer to a read request.
        /// </summary>
        private void ProcessEvent(int wParam, int nParam, int nDataLen, T_RESPONSE_INFO responseInfo)
        {
            // At least one byte, so the buffer is never empty, even for an answer without data.
            byte[] pData = new byte[Math.Max(nDataLen, 1)];
            int nResult = PviXComDll.PviXReadResponse(nPviInstanceHandle, wParam, pData, nDataLen);
            PviObject pviObject = GetPviObjectByIndex(nParam);
            if (pviObject == null) return;
            // An error of the read call itself wins; otherwise the error code of the answer is
            // used.
            if (nResult == 0) nResult = responseInfo.ErrCode;

            // True for a data event and for the answer to a read of access type DATA.
            bool bData = (responseInfo.nMode == POBJ_MODE_EVENT && responseInfo.nType == POBJ_EVENT_DATA) ||
                         (responseInfo.nMode == POBJ_MODE_READ && responseInfo.nType == (int)POBJ_ACC.DATA);
            if (nResult != 0)
            {
                // Counted as receive errors only for data and events; a failed status or refresh
                // read is just reported.
                if (bData || responseInfo.nMode == POBJ_MODE_EVENT)
                {
                    statistics.nPviRecvErrCnt++;
                    pviObject.ReceiveErrorIncrement();
                }
                ReportError(nResult, pviObject, "Read");
                return;
            }
            if (bData)
            {
                SetReadValue(pviObject, pData, nDataLen);
            }
            else if (responseInfo.nMode == POBJ_MODE_READ && responseInfo.nType == (int)POBJ_ACC.Refresh && nDataLen >= 4)
            {
                // BitConverter uses the byte order of the machine, which matches the little-endian
                // data on x86.
                pviObject.nRefreshRate = BitConverter.ToInt32(pData, 0);
            }
            else if (responseInfo.nMode == POBJ_MODE_READ && responseInfo.nType == (int)POBJ_ACC.Status)
            {
                // watchdog answer
                bWatchDogAnswered = true;
                nWatchDogTicks = Environment.TickCount;
            }
        }

        /// <summary>
        /// Takes the value (little-endian, in the object's format) into the object and reports it.
        /// </summary>
        private void SetReadValue(PviObject pviObject, byte[] pData, int nDataLen)
        {
            // Each branch needs the byte count of its type; shorter data leaves the old value and
            // sets no flags.
            if (pviObject is PviBool)
            {
                if (nDataLen < 1) return;
                ((PviBool)pviObject).nValRead = (pData[0] != 0) ? 1 : 0;
            }
            else if (pviObject is PviInt8)
            {
                if (nDataLen < 1) return;
                ((PviInt8)pviObject).nValRead = (sbyte)pData[0];
            }
            else if (pviObject is PviUInt8)
            {
                if (nDataLen < 1) return;
                ((PviUInt8)pviObject).nValRead = pData[0];
            }
            else if (pviObject is PviInt16)
            {
                if (nDataLen < 2) return;
                ((PviInt16)pviObject).nValRead = BitConverter.ToInt16(pData, 0);
            }
            else if (pviObject is PviUInt16)
            {
                if (nDataLen < 2) return;
                ((PviUInt16)pviObject).nValRead = BitConverter.ToUInt16(pData, 0);
            }
            else if (pviObject is PviInt32)
            {
                if (nDataLen < 4) return;
                ((PviInt32)pviObject).nValRead = BitConverter.ToInt32(pData, 0);
            }
            else if (pviObject is PviFloat32)
            {
                if (nDataLen < 4) return;
                ((PviFloat32)pviObject).fValRead = BitConverter.ToSingle(pData, 0);
            }
            else if (pviObject is PviString)
            {
                StringBuilder sb = new StringBuilder();
                // Each byte becomes one char up to the first zero byte, so bytes above 127 map to
                // the Unicode characters of the same number.
                for (int i = 0; i < nDataLen && pData[i] != 0; i++) sb.Append((char)pData[i]);
                ((PviString)pviObject).sValRead = sb.ToString();
            }
            else if (pviObject is PviStringUsInt)
            {
                StringBuilder sb = new StringBuilder();
                // Bytes are taken in little-endian pairs up to a zero char: 41 00 42 00 00 00
                // gives "AB"; an odd trailing byte is ignored.
                for (int i = 0; i + 1 < nDataLen; i += 2)
                {
                    char c = (char)(pData[i] | (pData[i + 1] << 8));
                    if (c == 0) break;
                    sb.Append(c);
                }
                ((PviStringUsInt)pviObject).sValRead = sb.ToString();
            }
            else if (pviObject is PviData)
            {
                PviData pviData = (PviData)pviObject;
                // Copies at most the buffer's length; longer data is cut and shorter data leaves
                // the rest of the buffer as it was.
                Array.Copy(pData, 0, pviData.nValRead, 0, Math.Min(nDataLen, pviData.nValRead.Length));
            }
            else
            {
                // objects without a value of their own (tasks, structs)
                return;
            }
            // Only reached for objects with a value; tasks and structs have returned above.
            pviObject.bValidReadValue = true;
            pviObject.ReceiveErrorClear();
            statistics.nPviRecvCnt++;
            // The object's own event comes first, then ReceivedNewValue of this component.
            pviObject.FireReceivedNewValue();
            OnReceivedNewValue(new PviObjectEventArgs(pviObject));
        }

        /// <summary>
        /// Answer to a write request.
        /// </summary>
        private void ProcessWriteResponse(int wParam, int nParam, T_RESPONSE_INFO responseInfo)
        {
            int nResult = PviXComDll.PviXWriteResponse(nPviInstanceHandle, wParam);
            PviObject pviObject = GetPviObjectByIndex(nParam);
            if (pviObject == null) return;
            // Answers to non-DATA writes, such as a refresh rate, leave the write state and the
            // counters alone.
            if (responseInfo.nType != (int)POBJ_ACC.DATA)
            {
                // refresh rate written
                if (nResult != 0) ReportError(nResult, pviObject, "Write");
                return;
            }
            if (nResult == 0)
            {
                // Only RequestSent advances to Transmitted; another state, e.g. a newer request,
                // is not overwritten.
                if (pviObject.nWriteState == (int)PviObject.WriteState.RequestSent)
                    pviObject.nWriteState = (int)PviObject.WriteState.Transmitted;
                pviObject.TransmitErrorClear();
                statistics.nPviSendCnt++;
                pviObject.FireTransmittedNewValue();
                OnTransmittedNewValue(new PviObjectEventArgs(pviObject));
            }
            else
            {
                // A failed send goes back to WriteRequest, so the value counts as not yet sent.
                if (pviObject.nWriteState == (int)PviObject.WriteState.RequestSent)
                    pviObject.nWriteState = (int)PviObject.WriteState.WriteRequest;
                pviObject.TransmitErrorIncrement();
                statistics.nPviSendErrCnt++;
                ReportError(nResult, pviObject, "Write");
            }
        }

        /// <summary>
        /// Counts the error and reports it through PviError; a timeout as "PVI-Timeout".
        /// </summary>
        private void ReportError(int nError, PviObject pviObject, string sAction)
        {
            pviObject.nErrorCode = nError;
            statistics.setError(nError, pviObject);
            // A timeout gives the same text for every object, without its name.
            if (nError == PVI_ERR_TIMEOUT)
                OnPviError(new StringEventArgs("PVI-Timeout"));
            else
                OnPviError(new StringEventArgs("PVI " + sAction + " Error #" + nError.ToString() + " " + pviObject.ObjectName));
        }
        #endregion

        #region Watchdog
        /// <summary>
        /// Reads the CPU's status; reports "PVI-Timeout" when no answer came within the timeout.
        /// </summary>
        private void timerWatchDog_Tick(object state)
        {
            try
            {
                if (!bPresent) return;
                // With the defaults, before the first status answer "PVI-Timeout" comes after more
                // than 20000 ms without one, afterwards after more than 5000 ms. The reset below
                // makes the next report come one timeout later at the earliest.
                int nTimeOut = bWatchDogAnswered ? nPviWatchDogTimeOutApplicationRunning : nPviWatchDogTimeOutStartUp;
                if (Environment.TickCount - nWatchDogTicks > nTimeOut)
                {
                    nWatchDogTicks = Environment.TickCount;
                    OnPviError(new StringEventArgs("PVI-Timeout"));
                }
                PviObject pviCpuObject = (pviCpu != null) ? pviCpu : pviStation;
                // The status is requested only once the root object is linked, and the request is
                // queued onto the helper form's thread.
                if (pviCpuObject != null && pviCpuObject.LinkID > 0)
                {
                    PviHelperForm.BeginInvoke(new MethodInvoker(RequestWatchDogStatus));
                }
            }
            catch
            {
            }
        }

        private void RequestWatchDogStatus()
        {
            PviObject pviCpuObject = (pviCpu != null) ? pviCpu : pviStation;
            if (!bPresent || pviCpuObject == null) return;
            // The answer arrives as WM_PVI_EVENT with the root object's index as nParam;
            // ProcessEvent sees access type Status and sets bWatchDogAnswered and nWatchDogTicks.
            PviXComDll.PviXReadRequest(nPviInstanceHandle, pviCpuObject.LinkID, (int)POBJ_ACC.Status,
                                       PviHelperForm.Handle.ToInt32(), WM_PVI_EVENT, pviCpuObject.PviObjectIndex);
        }
        #endregion
    }
}
