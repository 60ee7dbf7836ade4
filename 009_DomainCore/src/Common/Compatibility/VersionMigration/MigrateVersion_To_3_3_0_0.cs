namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_To_3_3_0_0 : VersionMigrationBase
{
    public static readonly Version VersionNo = new("3.3.0.0");

    public override Version CompatibilityVersion => VersionNo;

    public MigrateVersion_To_3_3_0_0(IMigrationDependency migrationDependency)
    {
        AddMigration(new Domain.Core.Common.Compatibility.VersionMigration._3_3_0_0.ScreenMigrator_To_3_3_0_0(migrationDependency));
    }
}
