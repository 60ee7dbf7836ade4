using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using VariableFolder = Domain.Core.VariableManagement.VariableFolder;

namespace Domain.Core.VariableManagement
{
    internal partial class VariableRepository: RepositoryBase<Variable, VariableEntity>
    {
        protected override IAsyncEnumerable<Variable> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext,
                                                                            GetOptions options,
                                                                            CancellationToken cancellationToken)
        {
            IQueryable<VariableEntity> query = dbContext.Set<VariableEntity>().AsNoTracking();
            IAsyncEnumerable<Variable> result = null;
            if (ids == null)
            {
                if (options.IncludeChildren)
                {
                    // With no ids and children requested, only top-level rows are read, because
                    // FillChildrenAsync adds the children afterwards.
                    query = query.Where(e => e.ParentId == null);
                }
            }
            else if (ids.Count != 1)
            {
                query = query.Where(e => ids.Contains(e.UniqueId));
            }
            else
            {
                var id = ids.First();
                // A single id is looked up with one synchronous query instead of an IN query. The
                // result still returns as an async sequence so the caller can treat every path the
                // same way.
                VariableEntity entity = query.FirstOrDefault(e => e.UniqueId == id);
                result = entity != null
                    ? new[] { ConvertToModelWithBindings(entity) }.AsAsyncEnumerable()
                    : AsyncEnumerableExtensions.Empty<Variable>();
            }

            result ??= query.AsAsyncEnumerable().Select(ConvertToModelWithBindings, cancellationToken);

            // With null ids there is no count to compare against, so 0 is passed and
            // FillChildrenAsync does not limit the stream.
            return options.IncludeChildren ? FillChildrenAsync(result, dbContext, ids?.Count ?? 0, cancellationToken) : result;
        }

        private async IAsyncEnumerable<Variable> FillChildrenAsync(IAsyncEnumerable<Variable> variables,
                                                                   DbContext dbContext,
                                                                   int expectedCount,
                                                                   [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var received = 0;
            await foreach (var variable in variables.WithCancellation(cancellationToken))
            {
                // The running total counts the variables read, not their elements. Once it passes
                // a positive expectedCount the whole stream ends, and that variable is not yielded.
                received++;
                if (expectedCount > 0 && received > expectedCount)
                {
                    break;
                }

                yield return variable;
                // Only intermediate variables (arrays or structured types) have children stored
                // under them. The children come straight after their parent, in insertion (Id)
                // order.
                if (VariableHelper.IsIntermediateVariable(variable))
                {
                    IAsyncEnumerable<VariableEntity> children =
                        dbContext.Set<VariableEntity>()
                               .Where(x => x.RootParentId == variable.UniqueId ||
                                           (x.FolderParentIds != null && ("," + x.FolderParentIds + ",")
                                            .Contains("," + variable.UniqueId + ",")))
                               .OrderBy(x => x.Id).AsAsyncEnumerable();

                    await foreach (Variable res in CreateModelAndFillBindings(children, cancellationToken))
                    {
                        yield return res;
                    }
                }
            }
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against a CreateDbContextScope member
        // this code base does not have. GetByNamesCoreAsync in VariableRepository.ByNames.cs does this job, and also
        // takes the default options when none are given.
#if UNRESOLVED_API
        protected override async IAsyncEnumerable<Variable> GetByNamesCoreAsync(ICollection<string> fullNames,
                                                                                GetOptions options,
                                                                                [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using var scope = CreateDbContextScope();
            IAsyncEnumerable<Variable> variables = options.IncludeChildren ? GetByNamesWithChildrenAsync(fullNames, (DbContext)scope.DbContext, cancellationToken):
                    GetByNamesWithoutChildrenAsync(fullNames, (DbContext)scope.DbContext, cancellationToken);
            await foreach (Variable variable in variables.WithCancellation(cancellationToken))
            {
                yield return variable;
            }
        }
#endif

        private async IAsyncEnumerable<Variable> GetByNamesWithoutChildrenAsync(ICollection<string> fullNames, DbContext dbContext,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // First the ids of the named variables are resolved, so that their descendants can be
            // found in one ordered pass over all child rows.
            HashSet<Guid> rootVariableIds = await dbContext.Set<VariableEntity>().AsNoTracking()
                                                           .Where(x => fullNames.Contains(x.FullName))
                                                           .Select(x => x.UniqueId).ToHashSetAsync(cancellationToken)
                                                           .ConfigureAwait(false);

            var outputVariables = new HashSet<Guid>();
            IAsyncEnumerable<VariableEntity> childVariablesHierarchy = PrepareChildVariablesHierarchy(rootVariableIds,
                dbContext.Set<VariableEntity>().AsNoTracking().Where(x => x.RootParentId != null).OrderBy(x => x.Id)
                         .AsAsyncEnumerable(),
                cancellationToken);

            await foreach (Variable variable in CreateModelAndFillBindings(childVariablesHierarchy, cancellationToken)
               .WithCancellation(cancellationToken))
            {
                outputVariables.Add(variable.UniqueId);
                yield return variable;
            }

            // Named variables that never came out of the hierarchy pass are fetched again by id,
            // so a name that also came out of the hierarchy pass is not returned twice.
            var ids = rootVariableIds.Except(outputVariables).ToList();
            if (ids.Count <= 0)
            {
                yield break;
            }

            IAsyncEnumerable<VariableEntity> query = dbContext.Set<VariableEntity>().AsNoTracking().Where(x => ids.Contains(x.UniqueId))
                                                              .AsAsyncEnumerable();
            IAsyncEnumerable<Variable> rootVariables = CreateModelAndFillBindings(query, cancellationToken);
            await foreach (Variable variable in rootVariables.WithCancellation(cancellationToken))
            {
                yield return variable;
            }
        }

        private async IAsyncEnumerable<Variable> CreateModelAndFillBindings(IAsyncEnumerable<VariableEntity> entities, 
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (VariableEntity variableEntity in entities.WithCancellation(cancellationToken))
            {
                var variable = ConvertToModelWithBindings(variableEntity);
                yield return variable;
            }
        }

        private async IAsyncEnumerable<Variable> GetByNamesWithChildrenAsync(ICollection<string> fullNames, DbContext dbContext,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            IAsyncEnumerable<VariableEntity> query = dbContext.Set<VariableEntity>().AsNoTracking().Where(x => fullNames.Contains(x.FullName))
                                                              .AsAsyncEnumerable();
            IAsyncEnumerable<Variable> variables = CreateModelAndFillBindings(query, cancellationToken);
            await foreach (Variable variable in variables.WithCancellation(cancellationToken))
            {
                yield return variable;

                if (VariableHelper.IsIntermediateVariable(variable))
                {
                    IAsyncEnumerable<VariableEntity> childQuery = dbContext.Set<VariableEntity>().AsNoTracking()
                                                                           .Where(x => x.RootParentId == variable.UniqueId)
                                                                           .OrderBy(x => x.Id).AsAsyncEnumerable();

                    IAsyncEnumerable<Variable> childVariables = CreateModelAndFillBindings(childQuery, cancellationToken);
                    await foreach (Variable childVariable in childVariables.WithCancellation(cancellationToken))
                    {
                        yield return childVariable;
                    }
                }
            }
        }

        protected override IAsyncEnumerable<Variable> GetByFilterOverrideAsync(Expression<Func<Variable, bool>> predicate,
                                                                               DbContext dbContext, GetOptions options,
                                                                               CancellationToken cancellationToken)
        {
            IAsyncEnumerable<Variable> variablesWithAllChildren = predicate == null
                ? GetVariablesWithAllChildrenAsync(dbContext, cancellationToken)
                : GetVariables(dbContext, cancellationToken, predicate);

            // The full child-including sequence is built before this check, but it is only
            // enumerated when children are requested.
            if (options == null || !options.IncludeChildren)
            {
                return base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            }
            
            return GetVariablesInternal(variablesWithAllChildren, cancellationToken);
        }

        private static async IAsyncEnumerable<Variable> PrepareVariablesIncludingChildren(IAsyncEnumerable<Variable> variablesWithAllChildren,
                                                                                            [EnumeratorCancellation]
                                                                                            CancellationToken cancellationToken)
        {
            // This depends on parents arriving before their descendants. A child whose root or
            // folder parent has not been seen yet is treated as a top-level item or dropped.
            var dictionary = new Dictionary<Guid, Variable>();
            await foreach (var variable in variablesWithAllChildren.WithCancellation(cancellationToken))
            {
                // Array or structure members are attached to their root parent and are not yielded
                // separately.
                if (variable.RootParentId != null && dictionary.TryGetValue(variable.RootParentId.Value, out var rootParent))
                {
                    rootParent.Children.Add(variable);
                    continue;
                }

                if (variable.GetFolderIds() is not { Count: > 0 })
                {
                    yield return variable;
                    dictionary[variable.UniqueId] = variable;
                    continue;
                }

                Variable parentVar = null;
                // Folder parents are searched from the nearest (the last entry) to the outermost,
                // so the variable is attached to its closest known ancestor.
                for (var i = variable.GetFolderIds().Count - 1; i >= 0; i--)
                {
                    if (dictionary.TryGetValue(variable.GetFolderIds()[i], out parentVar))
                    {
                        break;
                    }
                }

                // A variable with folder parents, none of which were seen, is neither attached nor
                // yielded. It is only recorded so that its own descendants can still be attached
                // to it.
                if (parentVar != null)
                {
                    parentVar.Children.Add(variable);
                }

                dictionary[variable.UniqueId] = variable;
            }
        }

        private static async IAsyncEnumerable<VariableEntity> PrepareChildVariablesHierarchy(ICollection<Guid> rootVariableIds,
            IAsyncEnumerable<VariableEntity> allChildren,[EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var outputVariables = new HashSet<Guid>();
            var idsToProcess = new HashSet<Guid>();
            // This is a single forward pass over rows ordered by Id, so a descendant is only
            // caught if its ancestor appeared earlier in the stream.
            await foreach (VariableEntity entity in allChildren.WithCancellation(cancellationToken))
            {
                // A direct match is a child whose root parent or any folder parent is one of the
                // requested ids. Its id is kept so that its own children are matched in later
                // rows.
                if (!outputVariables.Contains(entity.UniqueId) &&
                    (rootVariableIds.Contains(entity.RootParentId ?? Guid.Empty) ||
                     entity.FolderParentIds != null &&
                     CreateIds(null, null, Utils.ConvertStringToIds(entity.FolderParentIds)?.ToList(), null).Intersect(rootVariableIds).Any()))
                {
                    yield return entity;
                    idsToProcess.Add(entity.UniqueId);
                    outputVariables.Add(entity.UniqueId);
                    continue;
                }

                // Otherwise a row is kept only when one of its folder parents was already output,
                // or its root parent was a direct match. All other rows are skipped.
                if ((entity.FolderParentIds == null || !CreateIds(null, null, Utils.ConvertStringToIds(entity.FolderParentIds)?.ToList(), null)
                                                                          .Intersect(outputVariables).Any()) &&
                                                      !(entity.RootParentId != null &&
                                                        idsToProcess.Contains(entity.RootParentId.Value)))
                {
                    continue;
                }
                
                outputVariables.Add(entity.UniqueId);
                yield return entity;
            }
        }

        /// <summary>
        /// Null arguments contribute nothing, so a call with all nulls returns an empty array.
        /// </summary>
        private static Guid[] CreateIds(Guid? parentId, Guid? rootParentId, IList<Guid> folderParentIds, Guid? folderId)
        {
            var ids = new List<Guid>();
            if (parentId != null)
            {
                ids.Add(parentId.Value);
            }

            if (rootParentId != null)
            {
                ids.Add(rootParentId.Value);
            }

            if (folderParentIds != null)
            {
                ids.AddRange(folderParentIds);
            }

            if (folderId != null)
            {
                ids.Add(folderId.Value);
            }

            return ids.ToArray();
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (DbContextBase.GetByIdsAsync, DriverByVariableAsync, DriverIOType, WherePath, WithUdtType,
        // a five-argument VariableUpdateEntityInfo...). GetExistingEntityInfoForUpdateAsync in VariableRepository.ExistingInfoForUpdate.cs does this job.
#if UNRESOLVED_API
        protected override async Task<UpdateEntityInfo<VariableEntity>> GetExistingEntityInfoForUpdateAsync(ICollection<Guid> uniqueIds,
            DbContextBase dbContext, CancellationToken cancellationToken)
        {
            HashSet<Guid> existingIds =
                await dbContext.GetByIdsAsync<VariableEntity>(uniqueIds, cancellationToken, e => e.UniqueId)
                               .ToHashSetAsync(cancellationToken);
            
            // The ids of entities already tracked by this context are treated as existing, and are
            // excluded from the sibling lookups below.
            ICollection<Guid> uniqueIdsToDeleteFromExisingbyDb =
                dbContext.ChangeTracker.Entries<VariableEntity>().Select(x => x.Entity.UniqueId).ToList();

            var allExistingIds = uniqueIds.Concat(uniqueIdsToDeleteFromExisingbyDb).ToList();
            var driver = await dbContext.DriverByVariableAsync(_patcher.Dependencies, existingIds, ObjectType.OpcVariable, cancellationToken);

            DriverIOType driverIo =  await dbContext.GetDriverIoTypeValueAsync(existingIds, cancellationToken);

            Guid[] ids = CreateIds(null, null, null, null);

            IAsyncEnumerable<VariableEntity> existingEntitiesFromDb = AsyncEnumerableExtensions.Empty<VariableEntity>();
            // The guard on ids.Length keeps the ParentId query from running with an empty id list.
            if (ids.Length > 0)
            {
                existingEntitiesFromDb = dbContext.Set<VariableEntity>().AsNoTracking()
                                                                   .Where(x => x.ParentId != null && ids.Contains(x.ParentId.Value) &&
                                                                          !allExistingIds.Contains(x.UniqueId))
                                                                   .AsAsyncEnumerable();
            }

            IAsyncEnumerable<Guid> folderIds =dbContext.Set<VariableEntity>().AsNoTracking()
                                                       .Where(x => x.ParentId == VariableFolder.RootFolderId &&
                                                                   uniqueIds.Contains(x.UniqueId)).Select(x => x.UniqueId).AsAsyncEnumerable();
                  
            List<ValueTuple<Guid,string>> folderParentInfo =await dbContext.Set<VariableEntity>().AsNoTracking().Where(x => !x.IsArray && x.ParentId == null)
                .Join(dbContext.Set<VariableEntity>().AsNoTracking().SelectMany(x => x.Children), x => x.UniqueId, x => x.UniqueId, (x, y) => y)
                .WherePath(uniqueIds, (x, y) => x.ParentId == null || ids.Contains(x.ParentId.Value) &&
                                                !allExistingIds.Contains(y.UniqueId)).Select(x => new ValueTuple<Guid,string>(x.UniqueId, x.FolderParentIds))
                                                .ToListAsync(cancellationToken);

            List<VariableType> allExistingVariableTypes =
                await dbContext.Set<VariableTypeEntity>().AsNoTracking()
                               .WithUdtType().AsModelAsyncEnumerable(e => e.ToModel()).ToListAsync(cancellationToken);

            HashSet<Guid> validForDriverIds =
                dbContext.GetValidateForDriverIds(driver, driverIo.DriverIoType, _patcher.Dependencies);
            return new VariableUpdateEntityInfo(allExistingVariableTypes, existingEntitiesFromDb, folderIds, validForDriverIds,
                folderParentInfo);
        }
#endif

        protected override async Task<ChangeResult<Variable>> PrepareModelsAndUpdateAsync(IList<Variable> models,
                                                                                           AddOperationOptions operationOptions,
                                                                                           DbContextBase dbContext, CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            List<Guid> uniqueIds = models.Select(m => m.UniqueId).ToList(models.Count);
            UpdateEntityInfo<VariableEntity> updateEntityInfo = await GetExistingEntityInfoForUpdateAsync(uniqueIds, dbContext, cancellationToken)
               .ConfigureAwait(false);
            var existingEntityInfo = (VariableUpdateEntityInfo)updateEntityInfo;

            var result = new VariableChangeResult(StoreInfo);
            var progress = 0;
            var totalCount = models.Count;
            var entities = new List<VariableEntity>(models.Count);
            foreach (Variable model in models)
            {
                // A model in a folder whose full name is still just its bare name gets the stored
                // folder name restored, so the full name becomes "Folder.Name".
                if (model.FolderId.HasValue && model.Name == model.FullName &&
                    existingEntityInfo.Entities.TryGetValue(model.UniqueId, out VariableEntity existingEntity))
                {
                    model.FolderName = existingEntity.FolderName;
                    model.SetFullName(model.FolderName + "." + model.Name);
                }
            }

            // The old rows, including their nested children, are recorded as deletions before they
            // are deleted, because the change list needs their names and parent ids.
            UpdateChangeCollectionWithDeletedEntities(existingEntityInfo.Entities.Values, result);
            if (uniqueIds.Count > 0)
            {
                // Update is done as delete then reinsert. The existing rows must be read before
                // this point, because the loop below depends on them.
                await dbContext.DeleteByIdsAsync<VariableEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            }

            foreach (Variable model in models)
            {
                progress++;
                cancellationToken.ThrowIfCancellationRequested();

                // Every model being updated must already exist; otherwise the whole update fails
                // here, after the deletion has already run.
                VariableEntity existing = existingEntityInfo.Entities.GetValueOrDefault(model.UniqueId) ??
                                          throw new ObjectNotFoundException(model.UniqueId, ObjectType);

                _patcher.PrepareParentAndChildrenWithChangesForIsArrayAdd(model, operationOptions.AddOperationOption);
                if (model.IsUdtType && existingEntityInfo.AllExistingVariableTypes.TryGetValue(model.DataType, out VariableType variableType))
                {
                    _patcher.UpdateVariableModelOnAdd(model, variableType, operationOptions.AddOperationOption,
                        existingEntityInfo, new VariableChangeResult(StoreInfo));
                }

                // The stored Order is kept, so replacing a variable does not move it in the list.
                model.Order = existing.Order;

                foreach (Variable modelNode in model.EnumerateSelfAndAllChildren())
                {
                    if (VariableHelper.IsIntermediateVariable(modelNode))
                    {
                        // Intermediate nodes do not hold values of their own, so the values of
                        // their bound single-value properties are cleared.
                        modelNode.EnumerateAllBoundProperties().Select(p => p.Item1).OfType<ISingleValueProperty>()
                                 .ForEach(p => p.SetValue(null));
                    }
                    else
                    {
                        PrepareBindingInfos(modelNode, result, false);
                    }

                    result.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(modelNode));
                }

                ClearParentDeviceAddressIfTagNode(existingEntityInfo.DriversById, existingEntityInfo.EquipmentsByName, model);
                VariableEntity entity = ConvertToEntity(model);
                entities.Add(entity);

                operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
            }

            operationOptions.ReportProgress(1, 1, "PREPARING_DATA");
            // The insert is skipped when nothing changed. The cache push and status report still
            // run.
            if (result.Changes.Count > 0)
            {
                operationOptions.ReportProgress("SAVING_DATA");
                await InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken).ConfigureAwait(false);
                operationOptions.ReportProgress(1, 1, "SAVING_DATA");
            }

            PushToCache(models);
            operationOptions.ReportStatus();
            return result;
        }

        private static void UpdateChangeCollectionWithDeletedEntities(IEnumerable<VariableEntity> entities,
                                                                      VariableChangeResult result)
        {
            result.Changes.AddRange(ChangeType.Deleted, entities.EnumerateHierarchy(e=>e.Children)
                                                                 .Select(entity => new ChangeInfo(ObjectType.Variable, entity.UniqueId, entity.FullName)
                                                                    .WithParent(entity.ParentId)
                                                                    .WithParent(entity.RootParentId)
                                                                    .WithParent(entity.FolderId)
                                                                    .WithParents(Utils.ConvertStringToIds(entity.FolderParentIds))));
        }

        protected override Task<VariableEntity> PrepareModelsAndChangesForUpdateAsync(Variable model, VariableEntity entity,
            AddOperationOptions operationOptions, UpdateEntityInfo<VariableEntity> existingEntityInfo,
            ChangeResult<Variable> patchResult, CancellationToken cancellationToken)
        {
            // Updates go through PrepareModelsAndUpdateAsync, which replaces the per-entity path;
            // reaching this method is always an error.
            throw Exceptions.InvalidOperation("The calling method is overriden , so method should not be called", null);
        }

        // Left out of the build (UNRESOLVED_API is never defined): written against members this code base
        // does not have (GetVariableWithUdtTypeAndDriverInfoAsync, DriverByVariableAsync, VariableFolder.RootFolderId,
        // ExistingVariableInfo.LoadExistingData, CacheManager...). GetExistingEntityInfoForAddAsync in
        // VariableRepository.ExistingInfoForAdd.cs does this job.
#if UNRESOLVED_API
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext,
            IList<Variable> models, CancellationToken cancellationToken)
        {
            List<UdtVariableInfoResult> variableWithUdtType =
                await dbContext.GetVariableWithUdtTypeAndDriverInfoAsync(_patcher.Dependencies, models.Select(_ => _.UniqueId), cancellationToken);
            // The root folder is always loaded, so models without a FolderId still find their name
            // scope.
            var folderIds = new HashSet<Guid> {VariableFolder.RootFolderId};
            UpdateFolderIdsFromVariables(models, folderIds);
            Dictionary<Guid, PropertyObject> foldersById = await dbContext.GetByFolderIdsAsync<VariableFolderEntity>(folderIds, cancellationToken, x => x.UniqueId);
            var folderNameById = new Dictionary<Guid, VariableFolderFullNameAndParentIdsInfo>();
            var nameGeneratorByFolderId = new Dictionary<Guid, UniqueNameGenerator>();
            var driver = await dbContext.DriverByVariableAsync(_patcher.Dependencies, null, ObjectType.OpcVariable, cancellationToken);


            List<VariableEntity> folderEntities =await dbContext.Set<VariableEntity>().AsNoTracking()
                                                                .Where(x => x.IsArray || x.ParentId != null)
                                                                .Select(x => new VariableEntity
                                                                {
                                                                    UniqueId = x.UniqueId,
                                                                    Owner = x.Owner,
                                                                    Name = x.Name,
                                                                    FullName = x.FullName,
                                                                    IsArray = x.IsArray,
                                                                    ParentId = x.ParentId,
                                                                    FolderName = x.FolderName,
                                                                    FolderParentIds = x.FolderParentIds,
                                                                    FolderId = x.UniqueId
                                                                }).ToListAsync(cancellationToken);

            Dictionary<Guid, VariableEntity> rootFolderEntity = folderEntities.Where(x => x.ParentId == null).Join(folderEntities.SelectMany(x => x.Children),x=>x.UniqueId, x=>x.UniqueId,(x,y)=>y)
                .ToDictionary(x => x.FolderId, x => x);


            foreach (VariableEntity variableEntity in folderEntities)
            {
                // Removing the name leaves the owner plus folder path. If the name text also
                // occurs inside the path, every occurrence is removed.
                string nameWithFolderName = variableEntity.FullName.Replace(variableEntity.Name, string.Empty);
                if (!(variableEntity.IsArray || variableEntity.ParentId != null))
                {
                    continue;
                }

                string matchedFolderRightPartOfName = nameWithFolderName.Replace(variableEntity.Owner, string.Empty);
                // Rows whose full name holds nothing beyond the owner and a separator have no
                // folder part, and get no folder entry.
                if (string.IsNullOrWhiteSpace(matchedFolderRightPartOfName) || string.IsNullOrEmpty(matchedFolderRightPartOfName) ||
                    matchedFolderRightPartOfName == ObjectNameConstants.NameSeparator.ToString())
                {
                    continue;
                }

                string[] existingNames = variableEntity.FullName.Split(ObjectNameConstants.NameSeparator);
                // The folder name is the full name without its last segment; for example "A.B.C"
                // gives "A.B".
                folderNameById[variableEntity.FolderId] =
                    new VariableFolderFullNameAndParentIdsInfo(string.Join(ObjectNameConstants.NameSeparator.ToString(), existingNames, 0,
                                                                          existingNames.Length - 1), variableEntity.Id, variableEntity.FolderParentIds);
            }

            foreach (Variable model in models)
            {
                Guid folderId = model.FolderId ?? Guid.Empty;
                // There is one name generator per folder, built once, so names stay unique across
                // all the models added to that folder in this batch.
                if (!nameGeneratorByFolderId.ContainsKey(folderId))
                {
                    HashSet<string> nameForCheck;
                    if (model.FolderId != null)
                    {
                        nameForCheck = foldersById.TryGetValue(folderId, out PropertyObject variableFolderEntity)
                            ? new HashSet<string>{ variableFolderEntity.FullName }
                            : await GetVariableNamesInFolderAsync(dbContext, folderId, rootFolderEntity.Values, cancellationToken);
                    }else
                    {
                        // Models at the root check their names against the names of every array or
                        // child row loaded above.
                        nameForCheck = folderEntities.Select(x => x.Name).ToHashSet();
                    }

                    nameGeneratorByFolderId[folderId] = new UniqueNameGenerator(nameForCheck);

                }
            }

            var result = new ExistingVariableInfo(driver, variableWithUdtType, foldersById, await GetMaxOrderAsync(dbContext, cancellationToken),
                folderNameById, nameGeneratorByFolderId);
            result.LoadExistingData(ServiceDependencies.CacheManager);
            return result;
        }
#endif

        private void ThrowIfExceedsTheLimit(long newItemsToAdd, int existingCount)
        {
            var maxLimit = VariableHelper.GetVariableMaxLimit(ServiceDependencies.Limits);
            if (existingCount + newItemsToAdd > maxLimit)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_VARIABLE", maxLimit);
            }
        }

        protected override async Task<ChangeResult<Variable>> PrepareModelsAndAddAsync(IList<Variable> models,
                                                                                        AddOperationOptions operationOptions,
                                                                                        DbContext dbContext, CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            ExistingEntityInfo existingEntityInfo = await GetExistingEntityInfoForAddAsync(dbContext, models, cancellationToken)
               .ConfigureAwait(false);
            
            return await PrepareModelsAndAddAsync(models, operationOptions, dbContext, existingEntityInfo, cancellationToken)
               .ConfigureAwait(false);
        }

        protected async Task<ChangeResult<Variable>> PrepareModelsAndAddAsync(IList<Variable> models,
                                                                                        AddOperationOptions operationOptions,
                                                                                        DbContext dbContext, ExistingEntityInfo existingEntityInfo, CancellationToken cancellationToken)
        {
            var result = new VariableChangeResult(StoreInfo);
            var entities = new List<VariableEntity>(models.Count);
            var progress = 0;
            var idx = 0;
            var totalCount = models.Count;
            var toAddCountIncludingChildren = 0;
            // Index-based loop because a model whose UDT preparation fails is removed from the
            // list in place; the index only advances when the model is kept.
            while (idx < models.Count) //don't use foreach as we may delete some items
            {
                Variable model = models[idx];
                progress++;
                cancellationToken.ThrowIfCancellationRequested();

                VariableEntity entity = await PrepareModelsAndChangesForAddAsyncCore(model, operationOptions,
                        existingEntityInfo, result)
                   .ConfigureAwait(false);

                if (entity == null)
                {
                    models.RemoveAt(idx);
                    continue;
                }

                idx++;

                // Orders must not be negative. An order of 0 means unset and gets the next order
                // after the current maximum.
                if(entity.Order < 0)
                {
                    throw Exceptions.InvalidOperation("Order must be positive number", null);
                }
                // Pasted copies always go to the end, even when they carry an order, so that they
                // do not collide with the order of their source.
                if (entity.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.Paste)
                {
                    entity.Order = ++existingEntityInfo.MaxOrder;
                }

                entities.Add(entity);

                operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
                // NoOfElements on the model holds the total count of nested children. The table
                // has no such column: reads take it from VariableView, which counts the element rows.
                var childrenCount = VariableHelper.GetAllChildrenCount(model);
                model.NoOfElements = childrenCount;
                if (operationOptions.IgnoreLimits)
                {
                    continue;
                }
                // A scalar counts as 1, and a structure counts as its child total. Example: 900
                // existing, a limit of 1000, and adding a 50-element array then a 60-element array
                // gives a running total of 110, which fails on the second add.
                toAddCountIncludingChildren += childrenCount == 0 ? 1 : childrenCount;
                ThrowIfExceedsTheLimit(toAddCountIncludingChildren, existingEntityInfo.ExistingCount);
            }

            var variableInfo = (ExistingVariableInfo)existingEntityInfo;
            UpdateDriverNameInBindings(result, variableInfo.EquipmentsByName);


            if (entities.Any())
            {
                await InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken).ConfigureAwait(false);
            }

            PushToCache(models);
            operationOptions.ReportStatus();
            return result;
        }

        protected override Task<VariableEntity> PrepareModelsAndChangesForAddAsync(Variable model, AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo, ChangeResult<Variable> results, CancellationToken cancellationToken)
        {
            return PrepareModelsAndChangesForAddAsyncCore(model, operationOptions, existingEntityInfo, (VariableChangeResult)results);
        }

        private Task<VariableEntity> PrepareModelsAndChangesForAddAsyncCore(Variable model, AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo, VariableChangeResult variableChangeResult)
        {
            var variableInfo = (ExistingVariableInfo)existingEntityInfo;
            // A paste always gets a fresh id, so the copy never reuses the id of its source.
            if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Paste)
            {
                model.UniqueId = Guid.NewGuid();
            }

            // Models without a folder are looked up under Guid.Empty, the key their generator is
            // stored under.
            UniqueNameGenerator nameGenerator = variableInfo.NameGeneratorByFolderId[model.FolderId ?? Guid.Empty];
            model.Name = nameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);

            string fullName = model.Name;
            string folderName = string.Empty;
            var folderParentIds = new List<Guid>();
            if (model.FolderId != null)
            {
                // A folder path that is not in the map throws KeyNotFoundException, which stops
                // the whole add.
                VariableFolderFullNameAndParentIdsInfo folderInfo = variableInfo.VariableFolderNameById[model.FolderId.Value];
                folderName = folderInfo.FullName;
                folderParentIds.AddRange(folderInfo.ParentIds);
                // The folder parent ids run from the outermost to the nearest, with the model's
                // own folder last. The fetch path depends on this order when it searches from the
                // end.
                folderParentIds.Add(model.FolderId.Value);
                fullName = folderName.AppendObjectName(model.Name);
            }

            model.FolderName = folderName;
            model.SetFolderIds(folderParentIds);
            model.SetFullName(fullName);
            _patcher.PrepareParentAndChildrenWithChangesForIsArrayAdd(model, operationOptions.AddOperationOption);

            // When a structured type cannot be applied, the model is skipped (null is returned)
            // instead of failing the batch, and a status message names it.
            if (model.IsUdtType && !PrepareUdtEntitiesForAdd(model, operationOptions, variableInfo))
            {
                return Task.FromResult(default(VariableEntity));
            }

            foreach (Variable modelNode in model.EnumerateSelfAndAllChildren())
            {
                if (VariableHelper.IsIntermediateVariable(modelNode))
                {
                    modelNode.EnumerateAllBoundProperties().ForEach(x =>
                    {
                        if (x.Item1 is SingleValueProperty property)
                        {
                            property.Value = null;
                        }
                    });
                }
                else
                {
                    PrepareBindingInfos(modelNode, variableChangeResult, false);
                }

                variableChangeResult.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(modelNode));
            }

            ClearParentDeviceAddressIfTagNode(variableInfo.DriversById, variableInfo.EquipmentsByName, model);
            return Task.FromResult(ConvertToEntity(model));
        }

        private static void UpdateDriverNameInBindings(VariableChangeResult variableChangeResult,
            Dictionary<string, Equipment> equipmentsByName)
        {
            // A binding text ends in an equipment name. The segment just before it is replaced
            // with that equipment's driver name.
            foreach (BindingInfo bindingInfo in variableChangeResult.BindingsToCreate.Where(x => x.Type == BindingType.EquipmentAndDriverName))
            {
                string[] segments = bindingInfo.BindingText.SplitObjectNames();
                if (segments.Length <= 1 || !equipmentsByName.TryGetValue(segments[segments.Length - 1], out Equipment? equipment))
                {
                    continue;
                }

                segments[segments.Length - 2] = equipment.DriverName;
                bindingInfo.BindingText = segments.CombineObjectNames();
            }
        }

        private bool PrepareUdtEntitiesForAdd(Variable model, AddOperationOptions operationOptions, ExistingVariableInfo variableInfo)
        {
            if (variableInfo.AllExistingVariableTypes.TryGetValue(model.DataType, out VariableType? variableType))
            {
                try
                {
                    _patcher.UpdateVariableModelOnAdd(model, variableType, operationOptions.AddOperationOption,
                        variableInfo, new VariableChangeResult(StoreInfo));
                    return true;
                }
                catch (UdtTypeMismatchException)
                {
                }
            }

            operationOptions.AddOrUpdateStatusMessage("INFO_VARIABLES_NOTPASTED", model.Name);
            return false;
        }
    }
}
