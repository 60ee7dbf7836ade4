/*
 * Updates the cached operation log settings file during migration to 3.5.100.0. The legacy
 * OperationLog.dat supplies a dictionary, and the cached copy is loaded as a PropertyObject.
 * EncryptDatabase is added as false only when the legacy data has DataLocation but no
 * EncryptDatabase entry.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility;

internal class OperationLogMigrator_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private const string FileName = "OperationLog.dat";

    public ObjectType ObjectType => ObjectType.OperationLog;

    public OperationLogMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        // Resolved once at construction; the same serializer instance loads and saves the cached
        // file.
        _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
    }

    public async Task PerformMigrationAsync()
    {
        var dictionary = _migrationDependency.LegacyFileMigrator.Read(FileName);
        var file = Path.Combine(_migrationDependency.CurrentProjectCachePath, FileName);
        var propertyObject = await _propertyObjectSerializer
            .DeserializeAsync<PropertyObject>(file)
            .ConfigureAwait(false);

        // The decision rests only on the legacy dictionary. When it is false, the cached object is
        // loaded but never saved, so the file keeps its previous content.
        if (dictionary.ContainsKey("DataLocation") && !dictionary.ContainsKey("EncryptDatabase"))
        {
            propertyObject.SetValue("EncryptDatabase", false);

            await _propertyObjectSerializer.SerializeAsync(file, propertyObject).ConfigureAwait(false);
        }
    }
}
