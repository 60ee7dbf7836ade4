/*
 * Option bag passed through add operations such as copy and merge. It carries the chosen
 * AddOperationOption, the limit and transaction flags and an optional ProgressReporter. The
 * reporting methods forward to that reporter, so callers can report without checking whether one
 * was attached.
 */
namespace Domain.Core.Common
{
    /// <summary>
    /// Represents carried options on copy,merge and similar operations.
    /// </summary>
    public class AddOperationOptions
    {
        #region Methods

        /// <summary>
        /// The default assigns a new name when one is empty; the parameterless constructor instead
        /// leaves the enum's default value.
        /// </summary>
        public static AddOperationOptions CreateDefault()
        {
            return new AddOperationOptions(AddOperationOption.AssignNewNameIfEmpty);
        }

        #endregion

        #region Constructors

        public AddOperationOptions(AddOperationOption option)
        {
            AddOperationOption = option;
        }

        public AddOperationOptions() { }

        #endregion

        #region Properties

        public AddOperationOption AddOperationOption { get; set; }

        public ProgressReporter ProgressReporter { get; set; }

        internal bool HasTransaction { get; set; }

        public bool IgnoreLimits { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Each reporting method does nothing while ProgressReporter is null, so the reporter can
        /// be attached at any time before reporting starts.
        /// </summary>
        public void ReportProgress(double value, string message = null)
        {
            ProgressReporter?.ReportProgress(value, message);
        }

        public void ReportProgress(string message)
        {
            ProgressReporter?.ReportProgress(message);
        }

        public void ReportProgress(double value, double count, string message = null)
        {
            ProgressReporter?.ReportProgress(value, count, message);
        }

        public void AddOrUpdateStatusMessage(string messageKey, params object[] parameters)
        {
            ProgressReporter?.AddOrUpdateStatusMessage(messageKey, parameters);
        }

        public void ReportStatus()
        {
            ProgressReporter?.ReportStatus();
        }
        #endregion
    }
}
