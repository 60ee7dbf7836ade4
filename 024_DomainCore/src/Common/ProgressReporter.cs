/*
 * Turns progress and status calls into event arguments passed to one callback supplied at
 * construction. Direct calls report a percentage or a message. ReportOnStart, UpdateProgression
 * and ReportOnComplete keep a running percentage and message between calls and are meant to be
 * called in that order. Status messages are collected by AddOrUpdateStatusMessage and are sent
 * only when ReportStatus runs.
 */
using System;

namespace Domain.Core.Common
{
    public class ProgressReporter
    {
        private readonly Action<ProgressEventArgs> _progressCallback;
        private StatusReport _statusReport;
        private const double Percentage = 100;
        private double _progression;
        private string _progressionMessage;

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

        /// <summary>
        /// Converts a part of a total to a whole percentage. Value 3 of count 8 gives 37.5, which
        /// Math.Round rounds to even, giving 38. A count of zero reports only the message, which
        /// avoids dividing by zero.
        /// </summary>
        public void ReportProgress(double value, double count, string message = null)
        {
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
        /// Starts a stepped progression at 0 %, reporting the message; later steps report the step
        /// message, or the message when no step message is given.
        /// </summary>
        public void ReportOnStart(string messageKey, string stepMessageKey = null)
        {
            _progression = 0;
            _progressionMessage = stepMessageKey ?? messageKey;
            ReportProgress(_progression, messageKey);
        }

        /// <summary>
        /// Moves the stepped progression on by the given percentage points, never past 100 %.
        /// </summary>
        public void UpdateProgression(int step = 1)
        {
            // The result is clamped at 100: at 98, a step of 5 gives 100, not 103.
            _progression = Math.Min(Percentage, _progression + step);
            ReportProgress(_progression, _progressionMessage);
        }

        /// <summary>
        /// Ends the stepped progression at 100 %.
        /// </summary>
        public void ReportOnComplete()
        {
            _progression = Percentage;
            ReportProgress(_progression, _progressionMessage);
        }

        public void ReportStatus()
        {
            // Nothing is sent until at least one status message has been added.
            if (_statusReport != null)
            {
                foreach (var messageKeyParameter in _statusReport.MessageKeyParameters)
                {
                    // Each message key is sent as its own StatusEventArgs, with its parameters
                    // copied to an array, through the same callback that receives progress.
                    _progressCallback.Invoke(new StatusEventArgs(messageKeyParameter.Key, messageKeyParameter.Value.ToArray()));
                }
            }
        }

        public void AddOrUpdateStatusMessage(string messageKey, object[] parameters)
        {
            if (_statusReport == null)
            {
                // The status report is created on first use and then kept for the rest of the
                // reporter's lifetime.
                _statusReport = new StatusReport();
            }

            _statusReport.AddOrUpdateStatus(messageKey, parameters);
        }
    }
}
