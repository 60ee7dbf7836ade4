/*
 * Migrates a drivers database by supplying a single table migrator, built from the destination
 * path, a source path and the migration context, and by opening the destination through a
 * DriverDbContext.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.SystemArchitecture;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class DriverDbMigrator : DbMigratorBase
    {
        public DriverDbMigrator(string dbFullPath, MigrationContext migrationContext)
            : base(dbFullPath, migrationContext)
        {
        }

        protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
        {
            return new List<IMigrator> { new DriverTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext) };
        }

        protected override async Task InitializeDbAsync()
        {
            // StoreInfo stays null without a migration context. The AnyAsync result is discarded;
            // the query only makes the context open and query the destination database.
            var context = new DriverDbContext(DestinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
            await using (context.ConfigureAwait(false))
            {
                await context.Drivers.AnyAsync().ConfigureAwait(false);
            }
        }
    }
}
