/*
 * Drives migration of one recipe database: the existing file is moved to the path RenameDb
 * returns, the destination is opened, per-table migrators copy the data across, and the renamed
 * file is then deleted. The migrators are listed so that families, groups and ingredients come
 * before recipes and recipe data, which look those up in the migration cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Domain.Core.Internals;
using Domain.Core.RecipeManagement;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Common.Compatibility
{
    internal class RecipeDbMigrator : DbMigratorBase
    {
        private readonly string _sourceControlFile;

        public RecipeDbMigrator(
            string sourceControlFile,
            string dbFullPath,
            MigrationContext migrationContext)
            : base(dbFullPath, migrationContext)
        {
            _sourceControlFile = sourceControlFile;
        }

        protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
        {
            var migrators = new List<IMigrator>();

            // Without the source database no table migrators are added, but the control file can
            // still be migrated on its own.
            if (File.Exists(sourceDbPath))
            {
                migrators.Add(new FamilyTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext));
                migrators.Add(new GroupTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext));
                migrators.Add(new IngredientTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext));
                migrators.Add(new RecipeTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext));
                migrators.Add(new RecipeDataTableMigrator(DestinationDbPath, sourceDbPath, MigrationContext));
            }

            if (File.Exists(_sourceControlFile))
            {
                migrators.Add(new RecipeControlTableMigrator(_sourceControlFile, DestinationDbPath, MigrationContext));
            }

            return migrators;
        }

        protected override async Task InitializeDbAsync()
        {
            var dbContext = new RecipeDbContext(DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };
            await using var disposableContext = dbContext.ConfigureAwait(false);

            // Runs a minimal query so the destination database is opened through RecipeDbContext
            // before any data is written.
            await dbContext.Set<RecipeEntity>().AsNoTracking().AnyAsync().ConfigureAwait(false);
        }

        protected override async Task<MigrationResultCollection> MigrateOverrideAsync()
        {
            string renamedDbPath = RenameDb();

            await InitializeDbAsync().ConfigureAwait(false);

            // When neither source exists, an empty result is returned and nothing is deleted.
            if (!File.Exists(renamedDbPath) && !File.Exists(_sourceControlFile))
            {
                return new MigrationResultCollection();
            }

            var results = await MigrateTables(renamedDbPath)
                .ConfigureAwait(false);

            // Deletion happens only after MigrateTables completes; if it throws, the renamed file
            // stays on disk.
            await DbContextBase.DeleteDbAsync(renamedDbPath).ConfigureAwait(false);

            return results;
        }
    }
}
