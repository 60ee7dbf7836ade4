/*
 * A disposable source that streams import rows as RawData and exposes progress and the path
 * currently being read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Domain.Core.ImportExport;

public interface IImportDataReader : IDisposable
{
    IAsyncEnumerable<RawData> EnumerateRowsAsync(CancellationToken cancellationToken = default);

    double Progress { get; }

    string CurrentPath { get; }
}
