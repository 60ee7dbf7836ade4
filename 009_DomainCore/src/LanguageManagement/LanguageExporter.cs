/*
 * Exports every language table and language text as CSV rows. EnumerateData loads tables and texts
 * concurrently and hands both lists to PrepareCsvLines. That method builds a preamble with the
 * project name, export time, text count, a blank row, three header rows with one column per table,
 * and a "Text ID" marker row. After the preamble comes one row per text. Each row is then yielded
 * as RawData while progress and cancellation are checked.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageExporter : CsvExporterBase
    {
        private readonly ILanguageService _languageService;
        private readonly IAppEnvService _appEnvService;

        protected override string FileVersion { get; set; } = "2.0";

        /// <summary>
        /// Null arguments throw before any field is set.
        /// </summary>
        public LanguageExporter(ILanguageService languageService, IAppEnvService appEnvService) =>
            (_languageService, _appEnvService, IncludeSeparatorKeyword) = (languageService ?? throw Exceptions.ArgumentNull(nameof(languageService)),
                appEnvService ?? throw Exceptions.ArgumentNull(nameof(appEnvService)), true);

        protected override async IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            ProgressReporter?.ReportProgress("TXT_IMPORT_FETCHING_EXISTING_RECORDS");

            // Both queries start before anything is awaited, so they run concurrently.
            var tableTask = _languageService.GetByFilterAsync<LanguageTable>(null, null, cancellationToken).ToListAsync(cancellationToken).AsTask();
            var textTask = _languageService.GetByFilterAsync<LanguageText>(null, null, cancellationToken).ToListAsync(cancellationToken).AsTask();
            // Both tasks have completed after this line, so reading .Result below does not block.
            await Task.WhenAll(tableTask, textTask).ConfigureAwait(false);
            var itr = 0;
            foreach (var line in PrepareCsvLines(tableTask.Result, textTask.Result))
            {
                // Progress and cancellation are checked per emitted row, so preamble rows are
                // counted too.
                ProgressReporter?.ReportProgress(++itr, textTask.Result.Count, "TXT_IMPORT_EXPORTING");
                cancellationToken.ThrowIfCancellationRequested();
                yield return new RawData(default, line, ImportColumnData.Default);
            }
        }

        private static string[] GetHeader(string name, IEnumerable<string> values)
        {
            var headers = new List<string> { name };
            headers.AddRange(values);
            return headers.ToArray();
        }

        /// <summary>
        /// The header rows and the text rows all iterate the same tables collection, so column i
        /// always belongs to the same table.
        /// </summary>
        private IEnumerable<string[]> PrepareCsvLines(IReadOnlyCollection<LanguageTable> tables, IReadOnlyCollection<LanguageText> texts)
        {
            var csvLines = new List<string[]>
            {
                new[] { "Project Name:", GetExportableString(GetProjectName()) },
                new[] { "Export Date/Time", DateTime.Now.ToString(CultureInfo.CurrentCulture) },
                new[] { "Export Text ID Count", texts.Count.ToString(CultureInfo.CurrentCulture) },
                Array.Empty<string>(),
                GetHeader("Language", tables.Select(x => x.Name)),
                GetHeader("Language Font Type", tables.Select(x => x.FontType.ToString(CultureInfo.CurrentCulture))),
                GetHeader("Language ID", tables.Select(x => x.Id.ToString(CultureInfo.CurrentCulture))),
                new[] { "Text ID" }
            };

            foreach (var text in texts)
            {
                // Cells follow table order. With tables EN and DE, text 5 becomes ["5", EN text,
                // DE text].
                var line = tables.Select(x => GetExportableString(text.Texts[x.UniqueId]));
                var lineList = new List<string> { text.Id.ToString(CultureInfo.CurrentCulture) };
                lineList.AddRange(line);
                csvLines.Add(lineList.ToArray());
            }

            return csvLines;
        }

        /// <summary>
        /// Gives the project file name without its extension, for example "Demo.proj" gives "Demo".
        /// </summary>
        private string GetProjectName()
        {
            if (!string.IsNullOrEmpty(_appEnvService.CurrentProjectPath))
            {
                return Path.GetFileNameWithoutExtension(_appEnvService.CurrentProjectPath);
            }

            // Used as the project name when no project path is set.
            return "_-~temp";
        }
    }
}
