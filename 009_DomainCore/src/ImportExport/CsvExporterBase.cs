namespace Domain.Core.ImportExport
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain.Core.Common;

    /// <summary>
    /// Represents a base class that contains methods and properties to export the data in CSV format.
    /// </summary>
    internal abstract class CsvExporterBase : ExporterBase
    {
        private const string DoubleQuote = "\"";
        /// <summary>
        /// Cells starting with these are read as formulas or control input by spreadsheets, so they
        /// get a leading quote.
        /// </summary>
        private static readonly string[] StartStringsToCheck = new string[]
        {
            "+",
            "-",
            "@",
            "=",
            "\t",
            "\r" + "\n"
        };

        /// <summary>
        /// When overridden in the derived class, enumerates the rows from the specific source.
        /// </summary>
        /// <param name="exportParams">Export parameters.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The async enumeration of <see cref="RawData"/>.</returns>
        protected abstract IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams, CancellationToken cancellationToken);

        /// <summary>
        /// Gets / Sets whether to include ‘sep=,’. The Microsoft Excel considers the first two rows as metadata.
        /// So add ‘sep=,’ keyword in first row to represent as metadata.
        /// </summary>
        protected bool IncludeSeparatorKeyword { get; set; }

        /// <inheritdoc />
        protected override async Task<ExportResult> ExportInternalAsync(ExportParams args, CancellationToken cancellationToken)
        {
            try
            {
                // The writer comes from the service provider and is disposed on every path,
                // including the error returns below.
                using (var writer = DomainServiceProvider.Instance.GetService<ICsvWriter>())
                {
                    writer.Separator = args.Separator;
                    writer.FilePath = args.ExportPath;
                    writer.IncludeSeparatorKeyword = IncludeSeparatorKeyword;

                    await WriteHeaderAsync(writer).ConfigureAwait(false);

                    // Each row is written as soon as it is enumerated, so the whole data set is
                    // never held in memory.
                    await foreach (var data in EnumerateData(args, cancellationToken).ConfigureAwait(false))
                    {
                        await WriteDataAsync(writer, data).ConfigureAwait(false);
                    }
                }

                return ExportResult.Success;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return new ExportResult(true, "ERROR_MESSAGE_INVALID_PATH");
            }
            catch (System.IO.IOException)
            {
                return new ExportResult(true, "EXPORT_ERROR_MESSAGE_IO_ERROR");
            }
            catch (System.UnauthorizedAccessException)
            {
                return new ExportResult(true, "EXPORT_ERROR_MESSAGE_ACCESS_DENIED");
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return new ExportResult(true, "ERROR_MESSAGE_INVALID_PATH");
            }
        }

        /// <summary>
        /// Writes the header to the CSV file.
        /// This method is likely to be overridden by the derived class to export other info.
        /// </summary>
        /// <param name="writer">CSV writer.</param>
        protected virtual async Task WriteHeaderAsync(ICsvWriter writer)
        {
            foreach (var headerRow in GetCommonHeaders())
            {
                await writer.WriteAsync(headerRow).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes a data row to the CSV file.
        /// </summary>
        /// <param name="writer">CSV writer.</param>
        /// <param name="data">Data to export.</param>
        /// <returns>The task object represents an asynchronous save operation.</returns>
        protected static Task WriteDataAsync(ICsvWriter writer, RawData data)
        {
            return writer.WriteAsync(data);
        }

        /// <summary>
        /// Gets the string which is supported to export in csv file.
        /// </summary>
        /// <param name="inputValue">Input Value.</param>
        /// <returns>The exportable formatted string.</returns>
        public static string GetExportableString(string inputValue)
        {
            if (inputValue == null)
                return null;
            // A value already starting with a quote gets another, so a spreadsheet doesn't remove
            // the user's own quote as its text marker.
            if (inputValue.StartsWith("'", StringComparison.OrdinalIgnoreCase))
                inputValue = "'" + inputValue;
            if (StartStringsToCheck.Any(s => inputValue.StartsWith(s, StringComparison.OrdinalIgnoreCase)))
                inputValue = "'" + inputValue;
            // Inner quotes are doubled per CSV rules before the whole value is wrapped in quotes.
            if (inputValue.Contains(DoubleQuote))
                inputValue = inputValue.Replace(DoubleQuote, DoubleQuote + DoubleQuote);
            return DoubleQuote + inputValue + DoubleQuote;
        }

        private IEnumerable<string[]> GetCommonHeaders()
        {
            // If the version setting is missing or invalid, version stays null and ToString(3)
            // below throws; a version with fewer than three parts also throws.
            Version.TryParse(ConfigurationManager.AppSettings["DisplayBuildVersion"], out Version version);
            // Whitespace is removed from the app name so it forms a single header cell.
            var appName = string.Concat(ConfigurationManager.AppSettings["AppName"].Where(c => !char.IsWhiteSpace(c)));
            var headers = new List<string[]>()
            {
                new []{"FileVersion", DoubleQuote+ this.FileVersion + DoubleQuote},
                new[]{appName, DoubleQuote + version.ToString(3) + DoubleQuote}
            };

            return headers;
        }
    }
}
