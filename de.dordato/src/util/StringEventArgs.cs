using System;
using System.Diagnostics;

namespace de.dordato.util
{
    /// <summary>
    /// EventArgs carrying one read-only string.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        private string _Data;

        public StringEventArgs(string sData)
        {
            _Data = sData;
        }

        public string Data
        {
            [DebuggerStepThrough]
            get { return _Data; }
        }
    }
}
