/*
 * Renames one driver in the legacy driver database during migration to 3.5.100.0. A single UPDATE
 * on Drivers matches rows by the old casing of InternalName, sets it to the new casing, and
 * replaces the old spelling inside that row's Data text.
 */
namespace Domain.Core.Common.Compatibility;

internal class DriverMigrator_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;

    public ObjectType ObjectType => ObjectType.Driver;

    public DriverMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency;
    }

    public Task PerformMigrationAsync()
    {
        // The using declaration disposes the database migrator when the method returns, after the
        // statement has run.
        using var dbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType);
        UpdateDriverName(dbMigrator);

        return Task.CompletedTask;
    }

    private static void UpdateDriverName(ILegacyDbMigrator dbMigrator)
    {
        const string updateSql = "UPDATE Drivers SET InternalName='FujiSXEthernetDriver'," +
                                 "Data=REPLACE(Data,'FujiSxEthernetDriver','FujiSXEthernetDriver') WHERE InternalName='FujiSxEthernetDriver'";
        dbMigrator.ExecuteNonQuery(updateSql);
    }
}
