/*
 * Writes delimited lines through a StreamWriter that is created on the first WriteAsync call, so
 * FilePath, Separator and IncludeSeparatorKeyword must be set before writing starts. Each call
 * writes one line of the values joined by Separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    public sealed class CsvWriter : ICsvWriter
    {
        private StreamWriter _file;

        public string FilePath { get; set; }

        public string Separator { get; set; }

        public bool IncludeSeparatorKeyword { get; set; }

        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }

        public async Task WriteAsync(
            IEnumerable<string> data,
            CancellationToken cancellationToken = default
        )
        {
            // Check if first write
            if (_file == null)
            {
                // new StreamWriter(path) creates or overwrites the file; Dispose sets the field
                // back to null, so a later write would start the file afresh.
                _file = new StreamWriter(FilePath);
                if (IncludeSeparatorKeyword)
                {
                    await _file.WriteLineAsync(@"sep=" + Separator).ConfigureAwait(true);
                }
            }

            await _file.WriteLineAsync(string.Join(Separator, data)).ConfigureAwait(true);
        }
    }
}
