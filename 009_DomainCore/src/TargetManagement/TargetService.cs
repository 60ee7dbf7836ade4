/*
 * Manages the single target object kept in the in-memory object store. On first access it creates
 * the target with a default or requested series and model. From the provider's device info it
 * derives resolution, orientation, port and transfer settings, and it copies the device's limits
 * into the target limits service. Reads go through GetCurrentTargetCoreAsync, which creates and
 * finalizes the target the first time; ChangeTargetAsync and ApplyPatchAsync also use it, marking
 * the store dirty before they re-initialize or patch the target and then validate and publish the
 * changes. InitializeTarget must keep its step order, because later steps read values that earlier
 * steps write onto the target. Storage usage is reported by placing the alarm, data logging and
 * operation log database sizes in SRAM, SD card or USB according to each feature's data location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;
using Domain.Core.SystemArchitecture;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.AlarmManagement;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.TargetManagement
{
    using Domain.Core.PropertySystem;
    using Domain.Core.ValidationSystem;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Service over one target per store: every operation resolves the store through StoreInfo, and
    /// the target is always found under the same object type and file name.
    /// </summary>
    internal class TargetService : NonVirtualizedServiceBase, ITargetService
    {
        /// <summary>
        ///  HMIST Device model for Peltetro.
        /// </summary>
        private const string PeltetroRuntimeModel = "ST-6500WAD";
        /// <summary>
        ///  HMIST Device Series for Peltetro.
        /// </summary>
        private const string PeltetroRuntimeSeries = "ST6000";
        /// <summary>
        ///  HMIST Device model.
        /// </summary>
        private const string RuntimeModel = "HMIST6500";
        /// <summary>
        ///  HMIST Device Series.
        /// </summary>
        private const string RuntimeSeries = "HMIST6";

        /// <summary>
        ///  The Target default name.
        /// </summary>
        public const string TargetDefaultName = "Target01";

        /// <summary>
        /// Target filename
        /// </summary>
        private const string TargetFileName = "Target.dat";

        /// <summary>
        /// Fixed values written to RangeConverter and Converters on every limit update; the
        /// device's Limits table is never consulted for these two.
        /// </summary>
        private const int MaxRange = 255;
        private const int MaxConverter = 1024;
        /// <summary>
        /// Divisor that turns the calculators' byte sizes into kilobytes for StorageSize; for
        /// example 3072 becomes 3.
        /// </summary>
        private const double BytesPerKilobyte = 1024d;
        /// <summary>
        /// Used in place of whatever variable limit the device reports when its TargetType equals
        /// IPC, ignoring case.
        /// </summary>
        private const int VariablesInProjectLimitForIpc = 65535;

        private readonly IInMemoryObjectStoreFactory _objectStoreFactory;
        private readonly ITargetProvider _targetProvider;

        #region Object keys

        /// <summary>
        /// Property paths on the target. These five are also the names listed in the change that
        /// FinalizeTargetCreationAsync raises.
        /// </summary>
        private const string TargetInfoString = "TargetInfo";
        private const string RuntimeSeriesString = "TargetInfo.RuntimeSeries";
        private const string RuntimeModelString = "TargetInfo.RuntimeModel";
        private const string ResolutionString = "TargetInfo.Resolution";
        private const string OrientationString = "TargetInfo.Orientation";
        /// <summary>
        /// Key read from the alarm, logging and operation log objects to find where each database
        /// is stored; here 0 selects SRAM, 1 the SD card and 2 USB.
        /// </summary>
        private const string DataLocationString = "DataLocation";
        /// <summary>
        /// Keys looked up in TargetDeviceInfo.Limits by UpdateLimit. With nameof the key text
        /// equals the constant name; NoOfLanguageIds is the exception, because its text differs in
        /// case.
        /// </summary>
        private const string NoOfConnections = nameof(NoOfConnections);
        private const string NoOfContents = nameof(NoOfContents);
        private const string NoOfLanguageIds = "NoOfLanguageIDS";
        private const string NoOfLanguages = nameof(NoOfLanguages);
        private const string NoOfLoggingGroups = nameof(NoOfLoggingGroups);
        private const string NoOfLoggingRecords = nameof(NoOfLoggingRecords);
        private const string NoOfPages = nameof(NoOfPages);
        private const string NoOfRecipeGroups = nameof(NoOfRecipeGroups);
        private const string NoOfRecipeIngredients = nameof(NoOfRecipeIngredients);
        private const string NoOfRecipes = nameof(NoOfRecipes);
        private const string NoOfTargetLoggingRecords = nameof(NoOfTargetLoggingRecords);
        private const string NoOfUserGroups = nameof(NoOfUserGroups);
        private const string NoOfUsers = nameof(NoOfUsers);
        private const string NoOfVariables = nameof(NoOfVariables);
        private const string NumberOfAlarmsPerGroup = nameof(NumberOfAlarmsPerGroup);
        private const string NumberOfGroups = nameof(NumberOfGroups);
        private const string NumberOfObjectsPerPage = nameof(NumberOfObjectsPerPage);
        private const string NumberOfPopups = nameof(NumberOfPopups);

        /// <summary>
        /// Also limit keys, copied straight onto ProjectFileSize and PageSize.
        /// </summary>
        private const string ProjectFileSize = nameof(ProjectFileSize);
        private const string PageSize = nameof(PageSize);

        #endregion Object keys

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetService"/> class.
        /// </summary>
        /// <param name="serviceDependencies">The dependencies required by <see cref="IService"/>.</param>
        /// <param name="objectStoreFactory">The <see cref="IInMemoryObjectStoreFactory"/>.</param>
        public TargetService(IServiceDependencies serviceDependencies,
                             ITargetProvider targetProvider,
                             IInMemoryObjectStoreFactory objectStoreFactory)
                            : base(null, serviceDependencies)
        {
            this._targetProvider = targetProvider ?? throw Exceptions.ArgumentNull(nameof(targetProvider));
            this._objectStoreFactory = objectStoreFactory ?? throw Exceptions.ArgumentNull(nameof(objectStoreFactory));

            // The application limits service must already be registered in the provider; if it is
            // not, construction throws InvalidOperationException.
            if (serviceDependencies.ServiceProvider.GetService<IApplicationLimits>() == null)
            {
                throw Exceptions.InvalidOperation("ApplicationLimits is not initialized.");
            }
        }

        /// <summary>
        /// Gets the current target.
        /// </summary>
        /// <returns>The <see cref="Target" />.</returns>
        public Task<Target> GetCurrentTargetAsync()
        {
            // Plain reads never mark the store dirty.
            return this.GetCurrentTargetCoreAsync(false);
        }

        private async Task<Target> GetCurrentTargetCoreAsync(bool markAsDirty)
        {
            var store = this.GetStore();
            var isCreated = false;
            // GetOrAddAsync runs the callback only when no target exists under TargetFileName, and
            // the captured isCreated flag is how this method learns that the object is new.
            var target =
                await
                    store.GetOrAddAsync<Target>(ObjectType.Target,
                                  TargetFileName,
                                  obj =>
                                  {
                                      // A fresh object is given its own Series and Model. When
                                      // both are null, InitializeTarget falls back to the default
                                      // device.
                                      this.InitializeTarget(obj, obj.Series, obj.Model, null);
                                      isCreated = true;

                                      return Task.CompletedTask;
                                  })
                        .ConfigureAwait(false);

            // Binding values are filled before finalization so that validation sees them. Passing
            // true selects validation only, with no driver changes and no publishing.
            if (isCreated)
            {
                await ServiceHelper.FillBindingValuesAsync(this.GetBindingService(), target).ConfigureAwait(false);
                await this.FinalizeTargetCreationAsync(target, true).ConfigureAwait(false);
            }

            // Callers that are about to modify the target pass true so that the store treats it as
            // changed.
            if (markAsDirty)
            {
                await store.MarkAsDirtyAsync(ObjectType.Target).ConfigureAwait(false);
            }

            return target;
        }

        /// <summary>
        /// Changes the series and model of the target.
        /// </summary>
        /// <param name="series">The target series.</param>
        /// <param name="model">The target model.</param>
        /// <param name="resolution">The target resolution.</param>
        /// <returns>The target.</returns>
        public Task<Target> ChangeTargetAsync(string series,
                                              string model,
                                              TargetResolution resolution)
        {
            if (series == null)
                throw new ArgumentNullException(nameof(series));
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // Because this method is not async, the argument checks above throw directly to the
            // caller instead of being stored in the returned task.
            return this.ChangeTargetCoreAsync(series, model, resolution);
        }

        private async Task<Target> ChangeTargetCoreAsync(string series,
                                                         string model,
                                                         TargetResolution resolution)
        {
            // If no target exists yet, this first creates one with defaults and finalizes it; that
            // target is then re-initialized below with the requested device.
            var target = await this.GetCurrentTargetCoreAsync(markAsDirty: true)
                                   .ConfigureAwait(false);

            this.InitializeTarget(target, series, model, resolution);
            // Passing false adds every driver to the change set for validation, then updates
            // bindings, validates and publishes.
            await this.FinalizeTargetCreationAsync(target, false).ConfigureAwait(false);

            return target;
        }

        private void InitializeTarget(Target target, string series, string model, TargetResolution resolution)
        {
            if (string.IsNullOrEmpty(target.Name))
            {
                target.Name = TargetDefaultName;
            }

            // The environment flag picks the default series and model only when both are null.
            // With exactly one null, the lookup below falls back to the target's existing Series
            // and Model.
            if (series == null && model == null)
            {
                series = AppEnvService.IsPelteTro ? PeltetroRuntimeSeries : RuntimeSeries;
                model = AppEnvService.IsPelteTro ? PeltetroRuntimeModel : RuntimeModel;
            }

            var targetDeviceInfo = (series != null && model != null) ? this._targetProvider.GetTargetDeviceInfo(series, model)
                                                                     : this._targetProvider.GetTargetDeviceInfo(target.Series, target.Model);
            // Picks the resolution that is kept: the requested one if the device supports it,
            // otherwise one derived from the target's stored values.
            resolution = GetResolution(target, targetDeviceInfo, resolution);

            // The chosen resolution is stored on the device info object itself, and later steps
            // read it through target.TargetDeviceInfo.
            target.TargetDeviceInfo = targetDeviceInfo;
            targetDeviceInfo.Resolution = resolution;

            target.SetValue(RuntimeSeriesString, targetDeviceInfo.SeriesName);
            target.SetValue(RuntimeModelString, targetDeviceInfo.Model);
            target.SetValue(ResolutionString, resolution.DisplayValue);
            // Orientation is written from the chosen resolution's IsPortrait flag.
            target.SetValue(OrientationString, resolution.IsPortrait ? ScreenOrientation.Portrait
                                                                     : ScreenOrientation.Landscape);
            target.SetValue("Preferences.TargetName", targetDeviceInfo.SeriesCode);
            // Window size is copied from the chosen resolution's X and Y values.
            target.SetValue("WindowSettings.WindowWidth", targetDeviceInfo.Resolution.ResolutionX);
            target.SetValue("WindowSettings.WindowHeight", targetDeviceInfo.Resolution.ResolutionY);
            // The model name is cleared first. SetModelNameAndPortValue writes the baseboard id
            // only when the device asks for it, so the previous device's id never survives a
            // change.
            target.SetValue("Preferences.ModelName", string.Empty);
            // Must run after TargetDeviceInfo is assigned and before RecheckAndUpdateTransferType,
            // which reads the IsEthernetSupport value written here.
            SetModelNameAndPortValue(target, targetDeviceInfo);
            RecheckAndUpdateTransferType(target);
            this.UpdateLimit(target);
            // Stored in a static on PropertyHelper, so the most recently initialized target sets
            // the resolution that all its readers see.
            PropertyHelper.CurrentTargetResolution = resolution;
        }

        /// <summary>
        /// Gets the resolution based on the provided resolution and device information and current target.
        /// </summary>
        /// <param name="target">The <see cref="Target"/>.</param>
        /// <param name="targetDeviceInfo">The <see cref="TargetDeviceInfo"/>.</param>
        /// <param name="resolution">The <see cref="TargetResolution"/>.</param>
        /// <returns></returns>
        private static TargetResolution GetResolution(Target target,
                                                      TargetDeviceInfo targetDeviceInfo,
                                                      TargetResolution resolution)
        {
            // A requested resolution is kept only when its DisplayValue matches one the device
            // lists; for example, asking for a value the new device lacks falls through to the
            // fallback below.
            if (resolution != null &&
                targetDeviceInfo.Resolutions.Any(x => x.DisplayValue == resolution.DisplayValue))
            {
                return resolution;
            }

            // Automatic orientation applies only when no resolution was requested. A requested but
            // unsupported one falls back without changing IsPortrait.
            var autoOrientationDetection = resolution == null;
            if (target.Resolution != null)
            {
                // If the target stored "800x480" and the device lists it, that entry is reused;
                // otherwise the first listed resolution is used. First() throws
                // InvalidOperationException when the device lists no resolutions.
                resolution = targetDeviceInfo.Resolutions.FirstOrDefault(x => x.DisplayValue == target.Resolution)
                             ?? targetDeviceInfo.Resolutions.First();
            }
            else
            {
                resolution = targetDeviceInfo.Resolutions.First();
            }

            if (autoOrientationDetection)
            {
                // IsPortrait is taken from the target's stored Orientation and is written onto the
                // resolution instance from the device's list.
                resolution.IsPortrait = target.Orientation == ScreenOrientation.Portrait;
            }

            return resolution;
        }

        private async Task FinalizeTargetCreationAsync(Target target, bool initialCreation)
        {
            var changes = this.CreateChanges();

            // A single change names the TargetInfo group and its four sub-properties; this is the
            // change that validation and publishing receive.
            var change = ChangeInfo.FromPropertyObject(target);
            change.PropertyFullNames.Add(TargetInfoString);
            change.PropertyFullNames.Add(RuntimeSeriesString);
            change.PropertyFullNames.Add(RuntimeModelString);
            change.PropertyFullNames.Add(ResolutionString);
            change.PropertyFullNames.Add(OrientationString);
            changes.Add(ChangeType.Modified, change);

            var bindingService = this.GetBindingService();
            // The shared validation context is disposed when the method ends, after validation or
            // publishing has finished.
            using var sharedContext = this.ServiceDependencies.ValidationContextFactory.CreateShared(this.StoreInfo);
            // The changed objects are registered with the context cache before any validation
            // runs.
            sharedContext.Current.Cache.RequestToCacheChangedObjects(changes);

            if (initialCreation)
            {
                await this.ValidateAsync(changes, sharedContext.Current)
                          .ConfigureAwait(false);
            }
            else
            {
                await this.AddChangesToValidateDriverAsync(changes)
                          .ConfigureAwait(false);
                await this.UpdateBindingsAndValidateThenPublishAsync(
                              bindingService,
                              new ChangeResult<PropertyObject>(changes),
                              null, null, sharedContext.Current, ServiceOperationType.Update)
                          .ConfigureAwait(false);
            }
        }

        private async Task AddChangesToValidateDriverAsync(ChangeInfoCollection changes)
        {
            var driverService = this.ServiceDependencies.ServiceFactory.GetService<IDriverService>(this.StoreInfo);

            // A null filter returns every driver, and each one is projected straight to a
            // ChangeInfo carrying its internal name, unique id and name.
            await foreach (var driver in driverService.GetByFilterAsync<Driver, ChangeInfo>(
                                null, d => new ChangeInfo(ObjectType.Driver,
                                                                d.InternalName,
                                                                d.UniqueId,
                                                                d.Name))
                                                      .ConfigureAwait(false))
            {
                changes.Add(ChangeType.Modified, driver);
            }
        }

        private static void SetModelNameAndPortValue(Target target, TargetDeviceInfo targetDeviceInfo)
        {
            // The baseboard id is written only when the model name property is non-null and the
            // device's OutputModelName text parses as true; any other text leaves the model name
            // empty.
            if (target.GetValue("Preferences.ModelName") != null &&
                target.TargetDeviceInfo.OutputModelName.TryParseToBoolean(out var outputModelName) && outputModelName)
            {
                target.SetValue("Preferences.ModelName", targetDeviceInfo.BaseboardId);
            }

            // Ethernet is supported when any supported port name starts with "Ethernet", ignoring
            // case; "ethernet1" counts, "USB" does not.
            bool isEthernetSupport = target.TargetDeviceInfo.SupportedPorts.Any(x => x.StartsWith("Ethernet", StringComparison.OrdinalIgnoreCase));
            target.SetValue("IsEthernetSupport", isEthernetSupport);
        }

        /// <summary>
        /// Rechecks and updates the transfer type.
        /// </summary>
        /// <param name="target">The target.</param>
        private static void RecheckAndUpdateTransferType(PropertyObject target)
        {
            // Nothing changes when Ethernet is supported. A missing IsEthernetSupport value is
            // treated as unsupported.
            if (!target.TryGetValue("IsEthernetSupport", out bool isEthernetSupport) || !isEthernetSupport)
            {
                // All options of the TransferType enum except the one named Ethernet.
                var nonEthernetOptions = PropertyHelper.EnumDefinitionStore.GetEnumDefinition("TransferType").ValueDefinitions
                                                       .Where(option => option.Name != "Ethernet")
                                                       .ToList();
                // The transfer type is reset only when it reads as an int, at least one
                // non-Ethernet option exists, and the current value matches none of them; an
                // Ethernet value, for example, is replaced by the first remaining option.
                if (target.TryGetValue("Transfer.Type", out int transferType) &&
                    nonEthernetOptions.Any() &&
                    !nonEthernetOptions.Any(x => x.Value.Equals(transferType)))
                {
                    target.SetValue("Transfer.Type", nonEthernetOptions.FirstOrDefault()?.Value);
                }
            }
        }

        /// <inheritdoc />
        public async Task<ChangeInfoCollection> ApplyPatchAsync(IPatch<Target> patch, CancellationToken cancellationToken = default)
        {
            // An empty patch returns at once, without loading the target or marking the store
            // dirty.
            if (!patch.Operations.Any())
                return ChangeInfoCollection.Empty;
            // The clone is what gets applied and later inspected for IP address paths.
            patch = patch.Clone();
            var target = await this.GetCurrentTargetCoreAsync(true).ConfigureAwait(false);
            var patchResults = new ChangeResult<Target>(this.StoreInfo, null);

            // Each operation is applied to the live target, and the factory builds the ChangeInfo
            // that records its changes in patchResults.
            PatchHelper.ApplyPatches(target, patch, () => ChangeInfo.FromPropertyObject(target), patchResults);
            patchResults.Models.Add(target.UniqueId, target);

            // When the patch replaces any IP address property, this adds a change that lists all
            // of them.
            await patchResults.Changes.AddRangeAsync(ChangeType.Modified, this.GetChangesForIpAddressValidationAsync(patch)).ConfigureAwait(false);

            using var sharedContext = this.ServiceDependencies.ValidationContextFactory.CreateShared(this.StoreInfo);
            // Validation and notification share one context; afterwards the accumulated change
            // collection is returned.
            await this.FinalizeChangesAndNotifyAsync(
                          patchResults,
                          ServiceOperationType.Patch,
                          sharedContext.Current)
                      .ConfigureAwait(false);
            return patchResults.Changes;
        }

        /// <inheritdoc />
        public async Task<IList<StorageSize>> GetTargetStorageInfoAsync(
            CancellationToken cancellation = default)
        {
            var serviceProvider = this.ServiceDependencies.ServiceProvider;
            var serviceFactory = serviceProvider.GetService<IServiceFactory>();
            var alarmService = serviceFactory.GetService<IAlarmService>(this.StoreInfo);
            var loggingService = serviceFactory.GetService<ILoggingService>(this.StoreInfo);
            var alarmSizeCalculator = serviceFactory.GetService<AlarmSizeCalculator>();
            var loggingSizeCalculator = serviceFactory.GetService<DataLoggingSizeCalculator>();
            var operationLogSizeCalculator = serviceFactory.GetService<OperationLogSizeCalculator>();
            var variableSizeCalculator = serviceFactory.GetService<VariableSizeCalculator>();

            // Each feature's object supplies its DataLocation, which defaults to 0, meaning SRAM,
            // when the key is absent.
            var allAlarm = (await alarmService.GetAllAlarmAsync(cancellation).ConfigureAwait(false));
            var operationLog = await alarmService.GetOperationLogAsync(cancellation).ConfigureAwait(false);
            var allDataLogging = await loggingService.GetAllLoggingAsync(cancellation).ConfigureAwait(false);
            // Each tuple pairs a calculated size with its data location. The variable database has
            // no location and is always counted in SRAM.
            var allAlarmSize = (await alarmSizeCalculator.CalculateSizeAsync(this.StoreInfo, cancellation).ConfigureAwait(false), dataLocation: allAlarm.GetValueOrDefault(DataLocationString, 0));
            var allLoggingSize = (await loggingSizeCalculator.CalculateSizeAsync(this.StoreInfo, cancellation).ConfigureAwait(false), dataLocation: allDataLogging.GetValueOrDefault(DataLocationString, 0));
            var operationLogSize = (await operationLogSizeCalculator.CalculateSizeAsync(this.StoreInfo, cancellation).ConfigureAwait(false), dataLocation: operationLog.GetValueOrDefault(DataLocationString, 0));
            var variableSize = await variableSizeCalculator.CalculateSizeAsync(this.StoreInfo, cancellation).ConfigureAwait(false);

            // Location 1 feeds the SD card entry and location 2 the USB entry, so a database at
            // one location adds 0 to the other entries.
            var memoryInfoSdCard = GetStorageSize(allAlarmSize, allLoggingSize, operationLogSize, 1);
            memoryInfoSdCard.StorageKey = "DATABASE_STORAGE_SDCARD";

            var memoryInfoUsb = GetStorageSize(allAlarmSize, allLoggingSize, operationLogSize, 2);
            memoryInfoUsb.StorageKey = "DATABASE_STORAGE_USB";

            var sramMemoryInfo =
                await this.GetSRamStorageSizeAsync(allAlarmSize, allLoggingSize, operationLogSize, variableSize)
                          .ConfigureAwait(false);
            sramMemoryInfo.StorageKey = "DATABASE_STORAGE_SRAM";

            // Returned in the order SRAM, USB, SD card.
            return new List<StorageSize>
            {
                sramMemoryInfo,
                memoryInfoUsb,
                memoryInfoSdCard
            };
        }

        private async IAsyncEnumerable<ChangeInfo> GetChangesForIpAddressValidationAsync(IPatch<Target> patch)
        {
            var checker = this.ServiceDependencies.ServiceFactory.GetService<IConditionChecker>(this.StoreInfo);
            var target = await this.GetCurrentTargetAsync().ConfigureAwait(false);
            // Collects the target property names that are available for the target's subtype and
            // whose presentation type is IpAddress; the condition checker decides availability.
            var targetProperties = await target.GetAvailablePropertyNames(target.SubType,
                                                                          checker,
                                                                          this.StoreInfo,
                                                                          propertyStatusInfo =>
                                                                              propertyStatusInfo.PropertyDefinition
                                                                                                .PresentationType ==
                                                                              "IpAddress")
                                               .ToListAsync()
                                               .ConfigureAwait(false);

            // Only Replace operations on one of those paths trigger this. Add or Remove
            // operations, or replacements of other paths, yield nothing.
            if (!patch.Operations.Any(x => x.OperationType == PatchOperationType.Replace &&
                                           targetProperties.Contains(x.Path)))
            {
                // There are no IP address properties in the patch that need to be validated.
                yield break;
            }

            // The single change carries every IP address property, not just the replaced one, so
            // all of them are validated together.
            var change = ChangeInfo.FromPropertyObject(target);
            change.PropertyFullNames.AddRange(targetProperties);
            yield return change;
        }

        private async Task<StorageSize> GetSRamStorageSizeAsync((double, int) alarm,
                                                                (double, int) dataLogging,
                                                                (double, int) operationLog,
                                                                double variable)
        {
            var storageSize = new StorageSize();
            // SRAM is data location 0, and only databases placed there count toward SRAM usage.
            const int storageValue = 0;

            if (alarm.Item2 == storageValue)
            {
                storageSize.AlarmDbSize = alarm.Item1 / BytesPerKilobyte;
            }

            if (dataLogging.Item2 == storageValue)
            {
                storageSize.DataLoggingLogDbSize = dataLogging.Item1 / BytesPerKilobyte;
            }

            if (operationLog.Item2 == storageValue)
            {
                storageSize.OperationLogDbSize = operationLog.Item1 / BytesPerKilobyte;
            }

            // The variable database and the application memory are always counted, whatever the
            // data locations are.
            var target = await this.GetCurrentTargetAsync().ConfigureAwait(false);
            storageSize.VariableDbSize = variable / BytesPerKilobyte;
            storageSize.ApplicationSize = target.TargetDeviceInfo.ApplicationMemory;

            var sRam = target.TargetDeviceInfo.SRAM;
            // Total is alarm, operation log, variable and data logging sizes plus
            // ApplicationMemory. With SRAM 512 and a total of 600, available is 0 and excess 88;
            // with a total of 400, available is 112 and excess 0.
            var totalSize = storageSize.AlarmDbSize + storageSize.OperationLogDbSize + storageSize.VariableDbSize
                            + storageSize.DataLoggingLogDbSize + target.TargetDeviceInfo.ApplicationMemory;
            var memoryExcess = sRam - totalSize;

            if (memoryExcess >= 0)
            {
                storageSize.AvailabelMemorySize = memoryExcess;
                storageSize.ExcessMemorySize = 0;
            }
            else
            {
                storageSize.AvailabelMemorySize = 0;
                storageSize.ExcessMemorySize = -1 * memoryExcess;
            }

            storageSize.TotalMemorySize = totalSize;
            storageSize.SRAM = target.TargetDeviceInfo.SRAM;

            return storageSize;
        }

        /// <summary>
        /// Usage for one removable location: only databases whose location equals storageValue are
        /// counted, and the total leaves out variables and application memory.
        /// </summary>
        private static StorageSize GetStorageSize((double, int) alarm, (double, int) dataLogging, (double, int) operationLog, int storageValue)
        {
            var storageSize = new StorageSize();

            if (alarm.Item2 == storageValue)
            {
                storageSize.AlarmDbSize = alarm.Item1 / BytesPerKilobyte;
            }

            if (dataLogging.Item2 == storageValue)
            {
                storageSize.DataLoggingLogDbSize = dataLogging.Item1 / BytesPerKilobyte;
            }

            if (operationLog.Item2 == storageValue)
            {
                storageSize.OperationLogDbSize = operationLog.Item1 / BytesPerKilobyte;
            }

            storageSize.TotalMemorySize = storageSize.AlarmDbSize + storageSize.OperationLogDbSize
                                          + storageSize.DataLoggingLogDbSize;
            return storageSize;
        }

        private void UpdateLimit(Target currentTarget)
        {
            var serviceFactory = this.ServiceDependencies.ServiceProvider.GetService<IServiceFactory>();
            var targetLimit = serviceFactory.GetService<ITargetLimits>();
            // Maps each key in the device's Limits table to the ITargetLimits property it sets.
            // NoOfRecipes sets RecipesPerGroup and NoOfRecipeGroups sets Recipes.
            var targetLimitInfo = new Dictionary<string, Action<int>>
            {
                { NoOfVariables, x =>
                {
                    // IPC devices get 65535 variables whatever the device table says, and the
                    // local variable minimum is derived from that overridden value.
                    if (string.Equals(currentTarget.TargetDeviceInfo.TargetType, "IPC", StringComparison.OrdinalIgnoreCase))
                    {
                        x = VariablesInProjectLimitForIpc;
                    }

                    targetLimit.Variables = x;
                    targetLimit.LocalVariablesInProjectMin = CalculateLvLimitInAProject(x);
                } },
                { NumberOfAlarmsPerGroup, x => targetLimit.AlarmPerGroup = x },
                { NumberOfGroups, x => targetLimit.AlarmGroup = x },
                { NoOfPages, x => targetLimit.Screens = x },
                { NumberOfPopups, x => targetLimit.Popups = x },
                { NoOfContents, x => targetLimit.Contents = (x == 0) ? targetLimit.Screens : x },
                { NumberOfObjectsPerPage, x => targetLimit.ObjectPerScreen = x },
                { NoOfLanguages, x => targetLimit.LanguageTables = x },
                { NoOfLanguageIds, x => targetLimit.LanguageItems = x },
                { NoOfLoggingGroups, x => targetLimit.LoggingGroup = x },
                { NoOfLoggingRecords, x => targetLimit.NoOfLoggingRecords = x },
                { NoOfTargetLoggingRecords, x => targetLimit.NoOfTargetLoggingRecords = x },
                { NoOfUserGroups, x => targetLimit.UserGroup = x },
                { NoOfUsers, x => targetLimit.UserPerGroup = x },
                { NoOfRecipes, x => targetLimit.RecipesPerGroup = x },
                { NoOfRecipeIngredients, x => targetLimit.IngredientsPerGroup = x },
                { NoOfRecipeGroups, x => targetLimit.Recipes = x },
                { NoOfConnections, x => targetLimit.Drivers = x },
                { ProjectFileSize, x => targetLimit.ProjectFileSize = x },
                { PageSize, x => targetLimit.PageSize = x }
            };

            // These two are set before the loop and never come from the device table.
            targetLimit.RangeConverter = MaxRange;
            targetLimit.Converters = MaxConverter;

            // Keys the device does not list leave the property's current value unchanged. A
            // contents count of 0 falls back to Screens as it stands when that entry runs; the
            // NoOfPages entry sets Screens when the device lists it.
            foreach (var item in targetLimitInfo)
            {
                if (currentTarget.TargetDeviceInfo.Limits.TryGetValue(item.Key, out var value))
                {
                    item.Value(value);
                }
            }

            // Called once all values are set, passing null and the current store.
            targetLimit.UpdateLimit(null, this.StoreInfo);
        }

        private IInMemoryObjectStore GetStore()
        {
            return this._objectStoreFactory.GetStore(this.StoreInfo);
        }

        #region Static.

        /// <summary>
        /// One quarter of the variable limit, with halves rounded away from zero: 10000 gives 2500,
        /// 10 gives 3 (from 2.5), and 65535 gives 16384 (from 16383.75).
        /// </summary>
        private static int CalculateLvLimitInAProject(int variables)
        {
            return (int)Math.Round(variables / 4.0, MidpointRounding.AwayFromZero);
        }
        #endregion // Static.
    }
}
