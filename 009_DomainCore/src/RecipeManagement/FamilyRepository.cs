/*
 * Stores and loads recipe families through the shared repository base, converting between
 * RecipeFamily models and FamilyEntity rows. Before an add, existing names, ids and order maxima
 * are read into one snapshot. Each family and its groups, recipes and ingredients then get ids,
 * names, order values and change records before bulk insertion with their child collections.
 * Whole-model updates throw, while patches are applied to the model and copied back onto the
 * entity, and a name patch also reports the family's groups and ingredients as renamed. Adds and
 * deletes also record a FamilyID modification on the first recipe control row, and reads can fill
 * in groups and their children afterwards.
 */
using Bellero.Shared.Extensions;
using Microsoft.EntityFrameworkCore;

using EfCore.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

namespace Domain.Core.RecipeManagement
{
    using Common;

    using Internals;

    using PropertySystem;

    internal class FamilyRepository : RepositoryBase<RecipeFamily, FamilyEntity>
    {
        /// <summary>
        /// Snapshot of existing database state for an add. GroupMaxOrder is a running counter on
        /// this shared object, so groups added for several families in one call get consecutive
        /// order values.
        /// </summary>
        private sealed class RecipeDbExistingInfoForAdd : RecipeDbExistingInfoForAddBase
        {
            public long GroupMaxOrder { get; set; }
            public RecipeDbExistingInfoForAdd(NameIdPair recipeControlInfo) : base(recipeControlInfo) { }
        }

        /// <summary>
        /// Converts between models and entities using the property object factory resolved for this
        /// store.
        /// </summary>
        private readonly RecipeModelFactory _modelFactory;
        /// <summary>
        /// Used by FillGroupsAsync to load groups and their children. It is built from the binding
        /// query provider and the model factory.
        /// </summary>
        private readonly RecipeRepoHelper _repoHelper;

        public FamilyRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            IPropertyObjectFactory pof = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new(pof);
            // _modelFactory must already be assigned here because the helper receives it.
            _repoHelper = new(GetBindingQueryProvider(), _modelFactory);
        }

        public override ObjectType ObjectType => ObjectType.RecipeFamily;
        public override string NamePrefix => nameof(RecipeFamily);
        protected override FamilyEntity ConvertToEntity(RecipeFamily model) => RecipeModelFactory.ConvertToEntity(model);
        protected override RecipeFamily ConvertToModel(FamilyEntity entity) => _modelFactory.ConvertToModel(entity);
        /// <summary>
        /// Paging reads go through the view context rather than the writable RecipeDbContext.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext() => CreateViewDbContext();

        protected override DbContextBase CreateViewDbContext() => new RecipeViewDbContext(DbFullPath) { StoreInfo = StoreInfo };

        protected override DbContextBase CreateDbContext() => new RecipeDbContext(DbFullPath) { StoreInfo = StoreInfo };

        /// <summary>
        /// After the base caches the families, every group is cached under RecipeGroup, and each
        /// group's ingredients and recipes are cached under their own object types.
        /// </summary>
        protected override void PushToCache(ICollection<RecipeFamily> objects)
        {
            base.PushToCache(objects);
            PushToCache(objects.SelectMany(c => c.RecipeGroups), ObjectType.RecipeGroup);
            objects.SelectMany(c => c.RecipeGroups).ForEach(g =>
            {
                PushToCache(g.Ingredients, ObjectType.Ingredient);
                PushToCache(g.Recipes, ObjectType.Recipe);
            });
        }

        /// <summary>
        /// Builds the snapshot used by every PrepareModelsAndChangesForAddAsync call in the batch.
        /// FirstAsync throws if the recipe control table is empty, so an add needs that row to
        /// exist.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<RecipeFamily> models, CancellationToken cancellationToken)
        {
            NameIdPair recipeControlInfo= await dbContext.Set<RecipeControlEntity>().AsNoTracking()
                .Select(e => new NameIdPair(e.UniqueId, e.Name))
                .FirstAsync(cancellationToken).ConfigureAwait(false);

            var existingInfo = new RecipeDbExistingInfoForAdd(recipeControlInfo);


            // Every existing family is scanned so that generated names and ids avoid those already
            // used. MaxOrder ends up as the largest family order seen.
            await dbContext.Set<FamilyEntity>().AsNoTracking().Select(e => new { e.Name, e.Order, e.Id })
                .ForEachAsync(info =>
                {
                    existingInfo.NameGenerator.AddUsedName(info.Name);
                    existingInfo.IdGenerator.AddUsedNumber(info.Id);
                    existingInfo.MaxOrder = Math.Max(existingInfo.MaxOrder, info.Order);
                }, cancellationToken)
                .ConfigureAwait(false);
            // The cast to long? makes MaxAsync return null on an empty table instead of throwing,
            // and ?? 0 turns that into 0. For example, with no groups yet the first new group gets
            // order 1.
            existingInfo.GroupMaxOrder = await dbContext.Set<GroupEntity>().AsNoTracking().MaxAsync(v => (long?) v.Order, cancellationToken).ConfigureAwait(false) ?? 0;
            existingInfo.RecipeMaxOrder = await dbContext.Set<RecipeEntity>().AsNoTracking().MaxAsync(v => (long?) v.Order, cancellationToken).ConfigureAwait(false) ?? 0;
            existingInfo.IngredientMaxOrder = await dbContext.Set<IngredientEntity>().AsNoTracking().MaxAsync(v => (long?)v.Order, cancellationToken).ConfigureAwait(false) ?? 0;

            return existingInfo;
        }

        protected override Task<FamilyEntity> PrepareModelsAndChangesForAddAsync(RecipeFamily family, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<RecipeFamily> results, CancellationToken cancellationToken)
        {
            // The cast relies on GetExistingEntityInfoForAddAsync having produced this snapshot
            // type.
            RecipeDbExistingInfoForAdd entityInfo = (RecipeDbExistingInfoForAdd)existingEntityInfo;

            // A new UniqueId is generated when none was given, and also whenever existing objects
            // are overwritten.
            if (family.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.OverwriteExisting)
            {
                family.UniqueId = Guid.NewGuid();
            }
            // Emptiness has to be checked before GetNextName replaces Name. Only unnamed families
            // added in OverwriteExisting mode get a label, built from the generated name plus
            // "Label".
            bool hasNoName = string.IsNullOrEmpty(family.Name);
            family.Name = existingEntityInfo.NameGenerator.GetNextName(family.Name, GetNamePrefix(family), operationOptions.AddOperationOption);
            if (hasNoName && operationOptions.AddOperationOption == AddOperationOption.OverwriteExisting)
            {
                family.Label = family.Name + "Label";
            }

            family.Id = existingEntityInfo.IdGenerator.GetNextId(family.Id, operationOptions.AddOperationOption);

            results.Changes.Add(ChangeType.Added, CreateChangeInfo(family));


            // Groups are prepared after the family's UniqueId and Name are final, because each
            // group copies both.
            PrepareModelsAndChangesForGroups(family, operationOptions, results, entityInfo);
            // The flag lives on the shared snapshot, so only the first family in the batch adds
            // the recipe control change and later ones skip it.
            if (!entityInfo.IncludedRecipeControlChanges)
            {
                entityInfo.IncludedRecipeControlChanges = true;
                ChangeInfo recipeControlChange = new(ObjectType.RecipeControl, entityInfo.RecipeControlInfo.UniqueId, entityInfo.RecipeControlInfo.Name);
                recipeControlChange.PropertyFullNames.Add("FamilyID");
                results.Changes.Add(ChangeType.Modified, recipeControlChange);
            }
            return Task.FromResult(ConvertToEntity(family));
        }

        private void PrepareModelsAndChangesForGroups(RecipeFamily family, AddOperationOptions operationOptions,
            ChangeResult<RecipeFamily> results, RecipeDbExistingInfoForAdd entityInfo)
        {
            // Group name and id generators are fetched for this family's UniqueId rather than
            // taken from the family-level snapshot.
            ExistingEntityInfo groupEntityInfo = entityInfo.GetGroupKeyGenerators(family.UniqueId);

            foreach (var g in family.RecipeGroups)
            {
                // Groups follow the same UniqueId, name and label rules as families.
                if (g.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.OverwriteExisting)
                {
                    g.UniqueId = Guid.NewGuid();
                }
                bool hasNoName = string.IsNullOrEmpty(g.Name);
                g.Name = groupEntityInfo.NameGenerator.GetNextName(g.Name, nameof(RecipeGroup), operationOptions.AddOperationOption);
                if (hasNoName && operationOptions.AddOperationOption == AddOperationOption.OverwriteExisting)
                {
                    g.Label = g.Name + "Label";
                }
                // Pre-increment on the shared counter. If GroupMaxOrder is 5, the first new group
                // gets 6 and the next one gets 7.
                g.Order = ++entityInfo.GroupMaxOrder;
                g.Id = groupEntityInfo.IdGenerator.GetNextId(g.Id, operationOptions.AddOperationOption);
                // These back-references copy the family's final id and name. The renamed-children
                // report in AddAdditionalChangesAsync later reads FamilyId and FamilyName from the
                // group and ingredient tables.
                g.FamilyId = family.UniqueId;
                g.FamilyName = family.Name;

                // Binding infos are prepared before the group's own change record is added.
                PrepareBindingInfos(g, results, false);

                results.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(g));

                // The group's recipes and ingredients are prepared with the same snapshot and
                // result, so their changes join this batch.
                RecipeModelFactory.PrepareRecipesAndIngredientsWithChangesForAdd(g, operationOptions, results, entityInfo);

            }
        }

        /// <summary>
        /// The includes extend the bulk insert to groups, their ingredients and recipes, and each
        /// ingredient's RecipeData. Without them only the family rows would be written.
        /// </summary>
        protected override InsertOperation<FamilyEntity> InsertBulkOverride(DbContext dbContext, IList<FamilyEntity> entities)
        {
            return base.InsertBulkOverride(dbContext, entities)
                .Include(e => e.RecipeGroups)
                .Include(e => e.RecipeGroups.SelectMany(g => g.Ingredients))
                .Include(e => e.RecipeGroups.SelectMany(g => g.Recipes))
                .Include(e => e.RecipeGroups.SelectMany(g => g.Ingredients.SelectMany(i => i.RecipeData)));
        }

        /// <summary>
        /// Whole-model updates are rejected, so changes to an existing family go through patches.
        /// </summary>
        protected override Task<ChangeResult<RecipeFamily>> PrepareModelsAndUpdateAsync(IList<RecipeFamily> models, AddOperationOptions operationOptions, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Update operation not supported.");
        }

        /// <summary>
        /// Rejected for the same reason as PrepareModelsAndUpdateAsync.
        /// </summary>
        protected override Task<FamilyEntity> PrepareModelsAndChangesForUpdateAsync(RecipeFamily model, FamilyEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<FamilyEntity> existingEntityInfo, ChangeResult<RecipeFamily> patchResult, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Update operation not supported.");
        }

        /// <summary>
        /// The patch is applied to the model, with change records created through CreateChangeInfo.
        /// The entity is then refreshed from the patched model, so anything the patch did not touch
        /// keeps the model's current values.
        /// </summary>
        protected override Task<FamilyEntity> PrepareModelsAndPatchResultsAsync(FamilyEntity entity, RecipeFamily model,
            PatchEntityInfo<FamilyEntity, RecipeFamily> existingEntityInfo, IPatch<RecipeFamily> patch, ChangeResult<RecipeFamily> patchResults)
        {
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model),
                patchResults);
            entity = RecipeModelFactory.UpdateEntity(entity, model);

            return Task.FromResult(entity);
        }

        protected override ChangeInfo CreateChangeInfo(RecipeFamily model) => ChangeInfo.FromPropertyObject(model);

        /// <summary>
        /// Only patches with an operation on the Name path count as renames. An empty patch list
        /// returns at once without opening a context.
        /// </summary>
        protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<RecipeFamily>> patches, ChangeResult<RecipeFamily> patchResult)
        {
            var renamedFamilyIds = patches.Where(p => p.Operations.Any(o => o.Path == nameof(RecipeFamily.Name)))
                .Select(patch => patch.ObjectId).ToList();

            if (renamedFamilyIds.Any())
            {
                // This separate view context is owned here and disposed in the finally block, even
                // if enumerating either query throws.
                RecipeViewDbContext dbContext = new RecipeViewDbContext(DbFullPath) { StoreInfo = StoreInfo};

                try
                {
                    // Each group of a renamed family is reported as Renamed, with the full name
                    // "FamilyName.GroupName" and the family id as its parent. The names come from
                    // the stored FamilyName column.
                    await patchResult.AdditionalChanges
                        .AddRangeAsync(ChangeType.Renamed,
                            dbContext.Set<GroupEntity>().AsNoTracking()
                                .Where(groupEntity => renamedFamilyIds.Contains(groupEntity.FamilyId))
                                .Select(groupEntity =>
                                    new ChangeInfo(ObjectType.RecipeGroup, null, groupEntity.UniqueId,
                                        groupEntity.FamilyName + "." + groupEntity.Name, (Guid?) groupEntity.FamilyId))
                                .AsAsyncEnumerable()).ConfigureAwait(false);

                    // Ingredients are matched by their own FamilyId column and reported with a
                    // three-part "Family.Group.Ingredient" name. Their parents are listed as group
                    // id, then family id.
                    await patchResult.AdditionalChanges
                        .AddRangeAsync(ChangeType.Renamed,
                            dbContext.Set<IngredientEntity>().AsNoTracking()
                                .Where(ingredientEntity => renamedFamilyIds.Contains(ingredientEntity.FamilyId))
                                .Select(ingredientEntity =>
                                    new ChangeInfo(ObjectType.Ingredient, null, ingredientEntity.UniqueId,
                                            ingredientEntity.FamilyName + "." + ingredientEntity.GroupName + "." +
                                            ingredientEntity.Name)
                                        .WithParents(new[]
                                            {ingredientEntity.GroupId, ingredientEntity.FamilyId }))
                                .AsAsyncEnumerable())
                        .ConfigureAwait(false);
                }
                finally
                {
                    await dbContext.DisposeAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The base performs the delete, then a FamilyID modification on the first recipe control
        /// row is appended. This happens whatever the delete options were, and FirstAsync throws if
        /// no recipe control row exists.
        /// </summary>
        protected override async Task<ChangeResult<RecipeFamily>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds,
            DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            ChangeResult<RecipeFamily> res = await base.DeleteByIdsOverrideAsync(uniqueIds, dbContext, deleteOptions,
                cancellationToken).ConfigureAwait(false);

            var changeInfo = await dbContext.Set<RecipeControlEntity>()
                .AsNoTracking().Select(e => new NameIdPair(e.UniqueId, e.Name)).FirstAsync(cancellationToken).ConfigureAwait(false);


            ChangeInfo recipeControlChange = new(ObjectType.RecipeControl, changeInfo.UniqueId, changeInfo.Name);
            recipeControlChange.PropertyFullNames.Add("FamilyID");
            res.Changes.Add(ChangeType.Modified, recipeControlChange);

            return res;
        }

        /// <summary>
        /// Deleted families are reported with this repository's object type, their UniqueId and
        /// their Name.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<FamilyEntity> deleteQuery)
        {
            return deleteQuery.Select(e => new ChangeInfo(ObjectType, e.UniqueId, e.Name));
        }

        /// <summary>
        /// Counts every RecipeDataEntity row in the database, not just those of one family. The
        /// context is created for this call and disposed asynchronously by await using.
        /// </summary>
        public async Task<int> GetRecipeDataCountAsync(CancellationToken cancellationToken = default)
        {
            var dbContext = CreateDbContext();
            await using var disposable = dbContext.ConfigureAwait(false);
            return await dbContext.Set<RecipeDataEntity>().AsQueryable().CountAsync(cancellationToken).ConfigureAwait(false);
        }

        protected override IAsyncEnumerable<RecipeFamily> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var families = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            // A null id collection passes -1 as the expected count, which FillGroupsAsync raises
            // to a capacity of 1.
            return options.IncludeChildren ? FillGroupsAsync(families, dbContext, ids?.Count ?? -1, cancellationToken) : families;

        }

        protected override IAsyncEnumerable<RecipeFamily> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var families = base.GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken);
            // Unlike the id overload, fullNames is dereferenced without a null check.
            return options.IncludeChildren ? FillGroupsAsync(families, dbContext, fullNames.Count, cancellationToken) : families;
        }

        protected override IAsyncEnumerable<RecipeFamily> GetByFilterOverrideAsync(System.Linq.Expressions.Expression<Func<RecipeFamily, bool>> predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var families = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            // A filter gives no count hint, so -1 is passed.
            return options.IncludeChildren ? FillGroupsAsync(families, dbContext, -1, cancellationToken) : families;
        }

        /// <summary>
        /// Buffers every family before yielding anything, because groups and children are filled in
        /// one batch call over all families. Nothing is yielded until the whole source has been
        /// read.
        /// </summary>
        private async IAsyncEnumerable<RecipeFamily> FillGroupsAsync(
            IAsyncEnumerable<RecipeFamily> families, 
            DbContext dbContext, 
            int expectedCount,
            [System.Runtime.CompilerServices.EnumeratorCancellationAttribute]CancellationToken cancellationToken)
        {
            // The capacity is at least 1, so a negative or zero hint (-1 or an empty request) is
            // still valid.
            var familyList = new List<RecipeFamily>(Math.Max(expectedCount, 1));
            var familyDictionary = new Dictionary<Guid, RecipeFamily>();
            await families.ForEachAsync(g =>
            {
                // A family joins the list only when the dictionary grows, so repeated UniqueIds
                // appear once, in the order first seen.
                int countBefore = familyDictionary.Count;
                familyDictionary[g.UniqueId] = g;
                if (countBefore != familyDictionary.Count)
                    familyList.Add(g);
            }, false, cancellationToken).ConfigureAwait(false);
            // Must run after the source is fully enumerated, since it works on the complete
            // dictionary.
            await _repoHelper.FillGroupsAndChildrenAsync(familyDictionary, dbContext, cancellationToken).ConfigureAwait(false);

            foreach(var family in familyList) 
                yield return family;
        }

        /// <summary>
        /// Returns metadata only for requested ids found in the database, keyed by UniqueId.
        /// Missing ids are simply absent from the dictionary.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<FamilyEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId))
                .Select(x => new ObjectMetadata(ObjectType, null, x.UniqueId, x.Name))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }
    }
}
