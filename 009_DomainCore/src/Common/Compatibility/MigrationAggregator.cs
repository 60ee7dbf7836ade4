/*
 * Runs the version migrations that are newer than the project's version, lowest version first. The
 * items of each migration run one after another, and those that also implement
 * IAfterLoadMigrationItem are collected into AfterLoadMigrations. That list is null until
 * ConvertAsync is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class MigrationAggregator
    {
        private readonly List<IVersionMigration> _versionMigrations;

        public IList<IAfterLoadMigrationItem> AfterLoadMigrations { get; private set; }

        public MigrationAggregator(IMigrationDependency migrationDependency)
        {
            MigrationDependency = migrationDependency;

            // The listed order does not matter, because ConvertAsync sorts by
            // CompatibilityVersion.
            _versionMigrations = new List<IVersionMigration>
            {
                new MigrateVersion_To_3_4_1_0(MigrationDependency),
                new MigrateVersion_To_3_4_100_0(MigrationDependency),
                new MigrateVersion_To_3_5_0_0(MigrationDependency),
                new MigrateVersion_To_3_5_100_0(MigrationDependency)
            };
        }

        public IMigrationDependency MigrationDependency { get; }

        public async Task ConvertAsync()
        {
            // Recreated on each call, so the list only holds items from the latest run.
            AfterLoadMigrations = new List<IAfterLoadMigrationItem>();
            // The comparison is strict, so a migration whose CompatibilityVersion equals
            // ProjectVersion is skipped.
            foreach (var migration in _versionMigrations.Where(x => x.CompatibilityVersion > MigrationDependency.ProjectVersion).OrderBy(x => x.CompatibilityVersion))
            {
                await MigrateVersionAsync(migration).ConfigureAwait(false);
            }
        }

        private async Task MigrateVersionAsync(IVersionMigration versionMigration)
        {
            foreach (var migrationItem in versionMigration.GetMigrationItems())
            {
                // Each item is awaited before the next starts; an exception stops the remaining
                // items and versions.
                await migrationItem.PerformMigrationAsync().ConfigureAwait(false);

                // Added only after the item's migration completed without throwing.
                if (migrationItem is IAfterLoadMigrationItem afterLoadMigrationItem)
                {
                    AfterLoadMigrations.Add(afterLoadMigrationItem);
                }
            }
        }
    }
}
