/*
 * Updates the cached data logging settings file during migration to 3.5.100.0. The legacy
 * AllDataLogging.dat is read as a dictionary, and the cached copy is loaded as a PropertyObject.
 * The cached file gets EncryptDatabase set to false only when the legacy data carries DataLocation
 * but lacks EncryptDatabase.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility;

internal class AllDataLoggingMigrator_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private const string FileName = "AllDataLogging.dat";

    public ObjectType ObjectType => ObjectType.AllDataLogging;

    public AllDataLoggingMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        // The serializer is resolved once here and used for both loading and saving the cached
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

        // The condition is decided only by the legacy dictionary. Whenever it fails, nothing is
        // set and the cached file stays as it was on disk.
        if (dictionary.ContainsKey("DataLocation") && !dictionary.ContainsKey("EncryptDatabase"))
        {
            propertyObject.SetValue("EncryptDatabase", false);

            await _propertyObjectSerializer.SerializeAsync(file, propertyObject).ConfigureAwait(false);
        }
    }
}
