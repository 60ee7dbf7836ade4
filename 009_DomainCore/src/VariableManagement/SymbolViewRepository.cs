/*
 * Reads the combined symbol view of the variables database and turns each row into either a
 * variable folder or a variable, depending on its entity type. The repository is read only:
 * converting a model to an entity throws a not-supported error, and so does every add, update,
 * patch, delete, change-entry and metadata hook. The base class is given ParentId and ParentOrder
 * as the names of the parent id and parent order columns.
 */
using System;
using System.Collections.Generic;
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
  class SymbolViewRepository : RepositoryBase<PropertyObject, AllSymbolView>
  {
    readonly IPropertyObjectFactory _propertyObjectFactory;
    private const string UnsupportedMessage = "This repository only supports viewing data.";

    public SymbolViewRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
      : base(dbPath, storeInfo, serviceDependencies)
    {
      // Unlike ScanRateRepository, this takes the property object factory directly from the
      // service provider instead of resolving it for the store info.
      _propertyObjectFactory = serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
    }

    #region Abstract methods

    public override ObjectType ObjectType => ObjectType.Symbol;

    public override string NamePrefix => "Symbol";

    protected override string ParentIdColumnName => "ParentId";

    protected override string ParentOrderColumnName => "ParentOrder";

    protected override PropertyObject ConvertToModel(AllSymbolView entity)
    {
      // A folder gets only its name and unique id from the row. A variable is built by
      // VariableModelFactory from the whole view row.
      if (entity.EntityType == nameof(VariableFolder))
      {
        var folder = _propertyObjectFactory.CreatePropertyObject(Common.ObjectType.VariableFolder, null, entity.Name, null);
        folder.UniqueId = entity.UniqueId;
        return folder;
      }

      if (entity.EntityType == nameof(Variable))
      {
        return VariableModelFactory.CreateVariable(entity, _propertyObjectFactory);
      }
      // Any other entity type yields null rather than an error, so code that uses this conversion
      // has to allow for null models.
      return null;
    }

    protected override AllSymbolView ConvertToEntity(PropertyObject model)
    {
      throw Exceptions.NotSupported($"{nameof(SymbolViewRepository)} is an View only Repository so this API not supported");
    }

    protected override DbContextBase CreateDbContext()
    {
      return new VariableDbContext(DbFullPath)
      {
        StoreInfo = StoreInfo,
      };
    }

    protected override Task<AllSymbolView> PrepareModelsAndPatchResultsAsync(AllSymbolView entity, PropertyObject model, PatchEntityInfo<AllSymbolView, PropertyObject> existingEntityInfo, IPatch<PropertyObject> patch, ChangeResult<PropertyObject> patchResults)
    {
      // This and each write-side hook below throw with the same message, so any patch, delete, add
      // or update that reaches them fails.
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<AllSymbolView> deleteQuery)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<PropertyObject> models, CancellationToken cancellationToken)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override Task<AllSymbolView> PrepareModelsAndChangesForAddAsync(PropertyObject model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<PropertyObject> results, CancellationToken cancellationToken)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override ChangeInfo CreateChangeInfo(PropertyObject model)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    protected override Task<AllSymbolView> PrepareModelsAndChangesForUpdateAsync(PropertyObject model, AllSymbolView entity, AddOperationOptions operationOptions, UpdateEntityInfo<AllSymbolView> existingEntityInfo, ChangeResult<PropertyObject> patchResult, CancellationToken cancellationToken)
    {
      throw new NotSupportedException(UnsupportedMessage);
    }

    #endregion
  }
}
