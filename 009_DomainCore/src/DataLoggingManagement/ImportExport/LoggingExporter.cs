/*
 * Writes logging records out as CSV rows. All logging group names and ids are loaded first, then
 * every logging record is streamed and kept as a "Variable" row only when its group id matches a
 * loaded group. PrepareCsvLines puts a five-row header block in front of those rows, and
 * EnumerateData yields each resulting row as its own RawData, reporting progress once per row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.DataLoggingManagement.ImportExport
{
    internal class LoggingExporter : CsvExporterBase
    {
        private readonly ILoggingService _loggingService;
        private readonly IAppEnvService _appEnvService;

        public LoggingExporter(ILoggingService loggingService, IAppEnvService appEnvService)
        {
            _loggingService = loggingService;
            _appEnvService = appEnvService;

            IncludeSeparatorKeyword = true;
        }

        protected override string FileVersion { get; set; } = "2.0";

        protected override async IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams,
            [System.Runtime.CompilerServices.EnumeratorCancellationAttribute] CancellationToken cancellationToken)
        {
            ProgressReporter?.ReportProgress("TXT_IMPORT_FETCHING_EXISTING_RECORDS");

            // The full group list is loaded before records are read, so each record's group lookup
            // below runs against memory; the lookup is a linear scan per record.
            var loggingGroups = await _loggingService.GetNamesAndIdsAsync<LoggingGroup>(r => true, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            var loggingRecords = new List<string[]>();

            {
                await _loggingService.GetByFilterAsync<LoggingRecord>(null, cancellationToken: cancellationToken).ForEachAsync(record =>
                {
                    // A record whose group id matches no loaded group is silently dropped, so the
                    // record count in the header covers only matched records.
                    var group = loggingGroups.FirstOrDefault(l => l.UniqueId == record.LoggingGroupId);
                    if (group != null)
                    {
                        loggingRecords.Add(new[] { "Variable", group.Name, GetExportableString(record.VariableName?.BindingText) });
                    }
                }, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            var index = 0;

            // The progress index also counts the five header rows; the total passed as 0 gives no
            // known maximum.
            foreach (var lines in PrepareCsvLines(loggingRecords, loggingRecords.Count()))
            {
                ProgressReporter?.ReportProgress(++index, 0, "TXT_IMPORT_EXPORTING");

                cancellationToken.ThrowIfCancellationRequested();

                yield return new RawData(0, lines, ImportColumnData.Default);
            }
        }

        private IEnumerable<string[]> PrepareCsvLines(IEnumerable<string[]> loggingRecords, int recordCount)
        {
            // A null or empty project path gives "Untitled"; a path ending in "Plant.proj" gives
            // "Plant".
            var projectName = string.IsNullOrEmpty(_appEnvService.CurrentProjectPath) ? "Untitled" :
                Path.GetFileNameWithoutExtension(_appEnvService.CurrentProjectPath);

            var list = new List<string[]>
            {
                new[] { "Project Name:", GetExportableString(projectName) },
                new[] { "ExportType:", "LoggingExportProduct" },
                new[] { "Export Date/Time", System.DateTime.Now.ToString(CultureInfo.InvariantCulture) },
                new[] { "Export Logging Record Number:", recordCount.ToString(CultureInfo.InvariantCulture) },
                new[] { "RowType", "LoggingGroupName", "VariableName" }
            };

            if (loggingRecords != null)
            {
                list.AddRange(loggingRecords);
            }

            return list;
        }
    }
}
