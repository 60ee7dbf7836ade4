/*
 * A disposable CSV writer. It is configured through FilePath, Separator and the separator-keyword
 * flag, then receives rows asynchronously through WriteAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport;

public interface ICsvWriter : IDisposable
{
    string FilePath { get; set; }

    string Separator { get; set; }

    bool IncludeSeparatorKeyword { get; set; }

    Task WriteAsync(IEnumerable<string> data, CancellationToken cancellationToken = default);
}
