/*
 * Formats log entries as multi-line text blocks and writes them through one log4net logger at
 * Error, Info or Warn level. The static constructor sets the field-name strings and then
 * configures log4net through Initialize, so this runs once, before any instance exists. A failure
 * there escapes the type initializer and leaves the type unusable. Each public method builds its
 * entry with LogFormat or LogFormatForException and swallows any exception, so logging never
 * throws to the caller.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using MELSALIO.Swf.Infrastructure.Contracts;

namespace MELSALIO.Swf.Infrastructure.Services.Logging
{
    [Export(typeof(ILoggingService))]
    public class LoggingServiceLog4Net : ILoggingService, IInfrastructureService
    {

        #region Constructor & Private Variables
        /// <summary>
        /// The logger is named after the declaring type, LoggingServiceLog4Net, so entries follow
        /// that logger's settings in the log4net configuration.
        /// </summary>
        readonly ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These nine strings act only as switches: the formatters test each one for being
        /// non-empty and never use its content. A line is written only when its switch is set and
        /// the matching argument is present.
        /// </summary>
        private static string _timestamp;
        private static string _message;
        private static string _correlationId;
        private static string _severity;
        private static string _source;
        private static string _service;
        private static string _method;
        private static string _user;
        private static string _exception;
        #endregion Constructor & Private Variables

        static LoggingServiceLog4Net()
        {
                _timestamp = "timestamp";
                _message = "message";
                _correlationId = "correlationId";
                _severity = "severity";
                _source = "source";
                _service = "service";
                _method = "method";
                _user = "user";
                _exception = "exception";

            // This call must come after the switches are set, because it is the last step of the
            // type initializer.
            Initialize();
        }

        
        #region Public Methods
        /// <summary>
        /// Severity is the TraceEventType name, here "Error". The empty defaults for user and
        /// correlationId leave those lines out.
        /// </summary>
        public void Error(object message, string source, string service, string method, string user = "", string correlationId = "")
        {
            try
            {
                _logger.Error(LogFormat(message, source, service, method, user, correlationId, System.Diagnostics.TraceEventType.Error.ToString()));
            }
            catch
            {
                // ignored
            }
        }

        public void Info(object message, string source, string service, string method, string user = "", string correlationId = "")
        {
            try
            {
                _logger.Info(LogFormat(message, source, service, method, user, correlationId, System.Diagnostics.TraceEventType.Information.ToString()));
            }
            catch
            {
                // ignored
            }
        }

        public void Warning(object message, string source, string service, string method, string user = "", string correlationId = "")
        {
            try
            {
                _logger.Warn(LogFormat(message, source, service, method, user, correlationId, System.Diagnostics.TraceEventType.Warning.ToString()));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// This is written at log4net Error level with severity "Error", like Error, but the entry
        /// also carries the exception's message and stack trace.
        /// </summary>
        public void Exception(object message, string source, string service, string method, Exception exception, string user = "", string correlationId = "")
        {
            try
            {
                _logger.Error(LogFormatForException(message, source, service, method, exception, user, correlationId, System.Diagnostics.TraceEventType.Error.ToString()));
            }
            catch
            {
                // ignored
            }
        }
        #endregion Methods

        #region Private Methods
        /// <summary>
        /// Builds a block framed by dashed lines. For example, Info("Saved", "UI", "Files", "Save")
        /// gives dashes, TimeStamp, "Severity: Information", "Message: Saved", Source, Service,
        /// Method, then dashes. There are no User or Correlation ID lines, because both default to
        /// "".
        /// </summary>
        private string LogFormat(object message, string source, string service, string method, string user, string correlationId, string typeOfError)
        {
            // The builder is local to each call, so concurrent calls on one instance build
            // separate entries.
            var _logMessage = new StringBuilder();
            _logMessage.AppendLine("---------------------------------------");

            if (!string.IsNullOrEmpty(_timestamp))
            {
                // DateTime.Now is local time, turned into text with the current culture's default
                // format.
                _logMessage.AppendLine("TimeStamp: " + DateTime.Now);
            }

            if (!string.IsNullOrEmpty(_severity) && !string.IsNullOrEmpty(typeOfError))
            {
                _logMessage.AppendLine("Severity: " + typeOfError);
            }

            // Only a null message drops this line. An empty string still writes "Message: " with
            // nothing after it.
            if (!string.IsNullOrEmpty(_message) && message != null)
            {
                _logMessage.AppendLine("Message: " + message);
            }

            if (!string.IsNullOrEmpty(_source) && !string.IsNullOrEmpty(source))
            {
                _logMessage.AppendLine("Source: " + source);
            }

            if (!string.IsNullOrEmpty(_service) && !string.IsNullOrEmpty(service))
            {
                _logMessage.AppendLine("Service: " + service);
            }

            if (!string.IsNullOrEmpty(_method) && !string.IsNullOrEmpty(method))
            {
                _logMessage.AppendLine("Method: " + method);
            }

            if (!string.IsNullOrEmpty(_user) && !string.IsNullOrEmpty(user))
            {
                _logMessage.AppendLine("User: " + user);
            }

            if (!string.IsNullOrEmpty(_correlationId) && !string.IsNullOrEmpty(correlationId))
            {
                _logMessage.AppendLine("Correlation ID: " + correlationId);
            }

            _logMessage.AppendLine("---------------------------------------");

            return _logMessage.ToString();
        }
        /// <summary>
        /// Uses the same layout as LogFormat, with the exception lines placed after Message and
        /// before Source. A null exception drops both of those lines.
        /// </summary>
        private string LogFormatForException(object message, string source, string service, string method,
                                                      Exception exception, string user, string correlationId, string typeOfError)
        {
            var _logMessage = new StringBuilder();
            _logMessage.AppendLine("---------------------------------------");

            if (!string.IsNullOrEmpty(_timestamp))
            {
                _logMessage.AppendLine("TimeStamp: " + DateTime.Now);
            }

            if (!string.IsNullOrEmpty(_severity) && !string.IsNullOrEmpty(typeOfError))
            {
                _logMessage.AppendLine("Severity: " + typeOfError);
            }

            if (!string.IsNullOrEmpty(_message) && message != null)
            {
                _logMessage.AppendLine("Message: " + message);
            }

            if (!string.IsNullOrEmpty(_exception) && exception != null)
            {
                _logMessage.AppendLine("Exception Message: " + exception.Message);
                // StackTrace is null for an exception that was never thrown, so the label then
                // appears with nothing after it.
                _logMessage.AppendLine("Exception StackTrace trace: " + exception.StackTrace);
            }

            if (!string.IsNullOrEmpty(_source) && !string.IsNullOrEmpty(source))
            {
                _logMessage.AppendLine("Source: " + source);
            }

            if (!string.IsNullOrEmpty(_service) && !string.IsNullOrEmpty(service))
            {
                _logMessage.AppendLine("Service: " + service);
            }

            if (!string.IsNullOrEmpty(_method) && !string.IsNullOrEmpty(method))
            {
                _logMessage.AppendLine("Method: " + method);
            }

            if (!string.IsNullOrEmpty(_user) && !string.IsNullOrEmpty(user))
            {
                _logMessage.AppendLine("User: " + user);
            }

            if (!string.IsNullOrEmpty(_correlationId) && !string.IsNullOrEmpty(correlationId))
            {
                _logMessage.AppendLine("Correlation ID: " + correlationId);
            }

            _logMessage.AppendLine("---------------------------------------");

            return _logMessage.ToString();
        }
        /// <summary>
        /// Both catch blocks rethrow with the original stack trace, so any exception from Setup
        /// reaches the static constructor unchanged.
        /// </summary>
        private static void Initialize()
        {
            try
            {
                Logger.Setup();
            }
            catch(FileNotFoundException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Methods

    }
}
