using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_To_3_4 : VersionMigrationBase
{
    public static readonly Version VersionNo = new("3.4.0.0");

    public override Version CompatibilityVersion => VersionNo;

    public MigrateVersion_To_3_4(MigrationContext migrationContext)
    {
        AddMigration(new DbModuleMigrator_To_3_4(migrationContext));
        AddMigration(new ScreenMigrator_To_3_4(migrationContext));
        AddMigration(new BindingMigrator_To_3_4(migrationContext));
    }

    public async Task ConvertAsync(ProgressReporter progressReporter, int previousMigrationCount)
    {
        var index = previousMigrationCount;
        foreach (var item in GetMigrationItems().OfType<MigrationItemBase>())
        {
            // Progress is reported before each item runs, against a total three above the earlier
            // count, matching the three registered items. Example: with previousMigrationCount 10,
            // the reports are 10, 11 and 12 of 13. Items not deriving from MigrationItemBase are
            // skipped and not counted.
            progressReporter.ReportProgress(index++, 3 + previousMigrationCount, item.ProgressKey);
            await item.PerformMigrationAsync().ConfigureAwait(false);
        }
    }
}
