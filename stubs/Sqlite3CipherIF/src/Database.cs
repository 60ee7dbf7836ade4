// Stand-in for Sqlite3CipherIF (an encrypted-SQLite wrapper, not served): the members Bellero.Core calls, over
// Microsoft.Data.Sqlite. The key is handed to the engine as "PRAGMA key", as the wrapper does; an SQLite build
// without the cipher ignores that pragma, so the file is written unencrypted.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Sqlite3CipherIF
{
    /// <summary>
    /// Called once per result row with the row's values as text (null for NULL) and the column
    /// names; returning false stops the statement.
    /// </summary>
    public delegate bool Callback(string[] values, string[] names);

    /// <summary>
    /// One connection to an SQLite database file.
    /// </summary>
    public sealed class Database : IDisposable
    {
        private SqliteConnection _connection;

        /// <summary>
        /// Opens the file, creating it when it does not exist, with foreign-key checks off, SQLite's own default.
        /// </summary>
        public void open(string path)
        {
            close();
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWriteCreate, ForeignKeys = false }.ToString());
            _connection.Open();
        }

        /// <summary>
        /// Sets the encryption key of the open connection; it must come before any other statement.
        /// </summary>
        public void key(string key)
        {
            exec("PRAGMA key = '" + (key ?? string.Empty).Replace("'", "''") + "';", null, out _);
        }

        /// <summary>
        /// Runs the statements in sql and hands each result row to callback. Returns 0 on success,
        /// else the SQLite error code with its message in errorMessage.
        /// </summary>
        public int exec(string sql, Callback callback, out string errorMessage)
        {
            errorMessage = null;
            if (_connection == null)
            {
                throw new InvalidOperationException("The database is not open.");
            }

            try
            {
                using var command = _connection.CreateCommand();
                command.CommandText = sql;
                using var reader = command.ExecuteReader();
                do
                {
                    var names = new string[reader.FieldCount];
                    for (var i = 0; i < names.Length; i++)
                    {
                        names[i] = reader.GetName(i);
                    }

                    while (reader.Read())
                    {
                        var values = new string[reader.FieldCount];
                        for (var i = 0; i < values.Length; i++)
                        {
                            values[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                        }

                        if (callback != null && !callback(values, names))
                        {
                            return 0;
                        }
                    }
                }
                while (reader.NextResult());

                return 0;
            }
            catch (SqliteException e)
            {
                errorMessage = e.Message;
                return e.SqliteErrorCode == 0 ? 1 : e.SqliteErrorCode;
            }
        }

        public void close()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public void Dispose() => close();
    }
}
