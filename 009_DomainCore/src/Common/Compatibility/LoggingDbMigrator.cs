using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Logging Database Migrator. This migrates LoggingGroups and their LoggingRecords
/// </summary>
/// <seealso cref="DbMigratorBase" />
internal class LoggingDbMigrator : DbMigratorBase
{
    /// <summary>
    /// The source file path doubles as the database name returned by RenameDb.
    /// </summary>
    private readonly string _sourceFilePath;

    public LoggingDbMigrator(string sourceFilePath, string destinationDbPath, MigrationContext migrationContext)
        : base(destinationDbPath, migrationContext)
    {
        _sourceFilePath = sourceFilePath;
    }

    /// <summary>
    /// Rename db so it can be used by individual migration.
    /// e.g. Formula Db, LoggingGroup Db etc..
    /// </summary>
    protected override string RenameDb()
    {
        return _sourceFilePath;
    }

    protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
    {
        return new List<IMigrator> { new LoggingGroupTableMigrator(_sourceFilePath, DestinationDbPath, MigrationContext) };
    }

    protected override async Task InitializeDbAsync()
    {
        // Opening the context and running a trivial query forces the database to be created or
        // opened before the table migrators write to it.
        var loggingDbContext = new LoggingDbContext(DestinationDbPath)
        { StoreInfo = MigrationContext?.StoreInfo };
        await using var configuredDbContext = loggingDbContext.ConfigureAwait(false);
        await loggingDbContext.LoggingGroups.AnyAsync().ConfigureAwait(false);
    }
}
