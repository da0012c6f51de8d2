// Stand-in for the PVI services library (BR.AN.PviServices): a process variable, local to a Task
// or global on a Cpu. Connect binds it to the simulated PLC by its Address (a name, a struct
// member "s.m" or an array element "a[2]"); values are read, written (explicitly or, with
// WriteValueAutomatic, on every assignment that changes the value) and refreshed every RefreshTime
// ms while Active (Polling, or Access.Event), raising the events of the variable's collection.
using System;

namespace BR.AN.PviServices
{
    public class Variable : Base
    {
        private readonly VariableCollection collection;
        private readonly Value value;
        private volatile PlcBinding binding = null;
        private object[] lastPlcItems = null;   // PLC thread only
        private long lastRefresh = long.MinValue / 2;   // PLC thread only
        private bool pendingWrite = false;
        private bool writeValueAutomatic = false;
        private volatile bool dataValid = false;
        private volatile bool active = true;
        private volatile bool polling = true;
        private volatile int refreshTime = SimPlc.CycleTime;
        private volatile Access access = Access.ReadWrite;

        /// <summary> Creates a task variable and adds it to task.Variables. </summary>
        public Variable(Task task, string name) : base(task, name)
        {
            value = new Value(this);
            collection = task.Variables;
            collection.Items.Add(this);
        }

        /// <summary> Creates a global variable and adds it to cpu.Variables. </summary>
        public Variable(Cpu cpu, string name) : base(cpu, name)
        {
            value = new Value(this);
            collection = cpu.Variables;
            collection.Items.Add(this);
        }

        /// <summary>
        /// The local value. Assigning converts to the PLC type of a connected variable and, with
        /// WriteValueAutomatic, writes it to the PLC when it changed (assigning the value the
        /// variable already holds, e.g. the one just taken from the PLC, writes nothing).
        /// </summary>
        public Value Value
        {
            get { return value; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (!object.ReferenceEquals(value, this.value))
                {
                    object[] oldItems = this.value.CopyItems();
                    DataType oldType = this.value.DataType;
                    if (IsConnected && this.value.DataType != DataType.Unknown)
                        this.value.AssignConverted(value);
                    else
                        this.value.Assign(value.DataType, value.CopyItems());
                    if (oldType == this.value.DataType && SameItems(oldItems, this.value.CopyItems()))
                        return;
                }
                OnLocalChange();
            }
        }

        /// <summary> True once a value has come from the PLC. </summary>
        public bool DataValid
        {
            get { return dataValid; }
        }

        /// <summary> Only an active variable is refreshed from the PLC. </summary>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary> Every assignment to Value (or to an element) is written to the PLC. </summary>
        public bool WriteValueAutomatic
        {
            get { return writeValueAutomatic; }
            set
            {
                bool bSwitchedOn = value && !writeValueAutomatic;
                writeValueAutomatic = value;
                // elements assigned while it was off are written now
                if (bSwitchedOn && pendingWrite && IsConnected)
                    WriteValue();
            }
        }

        /// <summary> Refresh every RefreshTime ms. </summary>
        public bool Polling
        {
            get { return polling; }
            set { polling = value; }
        }

        /// <summary> Refresh period in ms. </summary>
        public int RefreshTime
        {
            get { return refreshTime; }
            set { refreshTime = value; }
        }

        public Access Access
        {
            get { return access; }
            set { access = value; }
        }

        public override void Connect()
        {
            SimPlc.Request(() =>
            {
                int nError;
                string sError;
                PlcBinding plcBinding = null;
                if (CheckOnPlc(out nError, out sError))
                {
                    plcBinding = SimPlc.Resolve(PlcTask, Address);
                    if (plcBinding == null)
                    {
                        nError = SimPlc.ErrorObjectNotFound;
                        sError = "Variable '" + Address + "' not found on the PLC" + (PlcTask == "-" ? "" : " in task '" + PlcTask + "'");
                    }
                }
                if (plcBinding == null)
                {
                    binding = null;
                    Deliver(() => { SetError(nError, sError, PviAction.Connect); });
                    return;
                }

                binding = plcBinding;
                Take(plcBinding, SimPlc.Read(plcBinding), () =>
                {
                    SetConnected();
                    if (InCollection)
                        collection.OnDataValidated(this, new PviEventArgs(PviAction.DataValidated));
                    if (active && IsConnected && InCollection)
                        collection.OnValueChanged(this, new VariableEventArgs(PviAction.ValueChanged));
                });
            });
        }

        public override void Disconnect()
        {
            binding = null;
            dataValid = false;
            base.Disconnect();
        }

        public void Disconnect(bool noResponse)
        {
            Disconnect();
        }

        /// <summary> Reads the value from the PLC; ValueRead follows. </summary>
        public void ReadValue()
        {
            PlcBinding plcBinding = binding;
            if (plcBinding == null || !IsConnected)
            {
                NotConnected(PviAction.ReadValue);
                return;
            }
            SimPlc.Request(() =>
            {
                Take(plcBinding, SimPlc.Read(plcBinding), () =>
                {
                    if (InCollection)
                        collection.OnValueRead(this, new PviEventArgs(PviAction.ReadValue));
                });
            });
        }

        /// <summary> Writes the local value to the PLC; ValueWritten follows. </summary>
        public void WriteValue()
        {
            PlcBinding plcBinding = binding;
            if (plcBinding == null || !IsConnected)
            {
                NotConnected(PviAction.WriteValue);
                return;
            }
            if ((access & Access.Write) == 0)
            {
                Deliver(() => { SetError(SimPlc.ErrorNoAccess, "Variable '" + Address + "' has no write access", PviAction.WriteValue); });
                return;
            }
            object[] items = value.CopyItems();
            pendingWrite = false;
            SimPlc.Request(() =>
            {
                lastPlcItems = SimPlc.Write(plcBinding, items);
                Deliver(() =>
                {
                    if (InCollection)
                        collection.OnValueWritten(this, new PviEventArgs(PviAction.WriteValue));
                });
            });
        }

        /// <summary> Called by Value after an assignment. </summary>
        internal void OnLocalChange()
        {
            if (writeValueAutomatic && IsConnected)
                WriteValue();
            else
                pendingWrite = true;
        }

        /// <summary> PLC thread, every cycle: takes a changed PLC value and raises ValueChanged. </summary>
        internal void Refresh(long nNow)
        {
            PlcBinding plcBinding = binding;
            if (plcBinding == null || !IsConnected || !active)
                return;
            bool bDue = (access & Access.Event) != 0 || (polling && nNow - lastRefresh >= refreshTime);
            if (!bDue)
                return;
            lastRefresh = nNow;

            object[] items = SimPlc.Read(plcBinding);
            if (SameItems(items, lastPlcItems))
                return;
            Take(plcBinding, items, () =>
            {
                if (InCollection)
                    collection.OnValueChanged(this, new VariableEventArgs(PviAction.ValueChanged));
            });
        }

        /// <summary>
        /// PLC thread: items were read from the PLC. On the client's side, while still bound to
        /// plcBinding, they become the value, which is then valid; then follows.
        /// </summary>
        private void Take(PlcBinding plcBinding, object[] items, Action then)
        {
            lastPlcItems = items;
            Deliver(() =>
            {
                if (binding != plcBinding)
                    return;
                value.Assign(plcBinding.Variable.Type, (object[])items.Clone());
                pendingWrite = false;
                dataValid = true;
                then();
            });
        }

        internal override bool CheckOnPlc(out int nError, out string sError)
        {
            if (!SimPlc.IsReachable(out nError, out sError))
                return false;
            if (PlcTask == null)
            {
                nError = SimPlc.ErrorObjectNotFound;
                sError = "Variable '" + Address + "' has no task or cpu";
                return false;
            }
            if (PlcTask != "-" && !SimPlc.TaskExists(PlcTask))
            {
                nError = SimPlc.ErrorObjectNotFound;
                sError = "Task '" + PlcTask + "' not found on the PLC";
                return false;
            }
            return true;
        }

        internal override void OnConnected(PviEventArgs e)
        {
            base.OnConnected(e);
            if (InCollection)
                collection.OnConnected(this, e);
        }

        internal override void OnError(PviEventArgs e)
        {
            base.OnError(e);
            if (InCollection)
                collection.OnError(this, e);
        }

        /// <summary> Task name on the PLC, "-" for a global variable. </summary>
        private string PlcTask
        {
            get
            {
                if (Parent is Task)
                    return Parent.Address;
                if (Parent is Cpu)
                    return "-";
                return null;
            }
        }

        /// <summary> Events go through the collection only while the variable is in it. </summary>
        private bool InCollection
        {
            get { return collection.Items.Get(Name) == this; }
        }

        private void NotConnected(PviAction action)
        {
            Deliver(() => { SetError(SimPlc.ErrorNotConnected, "Variable '" + Address + "' is not connected", action); });
        }

        private static bool SameItems(object[] a, object[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!object.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }
    }
}
