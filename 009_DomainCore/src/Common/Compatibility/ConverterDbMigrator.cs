/*
 * Migrates converters from a legacy source file into the converter database at the destination
 * path. RenameDb returns the source path as is, so the base flow creates the destination through
 * InitializeDbAsync, runs one ConverterMigrator when that source file exists, and then passes the
 * same path to DbContextBase.DeleteDbAsync.
 */
using Bellero.Shared.Extensions;
using Domain.Core.ConverterManagement;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;

namespace Domain.Core.Common.Compatibility;

internal class ConverterDbMigrator : DbMigratorBase
{
    private readonly string _sourceFilePath;

    public ConverterDbMigrator(string sourceFilePath, string destinationDbPath, MigrationContext migrationContext)
        : base(destinationDbPath, migrationContext)
    {
        _sourceFilePath = sourceFilePath;
    }

    protected override string RenameDb()
    {
        return _sourceFilePath;
    }

    protected override async Task InitializeDbAsync()
    {
        var dbContext = new ConverterDbContext(DestinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };

        await using (dbContext.ConfigureAwait(false))
        {
            // The query opens the destination database ahead of the migrator; its result is not
            // used.
            await dbContext.Converters.AnyAsync().ConfigureAwait(false);
        }
    }

    protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
    {
        return new List<IMigrator>
        {
            new ConverterMigrator(_sourceFilePath, DestinationDbPath, MigrationContext!),
        };
    }
}
