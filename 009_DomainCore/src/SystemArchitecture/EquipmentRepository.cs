/*
 * Stores and loads Equipment models, which belong to a driver through ParentId, by mapping them to
 * EquipmentEntity rows with DriverModelFactory and the driver database contexts from the shared
 * repository base. To add equipment, it first gathers the names, numeric ids and highest Order
 * already in use, along with the names of root variables and folders. It then gives each new item
 * a name, an id and its driver's name, runs the device set-value actions and records an Added
 * change. To patch equipment, it splits Name operations from property operations and applies any
 * frame list directly. It adjusts the frames when the addressing options change, then applies the
 * remaining operations and records the changes. Lookups and deletes refer to equipment either by
 * bare name or as "DriverName.Name".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.SystemArchitecture
{
    internal class EquipmentRepository : RepositoryBase<Equipment, EquipmentEntity>
    {
        /// <summary>
        /// Needs an instance because converting an entity into a model uses the serializer and
        /// property object factory it was given; converting a model into an entity is static.
        /// </summary>
        private readonly DriverModelFactory _modelFactory;
        /// <summary>
        /// Applies the device's set-value actions to a model before it is converted, so that values
        /// derived from those actions reach the stored entity.
        /// </summary>
        private readonly DevicePatchActionExecutor _devicePatchActionExecutor;

        public EquipmentRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            var serializer = serviceDependencies.ServiceFactory.GetService<IPropertyObjectSerializer>(storeInfo);
            var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new DriverModelFactory(propertyObjectFactory, serializer);
            _devicePatchActionExecutor = serviceDependencies.ServiceProvider
                .CreateInstance<DevicePatchActionExecutor>(storeInfo);
        }

        public override ObjectType ObjectType => ObjectType.Equipment;
        public override string NamePrefix => nameof(Equipment);

        protected override bool IsBindingTarget => false;

        protected override Equipment ConvertToModel(EquipmentEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        protected override EquipmentEntity ConvertToEntity(Equipment model)
        {
            return DriverModelFactory.ConvertToEntity(model);
        }

        protected override DbContextBase CreateDbContext()
        {
            return new DriverDbContext(DbFullPath) {StoreInfo = StoreInfo};
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new DriverViewDbContext(DbFullPath) {StoreInfo = StoreInfo};
        }

        /// <summary>
        /// Paging queries use the same view context as other read queries.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            return CreateViewDbContext();
        }
        
        /// <summary>
        /// Passes null models, so the driver-name dictionary in the result starts empty. The cast
        /// holds because the override below always builds an EquipmentExistingInfo.
        /// </summary>
        public async Task<EquipmentExistingInfo> GetExistingEntityInfoForAddPublicAsync(DbContext dbContext, CancellationToken cancellationToken)
        {
            return (EquipmentExistingInfo) await GetExistingEntityInfoForAddAsync(dbContext, null, cancellationToken).ConfigureAwait(false);
        }

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<Equipment>? models, CancellationToken cancellationToken)
        {
            IDictionary<Guid, string>? driverNames;
            if (models != null)
            {
                // Parent ids are deduplicated before they are used in the Contains query. Only the
                // drivers of the incoming models are loaded, keyed by UniqueId.
                var driverIds = models.Select(e => e.ParentId).ToHashedSet();
                driverNames = await dbContext.Set<DriverEntity>().AsNoTracking()
                    .Where(g => driverIds.Contains(g.UniqueId))
                    .Select(e => new{ e.UniqueId, e.Name})
                    .ToDictionaryAsync(e => e.UniqueId, e => e.Name, cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                driverNames = new Dictionary<Guid, string>();
            }

            // Only Id, Name and Order are read from each stored equipment row.
            var existingEntities = dbContext.Set<EquipmentEntity>().AsQueryable()
                .Select(e => new { e.Id, e.Name, e.Order })
                .AsAsyncEnumerable();
            
            var existingEntityInfo = new EquipmentExistingInfo(driverNames);
            await foreach (var e in existingEntities.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingEntityInfo.NameGenerator.AddUsedName(e.Name);
                existingEntityInfo.IdGenerator.AddUsedNumber(e.Id);
                // Keeps the highest Order seen. For example, rows with orders 3, 7 and 5 leave
                // MaxOrder at 7.
                existingEntityInfo.MaxOrder = Math.Max(existingEntityInfo.MaxOrder, e.Order);
            }

            var variableService = ServiceDependencies.ServiceFactory.GetService<IVariableService>(StoreInfo);
            // Names of root-level variables are also marked as used in the name generator,
            // alongside the equipment names.
            await variableService.GetByFilterAsync<Variable, string>(v => v.RootParentId == null, v => v.Name, cancellationToken)
                .ForEachAsync(existingEntityInfo.NameGenerator.AddUsedName, cancellationToken: cancellationToken).ConfigureAwait(false);

            // Only root folders that are not symbols are added here, while the patch path below
            // adds every root folder.
            await variableService.GetByFilterAsync<VariableFolder, string>(f => (f.ParentId == null) && !f.IsSymbol, f => f.Name, cancellationToken)
                .ForEachAsync(existingEntityInfo.NameGenerator.AddUsedName, cancellationToken: cancellationToken).ConfigureAwait(false);

            return existingEntityInfo;
        }

        protected override ChangeInfo CreateChangeInfo(Equipment model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        /// <summary>
        /// Used when equipment is added as part of adding a driver. It prepares the equipment
        /// against a fresh result and then appends its changes, list changes and binding lists to
        /// the driver's result.
        /// </summary>
        internal async Task<EquipmentEntity> PrepareModelsAndChangesForAddInternalAsync(Equipment equipment, AddOperationOptions operationOptions,
            EquipmentExistingInfo existingEntityInfo, ChangeResult<Driver> driverAddResults, CancellationToken cancellationToken)
        {
            var results = CreatePatchResult();
            var entity = await PrepareModelsAndChangesForAddAsync(equipment, operationOptions, existingEntityInfo, results, cancellationToken).ConfigureAwait(false);
            driverAddResults.Changes.AddRange(results.Changes);
            driverAddResults.ListChanges.AddRange(results.ListChanges);
            driverAddResults.BindingIdsToRemove.AddRange(results.BindingIdsToRemove);
            driverAddResults.BindingsToCreate.AddRange(results.BindingsToCreate);
            return entity;
        }
        
        protected override async Task<EquipmentEntity> PrepareModelsAndChangesForAddAsync(Equipment equipment, AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo, ChangeResult<Equipment> results, CancellationToken cancellationToken)
        {
            // Requires the existing info built by this repository's
            // GetExistingEntityInfoForAddAsync; any other type fails the cast.
            var driverNames = ((EquipmentExistingInfo) existingEntityInfo).DriverNames;
            if (equipment.ParentId == Guid.Empty)
                throw Exceptions.ArgumentCannotBeEmpty("ParentId for Equipment cannot be empty.", nameof(equipment));
            
            // A new GUID is assigned when none is set, or when ForceAdd asks for the item to be
            // added as a new object.
            if (equipment.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.ForceAdd)
                equipment.UniqueId = Guid.NewGuid();
            
            // The name is resolved against the used names, using the DisplayName-based prefix from
            // GetNamePrefix as the base.
            equipment.Name = existingEntityInfo.NameGenerator.GetNextName(equipment.Name, GetNamePrefix(equipment), operationOptions.AddOperationOption);
            equipment.Id = existingEntityInfo.IdGenerator.GetNextId(equipment.Id, operationOptions.AddOperationOption);
            // The indexer throws KeyNotFoundException if ParentId was not among the driver ids
            // loaded into DriverNames.
            equipment.DriverName = driverNames[equipment.ParentId];
            
            // This must come after the id is assigned on the line above. For example, Id 12 gives
            // "MultiByteEquipment12.AGLink".
            if (equipment.InternalName == "SiemensTIAEquipment")
                equipment.ChecksumValues["SL_EXTERNALFILENAME"] = FormattableString.Invariant($"MultiByteEquipment{equipment.Id}.AGLink");
            
            // Runs before ConvertToEntity so that values set by the actions are written to the
            // entity.
            await _devicePatchActionExecutor.ApplyAllSetValueActionsAsync(equipment).ConfigureAwait(false);
            var entity = ConvertToEntity(equipment);
            results.Changes.Add(ChangeType.Added, CreateChangeInfo(equipment));
            return entity;
        }

        protected override string GetNamePrefix(Equipment model)
        {
            // A non-empty DisplayName is normalized and used as the prefix; otherwise InternalName
            // is used.
            var normalizedName = model.GetValueOrDefault<string>("DisplayName", string.Empty);
            normalizedName = !string.IsNullOrEmpty(normalizedName)
                ? DriverModelFactory.NormalizeName(normalizedName)
                : model.InternalName;

            return normalizedName;
        }

        protected override async Task<PatchEntityInfo<EquipmentEntity, Equipment>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds,
            DbContext dbContext, CancellationToken cancellationToken)
        {
            // Adds the names of root variables and all root folders to the names the base class
            // already gathered.
            var existingEntityInfo = await base.GetExistingEntityInfoForPatchAsync(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);
            var variableService = ServiceDependencies.ServiceFactory.GetService<IVariableService>(StoreInfo);
            await variableService.GetByFilterAsync<Variable, string>(v => v.RootParentId == null, v => v.Name, cancellationToken)
                .ForEachAsync(existingEntityInfo.ExistingNames.Add, cancellationToken: cancellationToken).ConfigureAwait(false);
            await variableService.GetByFilterAsync<VariableFolder, string>(f => f.ParentId == null, f => f.Name, cancellationToken)
                .ForEachAsync(existingEntityInfo.ExistingNames.Add, cancellationToken: cancellationToken).ConfigureAwait(false);
            return existingEntityInfo;
        }

        protected override IQueryable<EquipmentEntity> BuildQueryForPatchEntity(IQueryable<EquipmentEntity> queryable)
        {
            // Loads only these columns into a new entity, taking DriverName from the Driver
            // navigation; all other members keep their defaults.
            return queryable.Select(
                e => new EquipmentEntity
                {
                    Data = e.Data,
                    DriverName = e.Driver.Name,
                    Id = e.Id,
                    InternalName = e.InternalName,
                    IpAddress = e.IpAddress,
                    Name = e.Name,
                    Order = e.Order,
                    ParentId = e.ParentId,
                    UniqueId = e.UniqueId
                });
        }

        protected override ChangeResult<Equipment> CreatePatchResult()
        {
            return new EquipmentPatchChangeResult(StoreInfo);
        }

        protected override async Task<EquipmentEntity> PrepareModelsAndPatchResultsAsync(EquipmentEntity entity, Equipment model,
            PatchEntityInfo<EquipmentEntity, Equipment> existingEntityInfo, IPatch<Equipment> patch, ChangeResult<Equipment> patchResults)
        {
            var propertyChangeInfo = CreateChangeInfo(model);
            // A value of -1 means no frame-list operation was found; only the first
            // "CommOpt.Frames" operation is recorded.
            var framesIndex = -1;
            ChangeInfo? nameChangeInfo = default;
            
            var devicePatchChangeResult = (EquipmentPatchChangeResult) patchResults;
            for (var index = 0; index < patch.Operations.Count; index++)
            {
                var operation = patch.Operations[index];
                // A Name operation becomes its own NameReplace change, and its path is kept out of
                // the property change. If there are several, EquipmentNameReplaceInfo and
                // nameChangeInfo refer to the last one.
                if (operation.Path is "Name")
                {
                    nameChangeInfo = CreateChangeInfo(model);
                    nameChangeInfo.PropertyFullNames.Add("Name");
                    patchResults.Changes.Add(ChangeType.NameReplace, nameChangeInfo);
                    devicePatchChangeResult.EquipmentNameReplaceInfo = new EquipmentRenameInfo
                    {
                        OldName = model.Name, NewName = PrimitiveValueConverter.ConvertToString(operation.Value)
                    };
                    continue;
                }

                propertyChangeInfo.PropertyFullNames.Add(operation.Path);
                if ((framesIndex == -1) && (operation.Path == "CommOpt.Frames"))
                    framesIndex = index;
            }

            // The frame operation is removed from the patch and applied through FramesHelper
            // instead, so ApplyTo does not apply it again. Its path stays in the property change.
            if (framesIndex >= 0)
            {
                var op = patch.Operations[framesIndex];
                patch.RemoveOperationAt(framesIndex);
                // Any value that is not an IList<FrameValue> reaches SetFrames as null.
                FramesHelper.SetFrames(model, op.Value as IList<FrameValue>);
            }

            // Must run before ApplyTo, because it compares the patch's addressing values with the
            // model's current ones.
            CheckAndUpdateFrames(model, patch);

            PatchHelper.PreparePatchesForBindings(model, patch, patchResults);
            patch.ApplyTo(model);

            // Set after ApplyTo so that the full names reflect any new name.
            propertyChangeInfo.ObjectFullName = model.FullName;
            if (nameChangeInfo is not null)
            {
                nameChangeInfo.ObjectFullName = model.FullName;
            }

            // A patch that only renames produces no Updated change and runs no set-value actions.
            if (propertyChangeInfo.PropertyFullNames.Count > 0)
            {
                patchResults.Changes.Add(ChangeType.Updated, propertyChangeInfo);
                await _devicePatchActionExecutor.ApplySetValueActionsAsync(model, propertyChangeInfo).ConfigureAwait(false);
            }

            entity = DriverModelFactory.UpdateEntity(entity, model);
            return entity;
        }

        /// <summary>
        /// Unlike the add path, this keeps the caller's UniqueId, Name, Id and DriverName and only
        /// refreshes derived values.
        /// </summary>
        protected override async Task<EquipmentEntity> PrepareModelsAndChangesForUpdateAsync(Equipment equipment, EquipmentEntity entity,
            AddOperationOptions operationOptions, UpdateEntityInfo<EquipmentEntity> existingEntityInfo, ChangeResult<Equipment> patchResult,
            CancellationToken cancellationToken)
        {
            if (equipment.ParentId == Guid.Empty)
                throw Exceptions.ArgumentCannotBeEmpty("ParentId for Equipment cannot be empty.", nameof(equipment));
            
            if (equipment.InternalName == "SiemensTIAEquipment")
                equipment.ChecksumValues["SL_EXTERNALFILENAME"] = FormattableString.Invariant($"MultiByteEquipment{equipment.Id}.AGLink");
            
            await _devicePatchActionExecutor.ApplyAllSetValueActionsAsync(equipment).ConfigureAwait(false);
            
            patchResult.Changes.Add(ChangeType.Updated, CreateChangeInfo(equipment));
            DriverModelFactory.UpdateEntity(entity, equipment);
            return entity;
        }

        /// <summary>
        /// Updates the frames when the patch changes IecAddress or AddressBase, and does nothing if
        /// the equipment has no frames. A changed IecAddress converts the frames to the new mode. A
        /// changed AddressBase shifts the start addresses, but when IEC addressing is off, whether
        /// from the patch or from the model, the base passed on is 1. For example, AddressBase 0
        /// against a current 1 with IecAddress false shifts the frames using mode 1.
        /// </summary>
        private static void CheckAndUpdateFrames(Equipment equipment, IPatch patch)
        {
            if (equipment == null)
                throw new ArgumentNullException(nameof(equipment));
            
            var (isIECAddress, addressBase) = GetChangeInfo(patch);
            
            if (isIECAddress is null && addressBase is null)
                return;

            if (equipment.GetProperty("CommOpt.Frames") is not IListProperty propertyValue || propertyValue.Count == 0)
                return;

            if (isIECAddress is not null && isIECAddress != equipment.GetValueOrDefault("Addressing.IecAddress", false))
            {
                FramesHelper.UpdateFramesBasedOnMode(equipment, propertyValue, isIECAddress.Value);
            }

            if (addressBase is null || addressBase == equipment.GetValueOrDefault("Addressing.AddressBase", 0))
            {
                return;
            }
            
            // If the patch did not set IecAddress, the model's current value decides this.
            isIECAddress ??= equipment.GetValueOrDefault("Addressing.IecAddress", false);
            if (isIECAddress.Value is false)
            {
                addressBase = 1;
            }
            FramesHelper.ShiftStartAddress((Enums.AddressingMode)addressBase.Value, propertyValue);
        }

        /// <summary>
        /// Reads the patch's IecAddress and AddressBase values and stops as soon as both are known.
        /// A value that cannot be converted gives null, which is treated like an absent operation.
        /// </summary>
        private static (bool? isIecAddress, int? addressBase) GetChangeInfo(IPatch patch)
        {
            bool? isIecAddress = null;
            int? addressBase = null;
            foreach (var patchOperation in patch.Operations)
            {
                switch (patchOperation.Path)
                {
                    case "Addressing.IecAddress":
                    {
                        isIecAddress = PrimitiveValueConverter.TryConvert(patchOperation.Value, out bool value) ? value : null;
                        break;
                    }
                    case "Addressing.AddressBase":
                    {
                        addressBase = PrimitiveValueConverter.TryConvertToNumber<int>(patchOperation.Value);
                        break;
                    }
                }

                if (isIecAddress is not null && addressBase is not null)
                {
                    break;
                }
            }
            
            return (isIecAddress, addressBase);
        }
        
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<EquipmentEntity> deleteQuery)
        {
            // The object's full name is built from the Driver navigation's name, for example
            // "Drv1" and "Eq1" give "Drv1.Eq1".
            return deleteQuery.Select(e => new ChangeInfo(ObjectType, e.InternalName, e.UniqueId, e.Driver.Name + "." + e.Name, e.ParentId));
        }

        protected override IAsyncEnumerable<Equipment> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            // A requested name matches either the bare equipment name or "DriverName.Name", and
            // results are returned in Order.
            var dbSet = dbContext.Set<EquipmentEntity>()
                .AsNoTracking()
                .Where(e => fullNames.Contains(e.Name) || fullNames.Contains(e.DriverName + "." + e.Name))
                .OrderBy(e => e.Order);
            
            var entities = dbSet.AsAsyncEnumerable();
            return entities.Select(ConvertToModelWithBindings, cancellationToken);
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext,
            CancellationToken cancellationToken)
        {
            // Returns metadata keyed by UniqueId, with the full name built as "DriverName.Name".
            return dbContext.Set<EquipmentEntity>()
                .AsNoTracking()
                .Where(v => objectIds.Contains(v.UniqueId))
                .Select(x => new ObjectMetadata(ObjectType.Equipment, x.InternalName, x.UniqueId, x.DriverName + "." + x.Name, x.ParentId))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }
    }
}
