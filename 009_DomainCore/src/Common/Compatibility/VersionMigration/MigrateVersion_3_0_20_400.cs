namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_0_20_400 : VersionMigrationBase
{
    /// <summary>
    /// Migrators run in the order registered here.
    /// </summary>
    public override Version CompatibilityVersion => new("3.0.20.400");

    public MigrateVersion_3_0_20_400(IMigrationDependency migrationDependency)
    {
        AddMigration(new VariableMigrator_To_3_0_20_400(migrationDependency));
        AddMigration(new AlarmMigrator_To_3_0_20_400(migrationDependency));
        AddMigration(new ScreenMigrator_To_3_0_20_400(migrationDependency));
        AddMigration(new TargetMigrator_To_3_0_20_400(migrationDependency));
    }
}
