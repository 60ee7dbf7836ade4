using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
  /// <summary>
  /// Represents <see cref="IExporter"/> intended to save data from various sources into a single database file.
  /// </summary>
  internal abstract class DatabaseExporterBase : ExporterBase
  {
    /// <summary>
    /// Sets initial state of <paramref name="writer"/>.
    /// </summary>
    /// <param name="writer">An instance of <see cref="IDbWriter"/> to be prepared.</param>
    /// <param name="args">Container with export parameters.</param>
    /// <param name="cancellationToken">To cancel preparation.</param>
    /// <returns>
    /// True if preparation was successful; false if preparation failed.
    /// </returns>
    protected abstract Task<bool> PrepareDbAsync(IDbWriter writer, ExportParams args, CancellationToken cancellationToken);

    /// <summary>
    /// Creates instance of a <see cref="IDbWriter"/>.
    /// </summary>
    /// <param name="args">Container with export parameters do be passed to writer.</param>
    /// <returns>An instance of <see cref="IDbWriter"/>.</returns>
    protected abstract IDbWriter GetWriter(ExportParams args);

    /// <summary>
    /// Saves data to a database file.
    /// </summary>
    /// <param name="writer">An instance of initialized <see cref="IDbWriter"/>.</param>
    /// <param name="data">Container with data to be saved.</param>
    /// <param name="token">To cancel write operation.</param>
    /// <returns>A task that represents the asynchronous write operation.</returns>
    protected abstract Task WriteDataAsync(IDbWriter writer, (ObjectType objectType, RawData data) data, CancellationToken token);

    /// <summary>
    /// Enumerates data to be saved to a database file.
    /// </summary>
    /// <param name="exportParams">Container with export parameters.</param>
    /// <param name="cancellationToken">To cancel enumeration.</param>
    /// <returns>An asynchronous sequence of data with its object type.</returns>
    protected abstract IAsyncEnumerable<(ObjectType objectType, RawData data)> EnumerateData(ExportParams exportParams, CancellationToken cancellationToken);

    /// <inheritdoc />
    protected sealed override async Task<ExportResult> ExportInternalAsync(ExportParams args, CancellationToken cancellationToken)
    {
      // The writer is disposed on every path, including the early failure return and any exception
      // from writing.
      using var writer = GetWriter(args);

      // Preparation must finish before any data is enumerated; a failed preparation produces an
      // error result rather than an exception.
      if (!await PrepareDbAsync(writer, args, cancellationToken).ConfigureAwait(false))
      {
        // The path message is returned for any false result, whatever caused preparation to fail.
        return new ExportResult(true, "ERROR_MESSAGE_INVALID_PATH");
      }

      // Items are written one at a time in enumeration order, each write awaited before the next
      // item is requested, so a failing write stops the export with earlier items already written.
      await foreach (var data in EnumerateData(args, cancellationToken).ConfigureAwait(false))
      {
        await WriteDataAsync(writer, data, cancellationToken).ConfigureAwait(false);
      }

      return ExportResult.Success;
    }
  }
}
