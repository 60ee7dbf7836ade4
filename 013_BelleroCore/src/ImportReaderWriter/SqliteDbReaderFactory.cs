using System.Security;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    /// <summary>
    /// Gives the importers (the user import) an SQLite reader keyed with the import password, for
    /// the databases SqliteDbWriterFactory's writers make.
    /// </summary>
    public class SqliteDbReaderFactory : IDbReaderFactory
    {
        public IDbReader GetReader(string dbPath, SecureString key)
        {
            return new SqliteDbReader(dbPath, key);
        }
    }
}
