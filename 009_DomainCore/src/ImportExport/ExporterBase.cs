/*
 * Base for exporters. ExportAsync checks its arguments and keeps the progress reporter for
 * subclasses. It then asks CanExport and runs ExportInternalAsync only when that returns true.
 * Otherwise it returns an already completed ExportResult carrying CanExport's message.
 */
using Bellero.Shared;
using Domain.Core.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport
{
    internal abstract class ExporterBase
    {
        #region Properties

        protected ProgressReporter ProgressReporter { get; private set; }

        protected abstract string FileVersion { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Not async, so null arguments throw directly to the caller instead of faulting the
        /// returned task.
        /// </summary>
        public Task<ExportResult> ExportAsync(ExportParams args, ProgressReporter progressReporter, CancellationToken cancellationToken = default)
        {
            if (args == null)
                throw Exceptions.ArgumentNull(nameof(args));

            // Stored before CanExport runs, so both CanExport and ExportInternalAsync see this
            // call's reporter; each call replaces the previous one.
            ProgressReporter = progressReporter ?? throw Exceptions.ArgumentNull(nameof(progressReporter));

            if (!CanExport(out string errorMessage))
                return Task.FromResult(new ExportResult(true, errorMessage));

            return ExportInternalAsync(args, cancellationToken);
        }

        protected abstract Task<ExportResult> ExportInternalAsync(ExportParams args, CancellationToken cancellationToken);

        /// <summary>
        /// Overrides return false with a message to refuse the export before any export work
        /// starts.
        /// </summary>
        protected virtual bool CanExport(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        #region Logging

        protected void LogError(int row, string message)
        {
        }

        protected void LogInformation(int row, string message)
        {
        }

        protected void LogWarning(int row, string message)
        {
        }

        #endregion
        #endregion
    }
}
