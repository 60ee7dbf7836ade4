/*
 * Stores accessories in a database file through RepositoryBase and supplies the accessory-specific
 * pieces the base class calls: the database context, entity and model conversion, metadata and
 * change-info queries, and the steps that prepare adds, updates and patches. The
 * ExistingEntityInfo built from the stored names and orders is the same type the add-preparation
 * step receives, and that step uses its name generator to settle each new name. Every prepare step
 * records a change entry in the supplied result and returns the entity to persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.AccessoryManagement
{
    internal class AccessoryRepository : RepositoryBase<Accessory, AccessoryEntity>
    {
        private readonly AccessoryModelFactory _modelFactory;

        public AccessoryRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // The serializer for this store goes to the model factory, and only the instance call
            // ConvertToModel uses it. ConvertToEntity and UpdateEntity are static and don't depend
            // on it.
            var logger = serviceDependencies.ServiceFactory.GetService<Serialization.IPropertyObjectSerializer>(storeInfo);
            _modelFactory = new AccessoryModelFactory(logger);
        }

        public override ObjectType ObjectType => ObjectType.Accessory;

        public override string NamePrefix => "Accessory";

        /// <summary>
        /// Each call builds a fresh context on DbFullPath with this repository's StoreInfo
        /// attached.
        /// </summary>
        protected override DbContextBase CreateDbContext() =>
            new AccessoryDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo
            };

        /// <summary>
        /// Only the metadata fields are projected, without tracking. Requested ids with no stored
        /// row are simply absent from the dictionary.
        /// </summary>
        protected override async Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, Microsoft.EntityFrameworkCore.DbContext dbContext, CancellationToken cancellationToken) => await dbContext.Set<AccessoryEntity>().AsNoTracking()
            .Where(x => objectIds.Contains(x.UniqueId))
            .Select(x => new ObjectMetadata(ObjectType, x.AccessoryType.ToString(), x.UniqueId, x.Name))
            .ToDictionaryAsync(x => x.UniqueId, cancellationToken);

        protected override AccessoryEntity ConvertToEntity(Accessory model) => AccessoryModelFactory.ConvertToEntity(model);

        protected override Accessory ConvertToModel(AccessoryEntity entity) => _modelFactory.ConvertToModel(entity);

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(Microsoft.EntityFrameworkCore.DbContext dbContext, IList<Accessory> models, CancellationToken cancellationToken)
        {
            // load existing entities
            var existingEntityInfo = new ExistingEntityInfo();

            // Only Name and Order of every stored accessory are streamed, so whole entities are
            // never loaded.
            await foreach (var entityData in dbContext.Set<AccessoryEntity>().AsNoTracking().Select(e => new { e.Name, e.Order }).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Registering every stored name lets the generator pick names that don't collide.
                existingEntityInfo.NameGenerator.AddUsedName(entityData.Name);
                // For example, stored orders 3, 7 and 5 leave MaxOrder at 7. An empty table leaves
                // it at its initial value.
                existingEntityInfo.MaxOrder = Math.Max(existingEntityInfo.MaxOrder, entityData.Order);
            }

            return existingEntityInfo;
        }

        protected override Task<AccessoryEntity> PrepareModelsAndChangesForAddAsync(Accessory model, AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo, ChangeResult<Accessory> results, CancellationToken cancellationToken)
        {
            // assign unique id if the provided unique id is empty or the operation option is generate new IDs
            if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.GenerateNewId)
            {
                // GenerateNewId replaces even a non-empty id, so a copy added again gets its own
                // identity.
                model.UniqueId = Guid.NewGuid();
            }

            // resolve the unique name
            model.Name = existingEntityInfo.NameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);

            // Conversion happens after the id and name are settled, so the entity carries the
            // final values.
            var entity = ConvertToEntity(model);

            // The change is built from the model after renaming, so it reports the resolved name
            // and id.
            results.Changes.Add(ChangeType.Added, CreateChangeInfo(model));

            return Task.FromResult(entity);
        }

        /// <summary>
        /// The change is recorded from the incoming model, and the method returns the entity from
        /// UpdateEntity rather than the one passed in.
        /// </summary>
        protected override Task<AccessoryEntity> PrepareModelsAndChangesForUpdateAsync(Accessory model, AccessoryEntity entity,
            AddOperationOptions operationOptions, UpdateEntityInfo<AccessoryEntity> existingEntityInfo,
            ChangeResult<Accessory> patchResult, CancellationToken cancellationToken)
        {
            // generate change info
            patchResult.Changes.Add(ChangeType.Updated, CreateChangeInfo(model));

            // copy the property values to the entity
            entity = AccessoryModelFactory.UpdateEntity(entity, model);

            return Task.FromResult(entity);
        }

        /// <summary>
        /// Patches are applied to the model first, and the patched model is then copied into the
        /// entity. Change info is passed as a delegate, so PatchHelper builds it from the model
        /// itself.
        /// </summary>
        protected override Task<AccessoryEntity> PrepareModelsAndPatchResultsAsync(AccessoryEntity entity, Accessory model,
            PatchEntityInfo<AccessoryEntity, Accessory> existingEntityInfo, IPatch<Accessory> patch,
            ChangeResult<Accessory> patchResults)
        {
            // apply patches
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);

            // copy the property values to the entity
            entity = AccessoryModelFactory.UpdateEntity(entity, model);

            return Task.FromResult(entity);
        }

        protected override ChangeInfo CreateChangeInfo(Accessory model) => ChangeInfo.FromPropertyObject(model);

        /// <summary>
        /// Because the projection stays on the IQueryable, change info for deleted rows is read in
        /// the query without loading the entities.
        /// </summary>
        protected override System.Linq.IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(System.Linq.IQueryable<AccessoryEntity> deleteQuery) => deleteQuery.Select(e => new ChangeInfo(ObjectType, e.AccessoryType.ToString(), e.UniqueId, e.Name));
    }
}
