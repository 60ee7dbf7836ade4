/*
 * Streams the rows of one delimited text file as string arrays through an async enumerator. Before
 * parsing, the first one or two lines are sniffed for a delimiter and a FileVersion marker, the
 * stream is rewound, and a TextFieldParser is set up from that result plus CsvReaderParams. Each
 * row read updates CurrentPosition and Progress, so callers can poll them between rows. Every
 * enumeration opens its own FileStream and disposes it when iteration ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using NotNullAttribute = Bellero.Core.Annotations.NotNullAttribute;
using Domain.Core.ImportExport;
using Microsoft.VisualBasic.FileIO;

namespace Bellero.Core.ImportReaderWriter
{
    [SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global")]
    public sealed class CsvReader : ICsvReader
    {
        [NotNull]
        private readonly string _path;

        private readonly CsvReaderParams _csvReaderParams;

        private const int DefaultBufferSize = 4096;

        /// <summary>
        /// Stays -1 until the first row is read; after that it holds the FileStream position, which
        /// counts bytes the StreamReader has buffered and can run ahead of the row just parsed.
        /// </summary>
        public long CurrentPosition { get; private set; } = -1;

        public CsvReader([NotNull] string path, CsvReaderParams csvReaderParams)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
            _csvReaderParams = csvReaderParams ?? throw new ArgumentNullException(nameof(csvReaderParams));
        }

        public IAsyncEnumerator<string[]> GetAsyncEnumerator(
            CancellationToken cancellationToken = default
        )
        {
            // The check runs here and not in the iterator because the iterator body does not start
            // until the first MoveNextAsync, so a missing file is reported as soon as enumeration
            // is requested.
            if (!File.Exists(_path))
            {
                throw new FileNotFoundException(@"File not found", _path);
            }

            return GetAsyncEnumeratorCore(cancellationToken);
        }

        private async IAsyncEnumerator<string[]> GetAsyncEnumeratorCore(
            CancellationToken cancellationToken
        )
        {
            await Task.CompletedTask.ConfigureAwait(false);
            using var stream = new FileStream(
                _path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                DefaultBufferSize,
                FileOptions.SequentialScan
            );
            using var streamReader = new StreamReader(stream, Encoding.UTF8);
            using var parser = CreateParser(streamReader);

            var fileLength = stream.Length;

            CurrentPath = _path;

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                string[] fields;
                try
                {
                    fields = parser.ReadFields();
                }
                catch (MalformedLineException)
                {
                    throw new CorruptedFileException();
                }

                // ReadFields returns null at end of input; the position is then pinned to the file
                // length so the last Progress is exactly 1, e.g. 2000/2000 for a 2,000-byte file.
                long currentPosition = fields != null ? stream.Position : fileLength;
                CurrentPosition = currentPosition;
                Progress = (double)currentPosition / fileLength;

                if (fields == null)
                {
                    break;
                }

                yield return fields;
            }
        }

        private TextFieldParser CreateParser(StreamReader streamReader)
        {
            // Sniffing reads through the StreamReader and moves it forward, so the rewind is
            // needed or the parser would miss the opening lines; the parser then starts at byte 0,
            // so any sep= or version line also comes back as an ordinary record.
            var (delimiter, isNewVersion) = GetDelimiterAndNewVersion(streamReader);
            ResetReader(streamReader);
            var textFieldParser = new TextFieldParser(streamReader);
            textFieldParser.Delimiters = new[] { delimiter };
            textFieldParser.TrimWhiteSpace = false;
            textFieldParser.HasFieldsEnclosedInQuotes = isNewVersion
                || _csvReaderParams.HasFieldsEnclosedInQuotesForOld;
            return textFieldParser;
        }

        public double Progress { get; private set; }

        public string CurrentPath { get; private set; }

        public bool ShouldReset()
        {
            return false;
        }

        private static (string Delimiter, bool IsNewerFileVersion) GetDelimiterAndNewVersion(
            TextReader streamReader
        )
        {
            string delimiter;
            string line = streamReader.ReadLine();
            const string sep = "sep=";
            bool isNewVersion = false;
            if (line == null)
            {
                delimiter = ",";
            }
            else if (line.Contains(sep))
            {
                // A line such as "sep=;" yields ";": the keyword is removed and only the first
                // character that follows it is kept.
                delimiter = line.Replace(sep, string.Empty);
                delimiter = delimiter.Substring(0, 1);
            }
            else
            {
                // Tab wins when it occurs after the first comma or when there is no comma: "a\tb"
                // gives -1 for the comma and 1 for the tab, so tab; "a,b", or a line with neither
                // character, gives comma.
                int commaPosition = line.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                delimiter = line.IndexOf(
                            "\t",
                            StringComparison.OrdinalIgnoreCase
                        ) > commaPosition
                    ? "\t"
                    : ",";
            }

            if (line.ContainsIgnoreCase("FileVersion"))
            {
                isNewVersion = true;
            }
            else
            {
                line = streamReader.ReadLine();
                if (line.ContainsIgnoreCase("FileVersion"))
                {
                    isNewVersion = true;
                }
            }

            return (delimiter, isNewVersion);
        }

        private static void ResetReader(StreamReader streamReader)
        {
            // The StreamReader still holds text it has already read, so its buffer must be
            // dropped; seeking only the base stream would leave that stale text to be returned
            // first.
            streamReader.DiscardBufferedData();
            streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            streamReader.BaseStream.Position = 0;
        }
    }
}
