/*
 * Migrates the user management database by listing a group table migrator ahead of a user table
 * migrator, both built for the same source and destination paths.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.UserManagement;

namespace Domain.Core.Common.Compatibility;

internal class UserManagementDbMigrator : DbMigratorBase
{
    public UserManagementDbMigrator(string destinationDbPath, MigrationContext migrationContext)
        : base(destinationDbPath, migrationContext) { }

    /// <summary>
    /// Groups come first in the list because converting a user looks up the new group Guid by its
    /// legacy id.
    /// </summary>
    protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
    {
        return new List<IMigrator>(2)
        {
            new UserGroupTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext),
            new UserTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext)
        };
    }

    protected override async Task InitializeDbAsync()
    {
        var dbContext = new UserManagementDbContext(DestinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };
        await using var configuredDbContext = dbContext.ConfigureAwait(false);

        // The result is discarded, and the query runs only so that the context works against the
        // destination database.
        await dbContext.Users.AnyAsync().ConfigureAwait(false);
    }

}
