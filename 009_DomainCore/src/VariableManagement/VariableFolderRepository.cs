/*
 * Manages variable folders in the store: adding, renaming by patch, deleting and reading them,
 * with their nested variables and variable types. Adds first build a snapshot of used names, ids,
 * orders, root-folder count, folder full names and user-defined types in
 * GetExistingEntityInfoForAddAsync. ValidateAdd and PrepareModelsAndChangesForAddAsync then read
 * and advance that snapshot model by model. Renames and deletes go through
 * UpdateDependentItemsAsync, which reports the types in the affected folders as deleted and asks
 * dependent variables and types to refresh. Deletes also reset a checksum value on equipment named
 * after symbol folders. Reads can attach each folder's variable tree with its bindings filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.VariableManagement
{
    internal class VariableFolderRepository : RepositoryBase<VariableFolder, VariableFolderEntity>
    {
        /// <summary>
        /// Limit key handed to ApplicationLimitExceededException when ValidateAdd finds too many
        /// root folders.
        /// </summary>
        private const string ApplicationLimitVariableFolderKey = "APPLICATION_LIMIT_FOLDER";
        /// <summary>
        /// Resolved per store in the constructor and used wherever entities or views become models:
        /// folders, variables and user-defined types.
        /// </summary>
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        public VariableFolderRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
        {
            _propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
        }

        public override ObjectType ObjectType => ObjectType.VariableFolder;

        public override string NamePrefix => "Folder";

        protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<VariableFolder>> patches, ChangeResult<VariableFolder> patchResult)
        {
            // Dependent items are reworked only when some patch touches Name; other property
            // patches add no extra changes. The call below passes no cancellation token, so the
            // default one is used.
            if (patches.Any(p => p.Operations.Any(o => o.Path == nameof(VariableFolder.Name))))
            {
                var ids = patches.Select(patch => patch.ObjectId).ToHashedSet();
                await using var dbContext = CreateDbContext();
                await UpdateDependentItemsAsync(ids, dbContext, patchResult.Changes).ConfigureAwait(false);
            }
        }

        protected override Task<VariableFolderEntity> PrepareModelsAndPatchResultsAsync(VariableFolderEntity entity, VariableFolder model, PatchEntityInfo<VariableFolderEntity, VariableFolder> existingEntityInfo, IPatch<VariableFolder> patch, ChangeResult<VariableFolder> patchResults)
        {
            // The change info built for the patch uses the model's full name and parent folder
            // ids, through CreateChangeInfo.
            PatchHelper.ApplyPatches(model, patch, () =>
            {
                return CreateChangeInfo(model);
            }, patchResults);
            return Task.FromResult(VariableModelFactory.CreateVariableFolderEntity(model, false, null));
        }

        protected override async Task<PatchEntityInfo<VariableFolderEntity, VariableFolder>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Builds the set of names a rename must not collide with: every folder name, every
            // top-level variable name (ParentId null) and every equipment name from the driver
            // service. ValidatePatchOverride checks against this set.
            var entitiesAndModels = await GetEntitiesAndModels(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);

            var existingNames = await dbContext.Set<VariableFolderEntity>().AsNoTracking().Select(e => e.Name).AsAsyncEnumerable().ToHashSetAsync(cancellationToken).ConfigureAwait(false);
            await dbContext.Set<VariableEntity>().AsNoTracking().Where(v => v.ParentId == null).Select(v => new { v.Name }).ForEachAsync(e => existingNames.Add(e.Name), cancellationToken).ConfigureAwait(false);
            await foreach(var name in ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo).GetByFilterAsync<Equipment, string>(null, e => e.Name, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingNames.Add(name);
            }
            return new PatchEntityInfo<VariableFolderEntity, VariableFolder>(entitiesAndModels, existingNames);
        }

        protected override void ValidatePatchOverride(PatchEntityInfo<VariableFolderEntity, VariableFolder> existingEntityInfo, IPatch<VariableFolder> patch, VariableFolderEntity entity)
        {
            // Only the first Name operation of a patch is checked. A patch with no Name operation,
            // or one that keeps the current name, passes.
            var nameOperation = patch.Operations.FirstOrDefault(p => p.Path == nameof(VariableFolderEntity.Name));
            if (nameOperation == null)
            {
                return;
            }

            var newName = PrimitiveValueConverter.ConvertToString(nameOperation.Value);
            if (newName == entity.Name)
            {
                return;
            }

            // Symbol folders may take a name that is already in use; any other folder gets
            // InvalidNameException. The set also holds the folder's own current name, which is why
            // an unchanged name returns early above.
            if (existingEntityInfo.ExistingNames.Contains(newName) && !entity.IsSymbol)
            {
                throw new InvalidNameException($"Another object with name '{newName}' already exists for Type '{ObjectType}'.");
            }
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<VariableFolderEntity> deleteQuery)
        {
            // Delete changes are built by hand in DeleteByIdsOverrideAsync, so this query builder
            // throws if called.
            throw new NotSupportedException();
        }

        protected override async Task<ChangeResult<VariableFolder>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            var results = CreatePatchResult();
            var ids = uniqueIds.ToHashedSet();
            // Dependent types and variables are collected before any row is removed, because the
            // query looks up each type through its folder.
            await UpdateDependentItemsAsync(ids, dbContext, results.Changes, cancellationToken).ConfigureAwait(false);

            var symbolFolderNamesToDelete = new List<string>(ids.Count);
            // A single pass records a Deleted change for every requested folder that exists and
            // keeps the names of symbol folders. Unknown ids add nothing.
            await dbContext.Set<VariableFolderEntity>().AsNoTracking().Where(e => ids.Contains(e.UniqueId)).ForEachAsync(v =>
            {
                if (v.IsSymbol)
                {
                    symbolFolderNamesToDelete.Add(v.Name);
                }
                results.Changes.Add(ChangeType.Deleted, new ChangeInfo(ObjectType, null, v.UniqueId, v.Name, v.ParentId));
            }, cancellationToken: cancellationToken).ConfigureAwait(false);

            await dbContext.DeleteByIdsAsync<VariableTypeEntity>(ids, cancellationToken).ConfigureAwait(false);

            if(symbolFolderNamesToDelete.Count > 0)
            {
                // For each deleted symbol folder, the first equipment with the same name, if there
                // is one, gets the checksum value below set to "0" and is saved through the driver
                // service. Names with no matching equipment are skipped.
                var driverService = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo);
                foreach (var name in symbolFolderNamesToDelete)
                {
                    var equipment = await driverService.GetEquipmentByName(name).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                    if(equipment != null)
                    {
                        equipment.ChecksumValues["SL_USESCOMPLEXTYPE"] = "0";
                        await driverService.UpdateAsync(equipment,  cancellationToken: cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // Folder rows are removed last, after the change list and the equipment updates have
            // been built from their data.
            await dbContext.DeleteByIdsAsync<VariableFolderEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// Serves both rename and delete. It fills changes in three steps and saves nothing to the
        /// database.
        /// </summary>
        private static async Task UpdateDependentItemsAsync(ICollection<Guid> idsToDelete, DbContext dbContext, ChangeInfoCollection changes, CancellationToken cancellationToken = default)
        {
            // Top-level variable types (Parent null) whose folder is in idsToDelete, keyed by the
            // full name from GetVariableTypeFullName. The key must be unique; a duplicate full
            // name makes ToDictionaryAsync throw.
            var variableTypesToDelete = await dbContext.Set<VariableTypeEntity>().Where(x => x.FolderId != null && x.Parent == null && idsToDelete.Contains(x.FolderId.Value)).Select(e => new VariableTypeEntity { UniqueId = e.UniqueId, Name = e.Name, ParentId = e.ParentId, Dimension = e.Dimension, ParentName = e.Parent.Name, FolderName = e.Folder.Name }).ToDictionaryAsync(x => VariableType.GetVariableTypeFullName(x.FolderName,x.ParentName,x.Name), cancellationToken).ConfigureAwait(false);

            foreach (var variableType in variableTypesToDelete.Values)
            {
                changes.Add(ChangeType.Deleted, new ChangeInfo(ObjectType.VariableType, null, variableType.UniqueId, variableType.Name, variableType.ParentId));
            }

            // Non-symbol variables whose DataType equals one of those full names get
            // RefreshRequested. Their parent list comes from CreateIds, in the order parent, root
            // parent, folder's parent folders, folder.
            var variablesToRefresh = await dbContext.Set<VariableEntity>().Where(x => !x.IsSymbolVariable && x.DataType != null && variableTypesToDelete.Keys.Contains(x.DataType)).ToListAsync(cancellationToken).ConfigureAwait(false);
            foreach (var variable in variablesToRefresh)
            {
                changes.Add(ChangeType.RefreshRequested, new ChangeInfo(ObjectType.Variable, null, variable.UniqueId, variable.Name).WithParents(CreateIds(variable.ParentId, variable.RootParentId, Utils.ConvertStringToIds(variable.FolderParentIds), variable.FolderId)));
            }

            // Non-symbol types whose ElementTypeName refers to a removed type also get
            // RefreshRequested, but only if they have a non-empty Dimension or a parent type.
            var udtVariableTypesToRefresh = await dbContext.Set<VariableTypeEntity>().Where(x => !x.IsSymbolType && x.ElementTypeName != null && variableTypesToDelete.Keys.Contains(x.ElementTypeName) && (!string.IsNullOrEmpty(x.Dimension) || x.ParentId != null)).ToListAsync(cancellationToken).ConfigureAwait(false);
            foreach (var variable in udtVariableTypesToRefresh)
            {
                changes.Add(ChangeType.RefreshRequested, new ChangeInfo(ObjectType.VariableType, null, variable.UniqueId, variable.Name, variable.ParentId));
            }
        }

        protected override VariableFolder ConvertToModel(VariableFolderEntity entity)
        {
            return VariableModelFactory.CreateVariableFolderModel(entity, _propertyObjectFactory);
        }

        protected override VariableFolderEntity ConvertToEntity(VariableFolder model)
        {
            return VariableModelFactory.CreateVariableFolderEntity(model, true, null);
        }

        protected override DbContextBase CreateDbContext()
        {
            return new VariableDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new VariableViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<VariableFolder> models, CancellationToken cancellationToken)
        {
            // One pass over every folder feeds the name generator and id generator, tracks the
            // highest Order and stores name plus parent per id. Full paths are resolved only after
            // that pass, once every parent is known.
            var existingInfo = new VariableFolderExistingEntityInfo();
            var allFolderInfo = new Dictionary<Guid, (string folderName, Guid? parentId)>();
            await foreach (var folder in dbContext.Set<VariableFolderEntity>().AsNoTracking().Select(e=>new { e.UniqueId, e.Id, e.Name, e.Order, e.ParentId }).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingInfo.NameGenerator.AddUsedName(folder.Name);
                existingInfo.IdGenerator.AddUsedNumber(folder.Id);
                existingInfo.MaxOrder = Math.Max(existingInfo.MaxOrder, folder.Order);

                allFolderInfo.Add(folder.UniqueId, (folder.Name, folder.ParentId));

                if (folder.ParentId == null)
                {
                    // Only root folders count toward ExistingCount, which ValidateAdd compares
                    // against the folder limit.
                    existingInfo.ExistingCount++;
                }
            }

            // Every folder gets its dotted full name and ancestor id list, so adds can resolve the
            // path of any existing parent.
            foreach (var variableFolderId in allFolderInfo.Select(f => f.Key))
            {
                var info = GetFolderFullNameWithParentIds(variableFolderId, allFolderInfo);
                existingInfo.VariableFolderNameById.Add(variableFolderId, (info.fullName, info.parentIds));
            }

            var maxVariableOrder = 0L;
            // Variables with no parent reserve their names, because folders and top-level
            // variables share one name space. Variables with no root parent set the highest
            // variable order; UpdateVariables continues numbering from it.
            await dbContext.Set<VariableEntity>().AsNoTracking().Where(v => v.ParentId == null || v.RootParentId == null).Select(v => new { v.Name, v.ParentId, v.RootParentId, v.Order }).ForEachAsync(x =>
            {
                if (x.ParentId == null)
                {
                    existingInfo.NameGenerator.AddUsedName(x.Name);
                }

                if (x.RootParentId == null)
                {
                    maxVariableOrder = Math.Max(maxVariableOrder, x.Order);
                }
            }, cancellationToken).ConfigureAwait(false);
            existingInfo.MaxVariableOrder = maxVariableOrder;

            // Equipment names are reserved too, the same set that renames are checked against.
            await foreach(var name in ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo).GetByFilterAsync<Equipment, string>(null, e => e.Name, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingInfo.NameGenerator.AddUsedName(name);
            }

            var variableFolderNameById = new VariableFoldersFullNameInfo();
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x => variableFolderNameById.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, x.ParentIds)), cancellationToken).ConfigureAwait(false);

            var allUdtTypes = await VariableTypeRepository.GetAllExistingUdtTypes(dbContext, _propertyObjectFactory, variableFolderNameById, cancellationToken: cancellationToken).ConfigureAwait(false);
            // Cast to the concrete Dictionary type; if GetAllExistingUdtTypes returned another
            // IDictionary implementation, this would throw InvalidCastException.
            existingInfo.AllExistingVariableTypes = (Dictionary<string, VariableType>)allUdtTypes;

            return existingInfo;
        }

        /// <summary>
        /// Walks up the parent chain recursively, then builds the name and id list from the root
        /// down. For example, with A a root, B under A and C under B, C gives ("A.B.C", [A, B]) and
        /// A gives ("A", []). Every parent id must be a key in allFolderInfo, and the chain must
        /// end at a folder with no parent.
        /// </summary>
        internal static (string fullName, IList<Guid> parentIds) GetFolderFullNameWithParentIds(Guid folderId, IDictionary<Guid, (string folderName, Guid? parentId)> allFolderInfo)
        {
            var (folderName, parentId) = allFolderInfo[folderId];
            if (!parentId.HasValue)
            {
                return (folderName, new List<Guid>());
            }
            var folderParentIds = new List<Guid>();
            var parentFolderNames = GetFolderFullNameWithParentIds(parentId.Value, allFolderInfo);
            folderParentIds.AddRange(parentFolderNames.parentIds);
            folderParentIds.Add(parentId.Value);
            return (parentFolderNames.fullName + "." + folderName, folderParentIds);
        }

        protected override void ValidateAdd(IList<VariableFolder> models, bool ignoreLimits, ExistingEntityInfo existingEntityInfo)
        {
            // With ignoreLimits set, nothing is checked.
            if (ignoreLimits)
            {
                return;
            }

            int limit = ServiceDependencies.Limits.VariableFolder;

            // Every model in the batch counts, whatever its parent. With a limit of 100 and 98
            // existing root folders, adding 3 gives 101 and throws.
            if (existingEntityInfo.ExistingCount + models.Count > limit)
            {
                throw new ApplicationLimitExceededException(ApplicationLimitVariableFolderKey, limit);
            }
        }

        protected override Task<VariableFolderEntity> PrepareModelsAndChangesForAddAsync(VariableFolder model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo,
            ChangeResult<VariableFolder> results, CancellationToken cancellationToken)
        {
            // Assumes existingEntityInfo came from GetExistingEntityInfoForAddAsync; any other
            // ExistingEntityInfo makes this cast throw.
            var variableFolderExistingEntityInfo = (VariableFolderExistingEntityInfo)existingEntityInfo;

            // AllowNew always gets a fresh GUID, id, order and (through the generators) name.
            // Otherwise the caller's UniqueId and Order are kept unless they are empty or zero.
            if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AllowNew)
            {
                model.UniqueId = Guid.NewGuid();
            }

            model.Name = existingEntityInfo.NameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);
            model.Id = existingEntityInfo.IdGenerator.GetNextId(model.Id, operationOptions.AddOperationOption);

            if (model.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.AllowNew)
            {
                // Order continues from the highest order in the snapshot. For example, with
                // MaxOrder 7 two new folders get 8 and 9, and MaxOrder is left at 9.
                model.Order = ++existingEntityInfo.MaxOrder;
            }

            if (model.ParentId != null)
            {
                // The parent must already be in VariableFolderNameById: either an existing folder
                // or one added earlier in this batch (see the Add below). A child listed before
                // its parent throws KeyNotFoundException.
                var folderNameWithParentIds = variableFolderExistingEntityInfo.VariableFolderNameById[model.ParentId.Value];
                model.SetFullName(folderNameWithParentIds.fullName + "." + model.Name);
                var parentFolderIds = new List<Guid>();
                parentFolderIds.AddRange(folderNameWithParentIds.parentIds);
                parentFolderIds.Add(model.ParentId.Value);
                model.SetParentFolderIds(parentFolderIds);
            }

            if (model.Children.Count > 0)
            {
                UpdateVariables(model, operationOptions, variableFolderExistingEntityInfo, results);
            }

            // Registers the new folder so later models in the same batch can use it as a parent.
            variableFolderExistingEntityInfo.VariableFolderNameById.Add(model.UniqueId, (model.FullName!, model.ParentIds));
            results.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(model));
            return Task.FromResult(ConvertToEntity(model));
        }

        /// <summary>
        /// Sets up the top-level variables of a new folder and, through UpdateChildVariable, their
        /// whole subtrees. Each variable gets a Deleted-free Added change and is pushed to the
        /// cache.
        /// </summary>
        private void UpdateVariables(VariableFolder folder, AddOperationOptions operationOptions,
            VariableFolderExistingEntityInfo variableFolderExistingEntityInfo,
            ChangeResult<VariableFolder> changeResult)
        {
            foreach (var variable in folder.Children)
            {
                if (variable.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AllowNew)
                {
                    variable.UniqueId = Guid.NewGuid();
                }

                variable.FolderId = folder.UniqueId;
                // The folder's full name must already be set, since variable names and FolderName
                // are built from it.
                variable.FolderName = folder.FullName;
                variable.SetFullName(folder.FullName + "." + variable.Name);
                // UdtType is the element type name of the matching entry in
                // AllExistingVariableTypes when DataType names one; otherwise it is null.
                variable.UdtType = (variable.DataType != null && variableFolderExistingEntityInfo.AllExistingVariableTypes.TryGetValue(variable.DataType, out var vType)) ? vType.ElementTypeName : null;

                var folderIds = new List<Guid>();
                folderIds.AddRange(folder.ParentIds);
                folderIds.Add(folder.UniqueId);
                variable.SetFolderIds(folderIds);
                // Top-level variables share one counter across the whole batch, starting after the
                // store's highest variable order.
                variable.Order = ++variableFolderExistingEntityInfo.MaxVariableOrder;

                PatchHelper.PrepareBindingInfos(variable, changeResult, false);
                changeResult.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(variable));
                
                // Each top-level variable starts a fresh counter for its descendants, passed by
                // ref, so the numbering is depth-first pre-order. For example, with children a
                // (which has a1) and b, a gets 1, a1 gets 2 and b gets 3.
                var order = 0;
                UpdateChildVariable(variable, folder, folderIds, operationOptions, changeResult, variableFolderExistingEntityInfo, ref order);
                PushToCache(new Variable[] { variable }, ObjectType.Variable);
            }
        }

        private void UpdateChildVariable(Variable parent, VariableFolder folder, IList<Guid> folderIds, AddOperationOptions operationOptions,
            ChangeResult<VariableFolder> changeResult, VariableFolderExistingEntityInfo variableFolderExistingEntityInfo, ref int order)
        {
            foreach (var variable in parent.Children)
            {
                if (variable.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AllowNew)
                {
                    variable.UniqueId = Guid.NewGuid();
                }

                variable.FolderId = folder.UniqueId;
                // Every descendant points at the top-level variable as its root. A direct child
                // takes the parent's own id, because the top-level variable has no RootParentId of
                // its own here.
                variable.RootParentId = parent.RootParentId ?? parent.UniqueId;
                variable.ParentId = parent.UniqueId;
                variable.FolderName = folder.FullName;
                // The full name is the folder's full name plus the variable's own name; parent
                // variable names are not part of it.
                variable.SetFullName(folder.FullName + "." + variable.Name);
                variable.SetFolderIds(folderIds);
                variable.UdtType = (variable.DataType != null && variableFolderExistingEntityInfo.AllExistingVariableTypes.TryGetValue(variable.DataType, out var vType)) ? vType.ElementTypeName : null;
                variable.Order = ++order;

                // Intermediate variables, as decided by VariableHelper, get no binding info
                // prepared, but they still get an Added change.
                if (!VariableHelper.IsIntermediateVariable(variable))
                {
                    PatchHelper.PrepareBindingInfos(variable, changeResult, false);
                }
                changeResult.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(variable));

                if (variable.Children.Count > 0)
                {
                    UpdateChildVariable(variable, folder, folderIds, operationOptions, changeResult, variableFolderExistingEntityInfo, ref order);
                }

                // Each variable goes to the cache only after its whole subtree has been processed.
                PushToCache(new Variable[] { variable }, ObjectType.Variable);
            }
        }

        protected override IAsyncEnumerable<VariableFolder> GetByIdsOverrideAsync(ICollection<Guid>? ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var variableFolders = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            if (options.IncludeChildren)
            {
                // A null id list passes -1 as the expected count; FillVariablesAsync then starts
                // its list with capacity 1.
                return FillVariablesAsync(variableFolders, dbContext, ids?.Count ?? -1, cancellationToken);
            }

            return variableFolders;
        }

        protected override IAsyncEnumerable<VariableFolder> GetByFilterOverrideAsync(Expression<Func<VariableFolder, bool>>? predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var variableFolders = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            if (options.IncludeChildren)
            {
                return FillVariablesAsync(variableFolders, dbContext, -1, cancellationToken);
            }

            return variableFolders;
        }

        /// <summary>
        /// Reads the whole source before yielding anything, because the variable query needs every
        /// folder id up front. Folders with the same UniqueId are yielded once, in first-seen
        /// order.
        /// </summary>
        private async IAsyncEnumerable<VariableFolder> FillVariablesAsync(IAsyncEnumerable<VariableFolder> variableFolders, DbContext dbContext, int expectedCount, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var variableFolderList = new List<VariableFolder>(Math.Max(1, expectedCount));
            var variableFolderDictionary = new Dictionary<Guid, VariableFolder>();
            await variableFolders.ForEachAsync(g =>
            {
                var previousCount = variableFolderDictionary.Count;
                variableFolderDictionary[g.UniqueId] = g;
                if(previousCount != variableFolderDictionary.Count)
                {
                    variableFolderList.Add(g);
                }
            }, cancellationToken: cancellationToken).ConfigureAwait(false);

            await FillVariablesAsync(variableFolderDictionary, dbContext, cancellationToken).ConfigureAwait(false);

            foreach (var entity in variableFolderList)
            {
                yield return entity;
            }
        }

        private async Task FillVariablesAsync(IDictionary<Guid, VariableFolder> variableFolders, DbContext dbContext, CancellationToken cancellationToken)
        {
            var foldersInfo = new VariableFoldersFullNameInfo();
            // Folder full names and ancestor ids come from FolderFullNameView. A null ParentIds
            // string becomes an empty list.
            await dbContext.Set<FolderFullNameView>().AsNoTracking().ForEachAsync(x => foldersInfo.Add(x.UniqueId, new VariableFolderFullNameAndParentIdsInfo(x.FullName, Utils.ConvertStringToIds(x.ParentIds) ?? new List<Guid>(0))), cancellationToken: cancellationToken).ConfigureAwait(false);

            // Only top-level variables of the requested folders are queried; nested children come
            // with them through GetVariablesIncludingNestedChildrenAsync. The filter guarantees
            // FolderId, so the lookup below can use the null-forgiving FolderId.Value.
            var vars = await VariableRepository.GetVariablesIncludingNestedChildrenAsync(e => e.FolderId != null && variableFolders.Keys.Contains(e.FolderId.Value) && e.ParentId == null, foldersInfo, dbContext, cancellationToken).ConfigureAwait(false);

            var bindingQueryProvider = GetBindingQueryProvider();
            // Sorting by Order decides the order of each folder's Children. Bindings are filled
            // for the variable and every descendant that has any.
            foreach (var v in vars.OrderBy(x => x.Order))
            {
                var model = VariableModelFactory.CreateModel(v, _propertyObjectFactory);
                foreach (var pv in model.EnumerateSelfAndAllChildren())
                {
                    var bindings = bindingQueryProvider.GetByTargetId(pv.UniqueId);
                    if (bindings.Count > 0)
                        ServiceHelper.FillBindingValues(pv, bindings);
                }
                variableFolders[model.FolderId!.Value].Children.Add(model);
            }
        }

        protected override async IAsyncEnumerable<VariableFolder> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Lookup by name cannot attach children; asking for them throws.
            if (options.IncludeChildren)
            {
                throw new InvalidOperationException("IncludeChildren is not supported for VariableFolder");
            }

            // Matches on the stored full name, not the short name, and returns results in folder
            // order.
            await foreach (var variableFolder in dbContext.Set<VariableFolderEntity>().AsNoTracking().Where(e => fullNames.Contains(e.FullName)).OrderBy(e => e.Order).AsAsyncEnumerable().Select(ConvertToModel, cancellationToken).ConfigureAwait(false))
            {
                yield return variableFolder;
            }
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Keyed by UniqueId; the stored ParentIds string is turned into an id list for the
            // metadata.
            return dbContext.Set<VariableFolderEntity>().AsNoTracking().Where(x => objectIds.Contains(x.UniqueId)).Select(x => new ObjectMetadata(ObjectType, null, x.UniqueId, x.FullName, Utils.ConvertStringToIds(x.ParentIds))).ToDictionaryAsync(i => i.UniqueId, cancellationToken);
        }

        protected override ChangeInfo CreateChangeInfo(VariableFolder model)
        {
            // Change infos carry the full name and ancestor folder ids, not the short name.
            return new ChangeInfo(model.Type, model.SubType, model.UniqueId, model.FullName).WithParents(model.ParentIds);
        }

        protected override Task<VariableFolderEntity> PrepareModelsAndChangesForUpdateAsync(VariableFolder model, VariableFolderEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<VariableFolderEntity> existingEntityInfo, ChangeResult<VariableFolder> patchResult, CancellationToken cancellationToken)
        {
            // Full-model updates are rejected; folders change only through patches.
            throw new NotSupportedException("Update operation not supported.");
        }

        internal class VariableFolderExistingEntityInfo : ExistingEntityInfo
        {
            /// <summary>
            /// Running counter for top-level variable orders. It starts at the store's highest
            /// value and is advanced by UpdateVariables.
            /// </summary>
            internal long MaxVariableOrder { get; set; }
            /// <summary>
            /// Full name and ancestor ids per folder id, covering existing folders and those added
            /// so far in the batch.
            /// </summary>
            public Dictionary<Guid, (string fullName, IList<Guid> parentIds)> VariableFolderNameById { get; set; } = new Dictionary<Guid, (string fullName, IList<Guid> parentIds)>();
            /// <summary>
            /// User-defined types keyed by the name that a variable's DataType is matched against
            /// to set UdtType.
            /// </summary>
            public Dictionary<string, VariableType> AllExistingVariableTypes { get; set; } = new Dictionary<string, VariableType>();
        }

        /// <summary>
        /// Gathers ids in a fixed order and skips any that are null. For example, parent P, root R,
        /// folder parents [F1] and folder F give [P, R, F1, F]; a top-level variable in folder F
        /// under F1 gives [F1, F].
        /// </summary>
        private static Guid[] CreateIds(Guid? parentId, Guid? rootParentId, IList<Guid>? folderParentIds, Guid? folderId)
        {
            var ids = new List<Guid>();
            if(parentId.HasValue)
            {
                ids.Add(parentId.Value);
            }
            if (rootParentId.HasValue)
            {
                ids.Add(rootParentId.Value);
            }
            if (folderParentIds != null)
            {
                ids.AddRange(folderParentIds);
            }
            if (folderId.HasValue)
            {
                ids.Add(folderId.Value);
            }
            return ids.ToArray();
        }
    }
}
