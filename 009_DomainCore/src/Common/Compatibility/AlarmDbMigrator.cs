/*
 * Migrates a legacy alarm database by supplying two table migrators, alarm groups listed before
 * alarms, both sharing the destination path and migration context. It also prepares the
 * destination alarm database before migration.
 */
using System.Collections.Generic;
using Domain.Core.AlarmManagement;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Common.Compatibility;

internal class AlarmDbMigrator: DbMigratorBase
{
    public AlarmDbMigrator(string dbFullPath, MigrationContext migrationContext) : base(dbFullPath, migrationContext)
    {
    }

    protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
    {
        return new List<IMigrator>
        {
            new AlarmGroupTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext),
            new AlarmTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext)
        };
    }

    protected override async Task InitializeDbAsync()
    {
        var dbContext = new AlarmDbContext(DestinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
        await using (dbContext.ConfigureAwait(false))
        {
            // Runs a query on Alarms to force the context to open the destination database. The
            // result is discarded.
            await EntityFrameworkQueryableExtensions.AnyAsync(dbContext.Alarms).ConfigureAwait(false);
        }
    }
}
