using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility;

/// <summary>
/// Logging File migrator (migrates the "All.Alogging" file).
/// </summary>
/// <seealso cref="FileToFileMigratorBase{AllDataLogging}" />
internal class AllLoggingMigrator : FileToFileMigratorBase<AllDataLogging>
{
    /// <summary>
    /// Migrates the single AllDataLogging object from its legacy file into the new file format.
    /// </summary>
    public AllLoggingMigrator(string srcFilePath, string destinationFilePath, MigrationContext migrationContext)
        : base(srcFilePath, destinationFilePath, migrationContext,
            new ConventionalModelSchemaConverter(migrationContext))
    {
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.AllDataLogging;
    }

    protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
    {
        // There is only one AllDataLogging object, so its legacy id is always 1.
        return new LegacyId(1);
    }

    protected override async Task<(AllDataLogging, LegacyId)> CreateModelAsync(
        IDictionary<string, object> properties)
    {
        var result = await base.CreateModelAsync(properties).ConfigureAwait(false);
        UpdateEncryptionValue(result.Item1);
        return result;
    }

    private static void UpdateEncryptionValue(AllDataLogging allDataLogging)
    {
        // Encryption is set only for local data; any other location, or a missing DataLocation,
        // keeps the converted value.
        if (allDataLogging.TryGetValue("DataLocation", out DataLocation dataLocation) &&
            dataLocation == DataLocation.Local)
        {
            //"All.Alogging" file is deprecated and not valid anymore, keeping default encryption as on
            allDataLogging.SetValue("EncryptDatabase", true); //top level property is to maintain backward compatibility
        }
    }
}
