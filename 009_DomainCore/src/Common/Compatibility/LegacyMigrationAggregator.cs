using Domain.Core.Common.Compatibility.VersionMigration;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility;
#pragma warning disable 1591
internal class LegacyMigrationAggregator
{
    public LegacyMigrationAggregator(IServiceDependencies serviceDependencies, Version projectVersion,
        string projectCachePath, LegacyMigrationContext legacyMigrationContext, ProgressReporter progressReporter)
    {
        ProjectVersion = projectVersion;
        CurrentProjectCachePath = projectCachePath;

        IMigrationDependency migrationDependency =
            new MigrationDependency(CurrentProjectCachePath, serviceDependencies,
                new LegacyDbMigratorFactory(CurrentProjectCachePath), new LegacyFileMigrator(CurrentProjectCachePath),
                projectVersion, progressReporter);

        // Kept in ascending CompatibilityVersion order; PrepareItemsForMigration relies on this so
        // that Last finds the newest version not above ProjectVersion.
        _converterMapper = new List<IVersionMigration>
        {
            new MigrateVersion_3_0_0_0(migrationDependency),
            new MigrateVersion_3_0_20_400(migrationDependency),
            new MigrateVersion_3_1_100_27(migrationDependency, legacyMigrationContext),
            new MigrateVersion_3_1_100_241(migrationDependency),
            new MigrateVersion_3_2_100_0(),
            new MigrateVersion_3_2_200_0(migrationDependency),
            new MigrateVersion_To_3_3_0_0(migrationDependency),
            new MigrateVersion_To_3_3_120_0(migrationDependency)
        };
    }

    private readonly List<IVersionMigration> _converterMapper;

    public Version ProjectVersion { get; }

    public string CurrentProjectCachePath { get; }

    /// <summary>
    /// Counts per-object-type chains, not version migrations, and is only set once ConvertAsync has
    /// prepared the chains.
    /// </summary>
    public int EffectiveMigrationsCount { get; private set; }

    public IList<IAfterLoadMigrationItem> AfterLoadMigrationItems { get; private set; }

    public async Task ConvertAsync(ProgressReporter progressReporter)
    {
        var chainOfMigrations = PrepareItemsForMigration();

        EffectiveMigrationsCount = chainOfMigrations.Count;

        var i = 0;
        foreach (var chain in chainOfMigrations)
        {
            await chain.PerformMigrationAsync().ConfigureAwait(false);

            // The total is the chain count plus 3, so with 4 chains progress is reported as 0 to 3
            // out of 7.
            progressReporter.ReportProgress(i++, 3 + chainOfMigrations.Count, chain.ProgressKey);
        }
    }

    private IList<LegacyMigrationItemBase>
        PrepareItemsForMigration()
    {
        var tempMapper = new Dictionary<ObjectType, List<LegacyMigrationItemBase>>();
        AfterLoadMigrationItems = new List<IAfterLoadMigrationItem>();

        var startFrom = _converterMapper.Last(x => x.CompatibilityVersion <= ProjectVersion).CompatibilityVersion;

        foreach (var migration in _converterMapper.Where(x => x.CompatibilityVersion >= startFrom)
                     .OrderBy(x => x.CompatibilityVersion))
        {
            //Ensure only 1 MigrationItem exist for each object type from the same version
            var duplicateds = migration.GetMigrationItems()
                .GroupBy(x => x.ObjectType)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            // The check is per version migration; items for one object type from different
            // versions are allowed and become consecutive links of the same chain.
            if (duplicateds.Count > 0)
            {
                throw new InvalidOperationException(
                    $"{migration.GetType()} contains duplicate MigrationItems for same object type, which is not " +
                    $"supported, merge the logic for each type together, Conflicted Type(s) " +
                    $"{string.Join(",", duplicateds)}");
            }

            // Items not deriving from LegacyMigrationItemBase still pass the duplicate check, but
            // they are neither chained nor collected as after-load items.
            foreach (var item in migration.GetMigrationItems().OfType<LegacyMigrationItemBase>())
            {
                if (!tempMapper.ContainsKey(item.ObjectType))
                {
                    tempMapper[item.ObjectType] = new List<LegacyMigrationItemBase>();
                }

                tempMapper[item.ObjectType].Add(item);

                if (item is IAfterLoadMigrationItem afterLoadItem)
                    AfterLoadMigrationItems.Add(afterLoadItem);
            }
        }

        var resultantList = new List<LegacyMigrationItemBase>();
        // Each group keeps ascending version order, so the oldest item is the head and
        // SetNextMigrator links each item to its successor; only the heads are returned, and these
        // are what ConvertAsync awaits.
        foreach (var migrationGroup in tempMapper.Values)
        {
            var currentItem = migrationGroup.First();
            resultantList.Add(currentItem);
            for (var i = 1; i < migrationGroup.Count; i++)
            {
                var nextItem = migrationGroup[i];
                currentItem.SetNextMigrator(nextItem);
                currentItem = nextItem;
            }
        }

        return resultantList;
    }

    public Version GetMaxSupportedVersion()
    {
        return _converterMapper.Max(x => x.CompatibilityVersion);
    }
}
#pragma warning restore 1591
