using System;
using System.Diagnostics;
using de.dordato.winforms;

namespace de.dordato.util
{
    /// <summary>
    /// Central place where the library reports errors it does not throw. Raise writes the error to
    /// the trace, hands it to the ErrorRaised handlers and returns; the caller goes on.
    /// </summary>
    public static class ErrorHandling
    {
        public enum Level
        {
            Warning,
            Error
        }

        /// <summary>
        /// Raised for every reported error. Each handler runs on the thread of its target when that
        /// is a control, else on WinFormUtils.DefaultSynchronizeInvoke's thread, and is not waited
        /// for.
        /// </summary>
        public static event ErrorEventHandler ErrorRaised;

        public static void Raise(Exception exception)
        {
            Trace.WriteLine("ErrorHandling: " + exception.ToString());
            OnErrorRaised(new ErrorEventArgs(exception));
        }

        public static void Raise(Level level, string sMessage)
        {
            Trace.WriteLine("ErrorHandling: " + level.ToString() + ": " + sMessage);
            OnErrorRaised(new ErrorEventArgs(sMessage));
        }

        private static void OnErrorRaised(ErrorEventArgs e)
        {
            WinFormUtils.FireEventSynchronized(ErrorRaised, null, e);
        }
    }
}
