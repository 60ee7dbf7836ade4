/*
 * Updates the cached alarm settings file during migration to 3.5.100.0. The legacy AllAlarm.dat is
 * read as a dictionary, and the cached copy is loaded as a PropertyObject. EncryptDatabase is then
 * written as false, but only when the legacy data has a DataLocation entry and no EncryptDatabase
 * entry.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility;

internal class AllAlarmMigrator_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private const string FileName = "AllAlarm.dat";

    public ObjectType ObjectType => ObjectType.AllAlarm;

    public AllAlarmMigrator_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        // The serializer is resolved once here and reused for both the read and the write-back in
        // PerformMigrationAsync.
        _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
    }

    public async Task PerformMigrationAsync()
    {
        var dictionary = _migrationDependency.LegacyFileMigrator.Read(FileName);
        var file = Path.Combine(_migrationDependency.CurrentProjectCachePath, FileName);
        var propertyObject = await _propertyObjectSerializer
            .DeserializeAsync<PropertyObject>(file)
            .ConfigureAwait(false);

        // Both keys are looked up in the legacy dictionary, not the cached object. If DataLocation
        // is missing or EncryptDatabase already exists, the cached file is loaded but not
        // rewritten.
        if (dictionary.ContainsKey("DataLocation") && !dictionary.ContainsKey("EncryptDatabase"))
        {
            propertyObject.SetValue("EncryptDatabase", false);

            await _propertyObjectSerializer.SerializeAsync(file, propertyObject).ConfigureAwait(false);
        }
    }
}
