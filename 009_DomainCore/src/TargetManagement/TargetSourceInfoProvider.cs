/*
 * Exposes the current target as metadata and property collections for callers that query by unique
 * id or full name. Each query fetches the target from the target service again, so nothing is
 * cached between calls. A matching target is turned into a property collection of device info and
 * the OPC flag. The condition checker then says which property names are available for this target
 * and store, and the OPC and web feature flags that are not available are forced to false before
 * the collection is returned.
 */
namespace Domain.Core.TargetManagement
{
    using Bellero.Shared;
    using Bellero.Shared.Extensions;
    using Common;
    using PropertySystem;
    using SystemArchitecture;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ValidationSystem;

    /// <summary>
    /// Provides source specific information for the target.
    /// </summary>
    internal class TargetSourceInfoProvider : ISourceInfoProvider, IModelToPropertyCollectionConverter<Target>
    {
        /// <summary>
        /// Supplies the one target this provider ever reports; every public query goes through it.
        /// </summary>
        private readonly ITargetService _service;
        private readonly IConditionChecker _conditionChecker;
        /// <summary>
        /// Passed unchanged to the condition checker, so availability is judged for this store.
        /// </summary>
        private readonly StoreInfo _storeInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetSourceInfoProvider"/> class.
        /// </summary>
        /// <param name="service">Service to access the target settings.</param>
        /// <param name="conditionChecker">The condition checker to resolve the available properties.</param>
        /// <param name="storeInfo">The store information.</param>
        public TargetSourceInfoProvider(ITargetService service, IConditionChecker conditionChecker, StoreInfo storeInfo)
        {
            // Each dependency is checked here, so the methods below use the fields without null
            // checks.
            _service = service ?? throw Exceptions.ArgumentNull(nameof(service));
            _conditionChecker = conditionChecker ?? throw Exceptions.ArgumentNull(nameof(conditionChecker));
            _storeInfo = storeInfo ?? throw Exceptions.ArgumentNull(nameof(storeInfo));
        }

        /// <inheritdoc />
        public async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            // The target is fetched before the ids are checked, so even a query for unrelated ids
            // calls the service.
            var target = await GetObjectAsync().ConfigureAwait(false);

            var result = new Dictionary<Guid, ObjectMetadata>();
            // At most one entry can be returned, keyed by the target's unique id.
            if (objectIds.Contains(target.UniqueId))
            {
                result.Add(target.UniqueId, ObjectMetadata.FromPropertyObject(target));
            }

            return result;
        }

        /// <inheritdoc />
        public async Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
        {
            var target = await GetObjectAsync().ConfigureAwait(false);
            var result = new List<PropertyInfoCollection>();
            // A null id collection means all objects. Since there is only the target, it is
            // returned whenever the ids are null or include it.
            if (objectUniqueIds == null || objectUniqueIds.Contains(target.UniqueId))
            {
                var properties = ConvertToPropertyInfoCollection(target);

                // The reset must run after conversion and before the collection is added, or flags
                // for unsupported features would reach the caller with their stored values.
                await ResetValuesOnUnsupportedTarget(properties, target).ConfigureAwait(false);
                result.Add(properties);
            }

            return result;
        }

        /// <inheritdoc />
        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            // The check is done outside the async core method so the exception is thrown at the
            // call itself rather than stored in the returned task.
            if (objectFullNames == null)
            {
                throw new ArgumentNullException(nameof(objectFullNames));
            }

            return GetPropertyValuesCoreAsync(objectFullNames);
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreAsync(ICollection<string> objectFullNames)
        {
            var target = await GetObjectAsync().ConfigureAwait(false);
            var result = new List<PropertyInfoCollection>();

            var fullName = target.FullName;
            // A target without a full name cannot match any requested name, so an empty list is
            // returned.
            if (string.IsNullOrEmpty(fullName))
            {
                return result;
            }

            if (objectFullNames.Contains(fullName))
            {
                var properties = ConvertToPropertyInfoCollection(target);

                await ResetValuesOnUnsupportedTarget(properties, target).ConfigureAwait(false);
                result.Add(properties);
            }

            return result;
        }

        /// <inheritdoc />
        public Task<int> GetAllCountAsync()
        {
            // Always one, because the only object this provider exposes is the current target.
            return Task.FromResult(1);
        }

        /// <inheritdoc />
        public PropertyInfoCollection ConvertToPropertyInfoCollection(object model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            return ConvertToPropertyInfoCollection(model.Cast<Target>());
        }

        /// <inheritdoc />
        public PropertyInfoCollection ConvertToPropertyInfoCollection(Target target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            var properties = new PropertyInfoCollectionWrapper(target);

            // Device info values are copied with fixed type tags. Lists such as the SIO, speed and
            // flow types are tagged as "Struct", and target type and OS as enums.
            properties.SetValue("TargetInfo.SDCard", target.TargetDeviceInfo.SDCard, PrimitiveType.Int32);
            properties.SetValue("TargetInfo.UsbPortCount", target.TargetDeviceInfo.UsbPortCount, PrimitiveType.Int32);
            properties.SetValue("TargetInfo.ResolutionX", target.TargetDeviceInfo.Resolution.ResolutionX, PrimitiveType.Int32);
            properties.SetValue("TargetInfo.ResolutionY", target.TargetDeviceInfo.Resolution.ResolutionY, PrimitiveType.Int32);

            properties.SetValue("TargetInfo.SioTypes", target.TargetDeviceInfo.SioTypes, "Struct");
            properties.SetValue("TargetInfo.TargetType", target.TargetDeviceInfo.TargetType, PrimitiveType.Enum);
            properties.SetValue("TargetInfo.TargetOSType", target.TargetDeviceInfo.TargetOS, PrimitiveType.Enum);

            properties.SetValue("TargetInfo.SpeedTypes", target.TargetDeviceInfo.SpeedTypes, "Struct");
            properties.SetValue("TargetInfo.FlowTypes", target.TargetDeviceInfo.FlowTypes, "Struct");

            // The OPC flag is copied from the target's own stored properties.
            // ResetValuesOnUnsupportedTarget may later overwrite it with false.
            properties.SetValue("OPCSettings.EnableOPCSetting", target.Properties.GetValue("OPCSettings.EnableOPCSetting"), PrimitiveType.Boolean);

            return properties;
        }

        private Task<Target> GetObjectAsync()
        {
            return _service.GetCurrentTargetAsync();
        }

        /// <summary>
        /// For cases the target in this solution
        /// do not supprt some features
        /// if the properties exposed on the runtime, the IEC compiler generates
        /// initializer code to expose the properties.
        /// It is mandatory to reset values before exposing the features.
        /// </summary>
        /// <param name="properties">The properties of the target to adjust.</param>
        /// <param name="target">The target the properties belong to.</param>
        private async Task ResetValuesOnUnsupportedTarget(PropertyInfoCollection properties, Target target)
        {
            // The converted properties are attached so the condition checker judges availability
            // against the values just produced, not only the target id.
            var info = new ObjectInfo(ObjectType.Target, target.UniqueId)
            {
                Properties = properties
            };

            var availableNames = await _conditionChecker.GetAvailablePropertiesAsync(info, _storeInfo).ConfigureAwait(false);
            
            // For example, if the checker returns only "OPCSettings.EnableOPCSetting", the OPC
            // value is kept and both web flags below are written as false.
            if (!availableNames.Contains("OPCSettings.EnableOPCSetting"))
            {
                properties.SetValue("OPCSettings.EnableOPCSetting", false, PrimitiveType.Boolean);
            }

            // The web flags are never set during conversion, so they are only written here, and
            // only as false when unavailable.
            if (!availableNames.Contains("WebFunction.WebServerEnable"))
            {
                properties.SetValue("WebFunction.WebServerEnable", false, PrimitiveType.Boolean);
            }

            if (!availableNames.Contains("WebFunction.WebViewerEnable"))
            {
                properties.SetValue("WebFunction.WebViewerEnable", false, PrimitiveType.Boolean);
            }
        }
    }
}
