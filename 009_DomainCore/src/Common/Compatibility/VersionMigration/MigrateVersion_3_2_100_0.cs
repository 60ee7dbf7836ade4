namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_2_100_0 : VersionMigrationBase
{
    /// <summary>
    /// This version step registers no migration items.
    /// </summary>
    public override Version CompatibilityVersion => new("3.2.100.0");
}
