/*
 * A disposable reader that returns all rows of a named table as string arrays, plus that table's
 * column names.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport;

public interface IDbReader : IDisposable
{
    Task<IList<string[]>> ReadDataAsync(string tableName, CancellationToken cancellationToken = default);

    Task<IList<string>> GetColumnNamesAsync(string tableName, CancellationToken cancellationToken = default);
}
