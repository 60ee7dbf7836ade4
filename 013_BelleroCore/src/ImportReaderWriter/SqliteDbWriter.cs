using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Internals;
using Sqlite3CipherIF;

namespace Bellero.Core.ImportReaderWriter
{
    internal class SqliteDbWriter : DbWriter
    {
        private SecureString _key;

        public SqliteDbWriter(
            string dbPath,
            SecureString key
        ) : base(dbPath)
        {
            // SecureString.Copy gives the writer its own instance, which it disposes separately
            // from the caller's; a null key stays null.
            _key = key?.Copy();
        }

        protected override void Dispose(bool disposing)
        {
            _key?.Dispose();
            _key = null;
            base.Dispose(disposing);
        }

        protected override async Task WriteAsyncInternal(
            string tableName,
            IReadOnlyList<string> data,
            CancellationToken cancellationToken
        )
        {
            SqlHelper.CheckForSqlInjection(tableName);

            using var dataBase = new Database();

            dataBase.open(DbPath);
            await EncryptDatabaseAsync(dataBase).ConfigureAwait(true);
            await SqliteDbReaderWriterHelper.DecryptDatabaseAsync(dataBase, _key)
                .ConfigureAwait(true);

            // "insert or ignore" makes SQLite skip a row that violates a constraint such as a
            // unique key, instead of failing the statement.
            string query =
                "insert or ignore into " + tableName + " values(" + Utils.ToDbDelimitedStringWrappedInQuotes(data) + ");";
            await SqliteDbReaderWriterHelper.ExecuteCommandAsync(dataBase, query).ConfigureAwait(true);
            dataBase.close();
        }

        protected override async Task WriteRangeAsyncInternal(
            string tableName,
            IEnumerable<IList<string>> data,
            CancellationToken cancellationToken
        )
        {
            SqlHelper.CheckForSqlInjection(tableName);

            using var dataBase = new Database();

            dataBase.open(DbPath);
            await EncryptDatabaseAsync(dataBase).ConfigureAwait(true);
            await SqliteDbReaderWriterHelper.DecryptDatabaseAsync(dataBase, _key)
                .ConfigureAwait(true);

            // All rows go into one statement with a multi-row values list, so they are inserted by
            // a single command.
            string query =
                "insert or ignore into " + tableName + " values  " + PrepareInsertData(data) + ";";
            await SqliteDbReaderWriterHelper.ExecuteCommandAsync(dataBase, query).ConfigureAwait(true);
            dataBase.close();
        }

        protected override async Task CreateTableAsyncInternal(
            string tableName,
            IReadOnlyDictionary<string, string> schema,
            CancellationToken cancellationToken
        )
        {
            using var dataBase = new Database();

            dataBase.open(DbPath);
            await EncryptDatabaseAsync(dataBase).ConfigureAwait(true);
            await SqliteDbReaderWriterHelper.DecryptDatabaseAsync(dataBase, _key)
                .ConfigureAwait(true);

            string query = BuildCreateQuery(tableName, schema);
            await SqliteDbReaderWriterHelper.ExecuteCommandAsync(dataBase, query).ConfigureAwait(true);

            dataBase.close();
        }

        private string BuildCreateQuery(
            string tableName,
            IReadOnlyDictionary<string, string> schema
        )
        {
            SqlHelper.CheckForSqlInjection(tableName);
            return $"create table {tableName}({GetTableSchemaString(schema)});";
        }

        private string GetTableSchemaString(IReadOnlyDictionary<string, string> schema)
        {
            // Entries become "name type" pairs in the dictionary's enumeration order, e.g.
            // Id→integer and Name→text give "Id integer,Name text"; names and types are checked by
            // two different SqlHelper methods.
            var result = new List<string>(schema.Count);

            foreach (var pair in schema)
            {
                SqlHelper.CheckForSqlInjection(pair.Key);
                SqlHelper.CheckForSqlInjectionLegacy(pair.Value);
                result.Add(pair.Key + " " + pair.Value);
            }

            return string.Join(@",", result);
        }

        private string PrepareInsertData(IEnumerable<IList<string>> data)
        {
            var stringBuilder = new StringBuilder();
            bool isFirst = true;
            foreach (var row in data)
            {
                var formattedRowString = Utils.ToDbDelimitedStringWrappedInQuotes(row);
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    // Rows are separated by a comma and a line break, so two rows give
                    // "(r1),\n(r2)", where each r is what Utils produces for that row; no rows at
                    // all give an empty string.
                    stringBuilder.Append(',').AppendLine();
                }

                stringBuilder.Append('(').Append(formattedRowString).Append(')');
            }

            return stringBuilder.ToString();
        }

        private async Task EncryptDatabaseAsync(Database database)
        {
            database.key(SecureStringHelper.ConvertToUnSecureString(_key));
            await SqliteDbReaderWriterHelper.ExecuteCommandAsync(
                database,
                Encoding
            ).ConfigureAwait(true);
        }

        private static readonly string Encoding = "PRAGMA encoding=utf8";
    }
}
