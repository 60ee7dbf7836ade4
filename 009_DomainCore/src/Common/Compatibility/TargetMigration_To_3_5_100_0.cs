using System.IO;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility;

internal class TargetMigration_To_3_5_100_0 : IMigrationItem
{
    private readonly IMigrationDependency _migrationDependency;
    private readonly IPropertyObjectSerializer _propertyObjectSerializer;
    private const string FileName = "Target.dat";
    private const string UsbTypeValue = "1";
    private const string DefaultValue = "2";

    /// <summary>
    /// Lookups ignore case, so a resource named Root.CER matches the same as Root.cer.
    /// Path.GetExtension returns the leading dot these entries include.
    /// </summary>
    private static readonly HashSet<string> CertificateFileExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".cer", ".der", ".crl"
    };

    public ObjectType ObjectType => ObjectType.Target;

    public TargetMigration_To_3_5_100_0(IMigrationDependency migrationDependency)
    {
        _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
    }

    public async Task PerformMigrationAsync()
    {
        var targetDictionary = _migrationDependency.LegacyFileMigrator.Read(FileName);
        var targetFile = Path.Combine(_migrationDependency.CurrentProjectCachePath, FileName);
        var propertyObject = await _propertyObjectSerializer
            .DeserializeAsync<PropertyObject>(targetFile)
            .ConfigureAwait(false);

        var needUpdate = UpdateCertificateResourceValue(_migrationDependency.ServiceDependencies.ServiceProvider.GetService<IResourceProviderFactory>().GetProvider(_migrationDependency.ServiceDependencies.ProjectStoreInfo), propertyObject);
        // Compound |= on bool still evaluates the right side, so the transfer type is checked even
        // after certificates were updated.
        needUpdate |= UpdateTransferType(targetDictionary, propertyObject);

        if (needUpdate)
            await _propertyObjectSerializer.SerializeAsync(targetFile, propertyObject).ConfigureAwait(false);
    }

    private static bool UpdateTransferType(IDictionary<string, object> targetDictionary, PropertyObject targetPropertyObject)
    {
        // Each condition guards the next, and any missing key, non-dictionary value or type other
        // than "1" returns false with nothing changed. The nested values must be exactly
        // Dictionary<string, object>; another IDictionary type fails the check.
        if (!IsUsbTypeNotSupported(targetDictionary)
            || !targetDictionary.TryGetValue("Transfer", out var transferTypeObject)
            || transferTypeObject is not Dictionary<string, object> transferTypeDictionary
            || !transferTypeDictionary.TryGetValue("Type", out var value)
            || !value.ToString().Equals(UsbTypeValue, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        
        targetPropertyObject.SetValue("Transfer.Type", DefaultValue);
        return true;
    }

    /// <summary>
    /// True only when TargetInfo.RuntimeSeries, read as text, equals IPC/PC/AT ignoring case. A
    /// missing TargetInfo or RuntimeSeries gives false.
    /// </summary>
    private static bool IsUsbTypeNotSupported(IDictionary<string, object> targetDictionary)
    {
        if (!targetDictionary.TryGetValue("TargetInfo", out var targetInfoObject) ||
            targetInfoObject is not Dictionary<string, object> targetInfoDictionary)
        {
            return false;
        }

        if (!targetInfoDictionary.TryGetValue("RuntimeSeries", out var runtimeSeriesObject))
        {
            return false;
        }

        var runtimeSeriesStr = runtimeSeriesObject.ToString();
        return runtimeSeriesStr.Equals("IPC/PC/AT", StringComparison.OrdinalIgnoreCase);
    }

    private static bool UpdateCertificateResourceValue(IResourceProviderService resourceProvider, PropertyObject propertyObject)
    {
        var propertyUpdated = false;
        // Only leaf objects have their own properties inspected. An object with children is
        // handled purely by recursion, so properties stored directly on it are not examined.
        if (propertyObject.Children.Count > 0)
        {
            foreach (var childObject in propertyObject.Children)
            {
                propertyUpdated |= UpdateCertificateResourceValue(resourceProvider, childObject);
            }
        }
        else
        {
            foreach (var property in propertyObject.EnumerateAllProperties())
            {
                if (property.GetValue() is not ResourceValue { Type: ResourceType.File} resourceValue)
                {
                    continue;
                }

                var extension = Path.GetExtension(resourceValue.DisplayValue);
                if (!CertificateFileExtensions.Contains(extension))
                {
                    continue;
                }

                // The display value is passed as both arguments to AddFile, and the returned value
                // replaces the old resource under the same full property name.
                var newValue = resourceProvider.AddFile(resourceValue.DisplayValue, resourceValue.DisplayValue);
                propertyObject.SetValue(property.FullName, newValue);
                propertyUpdated = true;
            }
        }

        return propertyUpdated;
    }
}
