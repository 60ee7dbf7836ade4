/*
 * Abstract base of the database writers: each public method throws ArgumentNullException for a
 * null table name, data or schema and otherwise returns the Task of the matching Internal method a
 * subclass supplies. Dispose follows the standard pattern, with a Dispose(bool) hook that does
 * nothing here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    /// <summary>
    /// Base of the database writers: checks the arguments of each call and hands on to the
    /// Internal method of the concrete writer.
    /// </summary>
    internal abstract class DbWriter : IDbWriter
    {
        protected DbWriter(string dbPath)
        {
            // An empty path is refused too, with the same ArgumentNullException.
            if (string.IsNullOrEmpty(dbPath))
            {
                throw new ArgumentNullException(nameof(dbPath));
            }

            DbPath = dbPath;
        }

        public string DbPath { get; }

        public Task WriteAsync(string tableName, IReadOnlyList<string> data, CancellationToken cancellationToken = default)
        {
            // These checks run before any Task exists, so a bad argument throws at the call itself
            // rather than inside the returned task; the rows themselves are not checked, so an
            // empty list is passed on.
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));
            if (data == null) throw new ArgumentNullException(nameof(data));

            return WriteAsyncInternal(tableName, data, cancellationToken);
        }

        public Task WriteRangeAsync(string tableName, IEnumerable<IList<string>> data, CancellationToken cancellationToken = default)
        {
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));
            if (data == null) throw new ArgumentNullException(nameof(data));

            return WriteRangeAsyncInternal(tableName, data, cancellationToken);
        }

        public Task CreateTableAsync(string tableName, IReadOnlyDictionary<string, string> schema, CancellationToken cancellationToken = default)
        {
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));
            if (schema == null) throw new ArgumentNullException(nameof(schema));

            return CreateTableAsyncInternal(tableName, schema, cancellationToken);
        }

        protected abstract Task WriteAsyncInternal(string tableName, IReadOnlyList<string> data, CancellationToken cancellationToken);

        protected abstract Task WriteRangeAsyncInternal(string tableName, IEnumerable<IList<string>> data, CancellationToken cancellationToken);

        protected abstract Task CreateTableAsyncInternal(string tableName, IReadOnlyDictionary<string, string> schema, CancellationToken cancellationToken);

        public void Dispose()
        {
            Dispose(true);
            // Subclasses free their resources by overriding Dispose(bool); no finalizer has to run
            // after this.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
