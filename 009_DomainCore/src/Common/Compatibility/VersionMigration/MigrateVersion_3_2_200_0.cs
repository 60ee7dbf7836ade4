namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_2_200_0 : VersionMigrationBase
{
    public override Version CompatibilityVersion => new("3.2.200.0");

    public MigrateVersion_3_2_200_0(IMigrationDependency migrationDependency)
    {
        AddMigration(new Compatibility.VersionMigration._3_2_200_0.ScreenMigrator_To_3_2_200_0(migrationDependency));
        AddMigration(new Compatibility.VersionMigration._3_2_200_0.AlarmMigrator_To_3_2_200_0(migrationDependency));
    }
}
