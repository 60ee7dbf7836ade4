namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_To_3_3_120_0 : VersionMigrationBase
{
    public static readonly Version VersionNo = new("3.3.120.0");

    public override Version CompatibilityVersion => VersionNo;

    public MigrateVersion_To_3_3_120_0(IMigrationDependency migrationDependency)
    {
        // Alarms are the only migration for this version.
        AddMigration(new AlarmMigrator_To_3_3_120_0(migrationDependency));
    }
}
