/*
 * Stores scan rates in the variables database through the generic repository base, which calls
 * this class for conversions, the database context and the add, update, patch and delete steps.
 * Before an add, it reads the name, Id and order of every stored row so that new models get unused
 * names and Ids. Each add, update or patch records a change entry built from the model itself.
 * Delete and metadata lookups use queries that project only the unique id and the name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
  class ScanRateRepository : RepositoryBase<ScanRate, ScanRateEntity>
  {
    readonly ScanRateModelFactory _modelFactory;


    public ScanRateRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
      : base(dbPath, storeInfo, serviceDependencies)
    {
      // The model factory needs a property object factory, and it is resolved for the same store
      // info that this repository was given.
      var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
      _modelFactory = new ScanRateModelFactory(propertyObjectFactory);
    }

    #region Abstract methods

    public override ObjectType ObjectType => ObjectType.ScanRate;

    public override string NamePrefix => "ScanRate";

    protected override ScanRateEntity ConvertToEntity(ScanRate model)
    {
      return ScanRateModelFactory.ConvertToEntity(model);
    }

    protected override ScanRate ConvertToModel(ScanRateEntity entity)
    {
      return _modelFactory.ConvertToModel(entity);
    }

    protected override DbContextBase CreateDbContext()
    {
      return new VariableDbContext(DbFullPath)
      {
        StoreInfo = StoreInfo
      };
    }

    /// <summary>
    /// Reads every scan rate row without tracking and loads only the name, Id and order. Each name
    /// and Id is marked as used in the generators. MaxOrder is raised to the largest stored order,
    /// so for orders 2, 7 and 5 it ends at 7 when it starts lower.
    /// </summary>
    protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<ScanRate> models, CancellationToken cancellationToken)
    {
      var dataSet = dbContext.Set<ScanRateEntity>();
      var data = dataSet.AsNoTracking().Select(e => new { e.Name, e.Order, e.Id });
      var result = new ExistingEntityInfo();

      await foreach (var entity in data.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
      {
        result.NameGenerator.AddUsedName(entity.Name);
        result.IdGenerator.AddUsedNumber(entity.Id);
        result.MaxOrder = Math.Max(result.MaxOrder, entity.Order);
      }
      return result;
    }

    protected override Task<ScanRateEntity> PrepareModelsAndChangesForAddAsync(ScanRate model, AddOperationOptions operationOptions,
      ExistingEntityInfo existingEntityInfo, ChangeResult<ScanRate> results, CancellationToken cancellationToken)
    {
      // A new Guid is assigned when the model has none or when the option asks for new ids, so the
      // row key is never left empty.
      if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.GenerateNewId)
        model.UniqueId = Guid.NewGuid();

      // The name and Id are replaced by values from the generators, which already hold every name
      // and Id collected from the stored rows. Each generator decides how the add option affects
      // its result.
      model.Name = existingEntityInfo.NameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);
      model.Id = existingEntityInfo.IdGenerator.GetNextId(model.Id, operationOptions.AddOperationOption);

      // The conversion happens after the name and Id were adjusted, so the entity and the recorded
      // change both carry the final values.
      var entity = ConvertToEntity(model);
      results.Changes.Add(ChangeType.Add, CreateChangeInfo(model));

      return Task.FromResult(entity);
    }

    protected override Task<ScanRateEntity> PrepareModelsAndChangesForUpdateAsync(ScanRate model, ScanRateEntity entity, AddOperationOptions operationOptions,
      UpdateEntityInfo<ScanRateEntity> existingEntityInfo, ChangeResult<ScanRate> patchResult, CancellationToken cancellationToken)
    {
      patchResult.Changes.Add(ChangeType.Update, CreateChangeInfo(model));
      // The existing entity is overwritten field by field from the model and then returned for
      // saving.
      entity = ScanRateModelFactory.UpdateEntity(entity, model);
      return Task.FromResult(entity);
    }

    protected override Task<ScanRateEntity> PrepareModelsAndPatchResultsAsync(ScanRateEntity entity, ScanRate model, PatchEntityInfo<ScanRateEntity, ScanRate> existingEntityInfo, IPatch<ScanRate> patch, ChangeResult<ScanRate> patchResults)
    {
      // The patches are applied to the model first, with a callback that builds the change entry
      // from it. Only afterwards is the entity refreshed, so it reflects the patched values.
      PatchHelper.ApplyPatches(model, patch, () =>
      {
        return CreateChangeInfo(model);
      }, patchResults);

      entity = ScanRateModelFactory.UpdateEntity(entity, model);
      return Task.FromResult(entity);
    }

    protected override ChangeInfo CreateChangeInfo(ScanRate model)
    {
      return ChangeInfo.FromPropertyObject(model);
    }

    protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<ScanRateEntity> deleteQuery)
    {
      // This is written as a query over the rows being deleted, so each change entry takes the
      // unique id and name as stored in the database.
      return from v in deleteQuery
             select new ChangeInfo(ObjectType, v.UniqueId, v.Name);
    }

    protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
    {
      // Loads only the requested ids, without tracking, and passes null as the parent. Requested
      // ids that have no row are simply missing from the returned dictionary.
      var query = from x in dbContext.Set<ScanRateEntity>().AsNoTracking()
                  where objectIds.Contains(x.UniqueId)
                  select new ObjectMetadata(ObjectType, null, x.UniqueId, x.Name);

      var results = query.ToDictionaryAsync(x => x.UniqueId, cancellationToken);
      return results;
    }
    #endregion
  }
}
