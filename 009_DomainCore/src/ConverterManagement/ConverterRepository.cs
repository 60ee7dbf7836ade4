/*
 * Stores converters in an Entity Framework database by supplying the converter-specific steps a
 * shared repository base calls. Models and entities are converted through ConverterModelFactory,
 * and patches go through ConverterCustomPatcher; both are built once in the constructor from
 * services resolved for the same store. For an add, GetExistingEntityInfoForAddAsync first gathers
 * the used names and the highest order, and PrepareModelsAndChangesForAddAsync then uses that to
 * name each new converter. Each add, update and patch step records a ChangeInfo in the shared
 * result before returning the entity to save.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.Serialization;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterRepository : RepositoryBase<Converter, ConverterEntity>
    {
        /// <summary>
        /// Applies patch operations to a converter model; built with application limits and a
        /// property object factory.
        /// </summary>
        private readonly ConverterCustomPatcher _patcher;
        /// <summary>
        /// Holds the serializer used when turning entities back into models; the reverse conversion
        /// is static and needs no serializer.
        /// </summary>
        private readonly ConverterModelFactory _modelFactory;
        private readonly string _dbPath;
        private readonly StoreInfo _storeInfo;

        public ConverterRepository(
            string dbPath,
            StoreInfo storeInfo,
            IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            _dbPath = dbPath;
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            // All three services are resolved for this repository's store, so each store gets its
            // own serializer, factory and limits.
            var objectServiceFactory = serviceDependencies.ServiceFactory.GetService<PropertySystem.IPropertyObjectFactoryInternal>(StoreInfo);
            var serializer = serviceDependencies.ServiceFactory.GetService<IPropertyObjectSerializer>(StoreInfo);
            var applimits = serviceDependencies.ServiceFactory.GetService<IApplicationLimits>(StoreInfo);
            _patcher = new ConverterCustomPatcher(applimits, objectServiceFactory);
            _modelFactory = new ConverterModelFactory(serializer);
        }

        public override ObjectType ObjectType => ObjectType.Converter;
        public override string NamePrefix => Constants.Converter;

        protected override Converter ConvertToModel(ConverterEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        protected override ConverterEntity ConvertToEntity(Converter model)
        {
            return ConverterModelFactory.ConvertToEntity(model);
        }

        protected override DbContextBase CreateDbContext()
        {
            var dbContext = new ConverterDbContext(DbFullPath);
            dbContext.StoreInfo = StoreInfo;
            return dbContext;
        }

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<Converter> models, CancellationToken cancellationToken)
        {
            var info = new ExistingEntityInfo();
            // Reads only Name and Order without change tracking, so existing rows are scanned
            // cheaply and none become attached to the context.
            await foreach (var i in dbContext.Set<ConverterEntity>().AsNoTracking().Select(e => new { e.Name, e.Order }).AsAsyncEnumerable().ConfigureAwait(false).WithCancellation(cancellationToken))
            {
                info.NameGenerator.AddUsedName(i.Name);
                // Keeps the largest stored Order seen, e.g. orders 2, 7 and 4 leave MaxOrder at 7.
                info.MaxOrder = Math.Max(info.MaxOrder, i.Order);
            }

            return info;
        }

        protected override Task<ConverterEntity> PrepareModelsAndChangesForAddAsync(Converter converter, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<Converter> results, CancellationToken cancellationToken)
        {
            // A missing id, or the Force option, gives the converter a fresh id, so a forced add
            // never reuses the id it came with.
            if (converter.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Force)
            {
                converter.UniqueId = Guid.NewGuid();
            }

            // The names collected from the database are in the generator, so the prefix and add
            // option decide what name the converter is stored under.
            converter.Name = existingEntityInfo.NameGenerator.GetNextName(converter.Name, GetNamePrefix(converter), operationOptions.AddOperationOption);
            // Only range converters have their range list properties brought up to date before
            // conversion.
            if (converter.ConverterType.Equals(ConverterType.Range))
            {
                ConverterModelFactory.UpdateRangeListProperties(converter);
            }

            // The change is recorded from the model after renaming, so it carries the final id and
            // name.
            results.Changes.Add(ChangeType.Added, CreateChangeInfo(converter));
            return Task.FromResult(ConvertToEntity(converter));
        }

        protected override ChangeInfo CreateChangeInfo(Converter model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        protected override Task<ConverterEntity> PrepareModelsAndChangesForUpdateAsync(Converter model, ConverterEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<ConverterEntity> existingEntityInfo, ChangeResult<Converter> patchResult, CancellationToken cancellationToken)
        {
            patchResult.Changes.Add(ChangeType.Updated, CreateChangeInfo(model));
            // The incoming model's values are copied onto the existing entity, and the result is
            // what gets saved.
            entity = ConverterModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override Task<ConverterEntity> PrepareModelsAndPatchResultsAsync(ConverterEntity entity, Converter model, PatchEntityInfo<ConverterEntity, Converter> existingEntityInfo, IPatch<Converter> patch, ChangeResult<Converter> patchResults)
        {
            // The patch is applied to the model first; the entity is refreshed from the patched
            // model afterwards, so reversing these steps would save the unpatched values.
            _patcher.ApplyPatch(model, patch, patchResults);
            entity = ConverterModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<ConverterEntity> deleteQuery)
        {
            // Change info is projected inside the query from stored columns, so deleted rows need
            // not be loaded as models.
            return deleteQuery.Select(e => new ChangeInfo(this.ObjectType, e.ConverterType.ToString(), e.UniqueId, e.Name));
        }

        protected override async Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Only ids found in the database appear in the result; requested ids without a row are
            // simply absent from the dictionary.
            var items = await dbContext.Set<ConverterEntity>().AsNoTracking().Where(x => objectIds.Contains(x.UniqueId)).Select(x => new ObjectMetadata(this.ObjectType, x.ConverterType.ToString(), x.UniqueId, x.Name)).ToDictionaryAsync(x => x.UniqueId, cancellationToken).ConfigureAwait(false);
            return items;
        }

        protected override DbContextBase CreateViewDbContext()
        {
            // View contexts use the raw path given to the constructor, while CreateDbContext uses
            // DbFullPath.
            return new ConverterViewDbContext(_dbPath) { StoreInfo = _storeInfo };
        }

        protected override DbContextBase CreatePagingDbContext()
        {
            // Paging queries run against the same view context as other read views.
            return CreateViewDbContext();
        }
    }
}
