/*
 * Template for importers. ImportAsync checks its arguments, resets the summary and flags, asks
 * CanImport and lets the subclass build a state object. It then passes ImportOverrideAsync a lazy
 * stream of converted rows. The stream opens the subclass's reader and converts each RawData with
 * Convert, using the reader's current path and the state. It records warnings and errors in
 * HasWarnings and HasErrors and stamps each result with the reader's progress. Nothing is read
 * until ImportOverrideAsync enumerates the stream, and the reader is disposed when that
 * enumeration ends.
 */
using Bellero.Shared;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport
{
    internal abstract class ImporterBase
    {
        #region Properties

        /// <summary>
        /// Replaced with a new instance at the start of every import.
        /// </summary>
        protected ImportSummary ImportSummary { get; private set; }

        public bool HasErrors { get; private set; }

        public bool HasWarnings { get; private set; }

        #endregion

        #region Methods

        #region Import

        /// <summary>
        /// The null check runs synchronously and throws to the caller; everything else runs in
        /// ImportCoreAsync.
        /// </summary>
        public Task<ImportResult> ImportAsync(ImportParams args, CancellationToken cancellationToken = default)
        {
            if (args == null)
                throw Exceptions.ArgumentNull(nameof(args));

            return ImportCoreAsync(args, cancellationToken);
        }

        private async Task<ImportResult> ImportCoreAsync(ImportParams args, CancellationToken cancellationToken)
        {
            // Resetting first keeps flags from a previous import out of this one. A refusal from
            // CanImport then throws inside the async method, so it surfaces as a faulted task.
            ResetStatus();
            if (!CanImport(out string errorMessage))
                throw new InvalidOperationException(errorMessage);
            object state = await InitializeImportAsync(args, cancellationToken).ConfigureAwait(false);
            // Calling ReadAsync only creates the enumerable; no reader is opened until
            // ImportOverrideAsync starts enumerating it.
            return await ImportOverrideAsync(args, ReadAsync(args, state, cancellationToken), state, cancellationToken).ConfigureAwait(false);
        }

        private void ResetStatus()
        {
            ImportSummary = new ImportSummary();
            HasErrors = HasWarnings = false;
        }

        protected virtual bool CanImport(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        protected abstract Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken);

        #endregion

        #region Read

        protected async IAsyncEnumerable<ConversionResult> ReadAsync(ImportParams args, object state, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using (var reader = GetReader(args))
            {
                await foreach (var rawRow in reader.EnumerateRowsAsync(cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // A reader error without column info is fatal. The critical result is yielded
                    // so the consumer receives it, and then reading stops.
                    if (rawRow.HasError && rawRow.ColumnInfo == null)
                    {
                        LogError(rawRow.RowIndex, rawRow.Error);
                        yield return ConversionResult.CreateCritical(rawRow, rawRow.Error, rawRow.MessageParams);
                        break;
                    }

                    var conversionResult = Convert(rawRow, reader.CurrentPath, state);
                    // A failed conversion is logged, which sets HasErrors, and reading stops
                    // without yielding that row. A non-empty message on any other status is logged
                    // as information and the row is still yielded.
                    if (conversionResult.Status == RowItemStatus.Error)
                    {
                        LogError(conversionResult.RawData.RowIndex, conversionResult.Message, conversionResult.MessageParams);
                        break;
                    }
                    else if (!string.IsNullOrEmpty(conversionResult.Message))
                    {
                        LogInformation(conversionResult.RawData.RowIndex, conversionResult.Message, conversionResult.MessageParams);
                    }

                    // Copied at yield time, so each result carries the reader's progress as it was
                    // when that row was produced.
                    conversionResult.Progress = reader.Progress;
                    yield return conversionResult;
                }
                // Runs after the rows run out or after either break. It does not run when
                // cancellation or another exception ends the loop, though the using block still
                // disposes the reader.
                OnReadComplete(reader);
            }
        }

        protected abstract IImportDataReader GetReader(ImportParams args);

        protected virtual void OnReadComplete(IImportDataReader reader)
        {
        }

        #endregion

        protected abstract ConversionResult Convert(RawData row, string currentPath, object state);

        protected abstract Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object state, CancellationToken cancellationToken = default);

        #region Logging

        /// <summary>
        /// Only the level changes state here: Warning sets HasWarnings and Critical sets HasErrors.
        /// Both stay set until the next import resets them.
        /// </summary>
        protected void Log(ErrorLevel errorLevel, int row, string message, params object[] args)
        {
            switch (errorLevel)
            {
                case ErrorLevel.Information:
                    break;
                case ErrorLevel.Warning:
                    HasWarnings = true;
                    break;
                case ErrorLevel.Critical:
                    HasErrors = true;
                    break;
                default:
                    break;
            }
        }

        protected void LogError(int row, string message, params object[] args)
        {
            Log(ErrorLevel.Critical, row, message, args);
        }

        protected void LogInformation(int row, string message, params object[] args)
        {
            Log(ErrorLevel.Information, row, message, args);
        }

        protected void LogWarning(int row, string message, params object[] args)
        {
            Log(ErrorLevel.Warning, row, message, args);
        }

        #endregion
        #endregion
    }
}
