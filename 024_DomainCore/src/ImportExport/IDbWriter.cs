using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport;

/// <summary>
/// Dispose when done; DbPath is read-only and fixed when the writer is made.
/// </summary>
public interface IDbWriter : IDisposable
{
    string DbPath { get; }

    /// <summary>
    /// Writes one row; for many rows WriteRangeAsync uses a single transaction.
    /// </summary>
    Task WriteAsync(string tableName, IReadOnlyList<string> data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the Insert queries of all the entries within the single transaction.
    /// </summary>
    Task WriteRangeAsync(string tableName, IEnumerable<IList<string>> data, CancellationToken cancellationToken = default);

    /// <summary>
    /// The schema maps each column name to its type text.
    /// </summary>
    Task CreateTableAsync(string tableName, IReadOnlyDictionary<string, string> schema, CancellationToken cancellationToken = default);
}
