/*
 * Stores and reads the local variables of one screen through an EF Core repository base,
 * converting between LocalVariableEntity rows and LocalVariable models with
 * LocalVariableModelFactory. Variables form a tree: roots have a null ParentId and children point
 * at a root. Reads sort rows by the parent's Order and then the row's own Order, and attach
 * children with a second query when asked. Adds count the existing rows against a per-screen limit
 * and rename each new variable through a shared name generator. A list update deletes the stored
 * rows and reinserts the models, while patches go through LocalVariablePatcher and then write the
 * child deletes, updates and inserts it collected.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Repository bound to a single screen: every change record, metadata entry and patch result it
    /// builds carries the screen id given to the constructor.
    /// </summary>
    internal class LocalVariableRepository : RepositoryBase<LocalVariable, LocalVariableEntity>
    {
        /// <summary>
        /// Fixed at construction; returned by GetScreenId and stamped on every ChangeInfo and
        /// ObjectMetadata this class creates.
        /// </summary>
        private readonly Guid _screenId;
        private readonly LocalVariablePatcher _patcher;
        private readonly LocalVariableModelFactory _modelFactory;

        public LocalVariableRepository(Guid screenId, string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // The screen id is checked before it is stored or handed to the patcher.
            screenId.ThrowIfEmpty(nameof(screenId));
            _screenId = screenId;
            // One property object factory, resolved for this store, is shared by the patcher and
            // the model factory.
            IPropertyObjectFactory propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            // The patcher gets the same screen id, so changes it records match the ones made here.
            _patcher = serviceDependencies.ServiceProvider.CreateInstance<LocalVariablePatcher>(_screenId, propertyObjectFactory);
            _modelFactory = serviceDependencies.ServiceProvider.CreateInstance<LocalVariableModelFactory>(propertyObjectFactory);
        }

        public override ObjectType ObjectType => ObjectType.LocalVariable;

        public override string NamePrefix => "Var";

        protected override Guid? GetScreenId() => _screenId;

        protected override InsertOperation<LocalVariableEntity> InsertBulkOverride(DbContext dbContext,
            IList<LocalVariableEntity> entities)
        {
            // Including Children makes the bulk insert also write the child entities attached to
            // each root entity.
            return base.InsertBulkOverride(dbContext, entities)
                .Include(v => v.Children);
        }

        protected override LocalVariable ConvertToModel(LocalVariableEntity entity) => _modelFactory.CreateModel(entity);
        protected override LocalVariableEntity ConvertToEntity(LocalVariable model) => LocalVariableModelFactory.CreateEntity(model);

        /// <summary>
        /// The probe query runs on a regular context that is disposed when the method returns; the
        /// pagination context returned is a separate instance that is not disposed here.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            using DbContextBase dbContext = CreateDbContext();
            dbContext.Set<LocalVariableEntity>().Any();
            return new LocalVariablePaginationDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo
            };
        }

        /// <summary>
        /// Each call builds a new context on the same database file and store info; the caller
        /// disposes it, as DeleteAllAsync does.
        /// </summary>
        protected override DbContextBase CreateDbContext() => new LocalVariableDbContext(DbFullPath)
        {
            StoreInfo = StoreInfo
        };

        /// <summary>
        /// Flattens each variable into itself plus its direct children before caching, so a child
        /// can be found in the cache by its own id. Only one level is walked: children of children
        /// are not added.
        /// </summary>
        protected override void PushToCache(ICollection<LocalVariable> objects)
        {
            PushToCache(objects.SelectMany(variable =>
            {
                return GetSelfAndAllChildren(variable);

                static IEnumerable<LocalVariable> GetSelfAndAllChildren(LocalVariable variable)
                {
                    yield return variable;
                    foreach (var child in variable.Children)
                    {
                        yield return child;
                    }
                }
            }), ObjectType.LocalVariable);
        }

        /// <summary>
        /// A null ids collection means all variables. With IncludeChildren only roots are read here
        /// and FillChildrenAsync attaches the children; without it, every row, roots and children
        /// alike, comes back as a flat sequence.
        /// </summary>
        protected override IAsyncEnumerable<LocalVariable> GetByIdsOverrideAsync(ICollection<Guid>? ids, DbContext dbContext, GetOptions options,
            CancellationToken cancellationToken)
        {
            var query = dbContext.Set<LocalVariableEntity>()
                .AsNoTracking();

            if (ids is null)
            {
                if (options.IncludeChildren)
                {
                    // children are loaded separately when required, hence only root level variables are queried here
                    query = query.Where(e => e.ParentId == null);
                }
            }
            else if (ids.Count == 1) //speading up the query when only 1 variable required
            {
                // A single id uses a plain equality filter instead of Contains.
                var id = ids.First();
                query = query.Where(e => e.UniqueId == id);
            }
            else
            {
                query = query.Where(e => ids.Contains(e.UniqueId));
            }

            // A root sorts by (own Order, -1) and a child by (parent Order, own Order), so every
            // child comes right after its parent. Example: root A has Order 2 and its child Order
            // 0, root B has Order 1; the keys are B(1,-1), A(2,-1), child(2,0).
            var variables = query
                .OrderBy(e => e.Parent == null ? e.Order : e.Parent.Order)
                .ThenBy(e => e.Parent == null ? -1 : e.Order)
                .AsAsyncEnumerable()
                .Select(e => ConvertToModelWithBindings(e), cancellationToken);

            if (options.IncludeChildren)
            {
                // The id count only sets the list capacity in FillChildrenAsync; for a null ids
                // collection 0 is passed.
                return FillChildrenAsync(variables, dbContext, ids?.Count ?? 0, cancellationToken);
            }
            else
            {
                return variables;
            }
        }

        /// <summary>
        /// Names must equal Name exactly. Child rows can match too, and with IncludeChildren such a
        /// child is returned as an entry of its own.
        /// </summary>
        protected override IAsyncEnumerable<LocalVariable> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            var variables = dbContext.Set<LocalVariableEntity>()
                .AsNoTracking()
                .Where(e => fullNames.Contains(e.Name))
                .OrderBy(e => e.Parent == null ? e.Order : e.Parent.Order)
                .ThenBy(e => e.Parent == null ? -1 : e.Order)
                .AsAsyncEnumerable()
                .Select(e => ConvertToModelWithBindings(e), cancellationToken);

            if (options.IncludeChildren)
            {
                return FillChildrenAsync(variables, dbContext, fullNames.Count, cancellationToken);
            }
            else
            {
                return variables;
            }
        }

        protected override IAsyncEnumerable<LocalVariable> GetByFilterOverrideAsync(Expression<Func<LocalVariable, bool>> predicate,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // The base filter result is used as is; children are attached only when asked, with 0
            // as the capacity hint because the result size is unknown.
            var variables = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);

            if (options.IncludeChildren)
            {
                return FillChildrenAsync(variables, dbContext, 0, cancellationToken);
            }
            else
            {
                return variables;
            }
        }

        /// <summary>
        /// Reads the whole input first, then loads in one query every row whose ParentId is one of
        /// the input ids and appends it, in Order, to that parent's Children. Nothing is yielded
        /// until both passes finish, and the input order is kept. Only one level is filled: the
        /// added children get no children of their own.
        /// </summary>
        private async IAsyncEnumerable<LocalVariable> FillChildrenAsync(IAsyncEnumerable<LocalVariable> variables, DbContext dbContext,
            int expectedCount, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            Dictionary<Guid, LocalVariable> variablesDictionary = new();
            // The capacity is at least 1, since 0 is passed when the size is unknown.
            List<LocalVariable> rootLevelVariables = new(Math.Max(expectedCount, 1));  //if zero is passed the capacity is set to 0 which may add more time

            //indexing all the items in dictionary
            await foreach (var variable in variables.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // A repeated UniqueId replaces the dictionary entry without raising the count, so
                // the variable is not listed a second time.
                var currentCount = variablesDictionary.Count; //storing the current number of items to compare the number after addition
                variablesDictionary[variable.UniqueId] = variable;
                if (currentCount != variablesDictionary.Count) //if addition was successful meaning its not duplicate or exists
                {
                    rootLevelVariables.Add(variable);
                }
            }

            //populating children
            var query = dbContext.Set<LocalVariableEntity>().AsNoTracking()
                .Where(e => e.ParentId != null && variablesDictionary.Keys.Contains(e.ParentId.Value))
                .OrderBy(v => v.Order);  //required to ensure correct ordering of children

            await foreach (var child in query.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The filter makes ParentId non-null and ensures the key is in the dictionary, so
                // this lookup cannot miss.
                variablesDictionary[child.ParentId!.Value].Children.Add(ConvertToModelWithBindings(child));
            }

            // Only deduplicated input variables are yielded; children reach the caller only
            // through their parent's Children.
            foreach (var variable in rootLevelVariables)
            {
                yield return variable;
            }
        }

        /// <summary>
        /// Builds metadata for each id found; ids with no row are not in the dictionary. A child
        /// lists its parent id as its only source, and a root has null sources.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<LocalVariableEntity>()
                .AsNoTracking()
                .Where(v => objectIds.Contains(v.UniqueId))
                .Select(v => new { UniqueId = v.UniqueId, ParentId = v.ParentId, Name = v.Name })
                .ToDictionaryAsync(v => v.UniqueId, v =>
                {
                    Guid[]? sources = !v.ParentId.HasValue ? null : new[] { v.ParentId.Value };
                    return new ObjectMetadata(ObjectType.LocalVariable, null, v.UniqueId, v.Name, sources, _screenId);
                }, cancellationToken);
        }

        /// <summary>
        /// Only roots are reported as deleted, so ParentId in these records is always null;
        /// deleting a root also reports nothing for its children.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<LocalVariableEntity> deleteQuery)
        {
            return deleteQuery.Where(v => v.ParentId == null)  //we need not track deletes of child variables
                .Select(v => new ChangeInfo(ObjectType, null, v.UniqueId, v.Name, v.ParentId)
                    .WithScreen(_screenId));
        }

        //this requirement added due to design (entities loaded are tracked thus causes concurreny issues)
        internal async Task DeleteAllAsync(CancellationToken cancellationToken = default)
        {
            // Raw SQL removes every row in the table, roots and children, without loading entities
            // into the change tracker; the statement has no screen filter.
            var dbContext = CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                // The table name comes from the context's entity mapping, not from caller input.
                var command = $"DELETE FROM " + dbContext.GetTableName<LocalVariableEntity>();
                await dbContext.Database.ExecuteSqlRawAsync(command, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Scans every row once. Root names are marked as used, MaxOrder keeps the highest root
        /// Order, and the count takes non-array roots plus all children. Example: one scalar root
        /// and one array root with 3 child rows count as 4, so an array is counted by its child
        /// rows.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<LocalVariable> models, CancellationToken cancellationToken)
        {
            var query = dbContext.Set<LocalVariableEntity>()
                .AsNoTracking()
                .Select(e => new { e.Name, e.Order, e.IsArray, e.ParentId })
                .AsAsyncEnumerable();

            ExistingEntityInfo result = new();

            await foreach (var item in query.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                if (!item.ParentId.HasValue)
                {
                    result.NameGenerator.AddUsedName(item.Name);
                    result.MaxOrder = Math.Max(result.MaxOrder, item.Order);
                    if (!item.IsArray)
                    {
                        result.ExistingCount++;
                    }
                }
                else
                {
                    result.ExistingCount++;
                }
            }

            return result;
        }

        protected override void ValidateAdd(IList<LocalVariable> models, bool ignoreLimits, ExistingEntityInfo existingEntityInfo)
        {
            if (ignoreLimits)
            {
                return;
            }

            // An array counts as its element count from Dimension and a scalar as 1. Example: an
            // array with 10 elements plus two scalars adds 12.
            int newItemsToAdd = models.Sum(m => m.IsArray ? VariableHelper.GetArrayElementCount(m.Dimension) : 1);
            ThrowIfExceedsTheLimit(newItemsToAdd, existingEntityInfo.ExistingCount);
        }

        /// <summary>
        /// The long parameter lets a large array element sum be compared without int overflow in
        /// the addition.
        /// </summary>
        private void ThrowIfExceedsTheLimit(long newItemsToAdd, int existingCount)
        {
            // User-defined limits replace the defaults completely when they are set.
            UserDefinedLimits limits = ServiceDependencies.Limits.UserDefinedLimits ?? ServiceDependencies.Limits.DefaultLimits;
            var maxAllowed = limits.LocalVariablesPerScreen;
            // The limit may be reached but not passed. Example: limit 100 with 95 existing allows
            // 5 more, and 6 throws.
            if (existingCount + newItemsToAdd > maxAllowed)
            {
                throw new ApplicationLimitExceededException("LOCAL_VARIABLES_PER_SCREEN", maxAllowed);
            }
        }

        protected override Task<LocalVariableEntity?> PrepareModelsAndChangesForAddAsync(LocalVariable model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<LocalVariable> results,
            CancellationToken cancellationToken)
        {
            // A variable with an empty id, or any variable added under OverwriteExisting, gets a
            // new id, so an added copy never reuses the incoming id.
            if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.OverwriteExisting)
            {
                model.UniqueId = Guid.NewGuid();
            }

            // DataType must parse to VariableTypes, and None and Apc are refused. A refused model
            // gets a status message and a null entity and is not added.
            if (!model.DataType.TryParseToEnum<VariableTypes>(out var type) || type == VariableTypes.None || type == VariableTypes.Apc)
            {
                operationOptions.AddOrUpdateStatusMessage("INFO_VARIABLES_NOTPASTED", model.Name);
                return Task.FromResult<LocalVariableEntity?>(null);
            }

            //apply the same naming logic to all
            model.Name = existingEntityInfo.NameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);

            // The change is recorded after renaming, so it carries the final name; the patcher
            // then adds the parent and child changes for this model.
            results.Changes.Add(ChangeType.Added, CreateChangeInfo(model));
            _patcher.PrepareParentAndChildrenWithChangesForAdd(model, operationOptions.AddOperationOption, results);
            // Conversion comes after the patcher so the entity reflects what the patcher changed
            // on the model.
            LocalVariableEntity entity = ConvertToEntity(model);
            return Task.FromResult<LocalVariableEntity?>(entity);
        }

        protected override IQueryable<LocalVariableEntity> BuildQueryForPatchEntity(IQueryable<LocalVariableEntity> queryable)
        {
            // Children are loaded with the patched entity so the patcher can compare against the
            // existing child rows.
            return queryable.Include(v => v.Children);
        }

        protected override async Task<IDictionary<Guid, BindingCollection>> GetBindingsForPatchAsync(ICollection<Guid> uniqueIds, CancellationToken cancellationToken)
        {
            IBindingServiceInternal bindingService = GetBindingService();
            return await VariableManagementHelper.GetBindingsForPatchAsync(ObjectType.LocalVariable, uniqueIds, bindingService, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces stored variables instead of editing them: existing rows are loaded, recorded as
        /// deleted and deleted by id, then each model is checked, given its stored Order, recorded
        /// as added with its children and bindings, and bulk-inserted. The cache is refreshed with
        /// the new models at the end.
        /// </summary>
        protected override async Task<ChangeResult<LocalVariable>> PrepareModelsAndUpdateAsync(IList<LocalVariable> models, AddOperationOptions operationOptions, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            List<Guid> uniqueIds = models.Select(m => m.UniqueId).ToList(models.Count);
            UpdateEntityInfo<LocalVariableEntity> existingEntityInfo = await GetExistingEntityInfoForUpdateAsync(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);

            LocalVariablePatchResult result = new(StoreInfo, _screenId);

            int progress = 0;
            int totalCount = models.Count;
            List<LocalVariableEntity> entities = new(models.Count);

            //delete at root level is guaranteed to delete child variables as well
            if (uniqueIds.Count > 0)
            {
                // Deleted changes come from the rows actually found, so an unknown id adds no
                // Deleted entry and instead fails in the loop below.
                result.Changes.AddRange(ChangeType.Deleted, existingEntityInfo.Entities.Values.Select(x => new ChangeInfo(ObjectType, null, x.UniqueId, x.Name, x.ParentId)));
                await dbContext.DeleteByIdsAsync<LocalVariableEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            }

            foreach (var model in models)
            {
                progress++;
                cancellationToken.ThrowIfCancellationRequested();
                // A model whose id had no stored row throws, and the delete above has already run
                // on this context by then.
                LocalVariableEntity? entity = existingEntityInfo.Entities.GetValueOrDefault(model.UniqueId);
                if (entity is null)
                {
                    throw new ObjectNotFoundException(model.UniqueId, ObjectType);
                }

                // Copying the stored Order keeps the variable at its position after it is
                // reinserted.
                model.Order = entity.Order;
                var selfAndAllChildren = model.EnumerateSelfAndAllChildren();
                foreach (var variableObj in selfAndAllChildren)
                {
                    // Bindings and an Added change are prepared for the root and for every nested
                    // child the model enumerates.
                    PrepareBindingInfos(variableObj, result, false);
                    result.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(variableObj, _screenId));
                }
                LocalVariableEntity newEntity = ConvertToEntity(model);
                entities.Add(newEntity);
                operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
            }
            // A closing 1 of 1 marks the preparation stage as complete whatever the model count
            // was.
            operationOptions.ReportProgress(1, 1, "PREPARING_DATA");

            // Changes are only empty when there were no models, so an empty list skips the insert.
            if (result.Changes.Count > 0)
            {
                operationOptions.ReportProgress("SAVING_DATA");
                await InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken).ConfigureAwait(false);
                operationOptions.ReportProgress(1, 1, "SAVING_DATA");
            }

            // Caching the models also caches their direct children through the PushToCache
            // override.
            PushToCache(models);
            operationOptions.ReportStatus();
            return result;
        }

        protected override Task<LocalVariableEntity> PrepareModelsAndChangesForUpdateAsync(LocalVariable model, LocalVariableEntity entity, AddOperationOptions operationOptions,
            UpdateEntityInfo<LocalVariableEntity> existingEntityInfo, ChangeResult<LocalVariable> patchResult, CancellationToken cancellationToken)
        {
            // Updates go through the list-level override above, which deletes and reinserts; this
            // per-item path always throws.
            throw Exceptions.NotSupported("Update operation not supported.");
        }

        protected override ChangeInfo CreateChangeInfo(LocalVariable model) => ChangeInfo.FromPropertyObject(model, _screenId);

        /// <summary>
        /// Unlike the add scan, this one counts a child only when it is not an array and collects
        /// root names in a plain set. Example: an array root with 3 scalar children and one scalar
        /// root gives 4.
        /// </summary>
        protected override async Task<PatchEntityInfo<LocalVariableEntity, LocalVariable>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            Dictionary<Guid, ModelPair<LocalVariable, LocalVariableEntity>> entitiesAndModels = await GetEntitiesAndModels(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false);

            var query = dbContext.Set<LocalVariableEntity>()
                .AsNoTracking()
                .Select(e => new { e.Name, e.Order, e.IsArray, e.ParentId })
                .AsAsyncEnumerable();

            int existingCount = 0;
            HashSet<string> usedNames = new();

            await foreach (var item in query.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                if (!item.ParentId.HasValue)
                {
                    usedNames.Add(item.Name);
                    if (!item.IsArray)
                    {
                        existingCount++;
                    }
                }
                else if (!item.IsArray)
                {
                    existingCount++;
                }
            }

            return new PatchEntityInfo<LocalVariableEntity, LocalVariable>(entitiesAndModels, usedNames)
            {
                ExistingCount = existingCount
            };
        }

        /// <summary>
        /// All patch checks are delegated to the patcher, which gets the existing entities, the
        /// used names and the count.
        /// </summary>
        protected override void ValidatePatches(PatchEntityInfo<LocalVariableEntity, LocalVariable> existingEntityInfo, ICollection<IPatch<LocalVariable>> patches, CancellationToken cancellationToken)
        {
            _patcher.ValidatePatches(existingEntityInfo, patches);
        }

        protected override ChangeResult<LocalVariable> CreatePatchResult() => new LocalVariablePatchResult(StoreInfo, _screenId);

        protected override Task<LocalVariableEntity> PrepareModelsAndPatchResultsAsync(LocalVariableEntity entity, LocalVariable model, PatchEntityInfo<LocalVariableEntity, LocalVariable> existingEntityInfo, IPatch<LocalVariable> patch, ChangeResult<LocalVariable> patchResults)
        {
            // The cast holds because CreatePatchResult always builds a LocalVariablePatchResult.
            LocalVariablePatchResult result = (LocalVariablePatchResult)patchResults;
            // The patcher changes the model and records child work in the result; the root entity
            // is then updated from the changed model.
            _patcher.ApplyPatches(model, patch, result);

            //update entity with changes
            entity = LocalVariableModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override async Task WriteAdditionalPatchDataAsync(DbContext dbContext, ChangeResult<LocalVariable> patchResult, CancellationToken cancellationToken)
        {
            // Same cast as above; the child lists read here were filled by the patcher during
            // ApplyPatches.
            LocalVariablePatchResult customPatchResult = (LocalVariablePatchResult)patchResult;

            // Child deletes run first, then updates, then inserts, and each step is skipped when
            // its list is empty.
            if (customPatchResult.ChildrenIdsToDelete.Count > 0)
            {
                await dbContext.DeleteByIdsAsync<LocalVariableEntity>(customPatchResult.ChildrenIdsToDelete, cancellationToken).ConfigureAwait(false);
            }

            if (customPatchResult.ChildrenToUpdate.Count > 0)
            {
                List<LocalVariableEntity> entities = customPatchResult.ChildrenToUpdate.Select(LocalVariableModelFactory.CreateEntity).ToList(customPatchResult.ChildrenToUpdate.Count);
                await dbContext.UpdateBulk(entities)
                    .ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }

            if (customPatchResult.ChildrenToAdd.Count > 0)
            {
                List<LocalVariableEntity> entities = customPatchResult.ChildrenToAdd.Select(LocalVariableModelFactory.CreateEntity).ToList(customPatchResult.ChildrenToAdd.Count);
                await dbContext.InsertBulk(entities)
                    .ExecuteAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
