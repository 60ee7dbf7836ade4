using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using EntityFrameworkQueryableExtensions = Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository : RepositoryBase<Variable, VariableEntity>
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly VariablePatcher _patcher;

        public VariableRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
        {
            _propertyObjectFactory = serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            _patcher = new VariablePatcher(ServiceDependencies, _propertyObjectFactory);
        }

        protected override string ParentIdColumnName => "RootParentId";

        public override ObjectType ObjectType => ObjectType.Variable;

        public override string NamePrefix => "Var";

        protected override void PushToCache(ICollection<Variable> objects)
        {
            PushToCache(objects.SelectMany(x => x.EnumerateSelfAndAllChildren()), ObjectType);
        }

#if BELLERO_ONLY
#else
        protected override Variable ConvertToModel(VariableEntity entity)
        {
            return VariableModelFactory.CreateModel(entity, _propertyObjectFactory);
        }

        protected override VariableEntity ConvertToEntity(Variable model)
        {
            return VariableModelFactory.CreateEntityWithChildren(model);
        }

        /// <summary>
        /// The members of a structure or array are rows of the same table, so an added tree is
        /// written with all its descendants, each after its parent.
        /// </summary>
        protected override InsertOperation<VariableEntity> InsertBulkOverride(DbContext dbContext, IList<VariableEntity> entities)
        {
            return dbContext.InsertBulk(entities.EnumerateHierarchy(e => e.Children).ToList());
        }

        protected override DbContextBase CreateDbContext()
        {
            return new VariableDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo
            };
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new VariableViewDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo
            };
        }

        protected override DbContextBase CreatePagingDbContext()
        {
            return new VariablePagingDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo
            };
        }
#endif
        protected override ChangeInfo CreateChangeInfo(Variable model)
        {
            return new ChangeInfo(model.Type, model.SubType, model.UniqueId, model.FullName)
                    .WithParents(model.ParentIds);
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<VariableEntity>().AsNoTracking()
                .Where(x => objectIds.Contains(x.UniqueId))
                .ToDictionaryAsync(x => x.UniqueId, x => new ObjectMetadata(ObjectType, null, x.UniqueId, x.FullName ?? x.Name,
                    CreateIds(x.ParentId, x.RootParentId != x.ParentId ? x.RootParentId : null, Utils.ConvertStringToIds(x.FolderParentIds)?.ToList(), x.FolderId)), cancellationToken);
        }

        protected override ChangeResult<Variable> CreatePatchResult()
        {
            return new VariableChangeResult(StoreInfo);
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<VariableEntity> deleteQuery)
        {
            return deleteQuery.Where(v => v.ParentId == null)
                .Select(v => new ChangeInfo(ObjectType, null, v.UniqueId, v.Name, v.ParentId));
        }

        private async Task<Dictionary<Guid, ModelPair<Variable, VariableEntity>>> GetExistingVariableEntitiesAndModels(ICollection<Guid> uniqueIds, DbContext dbContext,
            VariableFoldersFullNameInfo foldersInfo, IDictionary<string, VariableType> allExistingVariableTypes, CancellationToken cancellationToken)
        {
            var allBindings = await GetBindingsForPatchAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            IList<VariableEntity> variableEntities = await GetVariablesIncludingNestedChildrenAsync(
                x => uniqueIds.Contains(x.UniqueId),
                foldersInfo,
                dbContext, cancellationToken).ConfigureAwait(false);

            var modelsInfo = new Dictionary<Guid, ModelPair<Variable, VariableEntity>>(variableEntities.Count);
            foreach (var variableEntity in variableEntities)
            {
                var model = ConvertToModel(variableEntity);

                string folderFullName = string.Empty;
                IList<Guid> folderIds = new List<Guid>();
                if (model.FolderId != null)
                {
                    VariableFolderFullNameAndParentIdsInfo folderInfo = foldersInfo[model.FolderId.Value];
                    folderFullName = folderInfo.FullName;
                    folderIds.AddRange(folderInfo.ParentIds);
                    folderIds.Add(model.FolderId.Value);
                }

                model.EnumerateSelfAndAllChildren().ForEach(propertyObject =>
                {
                    var variable = (Variable)propertyObject;
                    UpdateVariableWithExtraInfo(model, variable, folderFullName, folderIds, allExistingVariableTypes);

                    var binding = allBindings.GetValueOrDefault(propertyObject.UniqueId);
                    if (binding != null && binding.Count > 0)
                    {
                        ServiceHelper.FillBindingValues(propertyObject, binding);
                    }

                    modelsInfo.Add(variable.UniqueId, new ModelPair<Variable, VariableEntity>(variable, VariableModelFactory.CreateEntity(variable)));
                });
            }
            return modelsInfo;
        }

        private static void UpdateVariableWithExtraInfo(Variable rootParent, Variable variable, string folderFullName, IList<Guid> folderIds,
            IDictionary<string, VariableType> allExistingVariableTypes)
        {
            variable.FolderName = folderFullName;
            variable.SetFolderIds(folderIds);
            variable.SetFullName(string.IsNullOrEmpty(folderFullName) ? variable.Name : folderFullName.AppendObjectName(variable.Name));

            if (variable.IsUdtType && allExistingVariableTypes.TryGetValue(variable.DataType, out var experVariableType))
            {
                variable.UdtType = experVariableType.ElementTypeName;
            }

            const string @internal = "Internal";
            if (!(variable.Source is BindingValue))
            {
                variable.Source = @internal;
            }
            else
            {
                if (variable.Parent != null && VariableType.GetTypeCode(variable.DataType) > 0 && rootParent.UniqueId == variable.RootParentId)
                {
                    rootParent.HasExternalChildren = true;
                }
            }
        }

        protected override void ValidatePatches(PatchEntityInfo<VariableEntity, Variable> existingEntityInfo,
            ICollection<IPatch<Variable>> patches, CancellationToken cancellationToken)
        {
            var existingPatchInfo = (VariableExistingInfoForPatch)existingEntityInfo;
            ValidateVariableRenamePatch(existingPatchInfo, patches);

            long childCount = VariablePatcher.ValidatePatchAndGetChildCountToAdd(existingPatchInfo, patches, VariableHelper.GetVariableMaxLimit(ServiceDependencies.Limits));
            if (childCount > 0)
            {
                ThrowIfExceedsTheLimit(childCount, existingPatchInfo.ExistingCount);
            }
        }

        protected override async Task WriteAdditionalPatchDataAsync(DbContext dbContext, ChangeResult<Variable> patchResult, CancellationToken cancellationToken)
        {
            var result = (VariableChangeResult)patchResult;

            if (result.VariablesIdsToDelete.Count > 0)
            {
                await dbContext.DeleteByIdsAsync<VariableEntity>(result.VariablesIdsToDelete, cancellationToken).ConfigureAwait(false);
            }

            if (result.VariablesToUpdate.Count > 0)
            {
                var variableEntities = result.VariablesToUpdate.Values
                        .Where(variableToUpdate => !result.VariablesToAdd.ContainsKey(variableToUpdate.UniqueId))
                        .Select(variableToUpdate => VariableModelFactory.CreateEntity(variableToUpdate))
                        .ToList();

                if (variableEntities.Count > 0)
                {
                    await dbContext.UpdateBulk(variableEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            if (result.VariablesToAdd.Count > 0)
            {
                var variableEntities = result.VariablesToAdd.Values.Select(v => VariableModelFactory.CreateEntity(v)).ToList();
                await dbContext.InsertBulk(variableEntities).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        protected override Task<VariableEntity> PrepareModelsAndPatchResultsAsync(VariableEntity entity, Variable model,
            PatchEntityInfo<VariableEntity, Variable> existingEntityInfo, IPatch<Variable> patch, ChangeResult<Variable> patchResults)
        {
            var existingPatchInfo = (VariableExistingInfoForPatch)existingEntityInfo;
            var result = (VariableChangeResult)patchResults;

            if (!_patcher.ApplyPatch(model, patch, existingPatchInfo, result))
            {
                return Task.FromResult<VariableEntity>(null);
            }

            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), result);
            return Task.FromResult(VariableModelFactory.CreateEntity(model));
        }

        protected override IQueryable<VariableEntity> BuildQueryForPatchEntity(IQueryable<VariableEntity> queryable)
        {
            throw Exceptions.InvalidOperation(
                $"{nameof(BuildQueryForPatchEntity)} API of {nameof(VariableRepository)} should not called as the cases which call this APi is overriden.");
        }

        protected override async Task<IDictionary<Guid, BindingCollection>> GetBindingsForPatchAsync(ICollection<Guid> uniqueIds, CancellationToken cancellationToken)
        {
            var bindingService = GetBindingService();
            return await VariableManagementHelper.GetBindingsForPatchAsync(ObjectType.Variable, uniqueIds, bindingService, cancellationToken).ConfigureAwait(false);
        }

        private static void ValidateVariableRenamePatch(VariableExistingInfoForPatch existingPatchInfo, ICollection<IPatch<Variable>> patches)
        {
            foreach (var patch in patches)
            {
                var namePatch = patch.Operations.FirstOrDefault(x => x.Path == "Name");
                if (namePatch != null)
                {
                    var newName = PrimitiveValueConverter.ConvertToString(namePatch.Value)!;
                    Variable existingModel = existingPatchInfo.Models[patch.ObjectId].Model;
                    if (newName == existingModel.Name)
                    {
                        // No change
                        continue;
                    }

                    Guid folderId = existingModel.FolderId ?? Guid.Empty;
                    if (existingPatchInfo.ExistingNamesByFolderId[folderId].Contains(newName))
                    {
                        throw new InvalidNameException("Another variable with name '" + newName + "' already exists.");
                    }
                }
            }
        }

#if BELLERO_ONLY
#else
        internal async Task<double> CalculateVariableSizeAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            const string query = @"Select total(CASE WHEN DataType == 'BOOL' THEN 18 
                                    WHEN DataType == 'BYTE' THEN 22 
			                        WHEN DataType == 'WORD' THEN 26 
			                        WHEN DataType == 'DWORD' THEN 36 
			                        WHEN DataType == 'LWORD' THEN 56 
			                        WHEN DataType == 'SINT' THEN 24 
			                        WHEN DataType == 'USINT' THEN 22 
			                        WHEN DataType == 'INT' THEN 28 
			                        WHEN DataType == 'UINT' THEN 26 
			                        WHEN DataType == 'DINT' THEN 38 
			                        WHEN DataType == 'UDINT' THEN 36 
			                        WHEN DataType == 'LINT' or DataType == 'ULINT'  THEN 56 
		                            WHEN DataType == 'REAL' or DataType == 'LREAL'  THEN 64 
			                        WHEN DataType == 'STRING' THEN 8 + 5 + (Size * 2) 
			                        WHEN DataType == 'WSTRING' THEN 8 + 5 + (Size * 4) 
			                        WHEN DataType == 'TIME' THEN 38
			                        WHEN DataType == 'TIME_OF_DAY' or DataType == 'DATE' or  DataType == 'DATE_AND_TIME' THEN 36
		                            ELSE 0 END) as t
                                    from Variables WHERE Retentive and IsArray is 0";

            var dbContext = CreateViewDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                return await dbContext.ExecuteScalarOrDefaultAsync<double>(query, 0d).ConfigureAwait(false);
            }
        }

        internal static async Task<IList<VariableEntity>> GetVariablesIncludingNestedChildrenAsync(Expression<Func<VariableEntity, bool>> predicate,
            VariableFoldersFullNameInfo foldersInfo, DbContext dbContext, CancellationToken cancellationToken = default)
        {
            var ids = await dbContext.Set<VariableEntity>().Where(predicate).AsNoTracking()
                .Select(x => x.UniqueId)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            return await GetVariablesIncludingNestedChildrenAsync(ids, dbContext, cancellationToken, foldersInfo).ConfigureAwait(false);
        }

        internal Task<double> CalculateVariableSizeAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            return CalculateVariableSizeCoreAsync(objectIds, cancellationToken);
        }

        private async Task<double> CalculateVariableSizeCoreAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken)
        {
            var variableIdsString = objectIds.ToDbDelimitedStringWrappedInQuotes();
            string query = string.Concat(@"Select total(CASE WHEN DataType == 'BOOL' THEN 2 
                                    WHEN DataType == 'BYTE' THEN 4 
			                        WHEN DataType == 'WORD' THEN 5 
			                        WHEN DataType == 'DWORD' THEN 12 
			                        WHEN DataType == 'LWORD' THEN 22 
			                        WHEN DataType == 'SINT' THEN 4 
			                        WHEN DataType == 'USINT' THEN 5 
			                        WHEN DataType == 'INT' THEN 4 
			                        WHEN DataType == 'UINT' THEN 5 
			                        WHEN DataType == 'DINT' THEN 6 
			                        WHEN DataType == 'UDINT' THEN 12 
			                        WHEN DataType == 'LINT' or DataType == 'ULINT'  THEN 22 
		                            WHEN DataType == 'REAL' or DataType == 'LREAL'  THEN 10 
			                        WHEN DataType == 'STRING' THEN Size+2
			                        WHEN DataType == 'WSTRING' THEN Size+2
			                        WHEN DataType == 'TIME' THEN 6
			                        WHEN DataType == 'TIME_OF_DAY' or DataType == 'DATE' or  DataType == 'DATE_AND_TIME' THEN 6
		                            ELSE 0 END) as t from Variables WHERE UniqueId in ", "(", variableIdsString, ")");

            var dbContext = CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();
                return await dbContext.ExecuteScalarOrDefaultAsync<double>(query, 0d).ConfigureAwait(false);
            }
        }

        private IAsyncEnumerable<Variable> GetVariablesWithAllChildrenAsync(DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<VariableEntity>().AsNoTracking().AsAsyncEnumerable().Select(ConvertToModelWithBindings, cancellationToken);
        }

        private void ClearParentDeviceAddressIfTagNode(IDictionary<Guid, Driver> driversById, IDictionary<string, Equipment> equipmentsByName, Variable variable)
        {
            if (variable.IsSymbolVariable)
            {
                return;
            }

            if (variable.Children.Count <= 0)
            {
                return;
            }

            if (variable.ParentId != null)
            {
                return;
            }

            if (string.IsNullOrEmpty(variable.DeviceAddress))
            {
                return;
            }

            if (!(variable.Source is BindingValue value))
            {
                return;
            }

            var splitBindingText = value.BindingText.Split('.');
            var deviceName = splitBindingText[splitBindingText.Length - 1];
            if (!equipmentsByName.TryGetValue(deviceName, out var device))
            {
                return;
            }

            if (!driversById.TryGetValue(device.ParentId, out var driver))
            {
                return;
            }

            var deviceAddressPropertyDefinitionReader = ServiceDependencies.ServiceProvider.GetService<IDeviceAddressPropertyDefinitionReader>();
            var propertyDefinitions = deviceAddressPropertyDefinitionReader.GetDeviceAddressPropertyDefinition(driver.ModuleName, driver.Id, device.Id,
                device.UniqueId, VariableTypes.Variable.ToString(), "en-US");

            if (propertyDefinitions != null)
            {
                bool hasTagAddress = (null != propertyDefinitions.FirstOrDefault((PropertyDefinition x) => x.PropertyFullName == "Tag"));
                if (hasTagAddress)
                {
                    variable.DeviceAddress = string.Empty;
                }
            }
        }
#endif
    }
}
