using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Wraps a required callback; each ReportProgress overload builds event args and calls it
    /// synchronously.
    /// </summary>
    public class ProgressReporter
    {
        private readonly Action<ProgressEventArgs> _progressCallback;
        private StatusReport _statusReport;
        private const double Percentage = 100;

        public ProgressReporter(Action<ProgressEventArgs> progressCallback)
        {
            _progressCallback = progressCallback ?? throw new ArgumentNullException(nameof(progressCallback));
        }

        public void ReportProgress(ProgressEventArgs e)
        {
            _progressCallback.Invoke(e);
        }

        public void ReportProgress(string message)
        {
            _progressCallback.Invoke(new ProgressEventArgs(true, message));
        }

        public void ReportProgress(double value, string message = null)
        {
            _progressCallback.Invoke(new ProgressEventArgs(value, message));
        }

        public void ReportProgress(double value, double count, string message = null)
        {
            // A count of zero would divide by zero, so a message-only report is sent instead.
            // Example: 3 of 8 gives Math.Round(37.5), which is 38 with the default to-even
            // rounding.
            if (!count.Equals(0))
            {
                ReportProgress(Math.Round(value / count * Percentage), message);
            }
            else
            {
                ReportProgress(message);
            }
        }

        /// <summary>
        /// Does nothing until a status message has been added.
        /// </summary>
        public void ReportStatus()
        {
            if (_statusReport != null)
            {
                foreach (var messageKeyParameter in _statusReport.MessageKeyParameters)
                {
                    _progressCallback.Invoke(new StatusEventArgs(messageKeyParameter.Key, messageKeyParameter.Value.ToArray()));
                }
            }
        }

        /// <summary>
        /// The status report is created on the first use.
        /// </summary>
        public void AddOrUpdateStatusMessage(string messageKey, object[] parameters)
        {
            if (_statusReport == null)
            {
                _statusReport = new StatusReport();
            }

            _statusReport.AddOrUpdateStatus(messageKey, parameters);
        }
    }
}
