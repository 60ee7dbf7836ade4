using System;
using System.Collections.Generic;
using System.Text;
using Domain.Core.Helpers;
#nullable enable
namespace Bellero.Core
{
    public class DbCryptoService : IDbCryptoService
    {
        #region Const
        private const string GetDbTablesCommand = "select * from sqlite_master";
        private const string EncodingCommand = "PRAGMA encoding=utf8";
        private const int TypeIndex = 2;
        #endregion

        #region Method

        /// <summary>
        /// Creates an encrypted database copy of the source database
        /// </summary>
        public void EncryptDb(string sourceDbPath, string targetDbPath)
        {
            if (sourceDbPath == null)
            {
                throw new ArgumentNullException(nameof(sourceDbPath));
            }

            if (targetDbPath == null)
            {
                throw new ArgumentNullException(nameof(targetDbPath));
            }

            // The table list is read from the source before the target is opened and keyed, so the
            // schema comes from the plain source file.
            using var sourceConnection = new Sqlite3CipherIF.Database();
            sourceConnection.open(sourceDbPath);
            var tableList = ExecuteDbCommandCipher(GetDbTablesCommand, sourceConnection);
            using var connection = new Sqlite3CipherIF.Database();
            connection.open(targetDbPath);
            // The key must be set before any other statement runs on the target connection.
            connection.key("<DB_ENCRYPTION_KEY>");
            ExecuteDbCommandCipher(EncodingCommand, connection);
            TransferTable();
            connection.close();
            sourceConnection.close();

            // Transfer sqlCommand from source to target database
            void TransferTable()
            {
                if (tableList == null)
                {
                    return;
                }

                foreach (var item in tableList)
                {
                    // The stored CREATE statement is replayed first, then each row is inserted; OR
                    // IGNORE skips rows that clash with existing keys.
                    ExecuteDbCommandCipher(item.Value, connection);
                    var contents = this.GetTableContents(item.Key, sourceConnection);
                    foreach (var tableValue in contents)
                    {
                        ExecuteDbCommandCipher("INSERT OR IGNORE INTO " + QuoteIdentifier(item.Key) + " VALUES(" + tableValue + ");", connection);
                    }
                }
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// This API executes sql command for encrypted Connection.
        /// </summary>
        private static Dictionary<string, string> ExecuteDbCommandCipher(string dbCommands, Sqlite3CipherIF.Database connection)
        {
            var tableDataTypes = new Dictionary<string, string>();
            if (dbCommands.Length <= 0)
            {
                return tableDataTypes;
            }

            var result = connection.exec(dbCommands, new Sqlite3CipherIF.Callback((values, names) =>
            {
                for (var index = 0; index < values.Length; index++)
                {
                    // Only sqlite_master rows whose type column is "table" are collected; indexes,
                    // views and triggers are not copied.
                    if (values[0] != "table")
                    {
                        continue;
                    }

                    if (names[index] == "tbl_name" && !string.IsNullOrEmpty(values[index]))
                    {
                        // Add throws on a duplicate table name.
                        tableDataTypes.Add(values[index], string.Empty);
                    }

                    if (names[index] == "sql" && !string.IsNullOrEmpty(values[index]))
                    {
                        // Column 1 of sqlite_master is the row's name, which is used as the key
                        // for the CREATE sql.
                        tableDataTypes[values[1]] = values[index];
                    }
                }

                return true;
            }), out var errorMessage);
            // A failed statement (the table list, a CREATE or an INSERT) stops the copy with its
            // message, so a copy missing tables or rows is not taken for the encrypted database.
            if (result != 0)
            {
                throw new InvalidOperationException(errorMessage);
            }

            return tableDataTypes;
        }

        /// <summary>
        /// This method create single value string from the values dictionary
        /// </summary>
        private static string CreateValueString(Dictionary<string, string> values, Dictionary<string, string> types)
        {
            var sql = new StringBuilder();
            if (values == null)
            {
                return sql.ToString(0, sql.Length - 1);
            }

            foreach (var item in values)
            {
                if (!types.TryGetValue(item.Key, out var dataType))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(item.Value))
                {
                    if (dataType.Equals("TEXT", StringComparison.OrdinalIgnoreCase) || dataType.Equals("VARCHAR", StringComparison.OrdinalIgnoreCase))
                    {
                        var text = item.Value.Replace("'", "''");
                        sql.Append("'" + text + "',");
                    }
                    else
                    {
                        sql.Append(item.Value + ",");
                    }
                }
                else
                {
                    // An empty value is written as ''; a null value is written as '' for a column
                    // named "label" and as null otherwise.
                    sql.Append(item.Key == "label" || item.Value != null ? "''," : "null,");
                }
            }

            // Removes the trailing comma; columns with no entry in the type table are left out
            // entirely.
            return sql.ToString(0, sql.Length - 1);
        }

        /// <summary>
        /// Quotes a table name so that it can be used safely inside an sql command
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            // Doubles embedded double quotes, for example a"b becomes "a""b".
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// This API gets the table contents from DataBase for particular table name
        /// </summary>
        private ICollection<string> GetTableContents(string tableName, Sqlite3CipherIF.Database db)
        {
            var tableValues = "select * from " + QuoteIdentifier(tableName);
            var dataTypes = "pragma table_info(" + QuoteIdentifier(tableName) + ")";
            return this.GetTableValues(tableValues, db, this.GetTypesInfo(dataTypes, db));
        }

        /// <summary>
        /// This API gets the list of values inside table and returns in collection format
        /// </summary>
        private List<string> GetTableValues(string dbCommands, Sqlite3CipherIF.Database connection, Dictionary<string, string> types)
        {
            var tableValues = new List<string>();
            if (dbCommands.Length > 0)
            {
                connection.exec(dbCommands, new Sqlite3CipherIF.Callback((values, names) =>
                {
                    var tableContents = new Dictionary<string, string>();
                    for (var i = 0; i < values.Length; i++)
                    {
                        tableContents.Add(names[i], values[i]);
                    }

                    tableValues.Add(CreateValueString(tableContents, types));
                    return true;
                }), out _);
            }

            return tableValues;
        }

        /// <summary>
        /// This API gets the list of value-types inside table in a dictionary
        /// </summary>
        private Dictionary<string, string> GetTypesInfo(string dbCommands, Sqlite3CipherIF.Database connection)
        {
            var dataTypes = new Dictionary<string, string>();
            if (dbCommands.Length > 0)
            {
                connection.exec(dbCommands, new Sqlite3CipherIF.Callback((values, _) =>
                {
                    // In table_info rows, column 1 is the column name and column 2 is its declared
                    // type.
                    dataTypes.Add(values[TypeIndex - 1], values[TypeIndex]);
                    return true;
                }), out _);
            }

            return dataTypes;
        }

        #endregion
    }
}
