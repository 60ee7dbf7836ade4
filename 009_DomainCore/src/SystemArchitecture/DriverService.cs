/*
 * Manages drivers and their equipment on top of the virtualized service base. Before an add, it
 * checks count limits and target support and gives each driver a port. After the repository stores
 * the batch, it registers the results with the driver manager interface. Updates and patches
 * resync driver or equipment properties and device address lists, and deletes unregister records
 * before the base removes them. The per-add port set in _batchPorts is filled by
 * ValidateLimitAndPrepareForAddAsync and read by IsInvalidPortAsync, so port choice for a batch
 * depends on that preparation running first in the same async flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using static Bellero.Shared.Exceptions;
 
namespace Domain.Core.SystemArchitecture
{
     
    internal sealed class DriverService : VirtualizedServiceBase, IDriverService, IDriverServiceInternal
    {
        /// <summary>
        /// Built from AppEnvService in the constructor; answers whether a driver internal name is
        /// supported for a target key built in IsDriverSupported.
        /// </summary>
        private readonly DriverConfigData _driverConfigData;
        private readonly IDriverManagerInterface _driverManagerInterface;
        /// <summary>
        /// AsyncLocal gives each async flow its own set of ports already handed out in the current
        /// add batch, so concurrent adds do not see each other's choices. It stays null until the
        /// first add preparation, which IsInvalidPortAsync tolerates through its null-conditional
        /// check.
        /// </summary>
        private readonly AsyncLocal<HashSet<string>> _batchPorts = new AsyncLocal<HashSet<string>>();

        public DriverService(IDriverManagerInterface driverManagerInterface, IServiceDependencies serviceDependencies)
            : base(null, new DriverRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
            _driverManagerInterface = driverManagerInterface;
            // AppEnvService comes from the base class, so this can only be built after the base
            // constructor has run.
            _driverConfigData = new DriverConfigData(AppEnvService);
        }

        protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models,
            AddOperationOptions operationOptions)
        {
            // Null options fall back to defaults, so the later IgnoreLimits reads in the helpers
            // never see null.
            var option = operationOptions ?? AddOperationOptions.CreateDefault();
            await ValidateLimitsAsync(models, option).ConfigureAwait(false);
            // Drivers are grouped by the (InternalName, DisplayName) pair so that the group size
            // can be checked against MaxAllowedDriver. For example, 2 stored drivers of a kind
            // plus a batch of 3 with a limit of 4 gives 5 > 4, which throws.
            var drivers = new MultiValueDictionary<(string internalName, string displayName), Driver>();
            var equipments = new MultiValueDictionary<string, Equipment>();
            // Reset for every add so ports picked in an earlier batch in this flow do not block
            // this one.
            _batchPorts.Value = new HashSet<string>();
            foreach (var model in models)
            {
                if (model is Driver driver)
                {
                    drivers.Add((driver.InternalName, driver.DisplayName), driver);
                    continue;
                }
                if (model is not Equipment equipment)
                {
                    continue;
                }
                equipments.Add(equipment.InternalName, equipment);
            }
            // Each driver's chosen port is recorded right after selection, so the next driver in
            // the same batch skips a serial or additional port that was just taken.
            foreach (var driverInfo in drivers.Values)
            {
                foreach (var driver in driverInfo)
                {
                    var (validationSucceeded, newPortValue) = await CanAddDriverAsync(driver, driverInfo.Count, option)
                        .ConfigureAwait(false);
                    // PortName is overwritten with the single chosen port, replacing the
                    // comma-separated candidate list. When no port was free and limits are
                    // ignored, the full list is written back unchanged.
                    driver.PortName = newPortValue;
                    _batchPorts.Value.Add(newPortValue);
                }
            }
        }
        
        private async Task ValidateLimitsAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions) where TModel : class
        {
            // With IgnoreLimits set, no count check runs, and the type-name switch below is never
            // reached.
            if (operationOptions.IgnoreLimits)
            {
                return;
            }

            // Dispatch uses the static TModel name, not the runtime type of the elements. Any
            // TModel other than Equipment or Driver throws NotSupported.
            switch (typeof(TModel).Name)
            {
                case nameof(Equipment):
                    await ValidateCountOnEquipmentsAdd(models).ConfigureAwait(false);
                    break;
                case nameof(Driver):
                    await ValidateCountOnDriversAdd(models.Count).ConfigureAwait(false);
                    break;
                default:
                    throw NotSupported($"{typeof(TModel).Name} model does not support max limit validation");
            }
        }
        
        /// <summary>
        /// Compares the total of all stored drivers plus the new ones against
        /// ServiceDependencies.Limits.Drivers: 10 stored, 3 new and a limit of 12 gives 13 &gt; 12
        /// and throws.
        /// </summary>
        private async Task ValidateCountOnDriversAdd(int newCount)
        {
            var oldCount = await GetAllCountAsync<Driver>().ConfigureAwait(false);

            var maxDrivers = ServiceDependencies.Limits.Drivers;
            if (oldCount + newCount > maxDrivers)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_DRIVER", maxDrivers);
            }
        }

        private async Task ValidateCountOnEquipmentsAdd<TModel>(ICollection<TModel> equipments) where TModel : class
        {
            // The first Equipment in the collection stands for the whole batch. Its InternalName
            // drives the stored count and its ParentId selects the driver whose limit applies,
            // while newCount is the full collection size.
            var newlyAddedEquipment = equipments.OfType<Equipment>().FirstOrDefault();
            if (newlyAddedEquipment != null)
            {
                var newCount = equipments.Count;
                var oldCount = await GetCountAsync<Equipment>(x => x.InternalName == newlyAddedEquipment.InternalName)
                    .ConfigureAwait(false);

                var driver = await GetByIdAsync<Driver>(newlyAddedEquipment.ParentId).ConfigureAwait(false);
                // A driver without a MaxAllowedEquipment value imposes no equipment limit.
                if (driver.TryGetValue("MaxAllowedEquipment", out int maxEquipment) &&
                    oldCount + newCount > maxEquipment)
                {
                    throw new ApplicationLimitExceededException("APPLICATION_LIMIT_EQUIPMENT",
                        maxEquipment);
                }
            }
        }
        
        /// <summary>
        /// Checks run in a fixed order: target support, then the per-kind driver limit, then port
        /// selection. Every failure throws, so a returned tuple always carries true.
        /// </summary>
        private async Task<(bool ValidationSucceeded, string NewPortValue)>
            CanAddDriverAsync(Driver driver, int driversToAdd, AddOperationOptions operationOptions)
        {
            var driverInternalName = driver.InternalName;
            var isDriverSupported = await IsDriverSupported(driverInternalName).ConfigureAwait(false);
            if (!isDriverSupported)
            {
                throw new DriverNotSupportedException(driverInternalName);
            }

            // The stored count is queried only when limits are enforced, because the &&
            // short-circuits.
            if (!operationOptions.IgnoreLimits && await IsDriverMaxAddedAsync(driver, driversToAdd).ConfigureAwait(false))
            {
                throw new MaxDriverAddedException("INFORMATION_MAX_DRIVERS", PrimitiveValueConverter.ConvertToString(driver.GetValueOrDefault("MaxAllowedDriver", 0)), $"{driver.DisplayName}-{driver.InternalName}");
            }

            var (isInvalidPort, newPortValue) = await IsInvalidPortAsync(driver, operationOptions).ConfigureAwait(false);
            if (!isInvalidPort)
            {
                return (true, newPortValue);
            }
            // With limits enforced, serial or additional port lists already throw inside
            // IsInvalidPortAsync, so this branch mainly handles lists with no free port, such as
            // Ethernet ones. The exception reports the number of listed ports, for example
            // "COM1,COM2" gives "2".
            if (operationOptions.IgnoreLimits)
            {
                newPortValue = driver.PortName;
            }
            else
            {
                var validPorts = driver.PortName.Split(',');
                throw new MaxDriverAddedException("INFORMATION_MAX_DRIVERS", PrimitiveValueConverter.ConvertToString(validPorts.Length), $"{driver.DisplayName}-{driver.InternalName}");
            }
            return (true, newPortValue);
        }

        [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Do not change public APIs.")]
        public async Task<bool> IsDriverSupported(string driverInternalName)
        {
            if (string.IsNullOrEmpty(driverInternalName))
            {
                return false;
            }
            
            var currentTarget = await ServiceDependencies.ServiceProvider.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);
            if (currentTarget?.TargetDeviceInfo == null)
            {
                return false;
            }
            var target = FormattableString.Invariant($"{currentTarget.TargetDeviceInfo.TargetType.ToUpper(CultureInfo.InvariantCulture)}{currentTarget.TargetDeviceInfo.TargetOS.ToUpper(CultureInfo.InvariantCulture)}");
            return !string.IsNullOrEmpty(target) && _driverConfigData.IsDriverSupportedByTarget(driverInternalName, target);
        }

        /// <summary>
        /// Only drivers matching both InternalName and DisplayName count. A driver without
        /// MaxAllowedDriver is never over its limit, although the stored count is still queried
        /// first.
        /// </summary>
        private async Task<bool> IsDriverMaxAddedAsync(Driver driver, int driversToAdd)
        {
            var existingCount = await GetCountAsync<Driver>(d =>
                d.InternalName == driver.InternalName && d.DisplayName == driver.DisplayName).ConfigureAwait(false);
            if (!driver.TryGetValue("MaxAllowedDriver", out int maxAllowed))
            {
                return false;
            }
            
            return existingCount + driversToAdd > maxAllowed;
        }

        /// <summary>
        /// Walks the candidate ports in listed order and returns the first usable one. Matching
        /// uses case-sensitive substring checks, and a port that names neither a serial, additional
        /// or Ethernet type is accepted at once.
        /// </summary>
        private async Task<(bool IsInvalidPort, string newPort)> IsInvalidPortAsync(Driver driver,
            AddOperationOptions operationOption)
        {
            var ports = driver.PortName.Split(',');
            var serialDriverCount = 0;
            for(var i = 0; i < ports.Length; i++)
            {
                var port = ports[i];
                // A serial or additional port is usable only when no stored driver uses it at all
                // and no earlier driver in this batch took it. It is skipped as soon as any driver occupies it.
                if (port.Contains(PortType.Serial.ToString()) || port.Contains("ADDITIONALPORT"))
                {
                    // Matches the stored PortName exactly, so a stored driver whose PortName is
                    // still a comma-separated list does not count as occupying this port.
                    serialDriverCount = await GetCountAsync<Driver>(x => x.PortName == port).ConfigureAwait(false);

                    if (serialDriverCount != 0 || _batchPorts.Value?.Contains(port) == true)
                    {
                        continue;
                    }
                    // If there are no drivers available on this port, Ethernet and serial drivers can use it.
                }
                else if (port.Contains("Ethernet"))
                {
                    // An Ethernet port is rejected only when a driver of the same internal name
                    // already uses it and equipment with this driver's EquipmentInternalName
                    // exists. Otherwise the port is shared.
                    serialDriverCount = await GetCountAsync<Driver>(x =>
                        x.PortName == port && x.InternalName == driver.InternalName).ConfigureAwait(false);
                    if (serialDriverCount != 0)
                    {
                        var eqpCount = await GetCountAsync<Equipment>(x => x.InternalName == driver.EquipmentInternalName).ConfigureAwait(false);
                        if (eqpCount != 0)
                        {
                            continue;
                        }
                    }
                }

                // The first usable port ends the search, and the remaining candidates are not
                // queried.
                return (false, port);
            }

            // Reached only when every candidate was rejected; serialDriverCount then holds the
            // count from the last examined port.
            ThrowIfSerialDriver(driver, serialDriverCount, operationOption);
            return (true, null);
        }
        
        /// <summary>
        /// Throws only when options are non-null and IgnoreLimits is explicitly false. The message
        /// key depends on AppEnvService.IsPelteTro, and the reported number is read from the driver
        /// property named by that key, falling back to driverCount.
        /// </summary>
        private void ThrowIfSerialDriver(Driver driver, int driverCount, AddOperationOptions operationOption)
        {
            if (driver.PortName.Contains(PortType.Serial.ToString()) || driver.PortName.Contains("ADDITIONALPORT"))
            {
                if (operationOption?.IgnoreLimits == false)
                {
                    var message = AppEnvService.IsPelteTro
                        ? "INFORMATION_MAX_SERIALDRIVERS_BLUE"
                        : "INFORMATION_MAX_SERIALDRIVERS_EOTE";
                    throw new MaxDriverAddedException(message, PrimitiveValueConverter.ConvertToString(driver.GetValueOrDefault(message, driverCount)));
                }
            }
        }
        
        protected override async Task<ChangeResult<TModel>> AddRangeOverrideAsync<TModel>(IList<TModel> models,
            AddOperationOptions operationOptions, IValidationContext validationContext,
            CancellationToken cancellationToken)
        {
            // Order matters: the repository stores the models first, registration uses the stored
            // results, and notification and the completion hook follow.
            var results = await CreateRepository<TModel>().AddRangeAsync(models, operationOptions, cancellationToken)
                                  .ConfigureAwait(false);
            operationOptions.ReportProgress("FINALIZING_CHANGES");
            await RegisterDriversAndEquipmentsAsync(results).ConfigureAwait(false);
            await FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Add, validationContext)
                  .ConfigureAwait(false);
            await OnAddCompletedAsync(results, cancellationToken).ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// Drivers are registered together with their own Equipments collection. Standalone
        /// equipment is collected and registered in one pass, and an empty list skips the driver
        /// lookup entirely.
        /// </summary>
        private Task RegisterDriversAndEquipmentsAsync<TModel>(ChangeResult<TModel> results)
            where TModel : class
        {
            var equipments = new List<Equipment>();
            foreach (var model in results.Models.Values)
            {
                if (model is Driver driver)
                {
                    RegisterDriver(driver);
                    continue;
                }
                if (model is not Equipment equipment)
                {
                    continue;
                }
                equipments.Add(equipment);
            }
            return equipments.Count != 0 ? RegisterEquipmentsAsync(equipments) : Task.CompletedTask;
        }

        protected override async Task OnApplyPatchesCompletedAsync<TModel>(ChangeResult<TModel> patchResult,
            CancellationToken cancellationToken)
        {
            await SynchronizePropertiesAsyncOnUpdate(patchResult.Models.Values).ConfigureAwait(false);
            // The variable service is told about equipment name replacement only for an equipment
            // patch result whose EquipmentNameReplaceInfo is non-null, and only after property
            // synchronization.
            if (patchResult is EquipmentPatchChangeResult {EquipmentNameReplaceInfo: { }} equipmentPatch)
            {
                await ServiceDependencies.ServiceFactory.GetService<IServiceFactory<IVariableService>>(StoreInfo)
                      .GetService(StoreInfo).UpdateEquipmentNameReplace(equipmentPatch.EquipmentNameReplaceInfo, cancellationToken)
                      .ConfigureAwait(false);

            }
        }
        
        /// <summary>
        /// Chooses by the static TModel; types other than Driver and Equipment need no
        /// synchronization and complete immediately.
        /// </summary>
        private Task SynchronizePropertiesAsyncOnUpdate<TModel>(ICollection<TModel> models)
        {
            if (typeof(TModel) == typeof(Driver))
            {
                return SynchronizeDriverPropertiesAsync(models);
            }
            if (typeof(TModel) == typeof(Equipment))
            {
                return SynchronizeEquipmentPropertiesAsync(models);
            }
            return Task.CompletedTask;
        }
        
        [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Do not change public APIs.")]
        private async Task SynchronizeDriverPropertiesAsync<TModel>(IEnumerable<TModel> drivers)
        {
            // The reader may be absent; the driver manager is then still updated, but device
            // address lists are not refreshed.
            var deviceAddressPropertyDefinitionStore = ServiceDependencies.ServiceFactory
                .GetService<IDeviceAddressPropertyDefinitionReader>();
            // Drivers are processed one after another. Each one waits for its equipment, matched
            // by DriverName against the driver's FullName, before the next begins.
            foreach (var driver in drivers.Cast<Driver>())
            {
                _driverManagerInterface.UpdateDriverProperties(driver);
                var equipments = GetByFilterAsync<Equipment>(x => x.DriverName == driver.FullName);
                await equipments.ForEachAsync(
                    equipment =>
                    {
                        deviceAddressPropertyDefinitionStore?.UpdateDeviceAddressList(equipment.UniqueId);
                    }).ConfigureAwait(false);
            }
        }

        private async Task SynchronizeEquipmentPropertiesAsync<TModel>(ICollection<TModel> equipments)
        {
            // Each distinct parent driver is loaded once. Every equipment's ParentId must resolve
            // to a loaded driver, or the dictionary lookup below throws KeyNotFoundException.
            var driverKeys = equipments.Cast<Equipment>().Select(e => e.ParentId).ToHashedSet();
            var drivers = await GetByIdsAsync<Driver>(driverKeys).ToDictionaryAsync(d => d.UniqueId).ConfigureAwait(false);
            await equipments.Cast<Equipment>().ForEachAsync(e =>
                UpdateEquipmentPropertiesInternal(drivers[e.ParentId], e)).ConfigureAwait(false);
        }

        private async Task UpdateEquipmentPropertiesInternal(Driver driver, Equipment equipment)
        {
            // The variable service and address list are updated only when
            // UpdateEquipmentProperties returns exactly 1; any other value stops here.
            if (_driverManagerInterface.UpdateEquipmentProperties(driver, equipment) != 1)
            {
                return;
            }

            await ServiceDependencies.ServiceFactory.GetService<IServiceFactory<IVariableService>>(StoreInfo)
                  .GetService(StoreInfo).UpdateDeviceAddressOnEquipmentPropertyChangeAsync(equipment).ConfigureAwait(false);
            ServiceDependencies.ServiceFactory.GetService<IDeviceAddressPropertyDefinitionReader>()
                              ?.UpdateDeviceAddressList(equipment.UniqueId);
        }

        protected override async Task<ChangeResult<TModel>> DeleteByIdsOverrideAsync<TModel>(
            ICollection<Guid> ids,
            IValidationContext validationContext,
            DeleteOperationOption deleteOptions,
            CancellationToken cancellationToken)
        {
            // Unregistration runs before the base delete because it reloads the records by id,
            // which must still exist at that point.
            if (typeof(TModel) == typeof(Driver))
            {
                await UnRegisterDriversAsync(ids).ConfigureAwait(false);
            }
            else if (typeof(TModel) == typeof(Equipment))
            {
                await UnRegisterEquipmentsAsync(ids).ConfigureAwait(false);
            }

            // The caller's token is not passed on; the base delete always runs with
            // CancellationToken.None.
            return await base.DeleteByIdsOverrideAsync<TModel>(ids, validationContext, deleteOptions, CancellationToken.None)
                  .ConfigureAwait(false);
        }

        private Task UnRegisterDriversAsync(ICollection<Guid> ids)
        {
            return GetByIdsAsync<Driver>(ids).ForEachAsync(_driverManagerInterface.UnregisterDriver);
        }

        private async Task UnRegisterEquipmentsAsync(ICollection<Guid> ids)
        {
            // Grouping by ParentId lets each affected driver be loaded once and unregister all of
            // its listed equipment together.
            var equipmentsByDriver = new MultiValueDictionary<Guid, Equipment>();
            await GetByIdsAsync<Equipment>(ids).ForEachAsync(e => equipmentsByDriver.Add(e.ParentId, e)).ConfigureAwait(false);
            await GetByIdsAsync<Driver>(equipmentsByDriver.Keys).ForEachAsync(driver =>
                UnRegisterEquipments(driver, equipmentsByDriver[driver.UniqueId])).ConfigureAwait(false);
        }

        public IAsyncEnumerable<Equipment> GetEquipmentByName(string name)
        {
            // Null and empty names both raise ArgumentNullException. The name is trimmed by the
            // binding helper before the exact Name match.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            name = BindingHelper.TrimEquipmentNameFromBinding(name);
            return GetByFilterAsync<Equipment>(x => x.Name == name).Select(x=>x);
        }

        protected override Task OnUpdateRangeCompletedAsync<TModel>(ChangeResult<TModel> results)
        {
            // Same property synchronization as after a patch, but without the equipment name
            // replacement step.
            return SynchronizePropertiesAsyncOnUpdate(results.Models.Values);
        }
        
        [SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Do not change public APIs.")]
        public async Task<ISet<string>> GetAllIpAddressAsync()
        {
            var equipments = await GetByFilterAsync<Equipment>(x => true).ToListAsync().ConfigureAwait(false);
            return await equipments.ToAsyncEnumerable().SelectMany(GetAvailableIpAddressPropertiesAsync).ToHashSetAsync().ConfigureAwait(false);
        }
        
        private async IAsyncEnumerable<string> GetAvailableIpAddressPropertiesAsync(Equipment equipment)
        {
            var availableProperties = equipment.GetAvailablePropertyValue(equipment.InternalName,
                ServiceDependencies.ServiceFactory.GetService<IConditionChecker>(StoreInfo), StoreInfo,
                p => p.PropertyDefinition.PresentationType == "IpAddress");

            await foreach (var value in availableProperties.ConfigureAwait(false))
            {
                // Values are converted with the invariant culture; a null conversion becomes an
                // empty string, so the set can contain "".
                yield return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            }
        }

        private void RegisterDriver(Driver driver)
        {
            // The driver is registered before its equipment, so each RegisterEquipment call refers
            // to a driver already known to the driver manager.
            _driverManagerInterface.RegisterDriver(driver);
            RegisterEquipments(driver, driver.Equipments);
        }

        private void RegisterEquipments(Driver driver, IEnumerable<Equipment> equipments)
        {
            equipments.ForEach(equipment => _driverManagerInterface.RegisterEquipment(driver, equipment));
        }
        
        private async Task RegisterEquipmentsAsync(IList<Equipment> equipments)
        {
            // Below routine to improve in performance during DCP loading
            var driverkeys = equipments.Select(e => e.ParentId).ToHashedSet();
            var drivers = await GetByIdsAsync<Driver>(driverkeys).ToDictionaryAsync(d => d.UniqueId).ConfigureAwait(false);
            // Each equipment's ParentId must be among the loaded drivers, or the indexer throws.
            equipments.ForEach(equipment =>
                _driverManagerInterface.RegisterEquipment(drivers[equipment.ParentId], equipment));  
        }

        private void UnRegisterEquipments(Driver driver, IEnumerable<Equipment> equipments)
        {
            equipments.ForEach(equipment => _driverManagerInterface.UnregisterEquipment(equipment, driver));
        }

        /// <summary>
        /// Rebuilds registration from the store. Each driver is registered and then its equipment,
        /// fetched with one query per driver filtered by ParentId.
        /// </summary>
        public async Task RegisterDriverAndEquipmentsAsync(CancellationToken cancellationToken = default)
        {
            await foreach (var driver in GetByFilterAsync<Driver>(null, null, cancellationToken).ConfigureAwait(false))
            {
                _driverManagerInterface.RegisterDriver(driver);
                await foreach (var equipment in GetByFilterAsync<Equipment>(e => e.ParentId.Equals(driver.UniqueId), null,
                    cancellationToken).ConfigureAwait(false))
                {
                    _driverManagerInterface.RegisterEquipment(driver, equipment);
                }
            }
        }
        
        public async Task UnRegisterDriverAndEquipmentsAsync(CancellationToken cancellationToken = default)
        {
            // IncludeChildren loads each driver's Equipments, and every piece of equipment is
            // unregistered before its driver, the reverse of the registration order.
            await foreach (var driver in GetByFilterAsync<Driver>(null, new GetOptions {IncludeChildren = true},
                cancellationToken).ConfigureAwait(false))
            {
                foreach (var equipment in driver.Equipments)
                {
                    _driverManagerInterface.UnregisterEquipment(equipment, driver);
                }

                _driverManagerInterface.UnregisterDriver(driver);
            }
        }
    }
}
