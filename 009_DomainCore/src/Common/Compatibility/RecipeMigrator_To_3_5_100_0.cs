/*
 * Sets EncryptDatabase to 1 in the legacy recipe database's CONTROLS table for every row whose
 * DataLocation is 0, leaving rows with any other DataLocation untouched. The database migrator is
 * disposed when the method returns.
 */
namespace Domain.Core.Common.Compatibility;

internal class RecipeMigrator_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;

    public ObjectType ObjectType => ObjectType.Recipe;

    public RecipeMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
    }

    public Task PerformMigrationAsync()
    {
        using var dbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType);
        dbMigrator.ExecuteNonQuery("UPDATE CONTROLS SET EncryptDatabase = 1 WHERE DataLocation = 0");

        return Task.CompletedTask;
    }
}
