/*
 * Stores driver models through Entity Framework and keeps each driver's equipment in step with it,
 * handing equipment work to an EquipmentRepository that uses the same database file. The
 * constructor sets up a model factory for converting between entities and models, and a
 * patch-action executor that applies set-value actions before adds and updates. On add, the
 * existing driver names, ids and highest order are gathered along with the equipment repository's
 * existing info. Each driver then gets its unique id, name and id, its equipment is parented and
 * numbered, and change records go into the shared result. Patches record a Rename for the name
 * path and one Update for all other paths. Reads are untracked, ordered by Order, and load
 * equipment only when children are requested.
 */
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Bellero.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System;
using EfCore.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.Serialization;
using Domain.Core.PropertySystem;
using static Bellero.Shared.Exceptions;
namespace Domain.Core.SystemArchitecture
{
    class DriverRepository : RepositoryBase<Driver, DriverEntity>
    {
        private readonly DriverModelFactory _modelFactory;
        private readonly DevicePatchActionExecutor _devicePatchActionExecutor;
        /// <summary>
        /// Equipment add preparation and existing-info lookup go through this instance, so
        /// equipment state is gathered from the same database context as the drivers.
        /// </summary>
        private readonly EquipmentRepository _equipmentRepository;

        public DriverRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // ReSharper disable once VirtualMemberCallInConstructor
            var serializer = serviceDependencies.ServiceFactory.GetService<IPropertyObjectSerializer>(storeInfo);
            var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new DriverModelFactory(propertyObjectFactory, serializer);
            _devicePatchActionExecutor = serviceDependencies.ServiceProvider.CreateInstance<DevicePatchActionExecutor>(storeInfo);
            // DbFullPath has been set by the base constructor at this point, so equipment rows are
            // read and written in the same database file as drivers.
            _equipmentRepository = new EquipmentRepository(DbFullPath, storeInfo, serviceDependencies);
        }

        public override ObjectType ObjectType => ObjectType.Driver;
        public override string NamePrefix => "Driver";
        protected override bool IsBindingTarget => false;

        protected override Driver ConvertToModel(DriverEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }
        protected override DriverEntity ConvertToEntity(Driver model)
        {
            return DriverModelFactory.ConvertToEntity(model);
        }

        protected override DbContextBase CreateDbContext()
        {
            return new DriverDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }
        protected override DbContextBase CreateViewDbContext()
        {
            return new DriverViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }
        protected override DbContextBase CreatePagingDbContext()
        {
            // Paging reuses the view context rather than the plain driver context.
            return CreateViewDbContext();
        }
        protected override void PushToCache(ICollection<Driver> objects)
        {
            // The base caches the drivers, then every equipment of every driver is cached under
            // the Equipment object type, so children loaded with a driver are cached too.
            base.PushToCache(objects);
            var equipments = objects.SelectMany(d => d.Equipments);
            PushToCache(equipments, ObjectType.Equipment);
        }
        protected override string GetNamePrefix(Driver model)
        {
            // A mapped name is used when the mapper finds one; a null result falls back to the raw
            // internal name.
            var key = EquipmentInternalNameMapper.RetrieveMappedName(model.InternalName) ?? model.InternalName;
            return key;
        }

        #region AddAsync
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<Driver> models, CancellationToken cancellationToken)
        {
            // Only Id, Name and Order are projected, and the rows are streamed by the loop below
            // rather than loaded as whole entities.
            var nameRows = dbContext.Set<DriverEntity>().AsQueryable().Select(e => new { e.Id, e.Name, e.Order }).AsAsyncEnumerable();
            // Equipment info is fetched first and wrapped with the driver info, so per-driver
            // preparation can reach equipment names and order through the cast in
            // PrepareModelsAndChangesForAddAsync.
            var equipmentExistingEntityInfo = await _equipmentRepository.GetExistingEntityInfoForAddPublicAsync(dbContext, cancellationToken).ConfigureAwait(false);
            var driverExistingEntityInfo = new DriverExistingEntityInfo(equipmentExistingEntityInfo);
            await foreach (var entity in nameRows.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                driverExistingEntityInfo.NameGenerator.AddUsedName(entity.Name);
                driverExistingEntityInfo.IdGenerator.AddUsedNumber(entity.Id);
                // Keeps the highest stored Order; rows with orders 1, 5 and 3 raise it to 5 unless
                // it already started higher.
                driverExistingEntityInfo.MaxOrder = Math.Max(driverExistingEntityInfo.MaxOrder, entity.Order);
            }
            return driverExistingEntityInfo;
        }

        protected override async Task<DriverEntity> PrepareModelsAndChangesForAddAsync(Driver driver, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<Driver> results, CancellationToken cancellationToken)
        {
            // A new Guid is assigned when the driver has none or the caller asks for new ids;
            // otherwise the supplied UniqueId is kept.
            if (driver.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.GenerateNewId)
            {
                driver.UniqueId = Guid.NewGuid();
            }
            // Name and Id come from generators seeded with every used name and number, so this
            // depends on GetExistingEntityInfoForAddAsync having run over the whole table first.
            driver.Name = existingEntityInfo.NameGenerator.GetNextName(driver.Name, GetNamePrefix(driver), operationOptions.AddOperationOption);
            driver.Id = existingEntityInfo.IdGenerator.GetNextId(driver.Id, operationOptions.AddOperationOption);
            await _devicePatchActionExecutor.ApplyAllSetValueActionsAsync(driver).ConfigureAwait(false);
            results.Changes.Add(ChangeType.Add, CreateChangeInfo(driver));
            // The cast holds because GetExistingEntityInfoForAddAsync always returns a
            // DriverExistingEntityInfo; any other info type would throw InvalidCastException.
            var driverExistingEntityInfo = (DriverExistingEntityInfo)existingEntityInfo;
            var equipmentExistingInfo = driverExistingEntityInfo.EquipmentExistingEntityInfo;
            // Recorded before the equipment loop, so the equipment info already maps this driver's
            // UniqueId to its final name while its equipment is prepared.
            equipmentExistingInfo.DriverNames[driver.UniqueId] = driver.Name;
            await driver.Equipments.ForEachAsync(async equipment =>
            {
                equipment.ParentId = driver.UniqueId;
                // Pre-increment on the shared info numbers equipment across the whole batch: with
                // MaxOrder 7, two equipments get 8 and 9, and the next driver's equipment starts
                // at 10.
                equipment.Order = ++equipmentExistingInfo.MaxOrder;
                await _equipmentRepository.PrepareModelsAndChangesForAddInternalAsync(equipment, operationOptions,
                    equipmentExistingInfo, results, cancellationToken).ConfigureAwait(false);
                PrepareBindingInfos(equipment, results, false);
            }, false, cancellationToken).ConfigureAwait(false);
            // Conversion comes last, so the entity carries the generated ids and names and each
            // equipment's ParentId and Order.
            return ConvertToEntity(driver);
        }

        protected override InsertOperation<DriverEntity> InsertBulkOverride(DbContext dbContext, IList<DriverEntity> entities)
        {
            // Including Equipments makes the bulk insert write the child equipment rows along with
            // their drivers.
            return base.InsertBulkOverride(dbContext, entities).
                Include(d => d.Equipments);
        }
        #endregion AddAsync
        #region Update
        protected override ChangeInfo CreateChangeInfo(Driver model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        protected override async Task<DriverEntity> PrepareModelsAndPatchResultsAsync(DriverEntity entity, Driver model,
            PatchEntityInfo<DriverEntity, Driver> existingEntityInfo, IPatch<Driver> patch, ChangeResult<Driver> patchResults)
        {
            // Binding patches are prepared from the model before the patch changes it.
            PatchHelper.PreparePatchesForBindings(model, patch, patchResults, null);
            patch.ApplyTo(model);
            // Collects every non-name path; a patch on Name and another property yields one Rename
            // listing Name and one Update listing the other path.
            var propertyChange = CreateChangeInfo(model);
            foreach (var patchPath in patch.Operations.Select(p => p.Path))
            {
                if (patchPath == nameof(Driver.Name))
                {
                    // Created after ApplyTo, so the Rename change carries the new name.
                    var changeInfo = CreateChangeInfo(model);
                    changeInfo.PropertyFullNames.Add(nameof(Driver.Name));
                    patchResults.Changes.Add(ChangeType.Rename, changeInfo);
                }
                else
                {
                    propertyChange.PropertyFullNames.Add(patchPath);
                }
            }
            // A name-only patch leaves this list empty, so it records just the Rename and runs no
            // set-value actions.
            if (propertyChange.PropertyFullNames.Count > 0)
            {
                await _devicePatchActionExecutor.ApplySetValueActionsAsync(model, propertyChange).ConfigureAwait(false);
                patchResults.Changes.Add(ChangeType.Update, propertyChange);
            }
            // The entity is updated last so it holds both the patched values and whatever the
            // set-value actions changed.
            entity = DriverModelFactory.UpdateEntity(entity, model);
            return entity;
        }

        protected override async Task<DriverEntity> PrepareModelsAndChangesForUpdateAsync(Driver driver, DriverEntity entity,
            AddOperationOptions operationOptions, UpdateEntityInfo<DriverEntity> existingEntityInfo, ChangeResult<Driver> patchResult, CancellationToken cancellationToken)
        {

            // Unlike a patch, a full update runs all set-value actions and records one Update
            // change for the whole driver; its equipment is not touched here.
            await _devicePatchActionExecutor.ApplyAllSetValueActionsAsync(driver).ConfigureAwait(false);

            entity = DriverModelFactory.UpdateEntity(entity, driver);
            patchResult.Changes.Add(ChangeType.Update, CreateChangeInfo(driver));
            return entity;
        }
        #endregion Update

        #region Delete
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<DriverEntity> deleteQuery)
        {
            // The projection runs in the query, so delete changes are built from the stored rows
            // without materializing models.
            var changeQuery = deleteQuery.Select(e => new ChangeInfo(ObjectType, e.InternalName, e.UniqueId, e.Name));
            return changeQuery;
        }
        #endregion Delete

        #region Retrieve
        protected override IAsyncEnumerable<Driver> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // Rows are untracked, equipment is included only when IncludeChildren is set, and each
            // row is converted with its bindings as it streams in Order sequence.
            var query = BuildSelectQuery(dbContext, ids).AsNoTracking();
            if (options.IncludeChildren)
            {
                query = query.Include(e => e.Equipments);
            }
            return query.OrderBy(e => e.Order).AsAsyncEnumerable().
                Select(ConvertToModelWithBindings, cancellationToken);
        }
        protected override IAsyncEnumerable<Driver> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // Matches on the stored Name column directly, unlike the id and filter lookups, which
            // go through BuildSelectQuery.
            var query = dbContext.Set<DriverEntity>().AsNoTracking().Where(e => fullNames.Contains(e.Name));
            if (options.IncludeChildren)
            {
                query = query.Include(e => e.Equipments);
            }
            return query.OrderBy(e => e.Order).AsAsyncEnumerable().
                Select(ConvertToModelWithBindings, cancellationToken);
        }
        protected override IAsyncEnumerable<Driver> GetByFilterOverrideAsync(Expression<Func<Driver, bool>> predicate, DbContext dbContext, GetOptions options,
            CancellationToken cancellationToken)
        {
            var query = BuildSelectQuery(dbContext, predicate).AsNoTracking();
            if (options.IncludeChildren)
            {
                query = query.Include(e => e.Equipments);
            }
            return query.OrderBy(e => e.Order).AsAsyncEnumerable().
                Select(ConvertToModelWithBindings, cancellationToken);
        }
        #region Metadata
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var query = dbContext.Set<DriverEntity>().AsNoTracking().Where(d => objectIds.Contains(d.UniqueId)).
                Select(d => new ObjectMetadata(ObjectType.Driver, d.InternalName, d.UniqueId, d.Name));
            // Keyed by UniqueId; ToDictionaryAsync throws if two rows share a key.
            return query.ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }
        #endregion Metadata
        /// <summary>
        /// Lets the equipment info travel through the base add pipeline, which only knows the
        /// ExistingEntityInfo type.
        /// </summary>
        private sealed class DriverExistingEntityInfo : ExistingEntityInfo
        {
            public DriverExistingEntityInfo(EquipmentExistingInfo equipmentExistingEntityInfo)
            {
                EquipmentExistingEntityInfo = equipmentExistingEntityInfo;
            }
            public EquipmentExistingInfo EquipmentExistingEntityInfo { get; }
        }
        #endregion Retrieve
    }
}
