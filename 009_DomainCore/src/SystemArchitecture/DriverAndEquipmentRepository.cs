/*
 * Read-only repository that exposes driver and equipment rows, read as DriverEquipmentView
 * entities, as DriverEquipmentBase models. It implements only two things: converting entities to
 * models and creating the database context. Every write-side hook throws NotSupportedException, as
 * do change info building and source metadata lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.SystemArchitecture
{
    internal class DriverAndEquipmentRepository : RepositoryBase<DriverEquipmentBase,
        DriverEquipmentView>
    {
        /// <summary>
        /// Built once in the constructor and used for every entity-to-model conversion.
        /// </summary>
        private readonly DriverModelFactory _modelFactory;
        
        public DriverAndEquipmentRepository(string dbPath,
                                            StoreInfo storeInfo,
                                            IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // Both services are resolved for the same store info as the repository, so conversions
            // use that store's serializer and property object factory.
            var objectSerializer =
                serviceDependencies.ServiceFactory.GetService<IPropertyObjectSerializer>(storeInfo);
            var propertyObjectFactory =
                serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new DriverModelFactory(propertyObjectFactory, objectSerializer);
        }

        public override ObjectType ObjectType => ObjectType.Driver;

        public override string NamePrefix => "Driver";

        /// <summary>
        /// The only conversion supported, turning a stored view row into a model.
        /// </summary>
        protected override DriverEquipmentBase ConvertToModel(DriverEquipmentView entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        /// <summary>
        /// Models are never turned back into entities, since this repository writes nothing.
        /// </summary>
        protected override DriverEquipmentView ConvertToEntity(DriverEquipmentBase model)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        protected override ChangeInfo CreateChangeInfo(DriverEquipmentBase model)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        /// <summary>
        /// A new DriverDbContext is created on each call, pointed at DbFullPath and given this
        /// repository's store info.
        /// </summary>
        protected override DbContextBase CreateDbContext()
        {
            return new DriverDbContext(DbFullPath) {StoreInfo = StoreInfo};
        }

        /// <summary>
        /// Any add path that reaches this hook fails here, before existing entities are looked up.
        /// </summary>
        protected override Task<ExistingEntityInfo>
            GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<DriverEquipmentBase> models, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        protected override Task<DriverEquipmentView> PrepareModelsAndChangesForAddAsync(DriverEquipmentBase model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo,
                                                                ChangeResult<DriverEquipmentBase> results, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        /// <summary>
        /// Updates are refused in the same way as adds and patches.
        /// </summary>
        protected override Task<DriverEquipmentView>
            PrepareModelsAndChangesForUpdateAsync(DriverEquipmentBase model,
                                                  DriverEquipmentView entity,
                                                  AddOperationOptions operationOptions,
                                                  UpdateEntityInfo<DriverEquipmentView> existingEntityInfo,
                                                  ChangeResult<DriverEquipmentBase> patchResult,
                                                  CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        protected override Task<DriverEquipmentView>
            PrepareModelsAndPatchResultsAsync(DriverEquipmentView entity,
                                              DriverEquipmentBase model,
                                              PatchEntityInfo<DriverEquipmentView, DriverEquipmentBase>
                                                  existingEntityInfo, IPatch<DriverEquipmentBase> patch,
                                              ChangeResult<DriverEquipmentBase> patchResults)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        /// <summary>
        /// Deletes fail with NotSupportedException rather than being silently ignored.
        /// </summary>
        protected override Task<ChangeResult<DriverEquipmentBase>> DeleteByIdsOverrideAsync(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            DeleteOperationOption deleteOptions,
            CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        /// <summary>
        /// Source metadata is not available from this repository and requesting it throws.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
            ICollection<Guid> objectIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(
            IQueryable<DriverEquipmentView> deleteQuery)
        {
            throw new NotSupportedException("This repository only supports viewing data");
        }
    }
}
