/*
 * Updates a project's cached Target.dat in one pass. It reads the legacy contents of that file as
 * a key/value dictionary through LegacyFileMigrator and deserializes the cached copy as a
 * PropertyObject. A true legacy Transfer.Connect flag is copied into SecureConnect.Enable, and
 * resource values on leaf objects get their DisplayValue filled from Value. The object is then
 * serialized back over the same path; the legacy dictionary is only read, never written.
 */
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the Secure connect property to Transfer and updates the resource paths.
    /// </summary>
    internal class TargetMigration_To_3_4_100_0 : IMigrationItem
    {
        #region Fields

        private readonly IMigrationDependency _migrationDependency;
        private readonly IPropertyObjectSerializer _propertyObjectSerializer;

        /// <summary>
        /// The name of the file containing the target migration file name.
        /// </summary>
        private const string FileName = "Target.dat";

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="TargetMigration_To_3_4_100_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public TargetMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            // Fails fast on a null dependency, because the next line dereferences it.
            _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
            _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Target;
        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public async Task PerformMigrationAsync()
        {
            // The legacy dictionary supplies the old settings; only the property object at the
            // cache path is changed and saved.
            IDictionary<string, object> targetDictionary = _migrationDependency.LegacyFileMigrator.Read(FileName);
            string targetFile = Path.Combine(_migrationDependency.CurrentProjectCachePath, FileName);
            var targetPropertyObject = await _propertyObjectSerializer.DeserializeAsync<PropertyObject>(targetFile).ConfigureAwait(false);
            UpdateSecureConnect(targetDictionary, targetPropertyObject);
            UpdateCertificateResourceValue(targetPropertyObject);
            await _propertyObjectSerializer.SerializeAsync(targetFile, targetPropertyObject).ConfigureAwait(false);
        }

        private static void UpdateSecureConnect(IDictionary<string, object> targetDictionary, PropertyObject targetPropertyObject)
        {
            // Without a Transfer entry, SecureConnect is left untouched.
            if (!targetDictionary.TryGetValue("Transfer", out object transferPropObj))
                return;
            // Only a Dictionary<string, object> is accepted; any other type of Transfer value
            // becomes null here and nothing is set.
            var transferPropDictionary = transferPropObj as Dictionary<string, object>;
            // Enable is only ever set to true; a false, missing or non-bool Connect leaves the
            // target's existing value in place.
            if (transferPropDictionary != null && transferPropDictionary.TryGetValue("Connect", out object value) && value is bool && (bool)value)
            {
                targetPropertyObject.SetValue("SecureConnect.Enable", true);
            }
        }

        private static void UpdateCertificateResourceValue(PropertyObject propertyObject)
        {
            // Only leaf objects are updated: an object with children passes the call down to them,
            // and its own properties are not visited.
            if (propertyObject.Children.Count > 0)
            {
                foreach (var childProps in propertyObject.Children)
                {
                    UpdateCertificateResourceValue(childProps);
                }
            }
            else
            {
                foreach (IProperty resourceProperty in propertyObject.EnumerateAllProperties())
                {
                    if (resourceProperty.GetValue() is ResourceValue resourceValue)
                    {
                        // Only DisplayValue is filled, from Value as a string (null when Value is
                        // null); Value itself stays as it was.
                        resourceValue.DisplayValue = resourceValue.Value?.ToString();
                    }
                }
            }
        }

        #endregion Methods
    }
}
