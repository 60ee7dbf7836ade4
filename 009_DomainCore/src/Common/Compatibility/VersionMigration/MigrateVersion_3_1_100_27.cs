using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_1_100_27 : VersionMigrationBase
{
    public override Version CompatibilityVersion => new("3.1.100.27");

    /// <summary>
    /// Only the target migrator receives the legacy migration context.
    /// </summary>
    public MigrateVersion_3_1_100_27(IMigrationDependency migrationDependency, LegacyMigrationContext legacyMigrationContext)
    {
        AddMigration(new ScreenMigrator_To_3_1_100_27(migrationDependency));
        AddMigration(new TargetMigrator_To_3_1_100_27(migrationDependency, legacyMigrationContext));
        AddMigration(new VariableMigrator_To_3_1_100_27(migrationDependency));
        AddMigration(new AlarmMigrator_To_3_1_100_27(migrationDependency));
    }
}
