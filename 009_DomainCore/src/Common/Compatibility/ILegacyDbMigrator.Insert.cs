/*
 * Disposable legacy database migrator whose Insert adds an object to a named table.
 */
using System.Data;

namespace Domain.Core.Common.Compatibility
{
    internal partial interface ILegacyDbMigrator : IDisposable
    {
        int Insert(string tableName, object insertItem);
    }
}
