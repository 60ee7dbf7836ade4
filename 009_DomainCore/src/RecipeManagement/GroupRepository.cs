/*
 * Stores recipe groups in a database through the shared repository base, converting between group
 * models and entities with a model factory and adding group-specific steps to add, patch, delete
 * and read. Adding first gathers the existing names, numeric ids and maximum orders, then gives
 * each new group its identity, name and number and records change entries for the group, its
 * children and the recipe control record. Patching loads the target entities and the group names
 * per family, rejects Id changes and duplicate names, and reports label changes for ingredients of
 * renamed groups. Updates throw. Reads can optionally fill each group's ingredients and recipes in
 * one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Groups belong to a family; names and numeric ids are generated and checked per family, and
    /// full names take the form Family.Group.
    /// </summary>
    internal class GroupRepository : RepositoryBase<RecipeGroup, GroupEntity>
    {
        /// <summary>
        /// Also passed to the helper, so groups and the children it fills are built through the
        /// same property object factory.
        /// </summary>
        private readonly RecipeModelFactory _modelFactory;
        private readonly RecipeRepoHelper _repoHelper;

        public GroupRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
        {
            // The factory is resolved for this store, so models are created with that store's
            // property definitions.
            var familyObjFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new RecipeModelFactory(familyObjFactory);
            // The helper is used only by FillGroupsAsync to load ingredients and recipes for a
            // batch of groups.
            _repoHelper = new RecipeRepoHelper(this.GetBindingQueryProvider(), _modelFactory);
        }

        public override ObjectType ObjectType => ObjectType.RecipeGroup;
        public override string NamePrefix => nameof(RecipeGroup);

        protected override GroupEntity ConvertToEntity(RecipeGroup model)
        {
            return RecipeModelFactory.ConvertToEntity(model);
        }

        protected override RecipeGroup ConvertToModel(GroupEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        /// <summary>
        /// Paged reads use the same view context as other read queries.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            return CreateViewDbContext();
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new RecipeViewDbContext(this.DbFullPath) { StoreInfo = this.StoreInfo };
        }

        protected override DbContextBase CreateDbContext()
        {
            return new RecipeDbContext(this.DbFullPath) { StoreInfo = this.StoreInfo };
        }

        /// <summary>
        /// After the base caches the groups, each group's ingredients and recipes are cached under
        /// their own object types, so a read that included children also fills the child caches.
        /// </summary>
        protected override void PushToCache(ICollection<RecipeGroup> objects)
        {
            base.PushToCache(objects);
            objects.ForEach(g => {
                PushToCache(g.Ingredients, ObjectType.Ingredient);
                PushToCache(g.Recipes, ObjectType.Recipe);
            });
        }

        /// <summary>
        /// Carries, for one add operation, the family names keyed by family id, alongside the
        /// per-family key generators and order maxima kept by the base type.
        /// </summary>
        private sealed class RecipeDbExistingInfoForAdd : RecipeDbExistingInfoForAddBase
        {
            public IDictionary<Guid, string> FamilyNames { get; }

            public RecipeDbExistingInfoForAdd(IDictionary<Guid, string> familyNames, NameIdPair recipeControlInfo) : base(recipeControlInfo)
            {
                FamilyNames = familyNames;
            }
        }

        /// <summary>
        /// Builds the state that PrepareModelsAndChangesForAddAsync reads for every group in the
        /// batch; the generators and maxima here must be filled before any group is prepared.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<RecipeGroup> models, CancellationToken cancellationToken)
        {
            // The hashed set lets the family name query filter with Contains.
            var familyIds = models.Select(f => f.FamilyId).ToHashedSet();

            // FirstAsync throws when no recipe control row exists, so adding groups needs that row
            // to be present.
            var recipeControlInfo = await dbContext.Set<RecipeControlEntity>().AsNoTracking().Select(e => new NameIdPair(e.UniqueId, e.Name))
                                         .FirstAsync(cancellationToken).ConfigureAwait(false);

            // Only families of the incoming groups are loaded; a group whose family id is missing
            // here fails later at the FamilyNames lookup in PrepareModelsAndChangesForAddAsync.
            var familyIdToName = await dbContext.Set<FamilyEntity>().AsNoTracking().Where(f => familyIds.Contains(f.UniqueId)).Select(f => new { f.UniqueId, f.Name })
                                                 .ToDictionaryAsync(f => f.UniqueId, f => f.Name, cancellationToken).ConfigureAwait(false);

            var existingInfo = new RecipeDbExistingInfoForAdd(familyIdToName, recipeControlInfo);
            // Every stored group is scanned, not only those in the incoming families: names and
            // ids are registered with the generator of their own family, while MaxOrder is the
            // highest order across all families. For example, stored orders 5 and 9 give MaxOrder
            // 9.
            await dbContext.Set<GroupEntity>().AsNoTracking().Select(e => new { e.Name, e.Order, e.Id, e.FamilyId })
                           .ForEachAsync(info => {
                               var generators = existingInfo.GetGroupKeyGenerators(info.FamilyId);
                               generators.NameGenerator.AddUsedName(info.Name);
                               generators.IdGenerator.AddUsedNumber(info.Id);
                               existingInfo.MaxOrder = Math.Max(existingInfo.MaxOrder, info.Order);
                           }, cancellationToken).ConfigureAwait(false);

            // Casting to long? makes MaxAsync return null on an empty table instead of throwing,
            // and GetValueOrDefault turns that into 0.
            existingInfo.RecipeMaxOrder = (await dbContext.Set<RecipeEntity>().AsNoTracking()
                                                     .MaxAsync(v => (long?)v.Order, cancellationToken).ConfigureAwait(false)).GetValueOrDefault();
            existingInfo.IngredientMaxOrder = (await dbContext.Set<IngredientEntity>().AsNoTracking()
                                                         .MaxAsync(v => (long?)v.Order, cancellationToken).ConfigureAwait(false)).GetValueOrDefault();
            return existingInfo;
        }

        /// <summary>
        /// Runs once per incoming group with the shared existing info, so names and ids handed out
        /// earlier in the batch are already taken for later groups of the same family.
        /// </summary>
        protected override Task<GroupEntity> PrepareModelsAndChangesForAddAsync(RecipeGroup group, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<RecipeGroup> results, CancellationToken cancellationToken)
        {
            var familyExistingEntityInfo = (RecipeDbExistingInfoForAdd)existingEntityInfo;
            
            // With the Insert option a new unique id is always assigned, even when the caller
            // supplied one.
            if (group.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Insert)
            {
                group.UniqueId = Guid.NewGuid();
            }

            var generators = familyExistingEntityInfo.GetGroupKeyGenerators(group.FamilyId);

            // Captured before the generator replaces the name, so the default label below applies
            // only when the caller gave no name.
            bool isAutoGeneratedName = string.IsNullOrEmpty(group.Name);
            group.Name = generators.NameGenerator.GetNextName(group.Name, GetNamePrefix(group), operationOptions.AddOperationOption);
            group.Id = generators.IdGenerator.GetNextId(group.Id, operationOptions.AddOperationOption);

            // Indexing throws KeyNotFoundException when the family id was not found while
            // gathering the existing info.
            group.FamilyName = familyExistingEntityInfo.FamilyNames[group.FamilyId];
            
            // If the generator yields the name N, the label becomes N followed by "Label".
            if (isAutoGeneratedName && operationOptions.AddOperationOption == AddOperationOption.Insert)
            {
                group.Label = $"{group.Name}Label";
            }
            
            // The group's change entry is added before its children's entries are prepared.
            results.Changes.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(group));

            // Children are prepared with the same existing info, so they share its per-operation
            // state.
            RecipeModelFactory.PrepareRecipesAndIngredientsWithChangesForAdd(group, operationOptions, results, familyExistingEntityInfo);
                
            // The flag lives on the shared existing info, so the recipe control's FamilyID
            // property change is recorded once per add operation, not once per group.
            if (!familyExistingEntityInfo.IncludedRecipeControlChanges)
            {
                familyExistingEntityInfo.IncludedRecipeControlChanges = true;
                var info = new ChangeInfo(ObjectType.RecipeControl, familyExistingEntityInfo.RecipeControlInfo.UniqueId, familyExistingEntityInfo.RecipeControlInfo.Name);
                info.PropertyFullNames.Add("FamilyID");
                results.Changes.Add(ChangeType.Property, info);
            }
            // The entity is converted after the name, id, family name and label have been set on
            // the model.
            return Task.FromResult(ConvertToEntity(group));
        }

        /// <summary>
        /// The includes make the bulk insert write each group's ingredients, recipes and the
        /// ingredients' recipe data together with the group rows.
        /// </summary>
        protected override InsertOperation<GroupEntity> InsertBulkOverride(DbContext dbContext, IList<GroupEntity> entities)
        {
            return base.InsertBulkOverride(dbContext, entities).Include(g => g.Ingredients)
                       .Include(g => g.Recipes)
                       .Include(g => g.Ingredients.SelectMany(i => i.RecipeData));
        }

        /// <summary>
        /// Existing groups can only be changed through the patch methods below.
        /// </summary>
        protected override Task<ChangeResult<RecipeGroup>> PrepareModelsAndUpdateAsync(IList<RecipeGroup> models, AddOperationOptions operationOptions, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Update operation not supported.");
        }

        protected override Task<GroupEntity> PrepareModelsAndChangesForUpdateAsync(RecipeGroup model, GroupEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<GroupEntity> existingEntityInfo, ChangeResult<RecipeGroup> patchResult, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("Update operation not supported.");
        }

        /// <summary>
        /// Adds to the patch state the existing group names for each family of the patched groups.
        /// </summary>
        private sealed class GroupPatchEntityInfo : PatchEntityInfo<GroupEntity, RecipeGroup>
        {
            public MultiValueDictionary<Guid, string> GroupNameByFamily { get; }

            public GroupPatchEntityInfo(IDictionary<Guid, ModelPair<RecipeGroup, GroupEntity>> models, MultiValueDictionary<Guid, string> groupNameByFamily) : base(models)
            {
                GroupNameByFamily = groupNameByFamily;
            }
        }

        /// <summary>
        /// Loads the groups to patch, keyed by unique id, and the names already used in their
        /// families.
        /// </summary>
        protected override async Task<PatchEntityInfo<GroupEntity, RecipeGroup>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var models = new Dictionary<Guid, ModelPair<RecipeGroup, GroupEntity>>();
            var familyIds = new HashSet<Guid>();

            // Dictionary.Add throws if the same unique id is enumerated twice.
            await EnumerateModelsAsync(uniqueIds, dbContext, null, cancellationToken).ForEachAsync(m => {
                models.Add(m.Entity.UniqueId, m);
                familyIds.Add(m.Entity.FamilyId);

            }, cancellationToken).ConfigureAwait(false);

            // The ordinal comparer treats names that differ only in case as different, so "Dough"
            // and "dough" can coexist.
            var namesByGroup = new MultiValueDictionary<Guid, string>(() => new HashSet<string>(StringComparer.Ordinal));

            // The loaded names include the patched groups' own current names, which is why
            // ValidatePatchOverride skips a Name operation whose value equals the stored name.
            await dbContext.Set<GroupEntity>().AsNoTracking().Where(e => familyIds.Contains(e.FamilyId))
                           .Select(e => new { e.FamilyId, e.Name })
                           .ForEachAsync(e =>
                           {
                               namesByGroup.Add(e.FamilyId, e.Name);
                           }, cancellationToken).ConfigureAwait(false);
            return new GroupPatchEntityInfo(models, namesByGroup);
        }

        /// <summary>
        /// An ingredient's full name contains its group's name, so renaming a group emits an
        /// AlterLabel change for every ingredient of that group.
        /// </summary>
        protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<RecipeGroup>> patches, ChangeResult<RecipeGroup> patchResult)
        {
            // Only operations whose path is exactly "Name" count as renames.
            var renamedGroupIds = patches.Where(p => p.Operations.Any(o => o.Path == "Name"))
                                         .Select(patch => patch.ObjectId).ToList();
            if (renamedGroupIds.Any())
            {
                // This method receives no context, so it opens its own view context and disposes
                // it before returning.
                var dbContext = new RecipeViewDbContext(this.DbFullPath) { StoreInfo = this.StoreInfo };
                await using (dbContext.ConfigureAwait(false))
                {
                    // Each change carries the ingredient's Family.Group.Ingredient full name and
                    // its group and family ids as parents.
                    var querable = dbContext.Set<IngredientEntity>().AsNoTracking()
                                            .Where(ingredientEntity => renamedGroupIds.Contains(ingredientEntity.GroupId))
                                            .Select(ingredientEntity => new ChangeInfo(ObjectType.Ingredient, (string)null, ingredientEntity.UniqueId,
                                                                                       ingredientEntity.FamilyName + "." +
                                                                                       ingredientEntity.GroupName + "." + ingredientEntity.Name)
                                                        .WithParents(new[] { ingredientEntity.GroupId, ingredientEntity.FamilyId }));
                    await patchResult.AdditionalChanges.AddRangeAsync(ChangeType.AlterLabel, querable.AsAsyncEnumerable()).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Loads only the scalar columns plus the family name from the navigation; children are not
        /// loaded for patching.
        /// </summary>
        protected override IQueryable<GroupEntity> BuildQueryForPatchEntity(IQueryable<GroupEntity> queryable)
        {
            return queryable.Select(e => new GroupEntity
            {
                Description = e.Description,
                FamilyId = e.FamilyId,
                Id = e.Id,
                Label = e.Label,
                Name = e.Name,
                Order = e.Order,
                UniqueId = e.UniqueId,
                FamilyName = e.RecipeFamily.Name
            });
        }

        /// <summary>
        /// Checks each operation of one patch against the stored entity before any operation is
        /// applied.
        /// </summary>
        protected override void ValidatePatchOverride(PatchEntityInfo<GroupEntity, RecipeGroup> existingEntityInfo, IPatch<RecipeGroup> patch, GroupEntity entity)
        {
            foreach (var operation in patch.Operations)
            {
                switch (operation.Path)
                {
                    // Any Id operation throws, whatever its value.
                    case nameof(RecipeGroup.Id):
                        throw new NotSupportedException($"Group ID cannot be changed.");
                    case nameof(RecipeGroup.Name):
                        var name = PrimitiveValueConverter.ConvertToString(operation.Value);
                        // A name equal to the stored one is not a rename, so no uniqueness check
                        // applies; later operations in the same patch are still checked.
                        if (name == entity.Name)
                        {
                            // Only this operation is skipped; an Id operation that follows the
                            // Name operation still throws.
                            break;
                        }

                        // If no names were loaded for the group's family, validation ends here for
                        // the whole patch, including any operations after this one.
                        if (!((GroupPatchEntityInfo)existingEntityInfo).GroupNameByFamily.TryGetValue(entity.FamilyId, out var groupInContext))
                            return;

                        // For example, with "Dough" and "Sauce" in a family, renaming Dough to
                        // "Sauce" throws, while "sauce" passes because the comparison is ordinal.
                        if (groupInContext.Contains(name))
                        {
                            throw new InvalidNameException($"Another object with name '{name}' already exists for Type '{this.ObjectType}'.");
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// The patch is applied to the model, with change entries built by CreateChangeInfo, and
        /// the entity is then updated from the patched model.
        /// </summary>
        protected override Task<GroupEntity> PrepareModelsAndPatchResultsAsync(GroupEntity entity, RecipeGroup model, PatchEntityInfo<GroupEntity, RecipeGroup> existingEntityInfo, IPatch<RecipeGroup> patch, ChangeResult<RecipeGroup> patchResults)
        {
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);

            entity = RecipeModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override ChangeInfo CreateChangeInfo(RecipeGroup model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        /// <summary>
        /// After the base deletes the groups, a FamilyID property change for the recipe control
        /// record is added once per delete call; FirstAsync throws if that record is missing.
        /// </summary>
        protected override async Task<ChangeResult<RecipeGroup>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            var results = await base.DeleteByIdsOverrideAsync(uniqueIds, dbContext, deleteOptions, cancellationToken).ConfigureAwait(false);
            var info = await dbContext.Set<RecipeControlEntity>().AsNoTracking()
                                      .Select(e => new NameIdPair(e.UniqueId, e.Name))
                                      .FirstAsync(cancellationToken).ConfigureAwait(false);
            var infoInfo = new ChangeInfo(ObjectType.RecipeControl, info.UniqueId, info.Name);
            infoInfo.PropertyFullNames.Add("FamilyID");
            results.Changes.Add(ChangeType.Property, infoInfo);
            return results;
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<GroupEntity> deleteQuery)
        {
            // Delete changes carry the Family.Group full name and the family id as parent.
            return deleteQuery.Select(e => new ChangeInfo(this.ObjectType, (string)null, e.UniqueId, e.RecipeFamily.Name + "." + e.Name, e.FamilyId));
        }
        
        protected override IAsyncEnumerable<RecipeGroup> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var objects = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            // When ids is null the expected count is -1, and FillGroupsAsync then starts its list
            // with capacity 1.
            return options.IncludeChildren ? FillGroupsAsync(objects, dbContext, ids?.Count ?? -1, cancellationToken) : objects;
        }

        protected override IAsyncEnumerable<RecipeGroup> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var objects = this.GetByNamesCore(fullNames, dbContext, cancellationToken);
            return options.IncludeChildren ? FillGroupsAsync(objects, dbContext, fullNames.Count, cancellationToken) : objects;
        }

        /// <summary>
        /// Matches the Family.Group form built from the stored columns, so a name without the
        /// family part matches nothing; results come back ordered by Order.
        /// </summary>
        private IAsyncEnumerable<RecipeGroup> GetByNamesCore(ICollection<string> fullNames, DbContext dbContext, CancellationToken cancellationToken)
        {
           return dbContext.Set<GroupEntity>().AsNoTracking().Where(e => fullNames.Contains(e.FamilyName + "." + e.Name))
                       .OrderBy(e => e.Order).AsAsyncEnumerable().Select(ConvertToModelWithBindings, cancellationToken);
        }
        
        protected override IAsyncEnumerable<RecipeGroup> GetByFilterOverrideAsync(Expression<Func<RecipeGroup, bool>> predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var groups = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            // A filter gives no expected count, so -1 is passed.
            return options.IncludeChildren ? FillGroupsAsync(groups, dbContext, -1, cancellationToken) : groups;
        }

        /// <summary>
        /// Buffers the whole input before yielding anything, because children are filled for all
        /// groups in one batch before any group is returned.
        /// </summary>
        private async IAsyncEnumerable<RecipeGroup> FillGroupsAsync(IAsyncEnumerable<RecipeGroup> groups, DbContext dbContext, int expectedCount, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Math.Max keeps the capacity at least 1 when the expected count is -1 or 0.
            var groupsList = new List<RecipeGroup>(Math.Max(expectedCount, 1));
            var groupsDictionary = new Dictionary<Guid, RecipeGroup>();
            await groups.ForEachAsync(g =>
            {
                // Comparing counts shows whether the unique id was new, so the list keeps source
                // order with one entry per id.
                var oldCount = groupsDictionary.Count;
                groupsDictionary[g.UniqueId] = g;
                if (oldCount != groupsDictionary.Count)
                {
                    groupsList.Add(g);
                }
            }, cancellationToken).ConfigureAwait(false);

            // Fills ingredients and recipes for every group in the dictionary.
            await _repoHelper.FillIngredientsAndRecipesAsync(groupsDictionary, dbContext, cancellationToken).ConfigureAwait(false);

            foreach (var g in groupsList)
            {
                yield return g;
            }
        }

        /// <summary>
        /// Returns metadata keyed by unique id with the Family.Group full name and family id; ids
        /// with no stored group are absent from the result.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<GroupEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId))
                            .Select(x => new ObjectMetadata(ObjectType.RecipeGroup, (string)null, x.UniqueId, $"{x.FamilyName}.{x.Name}", x.FamilyId))
                            .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }

        /// <summary>
        /// The null check runs in this non-async method, so the ArgumentNullException is thrown at
        /// the call instead of when the task is awaited.
        /// </summary>
        public Task<Dictionary<Guid, RecipeGroupChildCountInfo>> GetRecipeGroupChildrenCountAsync(IEnumerable<Guid> groupIds, CancellationToken cancellationToken = default)
        {
            if (groupIds == null) throw new ArgumentNullException(nameof(groupIds));
            return this.GetRecipeGroupChildrenCountCoreAsync(groupIds, cancellationToken);
        }

        /// <summary>
        /// Counts are computed in the database from the navigation collections; group ids with no
        /// stored group are absent from the result.
        /// </summary>
        private async Task<Dictionary<Guid, RecipeGroupChildCountInfo>> GetRecipeGroupChildrenCountCoreAsync(IEnumerable<Guid> groupIds, CancellationToken cancellationToken)
        {
            var counts = new Dictionary<Guid, RecipeGroupChildCountInfo>();
            // Uses the write context rather than the view context, and disposes it before the
            // counts are returned.
            var dbContext = this.CreateDbContext();
            await using (dbContext.ConfigureAwait(false))
            {
                await dbContext.Set<GroupEntity>().AsNoTracking().Where(x => groupIds.Contains(x.UniqueId))
                               .Select(x => new
                               {
                                   x.UniqueId,
                                   IngredientCount = x.Ingredients.Count,
                                   RecipeCount = x.Recipes.Count
                               })
                               .ForEachAsync(x => {
                                   counts[x.UniqueId] = new RecipeGroupChildCountInfo(x.IngredientCount, x.RecipeCount);
                               }, cancellationToken).ConfigureAwait(false);
            }

            return counts;
        }
    }
}
