// Stand-in for the PVI services library (BR.AN.PviServices): the common base of Service, Cpu,
// Task and Variable. Requests are answered asynchronously by the simulated PLC (SimPlc); the
// answers are delivered on the SynchronizationContext that was current when the object was
// created (the UI thread in a WinForms program), else on the simulated PLC's own thread.
using System;
using System.Threading;

namespace BR.AN.PviServices
{
    public abstract class Base
    {
        private readonly string name;
        private readonly Base parent;
        private readonly SynchronizationContext context;
        private string address;
        private volatile bool isConnected;
        private int errorCode;
        private string errorText = "";

        public event PviEventHandler Error;
        public event PviEventHandler Connected;
        public event PviEventHandler ConnectionChanged;

        internal Base(Base parent, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            this.parent = parent;
            this.name = name;
            this.address = name;
            this.context = SynchronizationContext.Current;
        }

        public string Name
        {
            get { return name; }
        }

        public string FullName
        {
            get { return parent == null ? name : parent.FullName + "." + name; }
        }

        /// <summary> Name of the object on the PLC; the object's Name until set. </summary>
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public Base Parent
        {
            get { return parent; }
        }

        public object UserData { get; set; }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        public string ErrorText
        {
            get { return errorText; }
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        public virtual void Connect()
        {
            SimPlc.Request(() =>
            {
                int nError;
                string sError;
                if (CheckOnPlc(out nError, out sError))
                    Deliver(() => { SetConnected(); });
                else
                    Deliver(() => { SetError(nError, sError, PviAction.Connect); });
            });
        }

        public virtual void Disconnect()
        {
            isConnected = false;
        }

        /// <summary> Runs on the simulated PLC: does the object exist there? </summary>
        internal abstract bool CheckOnPlc(out int nError, out string sError);

        internal void SetConnected()
        {
            errorCode = 0;
            errorText = "";
            isConnected = true;
            OnConnected(new PviEventArgs(PviAction.Connect));
        }

        internal void SetError(int nError, string sError, PviAction action)
        {
            errorCode = nError;
            errorText = sError;
            if (action == PviAction.Connect)
                isConnected = false;
            OnError(new PviEventArgs(action));
        }

        internal virtual void OnConnected(PviEventArgs e)
        {
            PviEventHandler handler = Connected;
            if (handler != null)
                handler(this, e);
        }

        internal virtual void OnError(PviEventArgs e)
        {
            PviEventHandler handler = Error;
            if (handler != null)
                handler(this, e);
        }

        /// <summary> Hands an answer of the PLC to the object's creator thread. </summary>
        internal void Deliver(System.Action answer)
        {
            if (context != null)
            {
                context.Post(state => answer(), null);
            }
            else
            {
                try
                {
                    answer();
                }
                catch (Exception exception)
                {
                    // a handler's exception must not stop the simulated PLC
                    Console.Error.WriteLine("BR.AN.PviServices: event handler of " + FullName + " threw: " + exception);
                }
            }
        }
    }
}
