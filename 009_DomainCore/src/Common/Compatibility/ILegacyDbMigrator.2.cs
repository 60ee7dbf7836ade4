using System.Data;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Executes raw SQL against a legacy database. Disposing it releases the connection it holds.
    /// </summary>
    internal interface ILegacyDbMigrator : IDisposable
    {
        int ExecuteNonQuery(string query, object parameter = null);

        /// <summary>
        /// Runs on the given connection instead of the migrator's own, for example within a
        /// transaction the caller controls.
        /// </summary>
        int ExecuteNonQuery(IDbConnection dbConnection, string query, object parameter = null);

        /// <summary>
        /// Rows are produced lazily, so the reader should be fully enumerated before the connection
        /// is disposed.
        /// </summary>
        IEnumerable<IDataRecord> ExecuteReader(string query, object parameter = null);

        T ExecuteScalar<T>(string query);

        IDbConnection GetConnection();

        int Insert(string tableName, object insertItem);
    }
}
