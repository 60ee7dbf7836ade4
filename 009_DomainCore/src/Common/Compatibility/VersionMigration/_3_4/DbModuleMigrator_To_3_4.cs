/*
 * Migrates a project's database and data files to the 3.4 format by creating migrators for files
 * in the project working directory and running them. The migrators form two lists: a prerequisite
 * list that runs one migrator at a time in list order, then an independent list handed to
 * ParallelForEachAsync. Each list is built just before it runs, so the File.Exists checks for the
 * second list see any files the first list created or changed. Some migrators are added only when
 * their source file exists, while others are always added with their path.
 */
#region using

using Bellero.Shared.Extensions;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System;

#endregion

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4;

internal class DbModuleMigrator_To_3_4 : MigrationItemBase
{
    #region Fields

    /// <summary>
    /// Supplies the project working directory for every path built here, and is passed on to each
    /// migrator created.
    /// </summary>
    private readonly MigrationContext _migrationContext;

    #endregion

    #region Constructors

    public DbModuleMigrator_To_3_4(MigrationContext migrationContext) : base(migrationContext.ServiceDependencies)
    {
        _migrationContext = migrationContext;
    }

    #endregion

    #region IMigrator

    public override ObjectType ObjectType => ObjectType.Database;

    public override string ProgressKey => "MSG_CONVERTING_MULTIPLE_OBJECTS";

    protected override async Task MigrateAsync()
    {
        // Each migrator is awaited before the next starts, which keeps list order. The whole list,
        // with all its File.Exists checks, is built before the first migrator runs.
        foreach (IMigrator dbMigrator in GetPrerequisiteDbMigrators()) await dbMigrator.MigrateAsync().ConfigureAwait(false);

        // This list is built only after all prerequisites finish, so its checks reflect their
        // results. Migrators in this list are given no order among themselves.
        await GetIndependentDbMigrators().ParallelForEachAsync(async (migrator) => await migrator.MigrateAsync().ConfigureAwait(false)).ConfigureAwait(false);
    }

    #endregion

    #region Helpers
    private IList<IMigrator> GetPrerequisiteDbMigrators()
    {
        List<IMigrator> dbMigrators = new();

        string sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Target.dat");
        string targetFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "UserSettings.dat");
        // UserSettings.dat is produced from Target.dat. This migrator is listed ahead of
        // TargetMigrator, which takes Target.dat as both source and target, so it reads Target.dat
        // before that step runs.
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new UserSettingMigrator(sourceFilePath, targetFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Project.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new ProjectSettingMigrator(sourceFilePath, sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Target.dat");
        if (File.Exists(sourceFilePath)) dbMigrators.Add(new TargetMigrator(sourceFilePath, sourceFilePath, _migrationContext));

        // The Language.db and Variables.db migrators are added without an existence check, unlike
        // the .dat migrators above.
        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Language.db");
        dbMigrators.Add(new LanguageDbMigrator(sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Variables.db");
        dbMigrators.Add(new VariableDbMigrator(sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Converters.dat");
        // Converters.dat has a separate Converters.db target.
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new ConverterDbMigrator(sourceFilePath, Path.Combine(_migrationContext.ProjectWorkingDirectory, "Converters.db"), _migrationContext));

        return dbMigrators;
    }

    private IList<IMigrator> GetIndependentDbMigrators()
    {
        List<IMigrator> dbMigrators = new();
        string sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "AllDataLogging.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new AllLoggingMigrator(sourceFilePath, sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "logging.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new LoggingDbMigrator(sourceFilePath, Path.Combine(_migrationContext.ProjectWorkingDirectory, "Logging.db"), _migrationContext));

        // The recipe migrator is always added, with RecipeControls.dat as its source and Recipe.db
        // as its target.
        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "RecipeControls.dat");
        dbMigrators.Add(new RecipeDbMigrator(sourceFilePath, Path.Combine(_migrationContext.ProjectWorkingDirectory, "Recipe.db"), _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Accessory.db");
        dbMigrators.Add(new AccessoryDbMigrator(sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Alarm.db");
        dbMigrators.Add(new AlarmDbMigrator(sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "AllAlarm.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new AllAlarmFileMigrator(sourceFilePath, sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "SystemErrorGroup.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new SystemErrorGroupFileMigrator(sourceFilePath, sourceFilePath, _migrationContext, new ConventionalModelSchemaConverter(_migrationContext)));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "OperationLog.dat");
        if (File.Exists(sourceFilePath))
            dbMigrators.Add(new OperationLogFileMigrator(sourceFilePath, sourceFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "DriverConfig.db");
        string targetFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "DriverConfig.db");
        if (File.Exists(sourceFilePath))
        {
            File.Move(sourceFilePath, targetFilePath);
        }

        // Added whether or not DriverConfig.db existed, using the target path.
        dbMigrators.Add(new DriverDbMigrator(targetFilePath, _migrationContext));

        sourceFilePath = Path.Combine(_migrationContext.ProjectWorkingDirectory, "Security.db");
        dbMigrators.Add(new UserManagementDbMigrator(sourceFilePath, _migrationContext));

        return dbMigrators;
    }

    #endregion
}
