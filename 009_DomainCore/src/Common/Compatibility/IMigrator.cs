/*
 * Runs a migration asynchronously and returns its MigrationResultCollection.
 */
namespace Domain.Core.Common.Compatibility
{
    public interface IMigrator
    {
        Task<MigrationResultCollection> MigrateAsync();
    }
}
