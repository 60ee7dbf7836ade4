/*
 * Renames the two system keypad objects in the project cache during migration to 3.5.100.0. Each
 * keypad file is loaded as a PropertyObject, its Name is set to the matching keypad class name,
 * and the file is written back. The numeric keypad is processed first and awaited before the
 * string keypad starts.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Domain.Core.ScreenDesign;

namespace Domain.Core.Common.Compatibility;

internal class SystemKeyPad_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private const string NumericKeypadFileName = "NumericKeypad.dat";
    private const string StringKeypadFileName = "StringKeypad.dat";

    public ObjectType ObjectType => ObjectType.Keypad;

    public SystemKeyPad_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
    }

    public async Task PerformMigrationAsync()
    {
        await UpdateKeypadObjectName(NumericKeypadFileName, nameof(SystemNumericKeypad)).ConfigureAwait(false);
        await UpdateKeypadObjectName(StringKeypadFileName, nameof(SystemStringKeypad)).ConfigureAwait(false);
    }

    private async Task UpdateKeypadObjectName(string keypadFileName, string keypadObjectName)
    {
        var systemKeyPadFile = Path.Combine(_migrationDependency.CurrentProjectCachePath, keypadFileName);
        var propertyObject = await _propertyObjectSerializer
            .DeserializeAsync<PropertyObject>(systemKeyPadFile)
            .ConfigureAwait(false);
        // Set whatever the previous name was, so both files are always rewritten. nameof gives the
        // bare identifier, e.g. SystemNumericKeypad, without a namespace.
        propertyObject.Name = keypadObjectName;

        await _propertyObjectSerializer.SerializeAsync(systemKeyPadFile, propertyObject).ConfigureAwait(false);
    }
}
