/*
 * Migrates database content asynchronously, returning a MigrationResultCollection.
 */
namespace Domain.Core.Common.Compatibility
{
    public interface IDbMigrator
    {
        Task<MigrationResultCollection> MigrateDbAsync();
    }
}
