/*
 * Wraps controller variables reached through PviXComDll as objects that issue create, read and
 * write requests and track each variable's link, write state, error code and error counters. A
 * variable object is built from PlcVarProperties. Its PVI object name is placed under the station,
 * a task object or the CPU, and it is then connected at once, queued for delayed connection, or
 * left unconnected. Calls into the DLL are moved onto the thread of pviCom.PviHelperForm through
 * Control.Invoke, and that form's window handle goes with each request. Typed subclasses keep a
 * separate read value and write value, pack the write value into bytes in doWrite, and follow the
 * WriteState rules that let writes be held back and sent later as part of a transaction.
 */
using System;
using System.Collections.Generic;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
    #region Class PviObject
    /// <summary>
    /// Base for every PVI object: raw objects such as task objects come from the first constructor,
    /// and variables come from the PlcVarProperties constructor. The index kept here is the key
    /// under which the object sits in pviCom.htPviObjectsByIdx, and the same index is passed with
    /// each DLL request.
    /// </summary>
    public class PviObject
    {
        #region Delegates
        /// <summary>
        /// These delegates let a method call itself again through PviHelperForm.Invoke when it runs
        /// on a thread other than the helper form's, so every DLL call is made on that one thread.
        /// </summary>
        private delegate PviObject CreatePviTaskObjectDelegate(string sTaskName);
        private delegate bool ConnectPviObjectDelegate();
        private delegate void WriteRefreshValueDelegate(int nRefreshRate);
        private delegate void ReadAsyncDelegate(PviCom.POBJ_ACC pObjAcc);
        private delegate void WriteAsynDelegate(byte[] pData);
        
        private delegate void doWriteDelegate();
        #endregion

        #region Events
        /// <summary>
        /// Raised through WinFormUtils.FireEventSynchronized. TransmittedNewValue, below, is
        /// invoked directly on the calling thread instead.
        /// </summary>
        public event PviObjectEventHandler ReceivedNewValue;
        protected virtual void OnReceivedNewValue(PviObjectEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(ReceivedNewValue, this, e);
        }
        
        public event PviObjectEventHandler TransmittedNewValue;
        protected virtual void OnTransmittedNewValue(PviObjectEventArgs e)
        {
            if (TransmittedNewValue != null) TransmittedNewValue(this, e);
        }
        #endregion
        #region enums
        /// <summary>
        /// PviObjectCreated makes WriteAsync (and PviFloat32.doWrite) drop one write and move to
        /// WriteRequest. RequestSent marks a write that is in flight; on the CPU object it blocks
        /// single writes. BlockWriteRequest makes setVal only record the value and switch to
        /// Waiting. Waiting values are sent by WriteTransactionValue.
        /// </summary>
        public enum WriteState
        {
            PviObjectCreated = -1,
            WriteRequest = 0,
            RequestSent = 1,
            Transmitted = 2,
            BlockWriteRequest = 3,
            Waiting = 4
        }
        public enum Access
        {
            /// <summary>
            /// The numeric values are what AccessMode returns and what the constructors map to the
            /// "AT=r", "AT=w" and "AT=rw" connection settings.
            /// </summary>
            Read = 1,
            Write = 2,
            ReadWrite = 3
        }
        public enum Connect
        {
            /// <summary>
            /// Yes connects in the constructor, Delayed hands the object to
            /// pviCom.AddConnectDelayed, and No leaves it unconnected until ConnectPviObject is
            /// called.
            /// </summary>
            Yes = 1,
            No = 2,
            Delayed = 3
        }
        #endregion

        #region class varibales
        /// <summary>
        /// Assigned from pviCom.nPviObjectCnt after that counter is incremented, so indexes start
        /// at 1. An object built from PlcVarProperties keeps 0 here until ConnectPviObject assigns
        /// one.
        /// </summary>
        internal int nPviObjectIdx;
        /// <summary>
        /// Holds the result of the most recent DLL create, read or write request, where 0 means
        /// success.
        /// </summary>
        internal int nErrorCode = 0;
        /// <summary>
        /// Kept in a one-element array and read through LinkID. The value is -1 until a link id is
        /// stored, and WriteAsync sends nothing while it is negative.
        /// </summary>
        internal int[] nLinkID = { -1 };

        private string sObjectName;
        private string sConnectionDescription;
        private string sTaskName = "";
        private string sVarName = "";
        private string sVarType = "";
        private string sEventMask = "";
        private string sVarCount = "";
        private string sVarScope = "";
        private bool bConnected = false;

        internal int nAccessMode = (int) Access.Read;
        internal int nRefreshRate = 1000;
        /// <summary>
        /// Set only by the PlcVarProperties constructor, so it is null for objects made by the raw
        /// constructor. The INA2000 branch of ConnectPviObject reads its ObjectDescription.
        /// </summary>
        internal PlcVarProperties plcVarProperties;
        private int nVarIndex = 0;
        private int nTransmitError = 0;
        private int nReceiveError = 0;
        private bool bExcludedFromTransaction = false;
        private bool bExplicitWrite = false;
        private bool bFireReceivedEventImmediately = false;

        /// <summary>
        /// Write state as a WriteState value, stored as an int. The CPU object's copy of this field
        /// is read by other objects to detect a block write that is still in flight.
        /// </summary>
        internal int nWriteState = (int) WriteState.WriteRequest;
        /// <summary>
        /// Cleared by ReadNewValue. bValidReadValue is cleared there too, and setVal sets it only
        /// when PVI is not present.
        /// </summary>
        internal bool bRequestNewValue = false;
        internal bool bValidReadValue = false;
        protected PviCom pviCom;
        #endregion

        #region PviObject constructors
        /// <summary>
        /// Raw constructor: it registers the object by a fresh index and immediately asks the DLL
        /// to create it under the given name, with the object and link descriptors passed as they
        /// are. On a nonzero result it reports a warning and leaves Connected false.
        /// </summary>
        public PviObject(PviCom pviCom, string sObjectName, PviCom.POBJ nObjectType, string sObjectDescriptor,
                       string sLinkDescriptor)
        {
            this.pviCom = pviCom;
            this.pviCom.nPviObjectCnt++;
            nPviObjectIdx = this.pviCom.nPviObjectCnt;
            this.pviCom.htPviObjectsByIdx[nPviObjectIdx] = this;

            this.sObjectName = sObjectName;
            sConnectionDescription = sObjectDescriptor;
            // When PVI is initialized but not present and the helper form exists, no create
            // request is made. The object stays registered by index, with Connected false and
            // ErrorCode 0.
            if (this.pviCom.IsInitialized && !this.pviCom.IsPresent && this.pviCom.PviHelperForm != null) return;
            int nResult = PviXComDll.PviXCreateRequest(this.pviCom.nPviInstanceHandle, sObjectName, (int)nObjectType, sObjectDescriptor,
                                              this.pviCom.PviHelperForm.Handle.ToInt32(), 1026, nPviObjectIdx, sLinkDescriptor,
                                              this.pviCom.PviHelperForm.Handle.ToInt32(), 1029, nPviObjectIdx);

            nErrorCode = nResult;
            if (nResult != 0)
            {
                ErrorHandling.Raise(ErrorHandling.Level.Warning, "PviComDll.Create(" + sObjectName + ")  Error #" + nResult.ToString());
                return;
            }

            bConnected = true;
        }

        /// <summary>
        /// Convenience form that creates the object with connection mode Yes, so it connects right
        /// away.
        /// </summary>
        public PviObject(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate,
                        string sVarType, int nVarLength, int nVarCount)
            : this(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, sVarType, -1, 1, true)
        {
        }

        /// <summary>
        /// Packs the arguments into PlcVarProperties and passes it on to the constructor below. A
        /// length below 1 becomes an empty length string, for example -1 gives "". The int access
        /// mode is converted to Access, the event mask is "ed", and the bool picks Connect.Yes or
        /// Connect.No.
        /// </summary>
        public PviObject(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate,
                             string sVarType, int nVarLength, int nVarCount, bool bConnectObject)
            : this (new PlcVarProperties(pviCom, sTaskName, sVarName, sVarType, "", (nVarLength < 1 ? "" : nVarLength.ToString()),
                nVarCount.ToString(), (Access) System.Enum.ToObject(typeof(Access),nAccessMode), nRefreshRate, "ed",
                (bConnectObject ? Connect.Yes : Connect.No)))
        {
        }
        #endregion
        #region fill PviObject with PlcVarProperties
        /// <summary>
        /// Builds the descriptor strings with their "VT=", "EV=" and "VN=" prefixes, works out the
        /// object name and connection description for the line type, and then connects or defers
        /// according to ConnectionMode. Throws when pviCom is not initialized.
        /// </summary>
        public PviObject(PlcVarProperties plcVarProperties)
        {
            pviCom = plcVarProperties.PviCom;
            if (!pviCom.IsInitialized) throw (new Exception("Tried to create PviObject while PviCom is not initialized"));

            nAccessMode = (int)plcVarProperties.AccessMode;
            nRefreshRate = plcVarProperties.RefreshRate;
            sVarType = "VT=" + plcVarProperties.VarType;
            sTaskName = plcVarProperties.TaskName;
            sVarName = plcVarProperties.VarName;
            sEventMask = "EV=" + plcVarProperties.EventMask;
            sVarCount = "VN=" + plcVarProperties.VarCount;
            this.plcVarProperties = plcVarProperties;

            // On a MININET line, variables sit directly under the station object, and the variable
            // name in CD is not quoted. For example, name "speed" with Write access and rate 200
            // gives "CD=speed AT=w RF=200".
            if (pviCom.PviLineType == PviCom.PviLine.MININET)
            {
                sObjectName = pviCom.pviStation.ObjectName + "/" + sVarName;
                string sAccessMode;
                if (nAccessMode == (int)PviObject.Access.Read) sAccessMode = "AT=r";
                else if (nAccessMode == (int)PviObject.Access.Write) sAccessMode = "AT=w";
                else sAccessMode = "AT=rw";
                sConnectionDescription = "CD=" + sVarName + " " + sAccessMode + " RF=" + nRefreshRate.ToString();
                // ConnectPviObject runs after sObjectName and sConnectionDescription are set,
                // because it passes both to the create request.
                if (plcVarProperties.ConnectionMode == PviObject.Connect.Yes) ConnectPviObject();
                else if (plcVarProperties.ConnectionMode == PviObject.Connect.Delayed)
                    pviCom.AddConnectDelayed(this);
            }
            else
            {
                // When no task object is cached yet and a task name is given, one is created and
                // cached by task name, so all variables of a task share a single task object. With
                // no task name, the variable sits under the CPU object.
                PviObject pviObjectTask = (PviObject) pviCom.htTaskObjectsByTaskName[sTaskName];
                if (pviObjectTask == null && sTaskName != null && !sTaskName.Equals(""))
                {
                    pviObjectTask = CreatePviTaskObject(sTaskName);
                    pviCom.htTaskObjectsByTaskName[sTaskName] = pviObjectTask;
                }
                if (pviObjectTask != null) sObjectName = pviObjectTask.ObjectName + "/" + sVarName;
                else sObjectName = pviCom.pviCpu.ObjectName + "/" + sVarName;
                string sAccessMode;
                if (nAccessMode == (int) PviObject.Access.Read) sAccessMode = "AT=r";
                else if (nAccessMode == (int) PviObject.Access.Write) sAccessMode = "AT=w";
                else sAccessMode = "AT=rw";
                // Here the variable name is quoted. For example, "speed" with ReadWrite access and
                // rate 1000 gives CD="speed" AT=rw RF=1000.
                sConnectionDescription = "CD=\"" + sVarName + "\" " + sAccessMode + " RF=" + nRefreshRate.ToString();
                if (plcVarProperties.ConnectionMode == PviObject.Connect.Yes) ConnectPviObject();
                else if (plcVarProperties.ConnectionMode == PviObject.Connect.Delayed)
                    pviCom.AddConnectDelayed(this);
            }
            // Taken from the variable name, for example "values[3]" gives 3. The Pvi objects by
            // name table, however, is keyed by the full TaskName/VarName.
            nVarIndex = GetIndexFromPviObjectName(sVarName);
        }
        #endregion

        #region CreatePviTaskObject
        /// <summary>
        /// Task objects are created through the raw constructor on the helper form's thread, named
        /// CPU object name plus "/" plus the task name, with "CD=" plus the task name and an empty
        /// "EV=" link descriptor.
        /// </summary>
        private PviObject CreatePviTaskObject(string sTaskName)
        {
            if (pviCom.PviHelperForm.InvokeRequired)
            {
                PviObject pviTaskObject = (PviObject)pviCom.PviHelperForm.Invoke(new CreatePviTaskObjectDelegate(CreatePviTaskObject),
                                                                                     new object[] {sTaskName});
                return pviTaskObject;
            }
            else
            {
                string sTaskObjectName = pviCom.pviCpu.ObjectName + "/" + sTaskName;
                return new PviObject(pviCom, sTaskObjectName, PviCom.POBJ.TASK, "CD=" + sTaskName, "EV=");
            }
        }       
        #endregion

        #region static GetIndexFromPviObjectName
        /// <summary>
        /// Returns the number in a trailing bracket, or 0. For example, "arr[12]" gives 12 and
        /// "arr[ 7 ]" gives 7 after Trim. "arr[3].x" gives 0 because ']' is not the last character,
        /// and "[5]" gives 0 because '[' is at position 0. A null or non-numeric content lands in
        /// the empty catch and also gives 0.
        /// </summary>
        public static int GetIndexFromPviObjectName(string sPviObjectName)
        {
            int nIndex = 0;
            try
            {
                int nStart = sPviObjectName.LastIndexOf('[');
                int nEnd = sPviObjectName.LastIndexOf(']');
                if ((nStart <= 0) || (nEnd <= nStart) || (nEnd + 1 != sPviObjectName.Length)) return 0;
                string sNumber = sPviObjectName.Substring(nStart + 1, nEnd - nStart - 1).Trim();
                nIndex = Int32.Parse(sNumber);
            }
            catch
            {
            }
            return nIndex;
        }
        #endregion

        #region dispose
        /// <summary>
        /// The link is released first, then the object is removed from the lookup tables: by its
        /// index, and by the TaskName/VarName key that ConnectPviObject registers it under.
        /// </summary>
        public void dispose()
        {
            PviXComDll.PviXUnlink(pviCom.nPviInstanceHandle, LinkID);
            lock (pviCom.htPviObjectsByIdx.SyncRoot) pviCom.htPviObjectsByIdx.Remove(nPviObjectIdx);
            lock (pviCom.htPviObjectsByName.SyncRoot)
            {
                // Another object of the same variable may hold the key (the first one keeps it).
                string sKey = TaskName + "/" + VarName;
                // The reference check means only the object that actually owns a key removes it.
                if (pviCom.htPviObjectsByName[sKey] == this) pviCom.htPviObjectsByName.Remove(sKey);
                if (pviCom.htPviStructObjectsByName[sKey] == this) pviCom.htPviStructObjectsByName.Remove(sKey);
            }
        }
        #endregion

        #region general object utilitys

        public int VarIndex
        {
            get
            {
                return nVarIndex;
            }
        }
        public int PviObjectIndex
        {
            get
            {
                return nPviObjectIdx;
            }
        }
        public int ErrorCode
        {
            get
            {
                return nErrorCode;
            }
        }

        public bool ExcludedFromTransaction
        {
            get
            {
                return bExcludedFromTransaction;
            }
            set
            {
                bExcludedFromTransaction = value;
            }
        }
        
        public bool ExplicitWrite
        {
            get
            {
                return bExplicitWrite;
            }
            set
            {
                bExplicitWrite = value;
            }
        }

        public bool FireReceivedEventImmediately
        {
            get
            {
                return bFireReceivedEventImmediately;
            }
            set
            {
                bFireReceivedEventImmediately = value;
            }
        }
        #region TransmitError
        /// <summary>
        /// True while the count kept by TransmitErrorIncrement is above zero, until
        /// TransmitErrorClear resets it.
        /// </summary>
        public bool TransmitError
        {
            get
            {
                return nTransmitError > 0;
            }
        }

        internal void TransmitErrorIncrement()
        {
            nTransmitError++;
        }
        internal void TransmitErrorClear()
        {
            nTransmitError = 0;
        }
        #endregion
        #region ReceiveError
        /// <summary>
        /// Works the same way as TransmitError, with its own counter for failed reads.
        /// </summary>
        public bool ReceiveError
        {
            get
            {
                return nReceiveError > 0;
            }
        }

        internal void ReceiveErrorIncrement()
        {
            nReceiveError++;
        }

        internal void ReceiveErrorClear()
        {
            nReceiveError = 0;
        }
        #endregion
        #region WriteState
        /// <summary>
        /// Stores the raw int without checking it against WriteState. A value of BlockWriteRequest
        /// here makes the next setVal wait for WriteTransactionValue.
        /// </summary>
        public void SetWriteState(int value)
        {
            nWriteState = value;
        }
        #endregion

        public int AccessMode
        {
            get
            {
                return nAccessMode;
            }
        }
        public int RefreshRate
        {
            get
            {
                return nRefreshRate;
            }
        }
        /// <summary>
        /// Reads element 0 of nLinkID, which is -1 while no link is known.
        /// </summary>
        public int LinkID
        {
            get
            {
                return nLinkID[0];
            }
        }
        #region virtual methods for accessing values
        /// <summary>
        /// The base class has no value, so it returns "?". Typed subclasses return their read
        /// value, and the float type uses invariant culture.
        /// </summary>
        public virtual string GetValString()
        {
            return "?";
        }

        public virtual string GetValWriteString()
        {
            return "?";
        }
        #endregion
        #region doWrite
        /// <summary>
        /// Runs the type-specific doWrite on the helper form's thread, blocking the caller through
        /// Invoke when it is on another thread.
        /// </summary>
        protected internal void doWriteSynced()
        {
            if (pviCom.PviHelperForm.InvokeRequired) pviCom.PviHelperForm.Invoke(new doWriteDelegate(this.doWrite));
            else doWrite();
        }
        protected internal virtual void doWrite()
        {
        }
        #endregion

        public virtual void CopyReadValueToWriteValue()
        {
        }


        /// <summary>
        /// Only sets the state to WriteRequest; it sends nothing itself.
        /// </summary>
        public void ForceTransmit()
        {
            nWriteState = (int) WriteState.WriteRequest;
        }

        /// <summary>
        /// True only while the state equals Transmitted, a value this class itself never assigns.
        /// </summary>
        public bool IsTransmitted
        {
            get
            {
                return nWriteState == (int) WriteState.Transmitted;
            }
        }
        public bool IsReceived
        {
            get
            {
                return bValidReadValue;
            }
        }
        public bool Connected
        {
            get
            {
                return bConnected;
            }
        }
        public string ObjectName
        {
            get
            {
                return sObjectName;
            }
        }
        public string TaskName
        {
            get
            {
                return sTaskName;
            }
            set
            {
                sTaskName = value;
            }
        }
        public string VarName
        {
            get
            {
                return sVarName;
            }
        }
        public string ConnectionDescription
        {
            get
            {
                return sConnectionDescription;
            }
        }
        public string VarType
        {
            get
            {
                return sVarType;
            }
        }
        public string VarScope
        {
            get
            {
                return sVarScope;
            }
            set
            {
                sVarScope = value;
            }
        }
        /// <summary>
        /// Sends pData as the DATA of this variable on the helper form's thread. It first checks
        /// three cases in order: a freshly created object drops this write and moves to
        /// WriteRequest; a CPU block write in flight, or a missing link, leaves the value unsent
        /// with the state WriteRequest; otherwise the state becomes RequestSent and the request
        /// goes out.
        /// </summary>
        public void WriteAsync(byte[] pData)
        {
            if (pviCom.PviHelperForm.InvokeRequired)
            {
                pviCom.PviHelperForm.Invoke(new WriteAsynDelegate(WriteAsync), new object[] {pData});
                return;
            }

            if (nWriteState == (int)WriteState.PviObjectCreated)
            {
                nWriteState = (int)WriteState.WriteRequest;
                return;
            }

            bool bBlockWriteActive = false;
            // With no CPU object, as on a MININET line, a block write is never seen as active.
            if (pviCom.pviCpu != null) bBlockWriteActive = pviCom.pviCpu.nWriteState == (int)WriteState.RequestSent;
            if (LinkID < 0 | bBlockWriteActive)
            {
                nWriteState = (int)WriteState.WriteRequest;
                return;
            }

            // RequestSent is set before the DLL call, so it holds even if the call fails. The
            // failure itself shows only in ErrorCode and the warning.
            nWriteState = (int)WriteState.RequestSent;
            int nResult = PviXComDll.PviXWriteRequest(pviCom.nPviInstanceHandle, LinkID, (int)PviCom.POBJ_ACC.DATA, pData,
				                              pData.Length, pviCom.PviHelperForm.Handle.ToInt32(),
				                              1027, nPviObjectIdx);
            nErrorCode = nResult;
            if (nResult != 0)
                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviXComDll.PviXWriteRequest(" + ObjectName + ") Error #" + nResult.ToString());
        }
        /// <summary>
        /// Marks the current read value as stale before asking for a new one, so IsReceived stays
        /// false until bValidReadValue is set again.
        /// </summary>
        public void ReadNewValue()
        {
            bValidReadValue = false;
            bRequestNewValue = false;
            ReadAsync(PviCom.POBJ_ACC.DATA);
        }
        public void ReadRefreshRate()
        {
            ReadAsync(PviCom.POBJ_ACC.Refresh);
        }
        #region WriteRefreshRate
        /// <summary>
        /// The refresh rate is sent as four little-endian bytes with Refresh access. For example,
        /// 1000 (0x3E8) gives E8 03 00 00. Unlike WriteAsync, it ignores the write state and the
        /// link check.
        /// </summary>
        public void WriteRefreshRate(int nRefreshRate)
        {
            if (pviCom.PviHelperForm.InvokeRequired)
            {
                pviCom.PviHelperForm.Invoke(new WriteRefreshValueDelegate(WriteRefreshRate), new object[] { nRefreshRate });
                return;
            }

            byte[] pData = new byte[4];
            pData[0] = (byte)nRefreshRate;
            pData[1] = (byte)(nRefreshRate >> 8);
            pData[2] = (byte)(nRefreshRate >> 16);
            pData[3] = (byte)(nRefreshRate >> 24);

            int nResult = PviXComDll.PviXWriteRequest(pviCom.nPviInstanceHandle, LinkID, (int)PviCom.POBJ_ACC.Refresh, pData, pData.Length,
                                              pviCom.PviHelperForm.Handle.ToInt32(), 1027, nPviObjectIdx);
            nErrorCode = nResult;
            if (nResult != 0)
                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviXComDll.PviXWriteRequest(" + ObjectName + ") Error #" + nResult.ToString());
        }
        #endregion
        #region ReadAsync
        /// <summary>
        /// Issues the read request on the helper form's thread; the value is not returned here. A
        /// nonzero result is stored in ErrorCode and reported as a warning.
        /// </summary>
        private void ReadAsync(PviCom.POBJ_ACC pObjAcc)
        {
            if (pviCom.PviHelperForm.InvokeRequired)
            {
                pviCom.PviHelperForm.Invoke(new ReadAsyncDelegate(ReadAsync), new object[] { pObjAcc });
                return;
            }

            int nResult = PviXComDll.PviXReadRequest(pviCom.nPviInstanceHandle, LinkID, (int)pObjAcc, pviCom.PviHelperForm.Handle.ToInt32(),
                              1026, nPviObjectIdx);
            nErrorCode = nResult;
            if (nResult != 0)
                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviXComDll.PviXReadRequest(" + ObjectName + ") Error #" + nResult.ToString());

        }
        #endregion
        /// <summary>
        /// Sends a write that setVal held back during a block write. Objects excluded from the
        /// transaction, and objects not in the Waiting state, are skipped.
        /// </summary>
        public void WriteTransactionValue()
        {
            if (bExcludedFromTransaction) return;
            if (nWriteState == (int)WriteState.Waiting) doWriteSynced();
        }
        /// <summary>
        /// Both paths go through WinFormUtils.FireEventSynchronized. The immediate path adds the
        /// argument false and skips the virtual OnReceivedNewValue, so overrides of that method see
        /// only the other path.
        /// </summary>
        internal void FireReceivedNewValue()
        {
            if (!FireReceivedEventImmediately) OnReceivedNewValue(new PviObjectEventArgs(this));
            else WinFormUtils.FireEventSynchronized(ReceivedNewValue, this, new PviObjectEventArgs(this), false);
        }
        internal void FireTransmittedNewValue()
        {
            OnTransmittedNewValue(new PviObjectEventArgs(this));
        }
        #region ConnectPviObject
        /// <summary>
        /// Moves itself to the helper form's thread and, if not yet connected, registers the object
        /// and sends the create request under a lock on the name table. It returns Connected, or
        /// false when an exception was caught and reported.
        /// </summary>
        internal bool ConnectPviObject()
        {
            if (pviCom.PviHelperForm.InvokeRequired)
            {
                return (bool)pviCom.PviHelperForm.Invoke(new ConnectPviObjectDelegate(ConnectPviObject));
            }
            try
            {
                // The INA2000 line and the other lines differ only in the descriptors. INA2000
                // uses sConnectionDescription as the object descriptor and
                // plcVarProperties.ObjectDescription as the link descriptor. The other lines use
                // sConnectionDescription plus " " plus the VT= type, with "EV=ed" as the link
                // descriptor.
                if (pviCom.PviLineType == PviCom.PviLine.INA2000)
                {
                    if (!bConnected)
                    {
                        lock (pviCom.htPviObjectsByName.SyncRoot)
                        {
                            // Each unconnected call assigns a new index and registers it before
                            // the create request is sent.
                            pviCom.nPviObjectCnt++;
                            nPviObjectIdx = pviCom.nPviObjectCnt;
                            pviCom.htPviObjectsByIdx[nPviObjectIdx] = this;
                            // Struct variables have their own name table. In both tables the first
                            // object registered under a TaskName/VarName keeps the key, and later
                            // duplicates are reachable only by index.
                            if (!VarType.Equals("VT=struct"))
                            {
                                if (!pviCom.htPviObjectsByName.ContainsKey(TaskName + "/" + VarName))
                                    pviCom.htPviObjectsByName[TaskName + "/" + VarName] = this;
                            }
                            else
                            {
                                if (!pviCom.htPviStructObjectsByName.ContainsKey(TaskName + "/" + VarName))
                                    pviCom.htPviStructObjectsByName[TaskName + "/" + VarName] = this;
                            }

                            string sObjName = sObjectName;
                            string sObjDescr = plcVarProperties.ObjectDescription;

                            // When PVI is initialized but not present, the object is registered
                            // but no create request is sent, and false is returned.
                            if (
                                pviCom.IsInitialized && !pviCom.IsPresent &&
                                pviCom.PviHelperForm != null)
                                return bConnected;
                            int nResult = PviXComDll.PviXCreateRequest(pviCom.nPviInstanceHandle,
                                sObjName, (int)PviCom.POBJ.VAR_EXTERN,
                                sConnectionDescription,
                                pviCom.PviHelperForm.Handle.ToInt32(), 1026, nPviObjectIdx, sObjDescr,
                                pviCom.PviHelperForm.Handle.ToInt32(), 1029, nPviObjectIdx);
                            nErrorCode = nResult;
                            if (nResult != 0)
                            {
                                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviComDll.Create(" + sObjName + ")  Error #" + nResult.ToString());
                            }
                            else
                            {
                                bConnected = true;
                            }
                        }
                    }
                    // Already connected objects return true without a new request.
                    return bConnected;
                }
                else
                {
                    if (!bConnected)
                    {
                        lock (pviCom.htPviObjectsByName.SyncRoot)
                        {
                            pviCom.nPviObjectCnt++;
                            nPviObjectIdx = pviCom.nPviObjectCnt;
                            pviCom.htPviObjectsByIdx[nPviObjectIdx] = this;
                            if (!VarType.Equals("VT=struct"))
                            {
                                if (!pviCom.htPviObjectsByName.ContainsKey(TaskName + "/" + VarName))
                                    pviCom.htPviObjectsByName[TaskName + "/" + VarName] = this;
                            }
                            else
                            {
                                if (!pviCom.htPviStructObjectsByName.ContainsKey(TaskName + "/" + VarName))
                                    pviCom.htPviStructObjectsByName[TaskName + "/" + VarName] = this;
                            }

                            string sObjName = sObjectName;
                            string sObjDescr = sConnectionDescription + " " + sVarType;
                            string sObjDescr2 = "EV=ed";

                            if (
                                pviCom.IsInitialized && !pviCom.IsPresent &&
                                pviCom.PviHelperForm != null)
                                return bConnected;
                            int nResult = PviXComDll.PviXCreateRequest(pviCom.nPviInstanceHandle,
                                sObjName, (int)PviCom.POBJ.VAR_EXTERN,
                                sObjDescr,
                                pviCom.PviHelperForm.Handle.ToInt32(), 1026, nPviObjectIdx, sObjDescr2,
                                pviCom.PviHelperForm.Handle.ToInt32(), 1029, nPviObjectIdx);
                            nErrorCode = nResult;
                            if (nResult != 0)
                            {
                                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviComDll.Create(" + sObjName + ")  Error #" + nResult.ToString());
                            }
                            else
                            {
                                bConnected = true;
                            }
                        }
                    }
                    return bConnected;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.Raise(e);
            }
            return false;
        }
        #endregion
        #endregion

        #region System.Object methods
        /// <summary>
        /// Example result: Task1/speed at CD="speed" AT=r RF=1000.
        /// </summary>
        public override string ToString()
        {
            return TaskName + "/" + VarName + " at " + ConnectionDescription;
        }
        #endregion
    }
    #endregion
    #region Class PviInt8
    /// <summary>
    /// Signed 8-bit variable. Values are kept as int, and only the low byte is sent.
    /// </summary>
    public class PviInt8 : PviObject
    {
        internal int nValRead = 0;
        internal int nValWrite = 0;

        public PviInt8(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "i8", -1, 1, bConnect)
        {
        }

        public PviInt8(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        /// <summary>
        /// The base implementation does nothing; calling it keeps the chain open for further
        /// subclasses.
        /// </summary>
        public override void CopyReadValueToWriteValue()
        {
            nValWrite = nValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return nValRead.ToString();
        }


        public override string GetValWriteString()
        {
            return nValWrite.ToString();
        }
        #endregion

        public int getVal()
        {
            return nValRead;
        }
        /// <summary>
        /// The state is reset to WriteRequest before WriteAsync, so WriteAsync's PviObjectCreated
        /// branch never drops this write. The value is truncated to one byte, for example 300 is
        /// sent as 44 and -1 as 0xFF.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[1];
            pData[0] = (byte)nValWrite;
            nWriteState = (int) WriteState.WriteRequest;
            WriteAsync(pData);
        }


        /// <summary>
        /// Setting a value during a block write (BlockWriteRequest) only records it and moves to
        /// Waiting, so WriteTransactionValue sends it later. Otherwise it is written right away.
        /// When PVI is not present, the write value is copied into the read value and marked valid;
        /// otherwise the read value is marked stale.
        /// </summary>
        public void setVal(int nVal)
        {
            nValWrite = nVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                nValRead = nValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion
    #region Class PviUInt8
    /// <summary>
    /// Unsigned 8-bit variable. It behaves like PviInt8, except that doWrite leaves the write state
    /// untouched before calling WriteAsync.
    /// </summary>
    public class PviUInt8 : PviObject
    {
        internal int nValRead = 0;
        internal int nValWrite = 0;

        public PviUInt8(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "u8", -1, 1, bConnect)
        {
        }

        public PviUInt8(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        public override void CopyReadValueToWriteValue()
        {
            nValWrite = nValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return nValRead.ToString();
        }


        public override string GetValWriteString()
        {
            return nValWrite.ToString();
        }
        #endregion

        public int getVal()
        {
            return nValRead;
        }
        /// <summary>
        /// The state is not reset here, so a first write after creation may be dropped by
        /// WriteAsync. Only the low byte is sent, for example 256 is sent as 0.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[1];
            pData[0] = (byte)nValWrite;
            WriteAsync(pData);
        }


        public void setVal(int nVal)
        {
            nValWrite = nVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                nValRead = nValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion
    #region Class PviInt16
    /// <summary>
    /// Signed 16-bit variable stored as int and sent as two little-endian bytes.
    /// </summary>
    public class PviInt16 : PviObject
    {
        internal int nValRead = 0;
        internal int nValWrite = 0;

        public PviInt16(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "i16", -1, 1, bConnect)
        {
        }

        public PviInt16(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        public override void CopyReadValueToWriteValue()
        {
            nValWrite = nValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return nValRead.ToString();
        }


        public override string GetValWriteString()
        {
            return nValWrite.ToString();
        }
        #endregion

        public int getVal()
        {
            return nValRead;
        }
        /// <summary>
        /// Little-endian order, low byte first: for example -2 gives FE FF, and 0x1234 gives 34 12.
        /// Bits above 16 are dropped.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)nValWrite;
            pData[1] = (byte)(nValWrite >> 8);
            WriteAsync(pData);
        }


        public void setVal(int nVal)
        {
            nValWrite = nVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                nValRead = nValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion
    #region Class PviUInt16
    /// <summary>
    /// Unsigned 16-bit variable that shares PviInt16's packing and setVal rules.
    /// </summary>
    public class PviUInt16 : PviObject
    {
        internal int nValRead = 0;
        internal int nValWrite = 0;

        public PviUInt16(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "u16", -1, 1, bConnect)
        {
        }

        public PviUInt16(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        public override void CopyReadValueToWriteValue()
        {
            nValWrite = nValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return nValRead.ToString();
        }


        public override string GetValWriteString()
        {
            return nValWrite.ToString();
        }
        #endregion

        public int getVal()
        {
            return nValRead;
        }
        /// <summary>
        /// 65535 gives FF FF. A negative value is sent as its two's-complement low 16 bits.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[2];
            pData[0] = (byte)nValWrite;
            pData[1] = (byte)(nValWrite >> 8);
            WriteAsync(pData);
        }


        public void setVal(int nVal)
        {
            nValWrite = nVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                nValRead = nValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion

    #region Class PviInt32
    /// <summary>
    /// 32-bit integer variable. Its PVI type string comes from the caller, so the same class can
    /// serve signed and unsigned types.
    /// </summary>
    public class PviInt32 : PviObject
    {
        internal int nValRead = 0;
        internal int nValWrite = 0;

        public PviInt32(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, string sVarType, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, sVarType, -1, 1, bConnect)
        {
        }

        public PviInt32(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        public override void CopyReadValueToWriteValue()
        {
            nValWrite = nValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return nValRead.ToString();
        }


        public override string GetValWriteString()
        {
            return nValWrite.ToString();
        }
        #endregion

        public int getVal()
        {
            return nValRead;
        }
        /// <summary>
        /// Four bytes, least significant first: for example 0x12345678 gives 78 56 34 12.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[4];
            pData[0] = (byte)nValWrite;
            pData[1] = (byte)(nValWrite >> 8);
            pData[2] = (byte)(nValWrite >> 16);
            pData[3] = (byte)(nValWrite >> 24);
            WriteAsync(pData);
        }


        public void setVal(int nVal)
        {
            nValWrite = nVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                nValRead = nValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion

    #region Class PviFloat32
    /// <summary>
    /// 32-bit float variable. Its read and write values are formatted with invariant culture, so
    /// the decimal separator is always '.'.
    /// </summary>
    public class PviFloat32 : PviObject
    {
        internal float fValRead = 0;
        internal float fValWrite = 0;

        public PviFloat32(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "f32", -1, 1, bConnect)
        {
        }

        public PviFloat32(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { }

        public override void CopyReadValueToWriteValue()
        {
            fValWrite = fValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            // Invariant culture gives a stable text form, for example 1.5 rather than 1,5.
            return fValRead.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }


        public override string GetValWriteString()
        {
            return fValWrite.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        #endregion

        public float getVal()
        {
            return fValRead;
        }
        /// <summary>
        /// Repeats WriteAsync's state checks, but sends the float array directly, with
        /// sizeof(float) = 4 as the length, instead of packing bytes.
        /// </summary>
        protected internal override void doWrite()
        {
            if (nWriteState == (int)WriteState.PviObjectCreated)
            {
                nWriteState = (int)WriteState.WriteRequest;
                return;
            }
            // A block write on the CPU object is still in flight (its state is RequestSent), or
            // this variable has no link yet. The value is not sent; the state goes back to
            // WriteRequest so a later write picks it up. A MININET line has no CPU object.
            if (LinkID < 0 || (pviCom.pviCpu != null && pviCom.pviCpu.nWriteState == (int)WriteState.RequestSent))
            {// Cpu BlockWrite still active
                nWriteState = (int)WriteState.WriteRequest;
                return;
            }
            // RequestSent is set before the DLL call, as it is in WriteAsync.
            nWriteState = (int)WriteState.RequestSent;
            float[] pData = new float[1];
            pData[0] = fValWrite;
            int nResult = PviXComDll.PviXWriteRequest(pviCom.nPviInstanceHandle, LinkID, (int)PviCom.POBJ_ACC.DATA, pData,
                                              sizeof(float), pviCom.PviHelperForm.Handle.ToInt32(),
                                              1027, nPviObjectIdx);
            nErrorCode = nResult;
            if (nResult != 0)
                ErrorHandling.Raise(ErrorHandling.Level.Warning,
                                    "PviXComDll.PviXWriteRequest(" + ObjectName + ") Error #" + nResult.ToString());
        }
        /// <summary>
        /// Follows the same block-write and not-present rules as the integer setVal methods.
        /// </summary>
        public void setVal(float fVal)
        {
            fValWrite = fVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                fValRead = fValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion

    #region Class PviStringUsInt
    /// <summary>
    /// String variable whose controller object is an array of 16-bit elements, one element per
    /// character. There is no PlcVarProperties constructor, so the object is always connected on
    /// creation.
    /// </summary>
    public class PviStringUsInt : PviObject
    {
        internal int nLength = 0;
        internal string sValRead = "";
        internal string sValWrite = "";

        /// <summary>
        /// The controller object is an i16 array of nLength elements, the size of the buffer that
        /// doWrite sends.
        /// </summary>
        public PviStringUsInt(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate,
                           int nLength)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "i16", -1, nLength, true)
        {
            this.nLength = nLength;
        }

        public override void CopyReadValueToWriteValue()
        {
            sValWrite = sValRead;
            base.CopyReadValueToWriteValue();
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return sValRead;
        }


        public override string GetValWriteString()
        {
            return sValWrite;
        }
        #endregion

        public string getVal()
        {
            lock (sValRead)
            {
                return sValRead;
            }
        }
        /// <summary>
        /// Each character is packed as two little-endian bytes, with at most nLength - 1 characters
        /// followed by a zero element. For example, nLength 4 and "hello" give 'h' 0 'e' 0 'l' 0 0
        /// 0. Unused trailing elements stay zero.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[2 * nLength];
            int nLen = sValWrite.Length;
            if (nLen > nLength - 1) nLen = nLength - 1;
            for (int i = 0; i < nLen; i++)
            {
                pData[2 * i] = (byte) Convert.ToUInt16(sValWrite[i]);
                pData[2 * i + 1] = (byte) (Convert.ToUInt16(sValWrite[i]) >> 8);
            }
            pData[2 * nLen] = 0;
            pData[2 * nLen + 1] = 0;
            WriteAsync(pData);
        }


        /// <summary>
        /// Holds the value during a block write and mirrors it into the read value when PVI is not
        /// present, the same as the numeric types.
        /// </summary>
        public void setVal(string sVal)
        {
            sValWrite = sVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                sValRead = sValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion
    #region Class PviString
    /// <summary>
    /// 8-bit string variable. The buffer size comes from the length passed in, or from VarLengthInt
    /// of the PlcVarProperties.
    /// </summary>
    public class PviString : PviObject
    {
        internal int nLength = 0;
        internal string sValRead = "";
        internal string sValWrite = "";

        public PviString(PviCom pviCom, string sTaskName, string sVarName, int nAccessMode, int nRefreshRate,
                           int nLength, bool bConnect)
            : base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "string", nLength, 1, bConnect)
        {
            this.nLength = nLength;
        }
        public PviString(PlcVarProperties plcVarProberties)
            : base(plcVarProberties)
        { nLength = plcVarProberties.VarLengthInt; }

        public override void CopyReadValueToWriteValue()
        {
            sValWrite = sValRead;
            base.CopyReadValueToWriteValue();
        }

        public int VarLength
        {
            get
            {
                return nLength;
            }
        }

        #region virtual methods for accessing values
        public override string GetValString()
        {
            return sValRead;
        }


        public override string GetValWriteString()
        {
            return sValWrite;
        }
        #endregion

        public string getVal()
        {
            lock (sValRead)
            {
                return sValRead;
            }
        }
        /// <summary>
        /// The buffer is nLength bytes: at most nLength - 1 characters, each cut to its low byte,
        /// followed by a terminating 0. For example, nLength 6 and "abcdefgh" give "abcde" and 0.
        /// Characters above 255 lose their high byte.
        /// </summary>
        protected internal override void doWrite()
        {
            byte[] pData = new byte[nLength];
            int nLen = sValWrite.Length;
            if (nLen > nLength - 1) nLen = nLength - 1;
            for (int i = 0; i < nLen; i++)
            {
                pData[i] = (byte)Convert.ToUInt16(sValWrite[i]);
            }
            pData[nLen] = 0;
            WriteAsync(pData);
        }


        /// <summary>
        /// Follows the same block-write and not-present handling as PviStringUsInt.setVal.
        /// </summary>
        public void setVal(string sVal)
        {
            sValWrite = sVal;
            if (nWriteState == (int)WriteState.BlockWriteRequest)
                nWriteState = (int)WriteState.Waiting;
            else doWriteSynced();
            if (!pviCom.IsPresent)
            {
                sValRead = sValWrite;
                bValidReadValue = true;
            }
            else bValidReadValue = false;
        }
    }
    #endregion
}
