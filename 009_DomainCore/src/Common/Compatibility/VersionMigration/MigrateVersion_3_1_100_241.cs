using Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241;

namespace Domain.Core.Common.Compatibility.VersionMigration;

internal class MigrateVersion_3_1_100_241 : VersionMigrationBase
{
    public override Version CompatibilityVersion => new("3.1.100.241");

    /// <summary>
    /// Registration order is execution order for these eight migrators.
    /// </summary>
    public MigrateVersion_3_1_100_241(IMigrationDependency migrationDependency)
    {
        AddMigration(new LanguageTextMigrator_3_1_100_241(migrationDependency));
        AddMigration(new VariableMigrator_3_1_100_241(migrationDependency));
        AddMigration(new AlarmMigrator_3_1_100_241(migrationDependency));
        AddMigration(new RecipeMigrator_3_1_100_241(migrationDependency));
        AddMigration(new TargetMigrator_3_1_100_241(migrationDependency));
        AddMigration(new ScreenMigrator_3_1_100_241(migrationDependency));
        AddMigration(new UserManagementMigrator_3_1_100_241(migrationDependency));
        AddMigration(new AllDataLoggingMigrator_3_1_100_241(migrationDependency));
    }
}
