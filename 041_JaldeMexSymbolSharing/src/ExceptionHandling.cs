/*
 * Defines two serializable exception types. SymbolsSharingException writes an error entry through
 * LogHelper.Error when it is built with a message, combining its type name, message, stack trace
 * and source. Its parameterless and serialization constructors log nothing. UserCodeException does
 * no logging and uses the fixed text "User Code Exception" when no message is given.
 */
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Logging;
using System;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Exception that logs its message, trace and source when raised
    /// </summary>
    [Serializable]
    public class SymbolsSharingException : System.Exception
    {
        public SymbolsSharingException() { }
        public SymbolsSharingException(string message)
            : base(message)
        {
            // Logging runs at construction, so the entry is written even if the exception is never
            // thrown.
            LogErrorMessage();
        }

        public SymbolsSharingException(string message, System.Exception innerException)
            : base(message, innerException)
        {
            LogErrorMessage();
        }

        protected SymbolsSharingException(SerializationInfo info, StreamingContext context) :
        base(info, context)
        { }

        private void LogErrorMessage()
        {
            // GetType gives the runtime type, so a derived exception logs its own name.
            string TheLog = this.GetType().Name + " : " + this.Message + "\r\n";
            TheLog += "> Trace : " + this.StackTrace;
            TheLog += "> Source : " + this.Source;
            LogHelper.Error(TheLog);
        }
    }

    [Serializable]
    public class UserCodeException : Exception
    {
        public UserCodeException() : base("User Code Exception")
        { }

        /// <summary>
        /// The wrapped exception becomes InnerException, and the message stays the fixed default.
        /// </summary>
        public UserCodeException(Exception TheOriginalException)
            : base("User Code Exception", TheOriginalException)
        { }

        public UserCodeException(string message) : base(message) { }
        public UserCodeException(string message, Exception inner) : base(message, inner) { }
        protected UserCodeException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
