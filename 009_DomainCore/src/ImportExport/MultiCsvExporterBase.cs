/*
 * Exports several objects to separate CSV files in one run, turning file-system failures into
 * error-message keys instead of exceptions. Each object gets its own writer, configured from its
 * export info, and the file receives a header followed by its enumerated data rows through the
 * CsvExporterBase hooks. Cancellation is the one failure that propagates.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared;

using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
    // Resources names the project's resource class.
    using Resources = Domain.Core.Properties.Resources;

    internal abstract class MultiCsvExporterBase : CsvExporterBase
    {
        protected override async Task<ExportResult> ExportInternalAsync(ExportParams args, CancellationToken cancellationToken)
        {
            // Any other ExportParams type is rejected with an exception rather than an error
            // result.
            if (args is not MultiExportParams multiExportParams)
            {
                throw Exceptions.ArgumentInvalid(nameof(multiExportParams), $"{nameof(ExportParams)} should be type of {nameof(MultiExportParams)}");
            }

            // An empty object list is reported with the invalid-path message key, without touching
            // the disk.
            if (multiExportParams.ObjectExportParams.Count < 1)
            {
                return new ExportResult(isErrorMessageKey: true, nameof(Resources.ERROR_MESSAGE_INVALID_PATH));
            }

            try
            {
                if (!Directory.Exists(multiExportParams.ExportPath))
                {
                    Directory.CreateDirectory(multiExportParams.ExportPath!);
                }

                foreach (var objectExportInfo in multiExportParams.ObjectExportParams)
                {
                    // A new writer for each object, disposed at the end of each iteration, so each
                    // file is finished before the next one starts.
                    using var writer = DomainServiceProvider.Instance.GetService<ICsvWriter>();
                    writer.FilePath = objectExportInfo.ExportPath;
                    writer.Separator = objectExportInfo.Separator;
                    writer.IncludeSeparatorKeyword = IncludeSeparatorKeyword;

                    await WriteHeaderAsync(writer).ConfigureAwait(false);

                    var dataEnumerator = EnumerateData(objectExportInfo, cancellationToken);

                    await foreach (var data in dataEnumerator.ConfigureAwait(false))
                    {
                        await WriteDataAsync(writer, data).ConfigureAwait(false);
                    }
                }

                return ExportResult.Success;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // OperationCanceledException is excluded by the filter above, so cancellation
                // reaches the caller instead of becoming a result.
                return CreateExportFailedWarningMessage(ex);
            }
        }

        private static ExportResult CreateExportFailedWarningMessage(Exception ex)
        {
            // Order matters: DirectoryNotFoundException derives from IOException, so it must be
            // matched first to get the invalid-path key. Any other exception also maps to that
            // key.
            return ex switch
            {
                DirectoryNotFoundException => new ExportResult(
                    isErrorMessageKey: true,
                    nameof(Resources.ERROR_MESSAGE_INVALID_PATH)),
                IOException => new ExportResult(
                    isErrorMessageKey: true,
                    nameof(Resources.EXPORT_ERROR_MESSAGE_IO_ERROR)),
                UnauthorizedAccessException => new ExportResult(
                    isErrorMessageKey: true,
                    nameof(Resources.EXPORT_ERROR_MESSAGE_ACCESS_DENIED)),
                _ => new ExportResult(isErrorMessageKey: true, nameof(Resources.ERROR_MESSAGE_INVALID_PATH))
            };
        }
    }
}
