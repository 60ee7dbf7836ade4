using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableTypeRepository : RepositoryBase<VariableType, VariableTypeEntity>
    {
        private readonly VariablePatcher _patcher;
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        public VariableTypeRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            _propertyObjectFactory = serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
            _patcher = new VariablePatcher(ServiceDependencies, _propertyObjectFactory);
        }

        public override ObjectType ObjectType => ObjectType.VariableType;

        /// <summary>
        /// Variable types use no name prefix.
        /// </summary>
        public override string NamePrefix => string.Empty;

        // Left out of the build (UNRESOLVED_API is never defined): it hands the types by name to the
        // constructor that takes the entities by id. GetExistingEntityInfoForUpdateAsync in
        // VariableTypeRepository.ExistingInfoForUpdate.cs does this job and also fills the variables the update reads.
#if UNRESOLVED_API
        protected override async Task<UpdateEntityInfo<VariableTypeEntity>> GetExistingEntityInfoForUpdateAsync(ICollection<System.Guid> uniqueIds, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            var foldersInfo = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x =>
            {
                foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds.ConvertStringToIds() ?? new List<System.Guid>(0)));
            }, cancellationToken).ConfigureAwait(false);

            var allExistingUdtTypes = await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, foldersInfo, cancellationToken: cancellationToken).ConfigureAwait(false);

            return new VariableTypeUpdateEntityInfo(allExistingUdtTypes);
        }
#endif

        /// <summary>
        /// Loads types (optionally filtered by predicate) keyed by full name, with each top-level
        /// type's Children attached. The Add below throws if two loaded types share a full name.
        /// Rows come in Order, so each parent's Children list keeps that sequence.
        /// </summary>
        internal static async Task<IDictionary<string, VariableType>> GetAllExistingUdtTypes(DbContext dbContext, IPropertyObjectFactory propertyObjectFactory, VariableFoldersFullNameInfo foldersInfo, Expression<System.Func<VariableTypeEntity, bool>> predicate = null, CancellationToken cancellationToken = default)
        {
            var allExistingItems = new Dictionary<string, VariableType>();
            var parentChildrenMap = new Dictionary<System.Guid, (VariableType Parent, IList<VariableType> Children)>();

            var query = dbContext.Set<VariableTypeEntity>().AsNoTracking();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            await query
                .Select(e => new VariableTypeEntity
                {
                    UniqueId = e.UniqueId,
                    Order = e.Order,
                    Name = e.Name,
                    FolderName = e.Folder.Name,
                    ParentName = e.Parent.Name,
                    ElementTypeName = e.ElementTypeName,
                    Dimension = e.Dimension,
                    ParentId = e.ParentId,
                    FolderId = e.FolderId,
                    StringLength = e.StringLength,
                    IsSymbolType = e.IsSymbolType
                })
                .OrderBy(e => e.Order)
                .ForEachAsync(entity =>
                {
                    var model = VariableModelFactory.CreateModel(entity, propertyObjectFactory);
                    if (model.FolderId.HasValue)
                    {
                        // Every FolderId on a type is expected to be in foldersInfo, which is
                        // loaded from FolderFullNameView.
                        var folder = foldersInfo[model.FolderId.Value];
                        // Folder ids run from the outermost ancestor down to the type's own
                        // folder. For example, parents [A, B] and folder C give [A, B, C].
                        var folderIds = new List<System.Guid>();
                        folderIds.AddRange(folder.ParentIds);
                        folderIds.Add(model.FolderId.Value);
                        model.SetFolderIds(folderIds);
                        model.FolderName = folder.FullName;
                    }

                    allExistingItems.Add(model.FullName, model);

                    if (model.ParentId.HasValue)
                    {
                        // A child can arrive before its parent. The map then holds a placeholder
                        // with a null Parent and a list that buffers the early children.
                        if (!parentChildrenMap.TryGetValue(model.ParentId.Value, out var parentChildrenInfo))
                        {
                            parentChildrenInfo = (null, new List<VariableType> { model });
                            parentChildrenMap.Add(model.ParentId.Value, parentChildrenInfo);
                        }
                        else
                        {
                            // Once the parent has been seen, later children go straight into the
                            // parent's Children instead of the buffer.
                            var children = parentChildrenInfo.Parent?.Children;
                            (children ?? parentChildrenInfo.Children).Add(model);
                        }
                    }
                    else
                    {
                        // When a parent arrives after some of its children, the buffered children
                        // move into it. The entry is replaced so later children route to the
                        // parent.
                        if (parentChildrenMap.TryGetValue(model.UniqueId, out var parentChildrenInfo))
                        {
                            model.Children.AddRange(parentChildrenInfo.Children);
                            parentChildrenMap[model.UniqueId] = (model, new VariableType[0]);
                        }
                        else
                        {
                            parentChildrenMap.Add(model.UniqueId, (model, new VariableType[0]));
                        }
                    }
                }, cancellationToken).ConfigureAwait(false);

            return allExistingItems;
        }

        protected override Task<VariableTypeEntity> PrepareModelsAndChangesForUpdateAsync(VariableType model,VariableTypeEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<VariableTypeEntity> existingEntityInfo, ChangeResult<VariableType> patchResult, CancellationToken cancellationToken)
        {
            var typeEntityInfo = (VariableTypeUpdateEntityInfo)existingEntityInfo;
            var updateResult = (VariableTypeUpdateResult)patchResult;

            // The update targets the stored type with the same full name. If none exists, the
            // update fails instead of inserting.
            if (!typeEntityInfo.AllExistingVariableTypes.TryGetValue(model.FullName, out var existingModel))
            {
                throw new System.InvalidOperationException("Variable type not found");
            }

            // The existing model is modified in place, and the entity returned below is built from
            // it, not from the incoming model.
            UpdateModel(model, existingModel, updateResult);

            UpdateImpactedVariables(typeEntityInfo, updateResult);

            return Task.FromResult(VariableModelFactory.CreateEntity(existingModel));
        }

        private void UpdateImpactedVariables(VariableTypeUpdateEntityInfo typeEntityInfo, IVariableChangeResult changeResult)
        {
            // Variables whose DataType names no loaded type are left untouched.
            foreach (var variableToModify in typeEntityInfo.VariablesToModify)
            {
                if (typeEntityInfo.AllExistingVariableTypes.TryGetValue(variableToModify.DataType, out var variableType))
                {
                    _patcher.UpdateVariablesOnVariableTypeChange(variableToModify, variableType, typeEntityInfo, changeResult);
                }
            }
        }

        /// <summary>
        /// Copies the scalar fields, records a Modified change, then reconciles children
        /// recursively. Children collect into result as updates, adds or deletes.
        /// </summary>
        private void UpdateModel(VariableType source, VariableType target, VariableTypeUpdateResult result)
        {
            target.Dimension = source.Dimension;
            target.ElementTypeName = source.ElementTypeName;
            target.FolderId = source.FolderId;
            target.FolderName = source.FolderName;
            target.IsSymbolType = source.IsSymbolType;
            target.ParentId = source.ParentId;
            target.ParentName = source.ParentName;
            target.StringLength = source.StringLength;
            target.SetFolderIds(source.GetFolderIds());

            var changeInfo = CreateChangeInfo(target);
            changeInfo.PropertyFullNames.AddRange(new[] { "Dimension", "ElementTypeName", "FolderName", "IsSymbolType" });
            result.Changes.Add(ChangeType.Modified, changeInfo);

            // A type without members on either side has nothing to reconcile.
            if (target.Children.Count == 0 && source.Children.Count == 0)
            {
                return;
            }

            var childNames = new HashSet<string>();
            // Order is 1-based and follows the incoming child sequence. Three children get 1, 2
            // and 3, whatever their stored Order was.
            int order = 0;
            foreach (var childModel in source.Children)
            {
                order++;
                // Children are matched by Name, not UniqueId. A renamed child is therefore deleted
                // and re-added under a new entry.
                var childInTarget = target.Children.FirstOrDefault(m => m.Name == childModel.Name);
                if (childInTarget != null)
                {
                    childInTarget.Order = order;
                    UpdateModel(childModel, childInTarget, result);
                    result.VariablesTypeToUpdate.Add(childInTarget.UniqueId, childInTarget);
                }
                else
                {
                    childModel.Order = order;
                    // A new child keeps any id it already has. Otherwise it gets a fresh one so it
                    // can be keyed in VariablesTypeToAdd.
                    if (childModel.UniqueId == System.Guid.Empty)
                    {
                        childModel.UniqueId = System.Guid.NewGuid();
                    }

                    target.Children.Add(childModel);
                    result.VariablesTypeToAdd.Add(childModel.UniqueId, childModel);
                    result.Changes.Add(ChangeType.Added, CreateChangeInfo(childModel));
                }

                childNames.Add(childModel.Name);
            }

            // ToList takes a snapshot, because Remove changes target.Children while looping.
            foreach (var childVariableTypeToDelete in target.Children.Where(m => !childNames.Contains(m.Name)).ToList())
            {
                result.Changes.Add(ChangeType.Deleted, CreateChangeInfo(childVariableTypeToDelete));
                target.Children.Remove(childVariableTypeToDelete);
                result.VariablesTypeIdsToDelete.Add(childVariableTypeToDelete.UniqueId);
            }
        }

        /// <summary>
        /// Nothing is written when no variables changed.
        /// </summary>
        private static async Task WriteAdditionalDataForFolderRenameUpdateAsync(DbContext dbContext, VariableTypeFolderRenameResult result, CancellationToken cancellationToken)
        {
            if (result.VariablesToUpdate.Count > 0)
            {
                await dbContext.UpdateBulk(result.VariablesToUpdate).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Writes go in this sequence: type deletes, type updates, type inserts, then variable
        /// deletes, variable updates and variable inserts.
        /// </summary>
        private static async Task WriteAdditionalDataForUpdateAsync(DbContext dbContext, VariableTypeUpdateResult result, CancellationToken cancellationToken)
        {
            if (result.VariablesTypeIdsToDelete.Count > 0)
            {
                await dbContext.DeleteByIdsAsync<VariableTypeEntity>(result.VariablesTypeIdsToDelete, cancellationToken).ConfigureAwait(false);
            }

            if (result.VariablesTypeToUpdate.Count > 0)
            {
                var entitiesToUpdate = result.VariablesTypeToUpdate.Values.Select(v => VariableModelFactory.CreateEntity(v)).ToList();
                if (entitiesToUpdate.Count > 0)
                {
                    await dbContext.UpdateBulk(entitiesToUpdate).ExecuteAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            if (result.VariablesTypeToAdd.Count > 0)
            {
                await dbContext.InsertBulk(result.VariablesTypeToAdd.Values.Select(v => VariableModelFactory.CreateEntity(v)).ToList()).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }

            if (result.VariablesIdsToDelete.Count > 0)
            {
                await dbContext.DeleteByIdsAsync<VariableEntity>(result.VariablesIdsToDelete, cancellationToken).ConfigureAwait(false);
            }

            if (result.VariablesToUpdate.Count > 0)
            {
                // A variable that is also queued for insertion is left out of the bulk update, so
                // the insert below is its only write.
                var entitiesToUpdate = result.VariablesToUpdate.Values.Where(variableToUpdate => !result.VariablesToAdd.ContainsKey(variableToUpdate.UniqueId)).Select(variableToUpdate => VariableModelFactory.CreateEntity(variableToUpdate)).ToList();
                if (entitiesToUpdate.Count > 0)
                {
                    await dbContext.UpdateBulk(entitiesToUpdate).ExecuteAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            if (result.VariablesToAdd.Count > 0)
            {
                await dbContext.InsertBulk(result.VariablesToAdd.Values.Select(v => VariableModelFactory.CreateEntity(v)).ToList()).ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Steps run in this order. Dependent types and variables are gathered and their patches
        /// appended to the patch set before validation, so the extra patches are validated and
        /// applied together with the caller's. The added changes are recorded only after the
        /// context is disposed.
        /// </summary>
        protected override async Task<ChangeResult<VariableType>> ApplyPatchesOverrideAsync(ICollection<IPatch<VariableType>> patches, CancellationToken cancellationToken)
        {
            var dbContext = CreateDbContext();
            ChangeResult<VariableType> patchResult;
            await using (dbContext.ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var uniqueIds = GetUniqueIdsFromPatches(patches, cancellationToken);

                var existingEntityInfo = await GetExistingEntityInfoForPatchAsync(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);

                // This may add patches to the caller's collection, so the collection must be
                // mutable.
                await FillDependentVariablesAndPatchesAsync(dbContext, patches, existingEntityInfo, cancellationToken).ConfigureAwait(false);

                ValidatePatches(existingEntityInfo, patches, cancellationToken);

                patchResult = await ApplyPatchesAsync(dbContext, existingEntityInfo, patches, cancellationToken).ConfigureAwait(false);
            }

            await AddAdditionalChangesAsync(patches, patchResult).ConfigureAwait(false);

            return patchResult;
        }

        protected override void OnModelPreparationCompletedForPatch(List<VariableTypeEntity> entities, PatchEntityInfo<VariableTypeEntity, VariableType> existingEntityInfo, ChangeResult<VariableType> patchResult)
        {
            var typeExistingEntityInfo = (VariableTypeExistingInfoForPatch)existingEntityInfo;
            var typePatchResult = (VariableTypeChangeResult)patchResult;

            foreach (var dependentVariablePatch in typeExistingEntityInfo.DependentVariablePatches)
            {
                // Patches whose variable is not in DependentVariablesToModify are skipped.
                if (typeExistingEntityInfo.DependentVariablesToModify.TryGetValue(dependentVariablePatch.ObjectId, out var variableToEdit))
                {
                    _patcher.ApplyPatch(variableToEdit, dependentVariablePatch, typeExistingEntityInfo, typePatchResult);
                    // Each patched variable is reported as Modified, with its parent ids attached.
                    var changeInfo = new ChangeInfo(variableToEdit.Type, variableToEdit.SubType, variableToEdit.UniqueId, variableToEdit.FullName).WithParents(variableToEdit.ParentIds);
                    typePatchResult.Changes.Add(ChangeType.Modified, changeInfo);
                }
            }
        }

        private async Task FillDependentVariablesAndPatchesAsync(DbContext dbContext, ICollection<IPatch<VariableType>> patches, PatchEntityInfo<VariableTypeEntity, VariableType> existingEntityInfo, CancellationToken cancellationToken)
        {
            var typeExistingEntityInfo = (VariableTypeExistingInfoForPatch)existingEntityInfo;
            // Only patches that change "Name" can affect other types or variables. With no rename,
            // the dependent lookup is skipped entirely.
            var variableTypeNamePatchesToAnalyze = patches.Where(patch => patch.Operations.Any(operation => operation.Path == "Name")).ToList();
            var newFullNames = variableTypeNamePatchesToAnalyze.Select(renamePatch =>
            {
                var model = existingEntityInfo.Models[renamePatch.ObjectId].Model;
                var nameOperation = renamePatch.Operations.First(operation => operation.Path == "Name");
                return VariableType.GetVariableTypeFullName(model.FolderName, model.ParentName, nameOperation.Value.ToString());
            }).ToHashedSet();

            if (newFullNames.Count == 0)
            {
                return;
            }

            var foldersInfo = new VariableFoldersFullNameInfo();

            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x =>
            {
                foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds.ConvertStringToIds() ?? new List<System.Guid>(0)));
            }, cancellationToken).ConfigureAwait(false);

            // Picks the types whose ElementTypeName is one of the new names and that are either
            // arrays (non-empty Dimension) or members (have a parent). Each gets a patch that
            // rewrites its ElementTypeName.
            var allExistingVariableType = await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, foldersInfo, x => newFullNames.Contains(x.ElementTypeName) && (!string.IsNullOrEmpty(x.Dimension) || x.ParentId != null), cancellationToken).ConfigureAwait(false);

            if (allExistingVariableType.Any())
            {
                typeExistingEntityInfo.Models.AddRange(allExistingVariableType.Values.Select(c => new KeyValuePair<System.Guid, ModelPair<VariableType, VariableTypeEntity>>(c.UniqueId, new ModelPair<VariableType, VariableTypeEntity>(c, ConvertToEntity(c)))));

                foreach (var allExistingVariableTypeValue in allExistingVariableType.Values)
                {
                    var patchVariableToUpdate = new Patch<VariableType>(allExistingVariableTypeValue.UniqueId);
                    patchVariableToUpdate.AddOperation(new PatchOperation(PatchOperationType.Update, "ElementTypeName", allExistingVariableTypeValue.ElementTypeName));
                    patches.Add(patchVariableToUpdate);
                    // The enclosing type's name is added so that variables typed by that parent
                    // are also found and patched.
                    newFullNames.Add(allExistingVariableTypeValue.ParentName);
                }
            }

            var variables = await GetVariablesByDataTypes(newFullNames, foldersInfo, allExistingVariableType, dbContext, cancellationToken).ConfigureAwait(false);
            if (variables.Any())
            {
                // Symbol variables get a patch below but are left out of the modify set.
                // OnModelPreparationCompletedForPatch only applies patches whose variable is in
                // this set, so symbol variables are never edited.
                typeExistingEntityInfo.DependentVariablesToModify.AddRange(variables.Where(v => !v.IsSymbolVariable).ToDictionary(v => v.UniqueId));
                typeExistingEntityInfo.DependentVariablePatches.AddRange(variables.Select(variable =>
                {
                    var patch = new Patch<Variable>(variable.UniqueId);
                    patch.AddOperation(new PatchOperation(PatchOperationType.Update, "DataType", variable.DataType));
                    return patch;
                }));
            }
        }

        /// <summary>
        /// The set removes duplicate ids when several patches target the same type. Cancellation is
        /// checked for each patch.
        /// </summary>
        private static ICollection<System.Guid> GetUniqueIdsFromPatches(ICollection<IPatch<VariableType>> patches, CancellationToken cancellationToken)
        {
            var result = new HashSet<System.Guid>();
            foreach (var patch in patches)
            {
                cancellationToken.ThrowIfCancellationRequested();
                result.Add(patch.ObjectId);
            }

            return result;
        }

        protected override void ValidatePatchOverride(PatchEntityInfo<VariableTypeEntity, VariableType> existingEntityInfo, IPatch<VariableType> patch, VariableTypeEntity entity)
        {
            var nameOperation = patch.Operations.FirstOrDefault(p => p.Path == "Name");
            if (nameOperation == null)
            {
                return;
            }

            var newName = PrimitiveValueConverter.ConvertToString(nameOperation.Value);
            // An unchanged name needs no duplicate check, and would otherwise match its own
            // existing entry.
            if (newName == entity.Name)
            {
                return;
            }

            var model = existingEntityInfo.Models[entity.UniqueId].Model;

            var nameFUllName = VariableType.GetVariableTypeFullName(model.FolderName, model.ParentName, newName);
            // Names must be unique only among siblings under the same parent. Top-level types are
            // grouped under Guid.Empty. Comparison uses PathExtensions.PathComparer on the full
            // name built from folder, parent and new name.
            if (((VariableTypeExistingInfoForPatch)existingEntityInfo).ExistingFullNamesByParent.TryGetValue(entity.ParentId ?? System.Guid.Empty, out var existingNames) && existingNames.Contains(nameFUllName))
            {
                throw new InvalidNameException($"Another object with name '{nameFUllName}' already exists for Type '{this.ObjectType}'.");
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (T.Flatten, a three-argument VariableTypeExistingInfoForPatch). GetExistingEntityInfoForPatchAsync
        // in VariableTypeRepository.ExistingInfoForPatch.cs does this job and also fills the dependent variables the patch reads.
#if UNRESOLVED_API
        protected override async Task<PatchEntityInfo<VariableTypeEntity, VariableType>> GetExistingEntityInfoForPatchAsync(ICollection<System.Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var variableFolders = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x =>
            {
                variableFolders.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds.ConvertStringToIds() ?? new List<System.Guid>(0)));
            }, cancellationToken).ConfigureAwait(false);

            var parentsByItsFullName = await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, variableFolders, x => uniqueIds.Contains(x.UniqueId), cancellationToken).ConfigureAwait(false);

            var udtTypeWithChildren = (await GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, variableFolders, cancellationToken: cancellationToken).ConfigureAwait(false)).Values.ToList();
            // The flattened set includes children, so members can be patched by their own id.
            // ToDictionary throws if an id appears twice.
            var modelPairByUniqueId = parentsByItsFullName.Values.SelectMany(item => item.Flatten(type => type.Children)).ToDictionary(model => model.UniqueId);

            // Builds the per-parent sets of full names used by ValidatePatchOverride.
            var existingNames = udtTypeWithChildren.GroupBy(item => item.ParentId ?? System.Guid.Empty).ToDictionary(item => item.Key, item => item.Select(i => VariableType.GetVariableTypeFullName(i.FolderName, i.ParentName, i.Name)).ToHashSet(PathExtensions.PathComparer), EqualityComparer<System.Guid>.Default);
            return new VariableTypeExistingInfoForPatch(modelPairByUniqueId, existingNames, parentsByItsFullName);
        }
#endif

        private Task<ICollection<Variable>> GetVariablesByDataTypes(ICollection<string> dataTypes, VariableFoldersFullNameInfo foldersInfo, IDictionary<string, VariableType> allExistingVariableType, DbContext dbContext, CancellationToken cancellationToken = default)
        {
            // A separate VariableRepository is created for the same store, but the query runs on
            // this method's dbContext.
            var repository = new VariableRepository(this.DbFullPath, this.StoreInfo, this.ServiceDependencies);
            return repository.GetByDataTypesAsync(dataTypes, allExistingVariableType, foldersInfo, dbContext, cancellationToken);
        }
    }
}
