namespace Domain.Core.Common.Compatibility;

internal class VariableMigration_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;

    public ObjectType ObjectType => ObjectType.Variable;

    public VariableMigration_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
    }

    public Task PerformMigrationAsync()
    {
        using var dbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType);
        // The || operator is SQL string concatenation, and the CASE tests compare the old Min and
        // Max values.
        const string updateSql = "UPDATE VARIABLES SET InitialValue = InitialValue || '.000', \n" +
                                "            Min = CASE WHEN Min IN ('-10675198 02:48:05', '-24 20:31:23') THEN '-24 20:31:23.648' ELSE Min || '.000' END, \n" +
                                "            Max = CASE WHEN Max IN ('10675198 02:48:05', '24 20:31:23') THEN '24 20:31:23.647' ELSE Max || '.000' END\n" +
                                "            WHERE DataType = 'TIME'";
        dbMigrator.ExecuteNonQuery(updateSql);

        return Task.CompletedTask;
    }
}
