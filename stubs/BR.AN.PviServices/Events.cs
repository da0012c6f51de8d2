// Stand-in for the PVI services library (BR.AN.PviServices): event delegates and their arguments.
using System;

namespace BR.AN.PviServices
{
    public delegate void PviEventHandler(object sender, PviEventArgs e);

    public delegate void VariableEventHandler(object sender, VariableEventArgs e);

    public class PviEventArgs : EventArgs
    {
        private readonly PviAction action;

        internal PviEventArgs(PviAction action)
        {
            this.action = action;
        }

        public PviAction Action
        {
            get { return action; }
        }
    }

    public class VariableEventArgs : PviEventArgs
    {
        internal VariableEventArgs(PviAction action) : base(action)
        {
        }
    }
}
