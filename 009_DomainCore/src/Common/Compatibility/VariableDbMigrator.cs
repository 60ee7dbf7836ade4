/*
 * Builds the per-table migrators for the variable database and prepares the destination before
 * migration. Each table migrator gets the same destination path, source path and migration
 * context, with scan rates listed first and variables last.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.VariableManagement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class VariableDbMigrator : DbMigratorBase
    {
        #region Constructors

        public VariableDbMigrator(string destinationDbPath, MigrationContext migrationContext) :
            base(destinationDbPath, migrationContext)
        {
        }

        #endregion Constructors

        #region Methods

        protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
        {
            return new List<IMigrator>
            {
                new ScanRateTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext),
                new VariableFolderTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext),
                new VariableTypeTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext),
                new VariableTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext)
            };
        }

        protected override async Task InitializeDbAsync()
        {
            // StoreInfo stays null when no migration context was given.
            var dbContext = new VariableDbContext(DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };

            await using (dbContext.ConfigureAwait(false))
            {
                // The AnyAsync result is discarded, so the only effect is that the context runs
                // one query against the destination database. The await using then disposes the
                // context.
                await dbContext.ScanRates.AnyAsync().ConfigureAwait(false);
            }
        }

        #endregion Methods
    }
}
