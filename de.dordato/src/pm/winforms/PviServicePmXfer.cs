/*
 * Connects a PmDataView, a tree of nodes and data items with string properties, to PLC variables
 * reached through a PviServiceCom and the PviServices library. The owner sets the PviServiceCom
 * property and then calls Initialize, which stores the view and the CPU parameters, collects the
 * PviTask names and adds the CPU with its event handlers. When the CPU and every expected task
 * report Connected, the component subscribes to the PmData event of pmDataGroup. From then on
 * pmDataGroup_PmData creates or looks up one PVI variable per item element, caches it under a
 * "PmId[index]" key and writes view values to it. Values read or changed on the PLC flow back
 * through ProcessNewPviValue into the view. A small transaction state machine raises
 * TransmitTransactionReady, and Deinitialize, also run by Dispose, detaches everything again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using BR.AN.PviServices;

namespace de.dordato.pm.winforms
{
    /// <summary>
    /// Transfers variables of a data view to PVI.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(de.dordato.pm.winforms.PviServicePmXfer))]
    [System.ComponentModel.ToolboxItem(true)]
    public partial class PviServicePmXfer:System.ComponentModel.Component
    {
        #region PviServicePmXfer--------------------------------------------------------------------------------------------
        #region private fields----------------------------------------------------------------------------------------------
        /// <summary>
        /// Created by InitializeComponent. Initialize names it after the view and enables it. Its
        /// PmData event is subscribed only after the CPU, and every task that is expected, has
        /// connected, and Deinitialize unsubscribes it again.
        /// </summary>
        private PmDataGroup pmDataGroup;
        /// <summary>
        /// Set by Initialize and set to null by Deinitialize. GetTaskNames, WriteExplicit,
        /// GetVariablesByProperties, the transmit path and the inbound value handlers all
        /// dereference it, so they need a preceding Initialize.
        /// </summary>
        private de.dordato.pm.core.PmDataView pmDataView;

        /// <summary> Tasks are necessary to control or handle whole variable sets. </summary>
        private List<string> alTaskNames = new List<string>();

        /// <summary> Id of the current transaction. </summary>
        private string sTransactionId = "";

        /// <summary>
        /// Holds the subscribed PmData delegate so that Deinitialize can remove the same instance.
        /// A null value means "not subscribed"; each of the three places that subscribe checks it
        /// first, so the handler is attached at most once per initialization.
        /// </summary>
        private de.dordato.pm.core.PmDataEventHandler pmDataEventHandler = null;

        /// <summary>
        /// Backing field for ReceivedNewValueOverPviErrorEventEnabled. While it is false,
        /// exceptions thrown inside ProcessNewPviValue produce no event at all.
        /// </summary>
        private bool bReceivedNewValueOverPviErrorEventEnabled = false;

        /// <summary>
        /// Must be assigned through the PviServiceCom property before Initialize, which throws
        /// otherwise. Deinitialize sets it back to null, so each re-initialization needs the
        /// property to be set again first.
        /// </summary>
        private PviServiceCom pviServiceCom = null;
        /// <summary>
        /// CPU connection parameters passed to Initialize. Its CpuName is the key for every CPU
        /// lookup and for adding variables and tasks, and it is cleared together with pviServiceCom
        /// in Deinitialize.
        /// </summary>
        private PviCpuObjectParam pviCpuObjectParam = null;

        private Hashtable htPviIndexToPmId = new Hashtable();

        private Dictionary<string, string> htPmIdByTaskVarName = new Dictionary<string, string>();

        /// <summary>
        /// Key = PmId+Index, Value = PviObject.
        /// </summary>
        private Dictionary<string, Variable> htPviVarByPmIdAndIndex = new Dictionary<string, Variable>();

        /// <summary>
        /// Includes pvi objects which are transferred during one transaction.
        /// On each pvi object event, the pvi object is removed.
        /// At the end of the transaction the OnTransmitTransactionReady event
        /// is raised if the htTransactionPviObjectByPviIndex is empty.
        /// Key = Pvi Index of PviObject, Value = Pvi Variable
        /// </summary>
        internal Hashtable htTransactionPviObjectByPviIndex = new Hashtable();

        /// <summary>
        /// Guards writes to the variable cache and the task-name list, both of which are touched
        /// from PVI event handlers as well as from the transmit path.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Toggle transaction mechanism; at start it is idle.
        /// </summary>
        private TransactionStates _TransactionState = TransactionStates.Idle;

        /// <summary>
        /// The six delegate fields are created once and then reused, so that AddCpuEventHandler can
        /// remove an earlier registration before adding it again, and RemoveCpuEventHandler can
        /// detach exactly the instances it registered.
        /// </summary>
        private VariableEventHandler valueChangedEventHandler = null;

        private PviEventHandler connectedEventHandler = null;
        private PviEventHandler dataValidatedEventHandler = null;
        private PviEventHandler errorEventHandler = null;
        private PviEventHandler valueReadEventHandler = null;
        private PviEventHandler valueWrittenEventHandler = null;
        #endregion
        #region PviServicePmXfer construction/destruction-------------------------------------------------------------------
        /// <summary>
        /// Designer constructor: the container takes ownership, so disposing the container disposes
        /// this component and, through Dispose, runs Deinitialize.
        /// </summary>
        public PviServicePmXfer(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            // Creates components and pmDataGroup; every other member that touches pmDataGroup
            // depends on this call having run.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor for use without a designer container; the caller then owns disposal.
        /// </summary>
        public PviServicePmXfer()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Bereinigung der verwendeten Ressourcen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal are managed parts released; a finalizer-driven call skips
            // Deinitialize because the PVI objects it touches may already be gone.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Detaches the CPU, its handlers and the PmData subscription, and aborts an open
                // transaction, so no PVI callback reaches a disposed component.
                Deinitialize();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region PviServicePmXfer public methods-----------------------------------------------------------------------------
        //----------------------------------------------------------------------------------------------------------------------

        public void Initialize(de.dordato.pm.core.PmDataView pmDataView, PviCpuObjectParam pviCpuObjectParam)
        {
            // Precondition check: the communication object must exist before anything below can
            // subscribe to it or add a CPU to it.
            if (this.pviServiceCom == null)
                throw new ApplicationException("PviServiceCom is null; set before calling Initialize!");

            this.pviCpuObjectParam = pviCpuObjectParam;

            this.pmDataView = pmDataView;
            // Names the data group after the view and enables it; Deinitialize resets the name to
            // an empty string.
            this.pmDataGroup.PmDataViewName = pmDataView.PmDataViewName;
            this.pmDataGroup.Enabled = true;

            // Registers for service connection so the CPU can still be added later if the service
            // is not yet initialized at this point.
            pviServiceCom.PviServiceConnected += new PviEventHandler(pviServiceCom_PviServiceConnected);

            // Clears and refills the list of expected tasks. pviServiceCom_Connected removes each
            // name as its task connects and subscribes PmData once the list is empty, so the list
            // has to be complete before the CPU connects.
            this.alTaskNames.Clear();
            this.alTaskNames.AddRange(this.GetTaskNames());

            // The CPU is added here only if the service is already initialized and the CPU does
            // not exist yet; otherwise pviServiceCom_PviServiceConnected adds it once a service
            // named MatrixPviService connects.
            if (pviServiceCom.IsInitialized && !pviServiceCom.CpuExists(this.pviCpuObjectParam.CpuName))
            {
                Cpu cpu = pviServiceCom.AddCpu(this.pviCpuObjectParam);
                AddCpuEventHandler(cpu);
            }
        }

        /// <summary>
        /// Tears down in a fixed order: listeners are told first while the state is still intact,
        /// then caches and the open transaction are cleared, then the CPU and the service
        /// subscription, and last the PmData subscription. It is also safe to reach with
        /// pviServiceCom already null, because every PVI step is guarded.
        /// </summary>
        public void Deinitialize()
        {            
            // Raised before anything is cleared, so handlers can still read TransactionState,
            // TransactionId and the cached variables.
            this.OnDeinitializing(EventArgs.Empty);            

            // With the cache emptied, the next transmission has to look up or create every
            // variable again.
            htPviVarByPmIdAndIndex.Clear();
            htPviIndexToPmId.Clear();

            // An open transaction is aborted so its listeners receive TransmitTransactionReady
            // with the current id instead of waiting forever.
            if (this._TransactionState != TransactionStates.Idle)
            {
                this.TransactionAbort();
            }
            // Cleared again after the abort; when no transaction was open, pending entries could
            // still be present and are dropped here.
            htTransactionPviObjectByPviIndex.Clear();

            pmDataView = null;
            this.pmDataGroup.PmDataViewName = "";

            if (pviServiceCom != null)
            {
                // The CPU can only be found while the parameters are still set, so this happens
                // before they are cleared below.
                Cpu cpu = this.pviCpuObjectParam != null ? pviServiceCom.GetCpuByName(this.pviCpuObjectParam.CpuName) : null;
                if (cpu != null)
                {
                    // Handlers are detached before the CPU is removed, while the CPU object is
                    // still registered with pviServiceCom.
                    this.RemoveCpuEventHandler(cpu);
                    pviServiceCom.RemoveCpu(cpu);
                }

                // A new delegate instance still removes the earlier subscription, because delegate
                // equality compares the target object and the method.
                pviServiceCom.PviServiceConnected -= new PviEventHandler(pviServiceCom_PviServiceConnected);

                // After this, Initialize throws until the PviServiceCom property is assigned
                // again.
                pviServiceCom = null;
                pviCpuObjectParam = null;
            }

            // Unsubscribes with the stored instance; nulling the field lets a later connection
            // subscribe again.
            if (pmDataEventHandler != null)
            {
                pmDataGroup.PmData -= pmDataEventHandler;
                pmDataEventHandler = null;
            }            
        }

        #region PviServicePmXfer public events------------------------------------------------------------------------------
        /// <summary>Occurs when the component is deinitializing.</summary>
        public event EventHandler Deinitializing;
        /// <summary>Raises the Deinitializing event.</summary>
        /// <param name="e">An EventArgs containing the event data.</param>
        protected virtual void OnDeinitializing(EventArgs e)
        {
            // Every public event is raised through WinFormUtils.FireEventSynchronized; this one
            // passes the component itself as sender.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.Deinitializing, this, e);
        }
        /// <summary>Occurs, if a pvi object throws an error event.</summary>
        public event PviEventHandler PviObjectError;
        protected void OnPviObjectError(object sender, PviEventArgs e)
        {
            // Forwards the sender given by PVI, that is the failing PVI object, not this
            // component.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviObjectError, sender, e);
        }
        /// <summary>Occurs, if pvi object connects to file system object or tcp connection.</summary>
        public event PviEventHandler PviObjectConnected;
        protected void OnPviObjectConnected(object sender, PviEventArgs e)
        {
            // Raised at the end of pviServiceCom_Connected for every connected object, after this
            // component has done its own work for that object.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviObjectConnected, sender, e);
        }
        /// <summary>Occurs, if a pvi object sends its attributes to client.</summary>
        public event PviEventHandler PviDataValidated;
        protected void OnPviDataValidated(object sender, PviEventArgs e)
        {
            // Forwards the PVI data-validated notification unchanged.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviDataValidated, sender, e);
        }

        /// <summary>Occurs, if a pvi object recognizes a changed value.</summary>
        public event VariableEventHandler PviValueChanged;
        protected void OnPviValueChanged(object sender, VariableEventArgs e)
        {
            // Raised after ProcessNewPviValue has already stored the changed value into the view.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviValueChanged, sender, e);
        }
        /// <summary>Occurs, if a pvi object has sent its value to client after appropriate read request.</summary>
        public event PviEventHandler PviValueRead;
        protected void OnPviValueRead(object sender, PviEventArgs e)
        {
            // Raised after the read value has been stored into the view by ProcessNewPviValue.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviValueRead, sender, e);
        }
        /// <summary>Occurs, if PVI received response from server about successful writing a variable.</summary>
        public event PviEventHandler PviValueWritten;
        protected void OnPviValueWritten(object sender, PviEventArgs e)
        {
            // Forwards the PVI write confirmation unchanged; no view state is changed here.
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(this.PviValueWritten, sender, e);
        }

        #endregion
        /// <summary>
        /// When false, exceptions during ProcessNewPviValue are dropped without notice; when true
        /// they are reported through ReceivedNewValueOverPviError with PmId, index and message.
        /// </summary>
        [System.ComponentModel.Description("Enables or disables an error event, if an exception occurs during ReceivedNewValueOverPvi")]
        [System.ComponentModel.DefaultValue(false)]
        public bool ReceivedNewValueOverPviErrorEventEnabled
        {
            get
            {
                return this.bReceivedNewValueOverPviErrorEventEnabled;
            }
            set
            {
                if (bReceivedNewValueOverPviErrorEventEnabled != value)
                {
                    bReceivedNewValueOverPviErrorEventEnabled = value;
                }
            }
        }
        /// <summary>
        /// The setter only stores the reference and subscribes nothing, so it has to be called
        /// before Initialize for the subscriptions there to go to the right object.
        /// </summary>
        public PviServiceCom PviServiceCom
        {
            get
            {
                return this.pviServiceCom;
            }
            set
            {
                if (value != this.pviServiceCom)
                {
                    this.pviServiceCom = value;
                }
            }
        }

        /// <summary>
        /// Returns every variable that the configured CPU holds, including ones this component did
        /// not create. It requires an initialized component whose CPU exists, because the CPU
        /// returned by the lookup is dereferenced directly.
        /// </summary>
        public BR.AN.PviServices.Variable[] getAllPviVariables()
        {
            // Filled from the CPU's Variables collection in its own enumeration order.
            List<BR.AN.PviServices.Variable> l = new List<Variable>();
            BR.AN.PviServices.Cpu pps_cpu = pviServiceCom.GetCpuByName(this.pviCpuObjectParam.CpuName);
            foreach (BR.AN.PviServices.Variable variable in pps_cpu.Variables.Values)
            {
                l.Add(variable);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Walks the view tree from the root in GetNextNode order and collects the distinct,
        /// non-empty PviTask properties of data items in the order they are first met. For example,
        /// items with tasks "t1", "t2", "t1" and one without a task give ["t1", "t2"].
        /// </summary>
        private string[] GetTaskNames()
        {
            List<string> listNames = new List<string>();
            // The root is kept separately so that the walk can stop as soon as GetNextNode leaves
            // its subtree.
            de.dordato.pm.core.PmNode pmNodeRoot = this.pmDataView.RootPmNode;
            de.dordato.pm.core.PmNode pmNode = pmNodeRoot;
            do
            {
                if (pmNode is de.dordato.pm.core.PmNodeDataItem)
                {
                    // An empty default makes items without the property count as having no task,
                    // so they never add an entry.
                    string sPviTask = pmNode.GetProperties().GetProperty("PviTask", "");
                    if (sPviTask != "")
                    {
                        if (!listNames.Contains(sPviTask))
                        {
                            listNames.Add(sPviTask);
                        }
                    }
                }
                // Advances the walk; the loop condition ends it when no node follows or the next
                // node is no longer below the root.
                pmNode = de.dordato.pm.core.PmNode.GetNextNode(pmNode);
            }
            while (pmNode != null && pmNodeRoot.IsParentOf(pmNode));

            return listNames.ToArray();
        }

        /// <summary>
        /// Returns a snapshot of the PVI objects still pending in the current transaction. The
        /// array is sized and filled under the same lock that pviCom_TransmittedNewValue uses, so
        /// count and content agree; it is empty when nothing is pending, never null.
        /// </summary>
        public PviObject[] GetTransactionPviObjects()
        {
            PviObject[] as_PviObject = null;
            lock (htTransactionPviObjectByPviIndex.SyncRoot)
            {
                as_PviObject = new PviObject[this.htTransactionPviObjectByPviIndex.Count];
                if (this.htTransactionPviObjectByPviIndex.Count > 0)
                {
                    int nIndex = 0;
                    foreach (PviObject pviObject in this.htTransactionPviObjectByPviIndex.Values)
                    {
                        as_PviObject[nIndex++] = pviObject;
                    }
                }
            }
            return as_PviObject;
        }

        #region transaction methods-----------------------------------------------------------------------------------------
        #region transaction variables---------------------------------------------------------------------------------------
        /// <summary>
        /// Transaction states
        /// 
        /// NOTE: transaction data exchange events
        /// 
        /// * - StandardPviDataValidated 
        /// + - StandardPviValueWritten
        /// # - StandardPviReadValue
        /// 
        ///                        -------------> *                 # -----------
        /// (PviServiceCom_Ready)  |                                 |
        /// ------------------> [Idle]                  [CollectPviObjects]
        ///  [Constructed]        |                                 | 
        ///                        -------------> + ->  -------------
        /// </summary>
        public enum TransactionStates
        {
            /// <summary> Default state; </summary> 
            Idle = 0,

            /// <summary> Waits until all pviobjects are collected. </summary> 
            CollectPviObjects = 1,

            /// <summary> Waits until all pviobjects are transmitted. </summary>
            TransmitPviObjects = 2

        }
        /// <summary>
        /// Read-only view of the transaction state; it only changes through TransactionStart,
        /// TransactionEnd, TransactionAbort, the last pending object being removed, or
        /// Deinitialize.
        /// </summary>
        public TransactionStates TransactionState
        {
            get
            {
                return this._TransactionState;
            }
        }
        /// <summary>
        /// The id given to TransactionStart; it is an empty string whenever the state returns to
        /// Idle.
        /// </summary>
        public string TransactionId
        {
            get
            {
                return this.sTransactionId;
            }
        }
        #endregion

        /// <summary>
        /// Starts transaction task.
        /// 
        /// NOTE: transaction methods are not thread safe! 
        /// You mustn't use in thread using method within time interval of TransactionStart and (TransactionEnd or TransactionAbort)!
        /// </summary>
        public void TransactionStart(string sTransactionId)
        {
            // Only one transaction can be open at a time. TransactionEnd, TransactionAbort or the
            // last transmitted object returns the state to Idle.
            if (this._TransactionState != TransactionStates.Idle)
                throw new ApplicationException("The transaction mechanism is already activ with TransactionId: " + this.sTransactionId + "\n\rIt is not allowed to call more than once!");

            // The id is reported back in the StringEventArgs of TransmitTransactionReady when the
            // transaction finishes or is aborted.
            this.sTransactionId = sTransactionId;
            // From now on the transaction collects objects until TransactionEnd is called.
            this._TransactionState = TransactionStates.CollectPviObjects;
        }
        /// <summary>
        /// Acts only in CollectPviObjects and is a no-op in any other state, which is why the
        /// connection handlers can call it unconditionally. It switches to TransmitPviObjects, and
        /// if no objects are pending it finishes at once; otherwise the state stays at
        /// TransmitPviObjects until the pending table becomes empty.
        /// </summary>
        public void TransactionEnd()
        {
            if (this._TransactionState == TransactionStates.CollectPviObjects)
            {
                this._TransactionState = TransactionStates.TransmitPviObjects;
                if (this.htTransactionPviObjectByPviIndex.Count == 0)
                {
                    this._TransactionState = TransactionStates.Idle;
                    // The event is raised while the id is still set, so handlers see it both in
                    // the arguments and in TransactionId; only afterwards is it cleared.
                    OnTransmitTransactionReady(new de.dordato.util.StringEventArgs(this.sTransactionId));
                    this.sTransactionId = "";
                }
            }
        }
        /// <summary>
        /// Has no effect when Idle. Otherwise it returns to Idle, drops all pending objects under
        /// their lock and raises TransmitTransactionReady with the current id, the same event and
        /// argument type used for a completed transaction.
        /// </summary>
        public void TransactionAbort()
        {
            if (this._TransactionState != TransactionStates.Idle)
            {
                // The state is set to Idle before the event is raised, so a handler may start a
                // new transaction right away.
                this._TransactionState = TransactionStates.Idle;

                lock (htTransactionPviObjectByPviIndex.SyncRoot)
                {
                    htTransactionPviObjectByPviIndex.Clear();
                }
                OnTransmitTransactionReady(new de.dordato.util.StringEventArgs(this.sTransactionId));

                this.sTransactionId = "";
            }
        }

        #region transmit methods--------------------------------------------------------------------------------------------
        /// <summary>
        /// Writes value to pvi only if PmDataItem has the property PviExplicitWrite=true
        /// 
        /// NOTE: This methods is necessary to writing booth replacement values in plc
        /// </summary>
        /// <param name="sRootPmId">pmId of root node for transmission </param>
        public void WriteExplicit(string sRootPmId)
        {
            // Writes the view values of every data item below sRootPmId whose inherited
            // PviExplicitWrite is "true" to their connected, writable PVI variables. While
            // walking, a non-data node with Indexed "true" appends its selector values and becomes
            // the current index prefix; data items under that prefix are expanded into one PmId
            // per selector value.
            de.dordato.pm.core.PmNode pmNode = this.pmDataView.GetPmNode(sRootPmId);
            de.dordato.pm.core.PmNode pmNodeRoot = pmNode;
            List<string> l_Indexes = new List<string>();
            string sStartIndexedNodePmId = "";
            do
            {
                if (pmNode is de.dordato.pm.core.PmNodeDataItem)
                {
                    // Read with inheritance, so setting the property on a parent node marks every
                    // data item below it.
                    string sExplizitWrite = pmNode.GetPropertyInherited("PviExplicitWrite");

                    if (sExplizitWrite == "true")
                    {
                        List<string> l = new List<string>();
                        // Expansion inserts the selector value right after the prefix. With prefix
                        // "Line.Station", selectors "0" and "1", the item "Line.Station.Speed"
                        // yields "Line.Station[0].Speed" and "Line.Station[1].Speed".
                        if (sStartIndexedNodePmId != "" && pmNode.PmId.StartsWith(sStartIndexedNodePmId))
                        {
                            foreach (object index in l_Indexes)
                            {
                                string sPmId = sStartIndexedNodePmId + "[" + index.ToString() + "]" + pmNode.PmId.Substring(sStartIndexedNodePmId.Length);
                                l.Add(sPmId);
                            }
                        }
                        else
                        {
                            // A data item outside the current prefix ends the indexed section:
                            // prefix and selector list are reset and the item is written under its
                            // own PmId.
                            sStartIndexedNodePmId = "";
                            l_Indexes.Clear();
                            l.Add(pmNode.PmId);
                        }
                        foreach (string sPmId in l)
                        {
                            de.dordato.pm.core.PmDataItem pmDataItem
                                = ((de.dordato.pm.core.PmNodeDataItem)pmNode).GetPmDataItem(sPmId);
                            // Each element of the item is looked up under the cache key
                            // "PmId[index]" that pmDataGroup_PmData created.
                            for (int nArrayIndex = 0; nArrayIndex < pmDataItem.ArraySize; nArrayIndex++)
                            {
                                Variable variable = GetVariableByPmIdAndIndex(sPmId, nArrayIndex);
                                // Variables that are not cached, not connected, or whose access is
                                // not exactly Write or Read|Write are skipped; the comparison is
                                // exact, so a variable whose access also carries Event does not
                                // match here.
                                if (variable != null && variable.IsConnected
                                        && (variable.Access == Access.Write
                                            || variable.Access == (Access.Read | Access.Write))
                                    )
                                {
                                    // ArrayObject marks a variable that carries a whole array
                                    // rather than one element.
                                    PviUserData pud = (PviUserData)variable.UserData;
                                    // Each PLC type gets the view value cast to its width. Casts
                                    // run unchecked by default, so out-of-range values wrap; for
                                    // SInt a view value of 300 becomes 44.
                                    if (variable.Value.DataType == BR.AN.PviServices.DataType.SInt)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value = (sbyte)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            // An array variable is filled from the item elements 0
                                            // to ArrayLength - 1 in one pass.
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (sbyte)pmDataItem.GetValueInt(i);
                                            }
                                            // Leaves the element loop, because this one variable
                                            // already received every element.
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.Byte)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // Byte and USInt below both take the value as an
                                            // unsigned 8-bit number; a view value of 256 becomes
                                            // 0.
                                            variable.Value = (byte)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (byte)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.USInt)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value = (byte)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (byte)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.Int)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // Int receives a 16-bit signed value; 40000 wraps to
                                            // -25536.
                                            variable.Value = (Int16)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (Int16)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.UInt)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // UInt receives a 16-bit unsigned value; -1 becomes
                                            // 65535.
                                            variable.Value = (UInt16)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (UInt16)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.DInt)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // DInt takes the view's integer as it is, so no
                                            // wrapping occurs here.
                                            variable.Value = (Int32)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (Int32)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.UDInt)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // UDInt receives the value reinterpreted as unsigned;
                                            // -1 becomes 4294967295.
                                            variable.Value = (UInt32)pmDataItem.GetValueInt(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (UInt32)pmDataItem.GetValueInt(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.Real)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // Real values come from the float accessor, not from
                                            // the integer one.
                                            variable.Value = (float)pmDataItem.GetValueFloat(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (float)pmDataItem.GetValueFloat(i);
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.Bool)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // Any integer greater than zero is written as true;
                                            // zero and negative values become false.
                                            variable.Value = pmDataItem.GetValueInt(nArrayIndex) > 0;
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = pmDataItem.GetValueInt(i) > 0;
                                            }
                                            break;
                                        }
                                    }
                                    else if (variable.Value.DataType == BR.AN.PviServices.DataType.String)
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            // String variables receive the raw string value of the
                                            // element.
                                            variable.Value = (string)pmDataItem.GetValue(nArrayIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] = (string)pmDataItem.GetValue(i);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only non-data nodes can open an indexed section; their selector values
                    // decide which concrete PmIds the following items expand to.
                    if (pmNode.GetProperty("Indexed") == "true")
                    {
                        l_Indexes.AddRange(this.pmDataView.GetSelectorValues(pmNode.PmId));
                        sStartIndexedNodePmId = pmNode.PmId;
                    }
                }
                // Same GetNextNode walk as GetTaskNames, limited to the subtree of the start node.
                pmNode = de.dordato.pm.core.PmNode.GetNextNode(pmNode);
            }
            while (pmNode != null && pmNodeRoot.IsParentOf(pmNode));
        }
        /// <summary>
        /// Collects the cached PVI variables of all data items below sRootPmId whose properties
        /// satisfy PropertiesCompatible and whose PmId is not in saExcludedPmIds. Indexed sections
        /// are expanded as in WriteExplicit, and each element contributes its variable when one is
        /// cached.
        /// </summary>
        public Variable[] GetVariablesByProperties(string sRootPmId, string[] saExcludedPmIds, de.dordato.util.NameValueList nvlProperties)
        {
            List<Variable> l = new List<Variable>();

            de.dordato.pm.core.PmNode pmNode = this.pmDataView.GetPmNode(sRootPmId);
            de.dordato.pm.core.PmNode pmNodeRoot = pmNode;
            List<string> l_Indexes = new List<string>();
            string sStartIndexedNodePmId = "";

            do
            {
                if (pmNode is de.dordato.pm.core.PmNodeDataItem)
                {
                    // All requested properties must match; see PropertiesCompatible for the
                    // wildcard rule of PviAccess and PviEventMask.
                    if (PropertiesCompatible(pmNode, nvlProperties))
                    {
                        List<string> l_PmIds = new List<string>();
                        if (sStartIndexedNodePmId != "" && pmNode.PmId.StartsWith(sStartIndexedNodePmId))
                        {
                            foreach (object index in l_Indexes)
                            {
                                // Builds the concrete PmId by inserting the selector value after
                                // the prefix, for example "Line.Station" plus "2" and the item
                                // "Line.Station.Speed" gives "Line.Station[2].Speed".
                                string sPmId = sStartIndexedNodePmId + "[" + index.ToString() + "]" + pmNode.PmId.Substring(sStartIndexedNodePmId.Length);
                                l_PmIds.Add(sPmId);
                            }
                        }
                        else
                        {
                            sStartIndexedNodePmId = "";
                            l_Indexes.Clear();
                            l_PmIds.Add(pmNode.PmId);
                        }
                        foreach (string sPmId in l_PmIds)
                        {
                            de.dordato.pm.core.PmDataItem pmDataItem
                                = ((de.dordato.pm.core.PmNodeDataItem)pmNode).GetPmDataItem(sPmId);
                            de.dordato.pm.core.QualifiedPmId qualifiedPmId
                                = new de.dordato.pm.core.QualifiedPmId(sPmId);
                            // The exclusion test compares the PmId property of a QualifiedPmId
                            // built from the expanded id against the excluded list.
                            if (!de.dordato.util.Utils.StringArrayContains(saExcludedPmIds,qualifiedPmId.PmId))
                            {
                                for (int nArrayIndex = 0; nArrayIndex < pmDataItem.ArraySize; nArrayIndex++)
                                {
                                    // Only variables that pmDataGroup_PmData has already cached
                                    // are found; elements without a cache entry are left out
                                    // without notice.
                                    Variable variable = GetVariableByPmIdAndIndex(sPmId, nArrayIndex);
                                    if (variable != null)
                                    {
                                        l.Add(variable);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Here every non-data node resets the indexed state before it may open a new
                    // one, so a prefix lasts only until the next non-data node.
                    sStartIndexedNodePmId = "";
                    l_Indexes.Clear();
                    if (pmNode.GetProperty("Indexed") == "true")
                    {
                        l_Indexes.AddRange(this.pmDataView.GetSelectorValues(pmNode.PmId));
                        sStartIndexedNodePmId = pmNode.PmId;
                    }
                }
                pmNode = de.dordato.pm.core.PmNode.GetNextNode(pmNode);
            }
            while (pmNode != null && pmNodeRoot.IsParentOf(pmNode));

            return l.ToArray();
        }

        /// <summary>
        /// Writes the lines to a sibling ".tmp" file first and swaps it in only when it is complete
        /// and non-empty: the old file is moved to "backupfile.tmp" in the same directory, the temp
        /// file takes its name and the backup is deleted. Returns 0 on success, 1 when alLines is
        /// null, 2 when a stale temp file cannot be deleted and 99 when writing throws.
        /// </summary>
        public static int WriteTextFile(string sFilename, List<string> alLines)
        {
            //--- erfolgreich = 0
            //--- Fehler      = 1; Parameterwerte nicht initialisiert 
            //---           anderer Fehler
            int nReturn = 0;

            FileInfo fiInfo = new FileInfo(sFilename);
            // The constructor never yields null, so in practice only a null line list leads to
            // return code 1.
            if (fiInfo != null && alLines != null)
            {
                // ChangeExtension keeps the directory and replaces only the extension, so
                // "data\plan.txt" is written first as "data\plan.tmp".
                string sFilenameTmp = Path.ChangeExtension(fiInfo.FullName, ".tmp");
                FileInfo fiInfoTmp = new FileInfo(sFilenameTmp);
                StreamWriter swStream = null;
                // A temp file left over from an earlier run is deleted first; Refresh is required
                // because FileInfo caches Exists from the first query.
                if (fiInfoTmp.Exists)
                {
                    fiInfoTmp.Delete();
                    fiInfoTmp.Refresh();
                    if (fiInfoTmp.Exists)
                    {
                        nReturn = 2;
                    }
                }
                if (nReturn == 0)
                {
                    try
                    {
                        // CreateText creates or overwrites the temp file as UTF-8 text.
                        swStream = fiInfoTmp.CreateText();
                        foreach (string sLine in alLines)
                        {
                            swStream.WriteLine(sLine);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is also passed to ErrorHandling.Raise; the target file is
                        // left untouched because the swap below requires a return code of 0.
                        nReturn = 99;
                        de.dordato.util.ErrorHandling.Raise(ex);
                    }
                    finally
                    {
                        if (swStream != null)
                        {
                            // Closing flushes the writer and releases the handle, which the move
                            // below needs.
                            swStream.Close();
                        }
                        // Refreshed so that Exists and Length reflect the closed file and not the
                        // state cached before writing.
                        fiInfoTmp.Refresh();

                        if (fiInfoTmp.Exists && nReturn == 0)
                        {
                            // An empty temp file, for example from an empty line list, is not
                            // swapped in; the target stays unchanged and the method still returns
                            // 0.
                            if (fiInfoTmp.Length> 0)
                            {
                                fiInfo.Refresh();

                                // The backup name is fixed per directory, so it is shared by every
                                // target file in that directory.
                                string sFilename_backup = System.IO.Path.Combine(
                                    fiInfo.DirectoryName,
                                    "backupfile.tmp"
                                    );

                                if (fiInfo.Exists)
                                {
                                    // Moving the current file aside frees its name for the temp
                                    // file.
                                    fiInfo.MoveTo(sFilename_backup);
                                }
                                // Checked again because the name is only free if the move above
                                // took place.
                                if (!File.Exists(sFilename))
                                {
                                    fiInfoTmp.MoveTo(sFilename);
                                }

                                // The backup is deleted only once the new file exists, so a failed
                                // swap leaves the previous content in the backup file.
                                if (File.Exists(sFilename))
                                {
                                    if (File.Exists(sFilename_backup))
                                    {
                                        File.Delete(sFilename_backup);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                nReturn = 1;
            }
            return nReturn;
        }

        /// <summary>
        /// Returns true only if the node satisfies every name and value pair; an empty list yields
        /// true. PviAccess and PviEventMask containing "*" are matched by characters: after
        /// removing "*", each remaining character must occur in the node's property. A filter
        /// PviAccess "r*" thus accepts "r" and "rw" but not "w". All other pairs need exact string
        /// equality.
        /// </summary>
        private bool PropertiesCompatible(
            de.dordato.pm.core.PmNode pmNode, de.dordato.util.NameValueList nvlProperties)
        {
            bool bPropertiesCompatible = true;
            foreach (string sPropertyName in nvlProperties.AllKeys)
            {
                string sPropertyValue = nvlProperties[sPropertyName];
                if ((sPropertyName == "PviAccess" || sPropertyName == "PviEventMask")
                    && sPropertyValue.IndexOf("*") > -1)
                {
                    // The wildcard only switches the match mode; it is removed before the
                    // characters are checked.
                    sPropertyValue = sPropertyValue.Replace("*", "");

                    // Splits the remaining filter into single-character strings, so "rw" becomes
                    // "r" and "w".
                    string[] saPropertyValue = new string[sPropertyValue.Length];
                    for (int nIndex = 0; nIndex < sPropertyValue.Length; nIndex++)
                    {
                        saPropertyValue[nIndex] = sPropertyValue.Substring(nIndex, 1);
                    }

                    foreach (string sElement in saPropertyValue)
                    {
                        // The node's own property is read, not an inherited one; a node whose
                        // property does not contain a character fails the test.
                        string sProp = pmNode.GetProperty(sPropertyName);
                        if (!sProp.Contains(sElement))
                        {
                            bPropertiesCompatible = false;
                            break;
                        }
                    }

                    // The first failing property decides the result, so later properties are not
                    // checked.
                    if(bPropertiesCompatible == false)
                        break;
                }
                else
                {

                    // Exact comparison against the node's property value; a missing property
                    // matches only if GetProperty returns the same text as the filter.
                    if (pmNode.GetProperty(sPropertyName) != sPropertyValue)
                    {
                        bPropertiesCompatible = false;
                        break;
                    }
                }
            }
            return bPropertiesCompatible;
        }
        /// <summary>
        /// Requests a read of each variable; the values come back through the ValueRead handler,
        /// which stores them into the view with ProcessNewPviValue.
        /// </summary>
        public void ReadVariablesExplicite(Variable[] variables)
        {
            foreach (Variable variable in variables)
            {
                variable.ReadValue();
            }
        }
        /// <summary>
        /// Sends the current value of each variable, independent of its WriteValueAutomatic
        /// setting.
        /// </summary>
        public void WriteVariablesExplicite(Variable[] variables)
        {
            foreach (Variable variable in variables)
            {
                variable.WriteValue();
            }
        }
        #region SetDefaultPviVar Methods------------------------------------------------------------------------------------
        /// <summary>
        /// Adds the given access bits and keeps all others; Read combined with Write gives
        /// Read|Write.
        /// </summary>
        public void SetAccessModeProperty(Variable[] variables, Access access)
        {
            foreach (Variable variable in variables)
            {
                variable.Access |= access;
            }
        }
        /// <summary>
        /// Clears only the given bits; Read|Write with Write removed leaves Read.
        /// </summary>
        public void ResetAccessModeProperty(Variable[] variables, Access access)
        {
            foreach (Variable variable in variables)
            {
                variable.Access &= ~access;
            }
        }

        /// <summary>
        /// Sets Active on each variable and, when PviUserData is attached, reapplies its transfer
        /// mode: EventMode adds the Event access bit and turns polling off, otherwise polling is
        /// turned on; WriteValueAutomatic is restored from the user data as well. Variables without
        /// PviUserData only have Active changed.
        /// </summary>
        public void SetActive(Variable[] variables, bool bActive)
        {
            foreach (Variable variable in variables)
            {
                variable.Active = bActive;
                PviUserData pviUserData = variable.UserData as PviUserData;
                if (pviUserData != null)
                {
                    if (pviUserData.EventMode)
                    {
                        variable.Access = variable.Access | Access.Event;
                        variable.Polling = false;
                    }
                    else
                    {
                        variable.Polling = true;
                    }
                    variable.WriteValueAutomatic = pviUserData.WriteValueAutomatic;
                }
            }
        }
        /// <summary>
        /// Sets polling directly, overriding whatever SetActive derived from the user data.
        /// </summary>
        public void SetPollingMode(Variable[] variables, bool bPolling)
        {
            foreach (Variable variable in variables)
            {
                variable.Polling = bPolling;
            }
        }
        /// <summary>
        /// Overrides the WriteValueAutomatic setting that SetActive takes from the user data.
        /// </summary>
        public void SetWriteValueAutomaticMode(Variable[] variables, bool bWriteValueAutomatic)
        {
            foreach (Variable variable in variables)
            {
                variable.WriteValueAutomatic = bWriteValueAutomatic;
            }
        }
        /// <summary>
        /// Applies the same refresh time to all given variables.
        /// </summary>
        public void SetRefreshTime(Variable[] variables, int nRefreshTime)
        {
            foreach (Variable variable in variables)
            {
                variable.RefreshTime = nRefreshTime;
            }
        }
        #endregion
        /// <summary>
        /// Builds the cache key "PmId[index]", for example "Axis.Pos" and 2 give "Axis.Pos[2]", and
        /// returns the cached variable or null. Variables transferred as a whole array are cached
        /// under "PmId[]" and can only be found with the overload that takes the full key.
        /// </summary>
        public Variable GetVariableByPmIdAndIndex(string sPmId, int nIdx)
        {
            Variable variable = null;
            string sPmIdAndIndex = sPmId + "[" + nIdx.ToString() + "]";

            htPviVarByPmIdAndIndex.TryGetValue(sPmIdAndIndex, out variable);

            return variable;
        }
        /// <summary>
        /// Looks the key up as given, with no formatting, so the caller supplies the bracketed
        /// index itself, including "[]" for whole-array variables.
        /// </summary>
        public Variable GetVariableByPmIdAndIndex(string sPmIdAndIdx)
        {
            Variable variable = null;

            htPviVarByPmIdAndIndex.TryGetValue(sPmIdAndIdx, out variable);

            return variable;
        }
        #endregion

        #region transmit methods--------------------------------------------------------------------------------------------
        /// <summary>
        /// Turns a PviObject template into a concrete PVI name. The text is split at brackets into
        /// path segments and index texts; a numeric index stays as it is, and a non-numeric one
        /// that names an Indexed node is replaced by the value stored under that name in the item's
        /// QualifiedPmId properties. Example: "Cell.Arr[Sel].Val" with Sel = 3 becomes
        /// "Cell.Arr[3].Val". Returns "" when such an index cannot be resolved.
        /// </summary>
        private string GetFullQualifiedPviObjectString(string sPviObject, de.dordato.pm.core.PmDataItem pmDataItem)
        {
            string sFullQualifiedPviObject = "";
            if (sPviObject.IndexOf("[") >= 0)
            {
                ArrayList al_ArrayIdx = new ArrayList();
                ArrayList al_VarPath = new ArrayList();

                string s_PviObject = sPviObject;
                while (true)
                {
                    int nPos = s_PviObject.IndexOf("[");
                    if (nPos >= 0)
                    {
                        // The text before the bracket becomes a path segment and the loop
                        // continues with the rest after it.
                        al_VarPath.Add(s_PviObject.Substring(0, nPos));
                        s_PviObject = s_PviObject.Substring(nPos + 1, s_PviObject.Length - (nPos + 1));

                        int nPos2 = s_PviObject.IndexOf("]");
                        if (nPos2 >= 0)
                        {
                            // The text between the brackets becomes the index of that segment; a
                            // dot directly after "]" is dropped because the segments are joined
                            // again with dots later.
                            al_ArrayIdx.Add(s_PviObject.Substring(0, nPos2));
                            s_PviObject = s_PviObject.Substring(nPos2 + 1, s_PviObject.Length - (nPos2 + 1));
                            if (s_PviObject.StartsWith("."))
                            {
                                s_PviObject = s_PviObject.Substring(1, s_PviObject.Length - 1);
                            }
                        }
                    }
                    else
                    {
                        // The trailing text after the last bracket is a final segment without an
                        // index; for input ending in "]" nothing is added.
                        if (s_PviObject != "")
                        {
                            al_VarPath.Add(s_PviObject);
                            al_ArrayIdx.Add("");
                        }
                        break;
                    }
                }
                // True when every bracket in the template was empty, as in "A[].B".
                bool bArraySizeNull = true;
                for (int nIndex = 0; nIndex < al_ArrayIdx.Count; nIndex++)
                {
                    if ((string)al_ArrayIdx[nIndex] != "")
                    {
                        bArraySizeNull = false;
                        break;
                    }
                }
                // Rebuilds the name segment by segment, with dots between segments and none after
                // the last one.
                for (int nIndex = 0; nIndex < al_VarPath.Count; nIndex++)
                {
                    string sDelim = ".";
                    if (nIndex == al_VarPath.Count - 1)
                    {
                        sDelim = "";
                    }
                    string sArrayLength = "";
                    sArrayLength = (string)al_ArrayIdx[nIndex];
                    if (bArraySizeNull)
                    {
                        // With only empty brackets, the index text of every segment except the
                        // last becomes the path up to and including that segment. For "A[].B[].C"
                        // the first index is "A" and the second "A.B", and these are then resolved
                        // as selector names below.
                        if (nIndex < al_VarPath.Count - 1)
                        {
                            for (int nIndexPath = 0; nIndexPath <= nIndex && nIndexPath < al_VarPath.Count; nIndexPath++)
                            {
                                string sDelim_hilf = "";
                                if (nIndexPath < nIndex)
                                {
                                    sDelim_hilf = ".";
                                }
                                sArrayLength = sArrayLength + al_VarPath[nIndexPath] + sDelim_hilf;
                            }
                        }
                    }

                    {
                        int nArrayLenght_local = -1;
                        // Numeric index texts such as "2" are kept unchanged without consulting
                        // the view.
                        if (!int.TryParse(sArrayLength, out nArrayLenght_local))
                        {
                            // A non-numeric text is treated as the PmId of a node; if no such node
                            // exists, or it is not Indexed, the text stays in the name as it is.
                            de.dordato.pm.core.PmNode pmNodeIndex = pmDataView.GetPmNode(sArrayLength);
                            if (pmNodeIndex != null)
                            {
                                if (pmNodeIndex.GetProperty("Indexed") == "true")
                                {
                                    // The selector value is taken from the properties of the
                                    // item's QualifiedPmId under the selector's name.
                                    string sIndexValue = pmDataItem.QualifiedPmId.Properties[sArrayLength];
                                    int n_Index = -1;
                                    try
                                    {
                                        if (sIndexValue != null)
                                        {
                                            // A missing value or one that does not convert leaves
                                            // the index at -1, since the exception is caught.
                                            n_Index = Convert.ToInt32(sIndexValue);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    if (n_Index >= 0)
                                    {
                                        sArrayLength = sIndexValue;
                                    }
                                    else
                                    {
                                        // An unresolvable or negative selector aborts the whole
                                        // name; the caller then sets its data type to empty and
                                        // adds no variable.
                                        return "";
                                    }
                                }
                            }
                        }
                    }

                    if (sArrayLength != "")
                    {
                        // Only non-empty index texts get brackets, so a segment whose bracket
                        // stayed empty appears without one.
                        sArrayLength = "[" + sArrayLength + "]";
                    }
                    sFullQualifiedPviObject += al_VarPath[nIndex] + sArrayLength + sDelim;
                }
            }
            else
            {
                // Templates without brackets are used unchanged.
                sFullQualifiedPviObject = sPviObject;
            }
            return sFullQualifiedPviObject;
        }
        /// <summary>
        /// Transmits all PmDataItems that have PviDataType property.
        /// </summary>
        public void TransmitPviObjects()
        {
            // Passes null as the category, so items are taken without a category restriction as
            // far as GetPmDataItemsForCategory treats null that way.
            this.TransmitSelectedPlcVars(null);
        }

        /// <summary>
        /// Transmits all PmDataItems that have PviDataType property.
        /// </summary>
        /// <param name="sCategory">In combination with transaction this argument is used that way that only pv items
        /// that belongs to the requested category are transfered. For backward compatibility reasons it is OPTIONAL.</param>
        public void TransmitPviObjects(string sCategory)
        {
            this.TransmitSelectedPlcVars(sCategory);
        }

        private void TransmitSelectedPlcVars(string sCategory)
        {
            // The collected items are handed to the same handler that serves the PmData event, so
            // a manual transmission and an event-driven one share one path.
            de.dordato.pm.core.PmDataItem[] as_buffer1 = pmDataView.RootPmNode.GetPmDataItemsForCategory(sCategory);
                        
            //--- Start transmission of PmDataView for new PviObjects
            pmDataGroup_PmData(null, new de.dordato.pm.core.PmDataEventArgs(as_buffer1));
        }
        /// <summary>
        /// For each item with a PviDataType property, it finds or creates the PVI variable of each
        /// element and writes the view value when the variable is connected, writable and of the
        /// matching PLC type. A "[" in the data type marks a whole-array transfer handled through
        /// element 0 only. An exception for one item ends the work on that item, and the loop moves
        /// on to the next item.
        /// </summary>
        private void pmDataGroup_PmData(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            //--- Benchmark methods
            de.dordato.util.StopWatches.Instance.Reset("PviServicePmXfer.pmDataGroup_PmData");

            foreach (de.dordato.pm.core.PmDataItem pmDataItem in e.PmDataItems)
            {
                try
                {
                    // The item's node supplies all Pvi properties read below.
                    de.dordato.util.NameValueList nvlProperties = this.pmDataView.GetPmNode(pmDataItem.PmId).GetPropertiesCloned();

                    // Items without a PviDataType property get an empty type and are skipped
                    // entirely.
                    string sDataType = nvlProperties.GetProperty("PviDataType", "");

                    //--- Evtl. soll ein vollst. Array uebergeben werden. Erkennungsmerkmal: PviDataType = "[i8,i8]"
                    bool bPviArray = false;
                    // A bracket marks a whole-array transfer, and only the text before it counts
                    // as the type; "i16[10]" means type "i16" transferred as one array variable.
                    int n = sDataType.IndexOf('[');
                    if (n > -1)
                    {
                        bPviArray = true;
                        sDataType = sDataType.Substring(0, n);
                    }

                    if (sDataType.Length > 0)
                    {
                        // The qualified id is the base of the cache keys and the PmId used for
                        // reading values from the view.
                        string sPmId = pmDataItem.QualifiedPmId.ToString();

                        for (int nArrayIndex = 0; nArrayIndex < pmDataItem.ArraySize; nArrayIndex++)
                        {
                            //--- Wenn das komplette Array uebergeben wird, dann zuerst den Wert 0 nehmen
                            if (bPviArray && nArrayIndex > 0)
                                break;

                            Variable variable = null;
                            de.dordato.util.StopWatches.Instance.Reset("PviServicePmXfer.pmDataGroup_PmData.for");

                            List<string> l_ValueParams = new List<string>();

                            string sPviVarName = "";
                            if (!bPviArray)
                            {
                                // Per-element variables are cached under "PmId[n]", the key format
                                // that GetVariableByPmIdAndIndex expects.
                                sPviVarName = sPmId + "[" + nArrayIndex.ToString() + "]";
                                l_ValueParams.Add(pmDataItem.GetValue(nArrayIndex));
                            }
                            else
                            {
                                // The whole-array variable has one cache key with empty brackets.
                                sPviVarName = sPmId + "[]";
                                for (int i = 0; i < pmDataItem.ArraySize; i++)
                                {
                                    l_ValueParams.Add(pmDataItem.GetValue(i));
                                }
                            }
                            // A cached variable skips all of the creation work below and goes
                            // straight to the value write.
                            htPviVarByPmIdAndIndex.TryGetValue(sPviVarName, out variable);

                            de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "010");

                            bool bDataTypeMissMatch = false;
                            // Creation path: the PVI name, access, refresh rate and flags are
                            // derived from the node properties, and an existing variable of that
                            // name is reused if present.
                            if (variable == null)
                            {
                                //--- add var to pvi
                                Access access = 0;
                                string sTaskName = null;
                                string sPviObject = null;
                                string sFullQualifiedPviObject = null;
                                
                                bool bActive = true;
                                int nRefreshRate = 0;
                                string sPviEventMask = null;
                                bool bConnectDelayed = false;
                                bool bExplizitWrite = false;
                                de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "011");
                                //--- Ermitteln von Properties im aktuellen Node und seinen Vaetern.
                                de.dordato.pm.core.PmNode pmNode = pmDataView.GetPmNode(sPmId);

                                // Read with inheritance, unlike the other properties; the negated
                                // flag is passed on to AddVariable.
                                bExplizitWrite = pmNode.GetPropertyInherited("PviExplicitWrite") == "true";

                                // Defaults: no task, the PmId as PVI object name, no event mask
                                // and active.
                                sTaskName = nvlProperties.GetProperty("PviTask", "");
                                sPviObject = nvlProperties.GetProperty("PviObject", sPmId);
                                sPviEventMask = nvlProperties.GetProperty("PviEventMask", null);
                                bConnectDelayed = nvlProperties.GetProperty("PviConnectDelayed", "false") == "true";
                                bActive = nvlProperties.GetProperty("PviActive", "true") == "true";

                                // An explicitly empty PviObject ends the element loop, so no
                                // element of this item gets a variable.
                                if (sPviObject == "")
                                    break;
                                de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "012");
                                sFullQualifiedPviObject = GetFullQualifiedPviObjectString(sPviObject, pmDataItem);
                                de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "013");
                                // An unresolved selector empties the name; the empty data type
                                // then matches no write branch, and no AddVariable happens below
                                // because the name is empty.
                                if (sFullQualifiedPviObject == "")
                                {
                                    sDataType = "";
                                }
                                // Elements of a multi-element item transferred one by one get
                                // their index appended; "Axis.Pos" with ArraySize 3 and element 1
                                // becomes "Axis.Pos[1]".
                                if (pmDataItem.ArraySize > 1 && !bPviArray)
                                {
                                    sFullQualifiedPviObject += "[" + nArrayIndex.ToString() + "]";
                                }

                                // "r" gives Read, "w" Write, "rw" both and "no" Access.No; any
                                // other text adds no read or write bit. The default is "r".
                                string sAccessMode = nvlProperties.GetProperty("PviAccess", "r");
                                if (sAccessMode.Equals("r"))
                                {
                                    access |= Access.Read;
                                }
                                else if (sAccessMode.Equals("w"))
                                {
                                    access |= Access.Write;
                                }
                                else if (sAccessMode.Equals("rw"))
                                {
                                    access |= Access.Read | Access.Write;
                                }
                                else if (sAccessMode.Equals("no"))
                                {
                                    access |= Access.No;
                                }
                                // The Event bit is set when no event mask is given or when the
                                // mask contains "d"; a mask without "d" leaves it off.
                                if (sPviEventMask != null)
                                {
                                    if (sPviEventMask.Contains("d"))
                                    {
                                        access |= Access.Event;
                                    }
                                }
                                else
                                {
                                    access |= Access.Event;
                                }
                                string sRefreshRate = nvlProperties.GetProperty("PviRefreshRate", "1000");
                                // int.Parse throws on a non-numeric value, which ends the work on
                                // this item through the outer catch.
                                nRefreshRate = int.Parse(sRefreshRate);
                                de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "015");
                                // A variable that already exists under this name for the CPU and
                                // task is reused; only newly added variables are stored in the
                                // cache below, so a reused one is looked up by name again on the
                                // next transmission.
                                variable = this.pviServiceCom.GetVariableByName(this.pviCpuObjectParam.CpuName, sTaskName, sFullQualifiedPviObject);
                                if (variable == null)
                                {
                                    if (sFullQualifiedPviObject != null && sFullQualifiedPviObject != "")
                                    {
                                        // The cache key is passed twice, together with the element
                                        // index; the refresh rate, access and active flag come
                                        // from the properties read above.
                                        variable = pviServiceCom.AddVariable(
                                            this.pviCpuObjectParam.CpuName,
                                            sTaskName,
                                            sPviVarName,
                                            sFullQualifiedPviObject,
                                            nRefreshRate,
                                            access,
                                            bActive,
                                            !bExplizitWrite,
                                            sPviVarName,
                                            nArrayIndex);
                                        // Caches the new variable so later transmissions and the
                                        // lookup methods find it under its key.
                                        KeepObjectAndInfos(sPmId, sPviVarName, variable);
                                    }
                                }
                            }
                            // Only connected variables are written here; a variable that connects
                            // later gets its view value in pviServiceCom_Connected.
                            if (variable != null && variable.IsConnected)
                            {
                                // Each data type code must match one PLC type: f32 Real, i32 DInt,
                                // u32 UDInt, i16 Int, u16 UInt, i8 SInt, u8 Byte or USInt, boolean
                                // Bool and string String. Any other PLC type sets the mismatch
                                // flag, and the codes time, dati and wstring throw.
                                if (sDataType.Equals("f32"))
                                {
                                    if (variable.Value.DataType == DataType.Real)
                                    {
                                        // Written only when the Write bit is set; read-only
                                        // variables keep their PLC value, with no error raised.
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                float val = pmDataView.GetFloatValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {

                                                // Automatic writing is turned off while the elements
                                                // are assigned one by one and restored to its
                                                // previous value afterwards.
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    float val = pmDataView.GetFloatValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("i32"))
                                {
                                    if (variable.Value.DataType == DataType.DInt)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                int val = pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    int val = pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("u32"))
                                {
                                    if (variable.Value.DataType == DataType.UDInt)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                // The unsigned cast reinterprets negative view
                                                // values, so -1 becomes 4294967295.
                                                uint val = (uint)pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    uint val = (uint)pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("time"))
                                {
                                    // The exception leaves the item through the outer catch, so
                                    // other items are still processed.
                                    throw new NotSupportedException("PviServicePmXfer.pmDataGroup_PmData: PviDataType 'time' is not supported!");
                                }
                                else if (sDataType.Equals("dati"))
                                {
                                    throw new NotSupportedException("PviServicePmXfer.pmDataGroup_PmData: PviDataType 'dati' is not supported!");
                                }
                                else if (sDataType.Equals("i16"))
                                {
                                    if (variable.Value.DataType == DataType.Int)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                // The cast to 16 bits wraps out-of-range values;
                                                // 40000 becomes -25536.
                                                Int16 val = (Int16)pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    Int16 val = (Int16)pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("u16"))
                                {
                                    if (variable.Value.DataType == DataType.UInt)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                UInt16 val = (UInt16)pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    UInt16 val = (UInt16)pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("i8"))
                                {
                                    if (variable.Value.DataType == DataType.SInt)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                // Values outside -128 to 127 wrap; 200 becomes -56.
                                                sbyte val = (sbyte)pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    sbyte val = (sbyte)pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("u8"))
                                {
                                    // Both unsigned 8-bit PLC types are accepted for "u8".
                                    if (variable.Value.DataType == DataType.Byte
                                        || variable.Value.DataType == DataType.USInt)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                byte val = (byte)pmDataView.GetIntValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    byte val =  (byte)pmDataView.GetIntValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.Equals("boolean"))
                                {
                                    if (variable.Value.DataType == DataType.Bool)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                // Any value greater than zero writes true, zero or
                                                // negative writes false.
                                                bool val = pmDataView.GetIntValue(sPmId,nArrayIndex) > 0;
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    bool val = pmDataView.GetIntValue(sPmId, i) > 0;
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else if (sDataType.StartsWith("wstring"))
                                {
                                    // Checked with StartsWith like string; "wstring" does not
                                    // start with "string", so the two checks do not overlap.
                                    throw new NotSupportedException("PviServicePmXfer.pmDataGroup_PmData: PviDataType 'wstring' is not supported!");
                                }
                                else if (sDataType.StartsWith("string"))
                                {
                                    if (variable.Value.DataType == DataType.String)
                                    {
                                        if ((variable.Access & Access.Write) != 0)
                                        {
                                            if (!bPviArray)
                                            {
                                                string val = pmDataView.GetValue(sPmId,nArrayIndex);
                                                variable.Value = val;
                                            }
                                            else
                                            {
                                                bool bWriteValueAutomatic = variable.WriteValueAutomatic;
                                                variable.WriteValueAutomatic = false;
                                                for (int i = 0; i < variable.Value.ArrayLength; i++)
                                                {
                                                    string val = pmDataView.GetValue(sPmId, i);
                                                    variable.Value[i] = val;
                                                }
                                                variable.WriteValueAutomatic = bWriteValueAutomatic;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        bDataTypeMissMatch = true;
                                    }
                                }
                                else
                                {
                                    // An unknown code is reported via ErrorHandling.Raise and the
                                    // element is left unwritten.
                                    de.dordato.util.ErrorHandling.Raise(
                                        de.dordato.util.ErrorHandling.Level.Error,
                                        "PviServicePmXfer Error: Unknown DataType! " +
                                        "PmId=" + sPmId + ", PviDataType=" + sDataType);
                                }
                            }
                            de.dordato.util.StopWatches.Instance.LogLapTimeSpan("PviServicePmXfer.pmDataGroup_PmData.for", "030");
                            // Reports the configured code together with the PLC type, so both
                            // sides of the mismatch are visible.
                            if (bDataTypeMissMatch)
                            {
                                de.dordato.util.ErrorHandling.Raise(
                                    de.dordato.util.ErrorHandling.Level.Error,
                                    "PviServicePmXfer Error: DataType mismatch! " +
                                    "PmId=" + sPmId + ", PviDataType=" + sDataType + ", PviVariableDataType=" + variable.Value.DataType.ToString());
                            }

                            de.dordato.util.StopWatches.Instance.LogTotalTime("PviServicePmXfer.pmDataGroup_PmData.for");
                        }
                    }
                }
                catch (Exception)
                {
                }

                
            } //--- foreach (de.dordato.pm.core.PmDataItem pmDataItem in e.PmDataItems)

            de.dordato.util.StopWatches.Instance.LogTotalTime("PviServicePmXfer.pmDataGroup_PmData");

        }

        /// <summary>
        /// Stores or replaces the cache entry for the key under lockObject; a second call with the
        /// same key overwrites the earlier variable.
        /// </summary>
        private void KeepObjectAndInfos(string sPmId, string sPmIdAndIndex, Variable variable)
        {
            lock (lockObject)
            {
                htPviVarByPmIdAndIndex[sPmIdAndIndex] = variable;
            }
        }
        #endregion
        #region PviComXfer private event handling---------------------------------------------------------------------------
        /// <summary>
        /// Subscribes PmData once, then completes a transaction that is still collecting, since
        /// TransactionEnd does nothing in other states.
        /// </summary>
        private void pviServiceCom_Initialized(object sender, EventArgs e)
        {
            if (pmDataEventHandler == null)
            {
                pmDataEventHandler = new de.dordato.pm.core.PmDataEventHandler(pmDataGroup_PmData);
                pmDataGroup.PmData += pmDataEventHandler;
            }

            //--- nur wenn das device im AlwaysOnLine Mode arbeitet
            TransactionEnd();
        }
        /// <summary>
        /// Remove this object from htTransactionPviObjectbyPviIndex.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pviCom_TransmittedNewValue(object sender, PviObjectEventArgs e)
        {
            // Removes the transmitted object from the pending table by its PVI index; objects not
            // in the table are ignored. When the last pending object is removed, the transaction
            // returns to Idle and TransmitTransactionReady is raised with its id.
            bool bTransmitTransactionReady_raise = false;

            lock (htTransactionPviObjectByPviIndex.SyncRoot)
            {
                PviObject pviObjectTransaction = (PviObject)this.htTransactionPviObjectByPviIndex[e.PviObject.PviObjectIndex];

                if (pviObjectTransaction != null)
                {
                    //--- remove this object from list
                    this.htTransactionPviObjectByPviIndex.Remove(e.PviObject.PviObjectIndex);

                    //--- if list is empty, raise finish event
                    if (this.htTransactionPviObjectByPviIndex.Count == 0)
                    {
                        // Only a flag is set inside the lock; the event is raised after the lock
                        // is released, so handlers never run while holding it.
                        bTransmitTransactionReady_raise = true;
                    }
                }
            }

            if (bTransmitTransactionReady_raise)
            {
                this._TransactionState = TransactionStates.Idle;
                OnTransmitTransactionReady(new de.dordato.util.StringEventArgs(this.sTransactionId));

                this.sTransactionId = "";
            }
        }
        #endregion

        /// <summary>
        /// For each of the six PVI events, it creates the delegate on first use, or else removes
        /// the stored delegate from the CPU, and then registers it. The method is called from
        /// Initialize, from pviServiceCom_PviServiceConnected and whenever the CPU connects with
        /// tasks, so a CPU gets the same delegate instances each time.
        /// </summary>
        private void AddCpuEventHandler(Cpu cpu)
        {
            if (valueChangedEventHandler == null)
            {
                valueChangedEventHandler = new VariableEventHandler(pviServiceCom_ValueChanged);
            }
            else
            {
                pviServiceCom.RemoveValueChangedEventHandler(cpu, valueChangedEventHandler);
            }
            pviServiceCom.AddValueChangedEventHandler(cpu, valueChangedEventHandler);

            if (valueReadEventHandler == null)
            {
                valueReadEventHandler = new PviEventHandler(pviServiceCom_ValueRead);
            }
            else
            {
                pviServiceCom.RemoveValueReadEventHandler(cpu, valueReadEventHandler);
            }
            pviServiceCom.AddValueReadEventHandler(cpu, valueReadEventHandler);

            if (valueWrittenEventHandler == null)
            {
                valueWrittenEventHandler = new PviEventHandler(pviServiceCom_ValueWritten);
            }
            else
            {
                pviServiceCom.RemoveValueWrittenEventHandler(cpu, valueWrittenEventHandler);
            }
            pviServiceCom.AddValueWrittenEventHandler(cpu, valueWrittenEventHandler);

            if (connectedEventHandler == null)
            {
                connectedEventHandler = new PviEventHandler(pviServiceCom_Connected);
            }
            else
            {
                pviServiceCom.RemovePviConnectedEventHandler(cpu, connectedEventHandler);
            }
            pviServiceCom.AddPviConnectedEventHandler(cpu, connectedEventHandler);

            if (dataValidatedEventHandler == null)
            {
                dataValidatedEventHandler = new PviEventHandler(pviServiceCom_DataValidated);
            }
            else
            {
                pviServiceCom.RemovePviDataValidatedEventHandler(cpu, dataValidatedEventHandler);
            }
            pviServiceCom.AddPviDataValidatedEventHandler(cpu, dataValidatedEventHandler);

            if (errorEventHandler == null)
            {
                errorEventHandler = new PviEventHandler(pviServiceCom_Error);
            }
            else
            {
                pviServiceCom.RemovePviErrorEventHandler(cpu, errorEventHandler);
            }
            pviServiceCom.AddPviErrorEventHandler(cpu, errorEventHandler);
        }

        /// <summary>
        /// Detaches all six delegates from the CPU and nulls them, so the next AddCpuEventHandler
        /// creates new ones and skips the removal step.
        /// </summary>
        private void RemoveCpuEventHandler(Cpu cpu)
        {
            pviServiceCom.RemoveValueChangedEventHandler(cpu, valueChangedEventHandler);
            valueChangedEventHandler = null;

            pviServiceCom.RemoveValueReadEventHandler(cpu, valueReadEventHandler);
            valueReadEventHandler = null;

            pviServiceCom.RemoveValueWrittenEventHandler(cpu, valueWrittenEventHandler);
            valueWrittenEventHandler = null;

            pviServiceCom.RemovePviConnectedEventHandler(cpu, connectedEventHandler);
            connectedEventHandler = null;

            pviServiceCom.RemovePviDataValidatedEventHandler(cpu, dataValidatedEventHandler);
            dataValidatedEventHandler = null;

            pviServiceCom.RemovePviErrorEventHandler(cpu, errorEventHandler);
            errorEventHandler = null;
        }
        /// <summary>
        /// Adds the CPU once a service named MatrixPviService connects, covering the case where
        /// Initialize ran before the service was initialized. Other senders and other service names
        /// are ignored.
        /// </summary>
        private void pviServiceCom_PviServiceConnected(object sender, PviEventArgs e)
        {
            Service service = sender as Service;
            if (service != null)
            {
                if (service.Name == "MatrixPviService")
                {
                    // Parameters are null before Initialize and after Deinitialize, and an
                    // existing CPU is not added twice.
                    if (this.pviCpuObjectParam != null
                        && !pviServiceCom.CpuExists(this.pviCpuObjectParam.CpuName))
                    {
                        Cpu cpu = this.pviServiceCom.AddCpu(this.pviCpuObjectParam);
                        AddCpuEventHandler(cpu);
                    }
                }
            }
        }

        /// <summary>
        /// Handles Connected for three kinds of sender. For the CPU it adds the expected tasks, or
        /// subscribes PmData when there are none. For a task it removes its name from the expected
        /// list and subscribes PmData once the list is empty. For a writable variable it pushes the
        /// current view value to the PLC. Exceptions go to ErrorHandling.Raise, and
        /// PviObjectConnected is raised in every case.
        /// </summary>
        private void pviServiceCom_Connected(object sender, PviEventArgs e)
        {
            Base b = sender as Base;
            //--- write all variables that are available
            if (b != null)
            {
                try
                {
                    // Only objects named like the configured CPU are treated as the CPU; tasks and
                    // variables fall through to the checks below.
                    if (b.Name == this.pviCpuObjectParam.CpuName)
                    {
                        Cpu cpu = sender as Cpu;
                        if (cpu != null)
                        {
                            if (this.alTaskNames.Count > 0)
                            {
                                lock (lockObject)
                                {
                                    foreach(string sTaskName in this.alTaskNames)
                                    {
                                        // Tasks are added under lockObject, because task Connected
                                        // callbacks modify the same name list.
                                        this.pviServiceCom.AddTask(cpu, sTaskName);
                                    }
                                    // Handlers are registered again, with each delegate removed
                                    // before it is re-added, so they cover the CPU after it
                                    // reconnects.
                                    AddCpuEventHandler(cpu);
                                }
                            }
                            else
                            {
                                if (pmDataEventHandler == null)
                                {
                                    pmDataEventHandler = new de.dordato.pm.core.PmDataEventHandler(pmDataGroup_PmData);
                                    pmDataGroup.PmData += pmDataEventHandler;
                                }

                                //--- nur wenn das device im AlwaysOnLine Mode arbeitet
                                TransactionEnd();
                            }
                        }
                    }

                    // The list shrinks as tasks connect and is only refilled by Initialize. After
                    // the last expected task connects, PmData is subscribed and a collecting
                    // transaction is completed.
                    if (this.alTaskNames.Count > 0)
                    {
                        if (b is Task)
                        {
                            lock (lockObject)
                            {
                                if (this.alTaskNames.Contains(b.Name))
                                {
                                    this.alTaskNames.Remove(b.Name);
                                }
                                if (this.alTaskNames.Count == 0)
                                {
                                    if (pmDataEventHandler == null)
                                    {
                                        pmDataEventHandler = new de.dordato.pm.core.PmDataEventHandler(pmDataGroup_PmData);
                                        pmDataGroup.PmData += pmDataEventHandler;
                                    }

                                    //--- nur wenn das device im AlwaysOnLine Mode arbeitet
                                    TransactionEnd();
                                }
                            }
                        }
                    }

                    Variable variable = sender as Variable;
                    if (variable != null)
                    {
                        // Exact comparison: only variables with access exactly Write or Read|Write
                        // get their initial value; with the Event bit also set, a variable is not
                        // written here.
                        if (variable.Access == Access.Write
                            || variable.Access == (Access.Read | Access.Write))
                        {
                            PviUserData pud = (PviUserData)variable.UserData;
                            de.dordato.pm.core.PmNode pmNode = pmDataView.GetPmNode(pud.PmId);
                            // The view's DataType property ("int", "float" or "String") must fit
                            // the PLC type; otherwise the variable keeps its PLC value.
                            string sDataType = pmNode.GetProperty("DataType");
                            // The integer value is cast to the PLC width without overflow
                            // checking, so for Int a view value of 40000 becomes -25536 and for
                            // UDInt -1 becomes 4294967295.
                            switch (variable.Value.DataType)
                            {
                                case DataType.DInt:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                pmDataView.GetIntValue(pud.PmId,pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.Int:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (Int16)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (Int16)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.SInt:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (sbyte)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (sbyte)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.UDInt:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (UInt32)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (UInt32)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.UInt:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (UInt16)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (UInt16)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.Byte:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (byte)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (UInt16)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.USInt:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                (byte)pmDataView.GetIntValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    (byte)pmDataView.GetIntValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.Bool:
                                    if (sDataType == "int")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                pmDataView.GetIntValue(pud.PmId, pud.VarIndex) > 0;
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    pmDataView.GetIntValue(pud.PmId, i) > 0;
                                            }
                                        }
                                    }
                                    break;
                                case DataType.Real:
                                    if (sDataType == "float")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                pmDataView.GetFloatValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    pmDataView.GetFloatValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                                case DataType.String:
                                    if (sDataType == "String")
                                    {
                                        if (!pud.ArrayObject)
                                        {
                                            variable.Value =
                                                pmDataView.GetValue(pud.PmId, pud.VarIndex);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                                            {
                                                variable.Value[i] =
                                                    pmDataView.GetValue(pud.PmId, i);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    lock (lockObject)
                    {
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the variable handling but does not stop the
                    // PviObjectConnected event below.
                    de.dordato.util.ErrorHandling.Raise(ex);
                }
            }
            // Raised for every sender, also when it is not a PVI Base object.
            OnPviObjectConnected(sender, e);
        }

        private void pviServiceCom_DataValidated(object sender, PviEventArgs e)
        {
            // Passes the PVI notification on without any processing.
            OnPviDataValidated(sender, e);
        }
        private void pviServiceCom_Error(object sender, PviEventArgs e)
        {
            // PVI errors are only forwarded; nothing in the view or the caches changes.
            OnPviObjectError(sender, e);
        }

        private void pviServiceCom_ValueRead(object sender, PviEventArgs e)
        {
            Variable tag = sender as Variable;
            if (tag != null)
            {
                // A read result is stored into the view before listeners are notified.
                ProcessNewPviValue(tag);
            }
            OnPviValueRead(sender, e);
        }

        private void pviServiceCom_ValueWritten(object sender, PviEventArgs e)
        {
            // Only forwarded; write confirmations do not touch the pending transaction table.
            OnPviValueWritten(sender, e);
        }

        protected void pviServiceCom_ValueChanged(object sender, VariableEventArgs e)
        {
            // Environment.TickCount counts milliseconds; the int subtraction below still gives the
            // right duration when the counter wraps, because it runs unchecked.
            int nLocalTickCount = Environment.TickCount;
            Variable tag = sender as Variable;
            if (tag != null)
            {
                // Stores the new PLC value into the view before PviValueChanged is raised, so
                // listeners already see the updated view.
                ProcessNewPviValue(tag);
            }

            OnPviValueChanged(sender, e);


            int nDuration = Environment.TickCount - nLocalTickCount;
            // The duration of each changed-value handling, in milliseconds, is added to a shared
            // statistic under a fixed key.
            de.dordato.util.StatisticalValues.Instance[
                "PviServicePmXfer.onReceivedNewValueOverPvi"].AddValue(nDuration);
        }

        /// <summary>
        /// Stores the value of a PVI variable into the view item named by its PviUserData. The
        /// node's DataType picks the setter: "int", "float" and "String" are set typed, anything
        /// else as the value's ToString. Array variables fill each element; others use VarIndex, or
        /// index 0 when the node's ArraySize is "1". Variables without a PmId are ignored.
        /// </summary>
        private void ProcessNewPviValue(Variable variable)
        {
            PviUserData pud = (PviUserData)variable.UserData;
            if (pud.PmId != null && pud.PmId != "")
            {
                int nIndex = 0;
                try
                {
                    de.dordato.pm.core.PmNode pmNode = pmDataView.GetPmNode(pud.PmId);
                    de.dordato.util.NameValueList nvl = pmNode.GetPropertiesCloned();
                    string sArraySize = nvl.GetProperty("ArraySize", "1");
                    // With ArraySize "1", or no ArraySize property at all, index 0 is used even if
                    // VarIndex holds another number.
                    if (sArraySize != "1")
                    {
                        nIndex = pud.VarIndex;
                    }
                    string sDataType = nvl.GetProperty("DataType", "");
                    if (sDataType.Equals("int"))
                    {
                        if (!pud.ArrayObject)
                        {
                            int val = (int)variable.Value;
                            pmDataView.SetIntValue(pud.PmId,nIndex,val);
                        }
                        else
                        {
                            // Each PLC element i goes to view element i, so the PLC array length
                            // decides how many elements are set.
                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                            {
                                int val = (int)variable.Value[i];
                                pmDataView.SetIntValue(pud.PmId,i,val);
                            }
                        }
                    }
                    else if (sDataType.Equals("float"))
                    {
                        if (!pud.ArrayObject)
                        {
                            float val = (float)variable.Value;
                            pmDataView.SetFloatValue(pud.PmId, nIndex, val);
                        }
                        else
                        {
                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                            {
                                float val = (float)variable.Value[i];
                                pmDataView.SetFloatValue(pud.PmId, i, val);
                            }
                        }
                    }
                    else if (sDataType.Equals("String"))
                    {
                        if (!pud.ArrayObject)
                        {
                            string val = (string)variable.Value;
                            pmDataView.SetValue(pud.PmId,nIndex,val);
                        }
                        else
                        {
                            for (int i = 0; i < variable.Value.ArrayLength; i++)
                            {
                                string val = (string)variable.Value[i];
                                pmDataView.SetValue(pud.PmId, i, val);
                            }
                        }
                    }
                    else
                    {
                        // Unknown view types receive the value's text form at the element index.
                        pmDataView.SetValue(pud.PmId,nIndex,variable.Value.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Without the flag the exception is dropped here and the view keeps its
                    // previous value.
                    if (ReceivedNewValueOverPviErrorEventEnabled)
                    {
                        // The error text combines a fixed title with the PmId, the index used and
                        // the exception message, and is formatted by FunctionList.
                        de.dordato.util.FunctionList fl = new de.dordato.util.FunctionList(
                            new de.dordato.util.Function("PviServicePmXferError", "Receiving value over PVI and setting at DataView"));
                        fl.AddFunction(new de.dordato.util.Function("PmId", pud.PmId));
                        fl.AddFunction(new de.dordato.util.Function("Index", nIndex.ToString()));
                        fl.AddFunction(new de.dordato.util.Function("Message", ex.Message));
                        OnReceivedNewValueOverPviError(new de.dordato.util.StringEventArgs(fl.ToString()));
                    }
                }
            }
        }

        protected void pviCom_ReceivedNew(object source, PviObjectEventArgs e)
        {
        }
        #endregion
        #region PviServicePmXfer protected events---------------------------------------------------------------------------

        /// <summary>
        /// Event fired after Transmit Taransaction and return of err message of CPU
        /// </summary>
        public event de.dordato.util.StringEventHandler TransmitTransactionReady;
        /// <summary>
        /// Raised with this component as sender and the transaction id as argument, for completed
        /// and for aborted transactions alike.
        /// </summary>
        protected virtual void OnTransmitTransactionReady(de.dordato.util.StringEventArgs e)
        {
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(TransmitTransactionReady, this, e);                
        }

        /// <summary>
        /// Event fired after ReceivedNew over PVI, if enabled. ATTENTION!
        /// If this event is desabled exceptions on the server and on client
        /// will be ignored!
        /// </summary>
        public event de.dordato.util.StringEventHandler ReceivedNewValueOverPviError;
        /// <summary>
        /// Raised only from ProcessNewPviValue, and only while
        /// ReceivedNewValueOverPviErrorEventEnabled is true.
        /// </summary>
        protected virtual void OnReceivedNewValueOverPviError(de.dordato.util.StringEventArgs e)
        {
            de.dordato.winforms.WinFormUtils.FireEventSynchronized(ReceivedNewValueOverPviError, this, e);
        }
        #endregion
        #endregion
        #endregion
    }
}
