using System.Security;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    /// <summary>
    /// Gives the exporters (the user export) an SQLite writer keyed with the export password.
    /// </summary>
    public class SqliteDbWriterFactory : IDbWriterFactory
    {
        public IDbWriter GetWriter(string dbPath, SecureString key)
        {
            return new SqliteDbWriter(dbPath, key);
        }
    }
}
