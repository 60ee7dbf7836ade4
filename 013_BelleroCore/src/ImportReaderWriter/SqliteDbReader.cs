using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.ImportExport;
using Domain.Core.Internals;
using Sqlite3CipherIF;

namespace Bellero.Core.ImportReaderWriter
{
    /// <summary>
    /// Reads the tables of a database that SqliteDbWriter wrote, opened with the same key. A table
    /// that can't be read (missing, or a wrong key) gives null.
    /// </summary>
    internal class SqliteDbReader : IDbReader
    {
        private readonly string _dbPath;

        private SecureString _key;

        public SqliteDbReader(string dbPath, SecureString key)
        {
            if (string.IsNullOrEmpty(dbPath))
            {
                throw new ArgumentNullException(nameof(dbPath));
            }

            _dbPath = dbPath;
            // Keeps its own copy of the key, as the writer does; freed in Dispose.
            _key = key?.Copy();
        }

        public async Task<IList<string[]>> ReadDataAsync(string tableName, CancellationToken cancellationToken = default)
        {
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));

            var rows = await QueryAsync("select * from " + SqlHelper.CheckForSqlInjection(tableName) + ";", values => values)
                .ConfigureAwait(false);
            return rows;
        }

        /// <summary>
        /// The names in the table's column order; null when the table has none (it does not exist).
        /// </summary>
        public async Task<IList<string>> GetColumnNamesAsync(string tableName, CancellationToken cancellationToken = default)
        {
            if (tableName == null) throw new ArgumentNullException(nameof(tableName));

            // table_info gives a row per column: cid, name, type, notnull, dflt_value, pk.
            var names = await QueryAsync("PRAGMA table_info(" + SqlHelper.CheckForSqlInjection(tableName) + ");", values => values[1])
                .ConfigureAwait(false);
            return names == null || names.Count == 0 ? null : names;
        }

        private async Task<List<T>> QueryAsync<T>(string query, Func<string[], T> selectRow)
        {
            using var dataBase = new Database();

            dataBase.open(_dbPath);
            await SqliteDbReaderWriterHelper.DecryptDatabaseAsync(dataBase, _key).ConfigureAwait(false);
            var rows = new List<T>();
            int result = dataBase.exec(query, (values, _) =>
            {
                rows.Add(selectRow(values));
                return true;
            }, out _);
            dataBase.close();
            return result == 0 ? rows : null;
        }

        public void Dispose()
        {
            _key?.Dispose();
            _key = null;
        }
    }
}
