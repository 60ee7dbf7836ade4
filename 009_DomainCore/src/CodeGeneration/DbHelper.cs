using Microsoft.Data.Sqlite;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// The helper class that has common methods related to SQlite database.
    /// </summary>
    internal static class DbHelper
    {
        /// <summary>
        /// Gets connection opened.
        /// </summary>
        /// <param name="dbFullPath">The database full path.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows the method to be cancelled while processing input.</param>
        /// <returns>The sql connection.</returns>
        public static async Task<DbConnection> OpenConnection(string dbFullPath, CancellationToken cancellationToken = default)
        {
            // The path is concatenated as-is; a path containing ";" would split into another
            // connection keyword.
            string connectionString = "Data Source=" + dbFullPath + ";";
            SqliteConnection connection = new SqliteConnection(connectionString);
            // The caller owns the returned open connection and must dispose it; if the open fails,
            // the connection is not disposed here.
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
    }
}
