using System;
using System.Security;
using System.Threading.Tasks;
using Bellero.Shared;
using Sqlite3CipherIF;

namespace Bellero.Core.ImportReaderWriter
{
    /// <summary>
    /// Statements the SQLite readers and writers run on an open connection.
    /// </summary>
    internal static class SqliteDbReaderWriterHelper
    {
        /// <summary>
        /// Opens the encrypted content with the user's key; a database without a password (no
        /// key, or an empty one) is left as it is.
        /// </summary>
        public static Task DecryptDatabaseAsync(Database database, SecureString key)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (!SecureStringHelper.IsNullOrEmpty(key))
            {
                database.key(SecureStringHelper.ConvertToUnSecureString(key));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the statement; an SQLite error is thrown with its message.
        /// </summary>
        public static Task ExecuteCommandAsync(Database database, string command)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            return Task.Run(() =>
            {
                if (database.exec(command, null, out var errorMessage) != 0)
                {
                    throw new InvalidOperationException(errorMessage);
                }
            });
        }
    }
}
