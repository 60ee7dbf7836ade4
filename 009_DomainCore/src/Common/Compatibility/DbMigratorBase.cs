using Domain.Core.Internals;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Base class for <see cref="IMigrator"/>
/// </summary>
internal abstract class DbMigratorBase : IMigrator
{
    protected MigrationContext? MigrationContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="DbMigratorBase"/> class.
    /// </summary>
    /// <param name="destinationDbPath">The destination DB path.</param>
    /// <param name="migrationContext">The migration context.</param>
    protected DbMigratorBase(string destinationDbPath, MigrationContext migrationContext)
    {
        DestinationDbPath = destinationDbPath;
        MigrationContext = migrationContext;
        ResultCollection = new MigrationResultCollection();
    }

    /// <summary>
    /// Gets the destination database path.
    /// </summary>
    protected string DestinationDbPath { get; }

    /// <summary>
    /// Gets the migration result collection.
    /// </summary>
    public MigrationResultCollection ResultCollection { get; }

    /// <summary>
    /// Gets the DB connection string.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    protected virtual string GetConnectionString()
    {
        return $"Data Source={DestinationDbPath};foreign keys=True;";
    }

    /// <summary>
    /// Renames the database.
    /// </summary>
    protected virtual string RenameDb()
    {
        // Derives the temp path by replacing ".db" everywhere in the path, not only in the
        // extension. Any stale temp file is deleted first so the move cannot collide.
        var renamedDbPath = DestinationDbPath.Replace(".db", "_temp.db");
        if (File.Exists(renamedDbPath))
        {
            File.Delete(renamedDbPath);
        }

        if (File.Exists(DestinationDbPath))
        {
            File.Move(DestinationDbPath, renamedDbPath);
        }

        return renamedDbPath;
    }

    /// <summary>
    /// Initializes the database.
    /// </summary>
    protected abstract Task InitializeDbAsync();

    /// <summary>
    /// Gets the table migrators.
    /// </summary>
    /// <param name="sourceDbPath">The Legacy DB path.</param>
    protected abstract IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath);

    protected virtual async Task<MigrationResultCollection> MigrateTables(string oldDbPath)
    {
        var dbMigrators = GetTableMigrators(oldDbPath);
        foreach (var dbMigrator in dbMigrators)
        {
            var tableMigratorResult = await dbMigrator.MigrateAsync().ConfigureAwait(false);
            ResultCollection.AddRange(tableMigratorResult);
        }

        return ResultCollection;
    }

    /// <inheritdoc />
    public Task<MigrationResultCollection> MigrateAsync()
    {
        return MigrateOverrideAsync();
    }

    /// <summary>
    /// The order matters: set the old database aside, create a fresh destination, then copy tables
    /// from the old one. With no old database, an empty result is returned after the destination
    /// has been created. The old database is deleted only after every table migrator succeeds.
    /// </summary>
    protected virtual async Task<MigrationResultCollection> MigrateOverrideAsync()
    {
        var renamedDbPath = RenameDb();

        await InitializeDbAsync().ConfigureAwait(false);

        if (!File.Exists(renamedDbPath))
        {
            return new MigrationResultCollection();
        }

        var results = await MigrateTables(renamedDbPath).ConfigureAwait(false);
        await DbContextBase.DeleteDbAsync(renamedDbPath).ConfigureAwait(false);

        return results;
    }
}
