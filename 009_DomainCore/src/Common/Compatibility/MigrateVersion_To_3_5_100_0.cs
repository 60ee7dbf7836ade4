namespace Domain.Core.Common.Compatibility;

internal class MigrateVersion_To_3_5_100_0 : VersionMigrationBase
{
    public static readonly Version VersionNo = new("3.5.100.0");
    private static readonly Version Version_3_4_100 = new("3.4.100.0");


    public override Version CompatibilityVersion => VersionNo;

    public MigrateVersion_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        // Items run in the order added; the keypad, variable, driver and target changes do not
        // depend on each other.
        AddMigration(new SystemKeyPad_To_3_5_100_0(migrationDependency));
        AddMigration(new VariableMigration_To_3_5_100_0(migrationDependency));
        AddMigration(new BindingMigrator_To_3_5_100_0(migrationDependency));
        AddMigration(new DriverMigrator_To_3_5_100_0(migrationDependency));
        AddMigration(new TargetMigration_To_3_5_100_0(migrationDependency));
        if (migrationDependency.ProjectVersion.Equals(Version_3_4_100))
        {
            AddMigration(new ScriptMigration_To_3_5_100_0(migrationDependency));
        }
        AddMigration(new AllAlarmMigrator_To_3_5_100_0(migrationDependency));
        AddMigration(new AllDataLoggingMigrator_To_3_5_100_0(migrationDependency));
        AddMigration(new OperationLogMigrator_To_3_5_100_0(migrationDependency));
        AddMigration(new RecipeMigrator_To_3_5_100_0(migrationDependency));
    }
}
