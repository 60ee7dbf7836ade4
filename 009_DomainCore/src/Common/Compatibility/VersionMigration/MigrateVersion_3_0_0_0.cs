namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_0_0_0 : VersionMigrationBase
{
    /// <summary>
    /// Each version step lists its migrators; they run in the order added.
    /// </summary>
    public override Version CompatibilityVersion => new("3.0.0.0");

    public MigrateVersion_3_0_0_0(IMigrationDependency migrationDependency)
    {
        AddMigration(new AlarmMigrator_To_3_0_0_0(migrationDependency));
        AddMigration(new VariableMigrator_To_3_0_0_0(migrationDependency));
        AddMigration(new DriverEquipmentMigrator_To_3_0_0_0(migrationDependency));
        AddMigration(new LanguageMigrator_To_3_0_0_0(migrationDependency));
        AddMigration(new TargetMigrator_To_3_0_0_0(migrationDependency));
    }
}
