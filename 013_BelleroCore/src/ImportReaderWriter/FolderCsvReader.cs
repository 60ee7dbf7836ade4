/*
 * Reads every .txt and .csv file directly inside one folder as a single stream of rows, handing
 * each file to a CsvReader built with the shared CsvReaderParams. CurrentPath names the file being
 * read, Progress relates that file's byte position to the combined size of all selected files, and
 * ShouldReset reports when a row is the first one from a newly opened file. The file list and
 * total size are fixed when enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Bellero.Core.Annotations;
using NotNullAttribute = Bellero.Core.Annotations.NotNullAttribute;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    [SuppressMessage("ReSharper", "FieldCanBeMadeReadOnly.Global")]
    public class FolderCsvReader : ICsvReader
    {
        [NotNull]
        private readonly string _path;

        private readonly CsvReaderParams _csvReaderParams;

        public FolderCsvReader([NotNull] string path, CsvReaderParams csvReaderParams)
        {
            _path = path ?? throw new System.ArgumentNullException(nameof(path));
            _csvReaderParams = csvReaderParams ?? throw new System.ArgumentNullException(nameof(csvReaderParams));
        }

        public IAsyncEnumerator<string[]> GetAsyncEnumerator(
            CancellationToken cancellationToken = default
        )
        {
            if (!Directory.Exists(_path))
            {
                throw new DirectoryNotFoundException("Folder '" + _path + "' not found.");
            }

            return GetAsyncEnumeratorCore(cancellationToken);
        }

        private async IAsyncEnumerator<string[]> GetAsyncEnumeratorCore(
            CancellationToken cancellationToken
        )
        {
            // EnumerateFiles without a search option lists only the top directory, so subfolders
            // are ignored; the list is materialised so it can be both sized and iterated.
            var files = Directory.EnumerateFiles(_path)
                .Where(IsFileSupported)
                .ToList();

            long totalLength = GetTotalLength(files);

            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();

                _hasMovedToNextFile = true;
                CurrentPath = file;

                var reader = new CsvReader(file, _csvReaderParams);
                await foreach (string[] current in reader)
                {
                    // The position belongs to the current file alone: with files of 100 and 300
                    // bytes, the end of the first gives 100/400 = 0.25, and 150 bytes into the
                    // second gives 150/400 = 0.375.
                    Progress = (double)reader.CurrentPosition / totalLength;
                    yield return current;
                    // Runs only after the consumer asks for the next row, so the flag stays true
                    // while the first row of each file is being handled.
                    _hasMovedToNextFile = false;
                }
            }

            Progress = 1;
        }

        private static long GetTotalLength(IEnumerable<string> files)
        {
            return files.Select(f => new FileInfo(f).Length).Sum();
        }

        private static bool IsFileSupported(string path)
        {
            string extension = Path.GetExtension(path);
            return @".txt".Equals(extension, System.StringComparison.OrdinalIgnoreCase)
                || @".csv".Equals(extension, System.StringComparison.OrdinalIgnoreCase);
        }

        public double Progress { get; private set; }

        public string CurrentPath { get; private set; }

        private bool _hasMovedToNextFile;
        public bool ShouldReset()
        {
            return _hasMovedToNextFile;
        }
    }
}
