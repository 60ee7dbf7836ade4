/*
 * Opens a database reader for a path, using a SecureString key.
 */
using System.Security;

namespace Domain.Core.ImportExport;

public interface IDbReaderFactory
{
    IDbReader GetReader(string dbPath, SecureString key);
}
