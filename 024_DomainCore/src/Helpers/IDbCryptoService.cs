/*
 * Encrypts the database at one path into a file at another path.
 */
using System.Security;

namespace Domain.Core.Helpers;

public interface IDbCryptoService
{
    public void EncryptDb(string sourceDbPath, string targetDbPath);
}
