/*
 * Opens a database writer for a path, using a SecureString key.
 */
using System.Security;

namespace Domain.Core.ImportExport;

public interface IDbWriterFactory
{
    IDbWriter GetWriter(string dbPath, SecureString key);
}
