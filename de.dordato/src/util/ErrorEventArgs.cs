using System;

namespace de.dordato.util
{
    /// <summary>
    /// Describes an error reported through ErrorHandling: either an exception, or a message
    /// without one (Exception is then null).
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        private Exception _Exception;
        private string _Message;

        public ErrorEventArgs(Exception exception)
        {
            _Exception = exception;
            _Message = exception.Message;
        }

        public ErrorEventArgs(string sMessage)
        {
            _Exception = null;
            _Message = sMessage;
        }

        public Exception Exception
        {
            get { return _Exception; }
        }

        public string Message
        {
            get { return _Message; }
        }
    }
}
