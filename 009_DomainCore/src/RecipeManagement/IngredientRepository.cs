/*
 * Stores recipe ingredients through the repository base, supplying the Entity Framework contexts,
 * entity/model conversion and ingredient-specific steps for add, patch, delete, reads, ordering
 * and swapping. An add first gathers per-group lookups into an IngredientExistingInfo: group
 * names, recipe id maps, used names and defaults for bound variables. Each ingredient is then
 * named, linked to its group and given recipe data for the recipes of its group before it is
 * converted to an entity. A patch loads the entities with their recipe data plus the names in the
 * affected groups, checks renames for clashes, and writes changed recipe data after the main
 * patch. Reads buffer their results, drop repeated ids and then attach bound variable info and
 * recipe data, while insert-at-position and swap move the Order column with raw SQL inside a
 * transaction.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BindingType = Domain.Core.BindingSystem.BindingType;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Ingredient repository over IngredientEntity rows; full update throws, so ingredients change
    /// through the add, patch, delete and order methods here.
    /// </summary>
    internal class IngredientRepository : RepositoryBase<Ingredient, IngredientEntity>
    {
        /// <summary>
        /// Turns entities into Ingredient models using the property object factory of this store;
        /// set once in the constructor.
        /// </summary>
        private readonly RecipeModelFactory _modelFactory;

        #region Constructors

        /// <summary>
        /// Resolves the property object factory for the given store, so models built by
        /// ConvertToModel use that store's factory.
        /// </summary>
        public IngredientRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
        {
            var objectFactory = serviceDependencies.ServiceFactory.GetService<PropertySystem.IPropertyObjectFactory>(storeInfo);
            _modelFactory = new RecipeModelFactory(objectFactory);
        }

        #endregion Constructors

        #region Properties

        public override ObjectType ObjectType => ObjectType.Ingredient;

        /// <summary>
        /// Prefix handed to the name generator through GetNamePrefix when an added ingredient needs
        /// a generated name.
        /// </summary>
        public override string NamePrefix => "Ingredient";

        #endregion Properties

        #region Protected Methods - Base Overrides

        protected override IngredientEntity ConvertToEntity(Ingredient model) => RecipeModelFactory.ConvertToEntity(model);

        protected override Ingredient ConvertToModel(IngredientEntity entity) => _modelFactory.ConvertToModel(entity);

        #region CreateDbContext

        /// <summary>
        /// Paged reads use the same view context as the other reads, while writes go through
        /// CreateDbContext.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext() => CreateViewDbContext();

        protected override DbContextBase CreateViewDbContext() => new RecipeViewDbContext(DbFullPath) { StoreInfo = StoreInfo };

        protected override DbContextBase CreateDbContext() => new RecipeDbContext(DbFullPath) { StoreInfo = StoreInfo };

        #endregion CreateDbContext

        #region Add

        /// <summary>
        /// Builds the lookup state that PrepareModelsAndChangesForAddAsync reads for each model:
        /// per-group info and name generators, recipe id maps per group, the current largest Order
        /// and default-value info for every variable named by a binding. Only groups referenced by
        /// the models are loaded, and groups missing from the database get no entries.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<Ingredient> models, CancellationToken cancellationToken)
        {
            var groupIds = new HashSet<Guid>();
            var variableNames = new HashSet<string>();
            models.ForEach(model =>
            {
                groupIds.Add(model.GroupId);

                // Only binding values carry a variable name; other values and empty binding text
                // add nothing.
                var value = model.Value as PropertySystem.BindingValue;
                var variableName = value?.BindingText ?? string.Empty;
                if (!string.IsNullOrEmpty(variableName))
                    variableNames.Add(variableName);
            });

            var existingInfo = new IngredientExistingInfo();
            // Each found group gets its own ExistingEntityInfo, used here only for its name
            // generator, so names are made unique per group rather than across the table.
            await dbContext.Set<GroupEntity>().AsNoTracking().Where(e => groupIds.Contains(e.UniqueId))
                .Select(e => new GroupInfo(e.UniqueId, e.Name, e.FamilyId, e.RecipeFamily.Name))
                .ForEachAsync(g =>
                {
                    existingInfo.GroupInfoById[g.GroupId] = g;
                    existingInfo.Generators[g.GroupId] = new ExistingEntityInfo();
                }, cancellationToken)
                .ConfigureAwait(false);

            // Maps, per group, each recipe's numeric Id to its UniqueId; PrepareRecipeData later
            // creates one recipe data entry per pair.
            await dbContext.Set<RecipeEntity>().AsNoTracking().Where(e => groupIds.Contains(e.GroupId))
                .Select(e => new { e.UniqueId, e.Id, e.GroupId }).ForEachAsync(e =>
                {
                    if (!existingInfo.RecipeIdMapByGroup.TryGetValue(e.GroupId, out var groupMap))
                        existingInfo.RecipeIdMapByGroup[e.GroupId] = groupMap = new Dictionary<long, Guid>();
                    groupMap[e.Id] = e.UniqueId;
                }, cancellationToken).ConfigureAwait(false);

            // Registers every existing ingredient name with its group's generator so GetNextName
            // avoids them.
            await dbContext.Set<IngredientEntity>().AsNoTracking().Where(e => groupIds.Contains(e.GroupId))
                .Select(e => new { e.Name, e.GroupId }).ForEachAsync(info => existingInfo.Generators[info.GroupId].NameGenerator.AddUsedName(info.Name), cancellationToken).ConfigureAwait(false);

            // Largest Order across all ingredients, or 0 when the table is empty;
            // InsertIngredientsCoreAsync overwrites it with its own starting point.
            existingInfo.MaxOrder = await dbContext.Set<IngredientEntity>().AsNoTracking().MaxAsync(v => (long?)v.Order, cancellationToken).ConfigureAwait(false) ?? 0L;

            // Variables are fetched by full name in one query and keyed by FullName, matching the
            // binding texts collected above.
            var variableService = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IVariableService>>().GetService(StoreInfo);
            var variableDictionary = await variableService.GetByFilterAsync<Variable>(v => variableNames.Contains(v.FullName), cancellationToken: cancellationToken)
                .ToDictionaryAsync(v => v.FullName, v => new VariableDefaultValueInfo(v.InputRange, v.Source is PropertySystem.BindingValue, v.InitialValue, v.Min, v.Max, v.DataType), cancellationToken: cancellationToken).ConfigureAwait(false);

            existingInfo.VariableInfo.AddRange(variableDictionary);
            return existingInfo;
        }

        /// <summary>
        /// Prepares one ingredient for insert and records an Added change. The ingredient's group
        /// must have been found by GetExistingEntityInfoForAddAsync, because its GroupId is looked
        /// up with dictionary indexers that throw on a missing key.
        /// </summary>
        protected override Task<IngredientEntity> PrepareModelsAndChangesForAddAsync(Ingredient ingredient, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo,
            ChangeResult<Ingredient> results, CancellationToken cancellationToken)
        {
            var existingInfo = (IngredientExistingInfo)existingEntityInfo;
            // Copy-paste always gets a fresh id so the pasted ingredient does not reuse the
            // source's UniqueId.
            if (ingredient.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.CopyPaste)
                ingredient.UniqueId = Guid.NewGuid();

            VariableDefaultValueInfo variableInfo = null;

            var generator = existingInfo.Generators[ingredient.GroupId];

            var groupInfo = existingInfo.GroupInfoById[ingredient.GroupId];

            var variableName = (ingredient.Value as PropertySystem.BindingValue)?.BindingText ?? string.Empty;
            if (!string.IsNullOrEmpty(variableName))
            {
                if (existingInfo.VariableInfo.TryGetValue(variableName, out var value))
                    variableInfo = value;
            }
            var initialValue = string.Empty;
            var generateRecipeIngredientName = false;
            // Captured before the generator fills in a name, because only copy-paste ingredients
            // that arrived without a name get values derived from their variable.
            var nameWasEmpty = string.IsNullOrEmpty(ingredient.Name);

            // Makes the name unique among the names already registered for this group; the group
            // and family names are then copied from the group lookup.
            ingredient.Name = generator.NameGenerator.GetNextName(ingredient.Name, GetNamePrefix(ingredient), operationOptions.AddOperationOption);
            ingredient.GroupName = groupInfo.GroupName;
            ingredient.FamilyId = groupInfo.FamilyId;
            ingredient.FamilyName = groupInfo.FamilyName;

            if (nameWasEmpty && operationOptions.AddOperationOption == AddOperationOption.CopyPaste)
            {
                generateRecipeIngredientName = true;

                // For numeric variables the input range comes from the variable when its input
                // range is enabled, otherwise from the full range of its type. A data type that
                // does not parse, or is not numeric, leaves InputMin and InputMax unchanged.
                if (variableInfo != null && Enum.TryParse(variableInfo.DataType, out VariableTypes variableType) && variableType.IsNumericVariableType())
                {
                    ingredient.InputMin = (variableInfo.InputRangeEnabled ? variableInfo.Min : (object)VariableManagement.VariableHelper.GetMinValue(variableType)).ConvertToString();
                    ingredient.InputMax = (variableInfo.InputRangeEnabled ? variableInfo.Max : (object)VariableManagement.VariableHelper.GetMaxValue(variableType)).ConvertToString();
                }

                // The variable's initial value becomes this ingredient's value in every recipe,
                // via PrepareRecipeData with generateRecipeIngredientName set; a generated name N
                // gives the label N + "Label".
                initialValue = RecipeRepoHelper.GetVariableInitialValueForRecipe(variableInfo);
                ingredient.Label = ingredient.Name + "Label";
            }

            // A group without recipes gets an empty map, so the ingredient ends up with no recipe
            // data.
            if (!existingInfo.RecipeIdMapByGroup.TryGetValue(ingredient.GroupId, out var groupRecipeIdMap))
                groupRecipeIdMap = new Dictionary<long, Guid>();
            PrepareRecipeData(ingredient, groupRecipeIdMap, initialValue, generateRecipeIngredientName);
            results.Changes.Add(ChangeType.Added, CreateChangeInfo(ingredient));
            return Task.FromResult(ConvertToEntity(ingredient));
        }

        /// <summary>
        /// Rebuilds RecipeData so it holds exactly one entry per recipe in recipeIdMap, in map
        /// order. Existing entries are reused by matching Id, recipes without an entry get an empty
        /// value, and entries whose Id is not in the map are dropped. When
        /// setRecipeValueFromVariable is true, existing values are ignored and every entry takes
        /// variableInitialValue. Example: map {1:A, 2:B} and existing data with Ids 2 and 7 yields
        /// entry 1 (empty) and entry 2 (kept).
        /// </summary>
        private static void PrepareRecipeData(Ingredient ingredient, IDictionary<long, Guid> recipeIdMap, string variableInitialValue, bool setRecipeValueFromVariable)
        {
            // ToDictionary throws if the incoming data holds two entries with the same Id.
            var existingRecipeData = ingredient.RecipeData.ToDictionary(d => d.Id);
            ingredient.RecipeData.Clear();
            ingredient.RecipeData.EnsureCapacity(existingRecipeData.Count);
            foreach (var recipeInfo in recipeIdMap)
            {
                var recipeData = setRecipeValueFromVariable ? new RecipeData() { Value = variableInitialValue } :
                existingRecipeData.GetValueOrDefault(recipeInfo.Key) ?? new RecipeData() { Value = string.Empty };
                // Each entry is restamped with the recipe's UniqueId and the ingredient's current
                // id and name, so it follows the new id or generated name set earlier.
                recipeData.Id = recipeInfo.Key;
                recipeData.RecipeId = recipeInfo.Value;
                recipeData.IngredientId = ingredient.UniqueId;
                recipeData.IngredientName = ingredient.Name;
                ingredient.RecipeData.Add(recipeData);
            }
        }

        protected override InsertOperation<IngredientEntity> InsertBulkOverride(DbContext dbContext, IList<IngredientEntity> entities) => base.InsertBulkOverride(dbContext, entities).Include(i => i.RecipeData); //automatically update recipe data with ingredients

        #endregion Add

        #region Update

        /// <summary>
        /// Full-model updates are rejected; ingredient changes in this repository go through the
        /// patch methods.
        /// </summary>
        protected override Task<ChangeResult<Ingredient>> PrepareModelsAndUpdateAsync(IList<Ingredient> models, AddOperationOptions operationOptions, DbContextBase dbContext, CancellationToken cancellationToken) => throw new NotSupportedException("Update operation not supported.");

        protected override Task<IngredientEntity> PrepareModelsAndChangesForUpdateAsync(Ingredient model, IngredientEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<IngredientEntity> existingEntityInfo, ChangeResult<Ingredient> patchResult, CancellationToken cancellationToken) => throw new NotSupportedException("Update operation not supported.");

        #endregion Update

        #region Patch

        /// <summary>
        /// Loads the entities to patch together with their recipe data, and every ingredient name
        /// in the groups those entities belong to. Recipe data is read with change tracking and
        /// attached to each entity through the callback given to EnumerateModelsAsync, before the
        /// model pair is produced.
        /// </summary>
        protected override async Task<PatchEntityInfo<IngredientEntity, Ingredient>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var recipeData = new MultiValueDictionary<Guid, RecipeDataEntity>();
            await dbContext.Set<RecipeDataEntity>().AsQueryable().Where(e => uniqueIds.Contains(e.IngredientId))
                .ForEachAsync(e => recipeData.Add(e.IngredientId, e), cancellationToken).ConfigureAwait(false);

            var models = new Dictionary<Guid, ModelPair<Ingredient, IngredientEntity>>();
            var groupIds = new HashSet<Guid>();
            await EnumerateModelsAsync(uniqueIds, dbContext, ingredientEntity =>
            {
                if (recipeData.TryGetValue(ingredientEntity.UniqueId, out var dataItems))
                    ingredientEntity.RecipeData.AddRange(dataItems);
            }, cancellationToken).ForEachAsync(m =>
            {
                models.Add(m.Entity.UniqueId, m);
                groupIds.Add(m.Entity.GroupId);
            }, false, cancellationToken).ConfigureAwait(false);

            // Names are kept in ordinal, case-sensitive sets per group for the clash check in
            // ValidatePatchOverride.
            var namesByGroup = new MultiValueDictionary<Guid, string>(() => new HashSet<string>(StringComparer.Ordinal));
            await dbContext.Set<IngredientEntity>().AsNoTracking().Where(e => groupIds.Contains(e.GroupId)).Select(e => new { e.GroupId, e.Name })
                .ForEachAsync(e => namesByGroup.Add(e.GroupId, e.Name), cancellationToken).ConfigureAwait(false);

            return new IngredientExistingInfoForPatch(models, namesByGroup);
        }

        /// <summary>
        /// Patch lookup state extended with the names present in each affected group, which
        /// ValidatePatchOverride reads.
        /// </summary>
        private sealed class IngredientExistingInfoForPatch : PatchEntityInfo<IngredientEntity, Ingredient>
        {
            public MultiValueDictionary<Guid, string> ExistingNamesByGroup { get; }

            public IngredientExistingInfoForPatch(IDictionary<Guid, ModelPair<Ingredient, IngredientEntity>> models, MultiValueDictionary<Guid, string> existingNamesByGroup) : base(models, null)
            {
                ExistingNamesByGroup = existingNamesByGroup;
            }
        }

        /// <summary>
        /// Rejects a rename when another ingredient in the same group already uses the new name.
        /// Patches without a Name operation, renames to the current name, and groups with no loaded
        /// names pass unchecked. Example: renaming 'A' to 'B' in a group holding 'A' and 'B' throws
        /// InvalidNameException.
        /// </summary>
        protected override void ValidatePatchOverride(PatchEntityInfo<IngredientEntity, Ingredient> existingEntityInfo, IPatch<Ingredient> patch, IngredientEntity entity)
        {
            var nameOperation = patch.Operations.FirstOrDefault(p => p.Path == nameof(PropertySystem.PropertyObject.Name));
            if (nameOperation == null)
                return;

            var newName = nameOperation.Value.ConvertToString();
            // If old name is new name, return; no validation needed.
            if (newName == entity.Name)
                return;

            if (!((IngredientExistingInfoForPatch)existingEntityInfo).ExistingNamesByGroup.TryGetValue(entity.GroupId, out var namesInGroup))
                return;

            if (namesInGroup.Contains(newName))
                throw new InvalidNameException($"Another object with name '{newName}' already exists for Type '{ObjectType}'.");
        }

        /// <summary>
        /// Projects only the columns the patch works with, filling FamilyId, FamilyName and
        /// GroupName from the group and family navigations; RecipeData is attached separately in
        /// GetExistingEntityInfoForPatchAsync.
        /// </summary>
        protected override IQueryable<IngredientEntity> BuildQueryForPatchEntity(IQueryable<IngredientEntity> queryable) => queryable.Select(e => new IngredientEntity
        {
            Description = e.Description,
            FamilyId = e.RecipeGroup.FamilyId,
            FamilyName = e.RecipeGroup.RecipeFamily.Name,
            GroupId = e.GroupId,
            GroupName = e.RecipeGroup.Name,
            InputMax = e.InputMax,
            InputMin = e.InputMin,
            InputMode = e.InputMode,
            Label = e.Label,
            Name = e.Name,
            Order = e.Order,
            OverwriteInputRange = e.OverwriteInputRange,
            UniqueId = e.UniqueId
        });

        /// <summary>
        /// Patch results are RecipePatchResult, which PrepareModelsAndPatchResultsAsync and
        /// WriteAdditionalPatchDataAsync cast back to; a different result type here would make
        /// those casts throw.
        /// </summary>
        protected override ChangeResult<Ingredient> CreatePatchResult() => new RecipePatchResult<Ingredient>(StoreInfo);

        /// <summary>
        /// Applies the patch to the model, collecting change info and recipe data updates into the
        /// shared result, then copies the model's values onto the entity.
        /// </summary>
        protected override Task<IngredientEntity> PrepareModelsAndPatchResultsAsync(IngredientEntity entity, Ingredient model, PatchEntityInfo<IngredientEntity, Ingredient> existingEntityInfo, IPatch<Ingredient> patch, ChangeResult<Ingredient> patchResults)
        {
            var recipePatchResults = (RecipePatchResult<Ingredient>)patchResults;
            RecipePatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), recipePatchResults);
            entity = RecipeModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        #endregion Patch

        #region Change Info

        protected override ChangeInfo CreateChangeInfo(Ingredient model) => ChangeInfo.FromPropertyObject(model);

        /// <summary>
        /// Writes the recipe data collected while patching in one bulk update on the same context;
        /// when nothing was collected no database call is made.
        /// </summary>
        protected override Task WriteAdditionalPatchDataAsync(DbContext dbContext, ChangeResult<Ingredient> patchResult, CancellationToken cancellationToken)
        {
            var recipePatchResults = (RecipePatchResult<Ingredient>)patchResult;
            return recipePatchResults.RecipeDataToUpdate.Count > 0 ? dbContext.UpdateBulk(recipePatchResults.RecipeDataToUpdate).ExecuteAsync(cancellationToken) : Task.CompletedTask;
        }

        #endregion Change Info

        #endregion Protected Methods - Base Overrides

        #region Public Methods

        /// <summary>
        /// Not async, so a null list or a startingOrder below 1 throws right away rather than
        /// inside the returned task.
        /// </summary>
        public Task<ChangeResult<Ingredient>> InsertIngredientsAsync(IList<Ingredient> models, Guid groupId, long startingOrder, AddOperationOptions operationOptions, CancellationToken cancellationToken = default)
        {
            models.ThrowIfNull(nameof(models));
            if (startingOrder < 1)
                throw Exceptions.ArgumentOutOfRange(nameof(startingOrder));

            return InsertIngredientsCoreAsync(models, groupId, startingOrder, operationOptions, cancellationToken);
        }

        /// <summary>
        /// Inserts the models at startingOrder inside one transaction. Copy-paste first opens a gap
        /// of models.Count positions; then the existing info is loaded, MaxOrder is replaced by
        /// startingOrder - 1 instead of the table-wide maximum, the batch is validated and added,
        /// and the transaction commits. An exception before the commit leaves the transaction
        /// uncommitted when it is disposed.
        /// </summary>
        private async Task<ChangeResult<Ingredient>> InsertIngredientsCoreAsync(IList<Ingredient> models, Guid groupId,
            long startingOrder, AddOperationOptions operationOptions, CancellationToken cancellationToken)
        {
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            await using var dbContext = CreateDbContext();
            await using var trans = await dbContext.BeginTransactionForBulkInsertAsync(cancellationToken).ConfigureAwait(false);
            operationOptions.HasTransaction = true;

            // Shifts rows at or after startingOrder by models.Count through negative values, then
            // flips negative orders back. Example: startingOrder 3 with two models turns orders 3
            // and 4 into -5 and -6, then into 5 and 6, leaving 3 and 4 free.
            // ExecuteSqlInterpolatedAsync sends the interpolated values as parameters.
            if (operationOptions.AddOperationOption == AddOperationOption.CopyPaste)
            {
                FormattableString sql =
                    $@"UPDATE ingredients SET [Order] = -([Order] +
{models.Count}) WHERE GroupId = {groupId} AND [Order] >= {startingOrder};
UPDATE ingredients SET [Order] = -[Order] WHERE [Order] <= -1;";
                await dbContext.Database.ExecuteSqlInterpolatedAsync(sql, cancellationToken).ConfigureAwait(false);
            }
            var existingInfo = (IngredientExistingInfo)await GetExistingEntityInfoForAddAsync(dbContext, models, cancellationToken).ConfigureAwait(false);
            existingInfo.MaxOrder = startingOrder - 1;
            ValidateAdd(models, operationOptions.IgnoreLimits, existingInfo);
            var results = await PrepareModelsAndAddCoreAsync(models, operationOptions, dbContext, existingInfo, cancellationToken).ConfigureAwait(false);
            await trans.CommitAsync(cancellationToken).ConfigureAwait(false);
            return results;
        }

        #endregion Public Methods

        #region Swap

        /// <summary>
        /// Swaps the Order values of two ingredients of one group in a transaction and returns
        /// ValueChanged entries for both.
        /// </summary>
        public async Task<ChangeInfoCollection> SwapOrderAsync(Guid ingredient1UniqueId, Guid ingredient2UniqueId, Guid groupId, CancellationToken cancellationToken = default)
        {
            await using var dbContext = CreateDbContext();
            await using var trans = await dbContext.BeginTransactionForBulkInsertAsync(cancellationToken).ConfigureAwait(false);
            var changes = await SwapOrderCoreAsync(ingredient1UniqueId, ingredient2UniqueId, groupId, dbContext, cancellationToken).ConfigureAwait(false);
            await trans.CommitAsync(cancellationToken).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Returns an empty collection, changing nothing, when either ingredient is not found in
        /// the given group.
        /// </summary>
        private async Task<ChangeInfoCollection> SwapOrderCoreAsync(Guid ingredient1UniqueId, Guid ingredient2UniqueId, Guid groupId, DbContext dbContext, CancellationToken cancellationToken)
        {
            var changes = CreateChangeCollection();
            var groupInfo = await dbContext.Set<GroupEntity>().AsQueryable().Where(e => e.UniqueId == groupId).Select(e => new { e.Name, e.FamilyId, FamilyName = e.RecipeFamily.Name }).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            var ingredient1 = await dbContext.Set<IngredientEntity>().AsQueryable().Where(e => e.GroupId == groupId && e.UniqueId == ingredient1UniqueId).Select(e => new { e.Name, e.Order })
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (ingredient1 == null)
                return changes;

            var ingredient2 = await dbContext.Set<IngredientEntity>().AsQueryable().Where(e => e.GroupId == groupId && e.UniqueId == ingredient2UniqueId).Select(e => new { e.Name, e.Order })
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (ingredient2 == null)
                return changes;

            // Ingredient2 is negated first so the two rows never hold the same Order between
            // statements. Example: with orders 2 and 5, ingredient2 goes 5 to -5, ingredient1
            // becomes 5, then ingredient2 becomes 2.
            FormattableString sql =
                $@"UPDATE ingredients SET [Order] = -[Order] WHERE [UniqueId] = {ingredient2UniqueId};
UPDATE ingredients SET [Order] = {ingredient2.Order} WHERE [UniqueId] = {ingredient1UniqueId};
UPDATE ingredients SET [Order] = {ingredient1.Order} WHERE [UniqueId] = {ingredient2UniqueId};";
            await dbContext.Database.ExecuteSqlInterpolatedAsync(sql, cancellationToken).ConfigureAwait(false);
            // Change paths combine the family, group and ingredient names; the names read before
            // the swap still hold because only Order changes.
            var path = PropertyObjectExtensions.CombineNames(new[] { groupInfo.FamilyName, groupInfo.Name, ingredient1.Name });
            changes.Add(ChangeType.ValueChanged, new ChangeInfo(ObjectType.Ingredient, null, ingredient1UniqueId, path, groupId, groupInfo.FamilyId));
            path = PropertyObjectExtensions.CombineNames(new[] { groupInfo.FamilyName, groupInfo.Name, ingredient2.Name });
            changes.Add(ChangeType.ValueChanged, new ChangeInfo(ObjectType.Ingredient, null, ingredient2UniqueId, path, groupId, groupInfo.FamilyId));
            return changes;
        }

        /// <summary>
        /// Change collections carry the store and the current screen id.
        /// </summary>
        private ChangeInfoCollection CreateChangeCollection() => new ChangeInfoCollection(StoreInfo, GetScreenId());

        #endregion Swap

        #region Delete

        /// <summary>
        /// Builds the change info for each deleted row in the same query, with a Family.Group.Name
        /// path taken from the navigations.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<IngredientEntity> deleteQuery) => deleteQuery.Select(e => new ChangeInfo(ObjectType, null, e.UniqueId, e.RecipeGroup.RecipeFamily.Name + "." + e.RecipeGroup.Name + "." + e.Name, e.GroupId, e.RecipeGroup.FamilyId));

        #endregion Delete

        #region GetByIds

        /// <summary>
        /// Base results pass through FillVariableInfoAndRecipeDataAsync; recipe data is added only
        /// when IncludeAdditionalData is set, and the id count sizes the buffer.
        /// </summary>
        protected override IAsyncEnumerable<Ingredient> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var ingredients = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            return FillVariableInfoAndRecipeDataAsync(ingredients, options.IncludeAdditionalData, ids?.Count ?? 0, dbContext, cancellationToken);
        }

        #endregion GetByIds

        #region GetByName

        protected override IAsyncEnumerable<Ingredient> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var ingredients = GetByNamesCore(fullNames, dbContext, cancellationToken);
            return FillVariableInfoAndRecipeDataAsync(ingredients, options.IncludeAdditionalData, fullNames.Count, dbContext, cancellationToken);
        }

        /// <summary>
        /// Matches full names against FamilyName.GroupName.Name built from the entity columns,
        /// ordered by Order; fullNames.Count is used above only as a capacity hint.
        /// </summary>
        private IAsyncEnumerable<Ingredient> GetByNamesCore(ICollection<string> fullNames, DbContext dbContext, CancellationToken cancellationToken) => dbContext.Set<IngredientEntity>().AsNoTracking()
                    .Where(e => fullNames.Contains(e.FamilyName + "." + e.GroupName + "." + e.Name))
                    .OrderBy(e => e.Order).AsAsyncEnumerable()
                    .Select(ConvertToModelWithBindings, cancellationToken);

        #endregion GetByName

        #region GetByFilter

        /// <summary>
        /// Filtered results always get bound variable info; no size hint is known, so 0 is passed.
        /// </summary>
        protected override IAsyncEnumerable<Ingredient> GetByFilterOverrideAsync(Expression<Func<Ingredient, bool>> predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var ingredients = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            return FillVariableInfoAndRecipeDataAsync(ingredients, options.IncludeAdditionalData, 0, dbContext, cancellationToken);
        }

        #endregion GetByFilter

        #region GetByPage

        /// <summary>
        /// Paged results always include recipe data, whatever the request asks for.
        /// </summary>
        protected override IAsyncEnumerable<Ingredient> GetByPageOverrideAsync(PageRequest pageRequest, DbContext dbContext, PaginationQueryString paginationQueryString, CancellationToken cancellationToken)
        {
            var ingredients = base.GetByPageOverrideAsync(pageRequest, dbContext, paginationQueryString, cancellationToken);
            return FillVariableInfoAndRecipeDataAsync(ingredients, true, 0, dbContext, cancellationToken);
        }

        #endregion GetByPage

        #region FillAdditionalInfo

        /// <summary>
        /// Buffers the whole stream before yielding, so the lookups for all ingredients take a few
        /// queries instead of one per item. For variable bindings the first binding source's Guid
        /// is collected and passed to RecipeRepoHelper.FillVariableInfoAsync. When fillRecipeData
        /// is true, recipe ids for every group seen are loaded and recipe data is attached. Items
        /// are yielded in first-seen order.
        /// </summary>
        private async IAsyncEnumerable<Ingredient> FillVariableInfoAndRecipeDataAsync(IAsyncEnumerable<Ingredient> ingredients, bool fillRecipeData, int expectedCount, DbContext dbContext, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var ingredientDictionary = new Dictionary<Guid, Ingredient>();
            var variableNames = new HashSet<Guid>();
            var groupIds = new HashSet<Guid>();
            // At least 1, because filtered and paged reads pass 0.
            var ingredientList = new List<Ingredient>(Math.Max(expectedCount, 1));
            await foreach (var ingredient in ingredients.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var oldCount = ingredientDictionary.Count;

                //Same ingredient could exist through multiple bindings in non-live views, so dictionary.
                ingredientDictionary[ingredient.UniqueId] = ingredient;
                // An unchanged count means this UniqueId was already seen, so the item is not
                // listed again.
                if (ingredientDictionary.Count == oldCount) continue;

                ingredientList.Add(ingredient);
                groupIds.Add(ingredient.GroupId);

                if (!(ingredient.Value is PropertySystem.BindingValue bindingValue))
                    continue;

                if (bindingValue.BindingType != BindingType.Variable)
                    continue;

                // Only the first binding source is used; bindings without a source, or whose
                // source id is not a Guid, add nothing.
                var firstVariableSource = bindingValue.BindingSources.FirstOrDefault();
                if (firstVariableSource == null)
                    continue;

                if (firstVariableSource.ObjectId is Guid variableId)
                    variableNames.Add(variableId);
            }

            // Skips the variable lookup when no ingredient is bound to a variable.
            if (variableNames.Count > 0)
                await RecipeRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, ingredientDictionary.Values, variableNames, cancellationToken).ConfigureAwait(false);

            if (fillRecipeData)
            {
                //Assuming recipes per group will not exceed a reasonable amount that we need to filter.
                var recipeQuery = dbContext.Set<RecipeEntity>().AsNoTracking().Where(e => groupIds.Contains(e.GroupId));
                // Maps recipe UniqueId to numeric Id, the reverse direction of RecipeIdMapByGroup
                // used when adding.
                var recipeIdMap = await recipeQuery
                    .Select(e => new { e.UniqueId, e.Id }).ToDictionaryAsync(e => e.UniqueId, e => e.Id, cancellationToken: cancellationToken).ConfigureAwait(false);
                await FillRecipeDataAsync(ingredientDictionary, recipeIdMap, dbContext, cancellationToken).ConfigureAwait(false);
            }

            foreach (var ingredient in ingredientList)
                yield return ingredient;
        }

        /// <summary>
        /// Adds one model per stored recipe data row to its ingredient, setting the ingredient's
        /// name and the recipe's numeric Id looked up in recipeIdMap.
        /// </summary>
        private static Task FillRecipeDataAsync(Dictionary<Guid, Ingredient> ingredients, Dictionary<Guid, long> recipeIdMap, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<RecipeDataEntity>().AsNoTracking().Where(e => ingredients.Keys.Contains(e.IngredientId)).ForEachAsync(e =>
                {
                    var ingredient = ingredients[e.IngredientId];
                    var recipeData = RecipeModelFactory.ConvertToModel(e);
                    recipeData.IngredientName = ingredient.Name;
                    recipeData.Id = recipeIdMap[e.RecipeId];
                    ingredient.RecipeData.Add(recipeData);
                }, cancellationToken);
        }

        #endregion FillAdditionalInfo

        #region SourceObjectMetadata

        /// <summary>
        /// Metadata is keyed by UniqueId, with a Family.Group.Name path and parent ids listed group
        /// first, then family.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken) => dbContext.Set<IngredientEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId))
                .Select(i => new ObjectMetadata(ObjectType.Ingredient, null, i.UniqueId, i.FamilyName + "." + i.GroupName + "." + i.Name, new[] { i.GroupId, i.FamilyId }))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);

        #endregion SourceObjectMetadata

        #region Nested Types

        /// <summary>
        /// Add-time lookup state filled by GetExistingEntityInfoForAddAsync and read per model by
        /// PrepareModelsAndChangesForAddAsync; every map is keyed by group id except VariableInfo,
        /// which is keyed by variable full name.
        /// </summary>
        private sealed class IngredientExistingInfo : ExistingEntityInfo
        {
            public IDictionary<Guid, GroupInfo> GroupInfoById { get; } = new Dictionary<Guid, GroupInfo>();

            /// <summary>
            /// Per group: recipe numeric Id to recipe UniqueId.
            /// </summary>
            public Dictionary<Guid, Dictionary<long, Guid>> RecipeIdMapByGroup { get; } = new Dictionary<Guid, Dictionary<long, Guid>>();

            /// <summary>
            /// Per group: an ExistingEntityInfo whose NameGenerator holds the names already used in
            /// that group.
            /// </summary>
            public IDictionary<Guid, ExistingEntityInfo> Generators { get; } = new Dictionary<Guid, ExistingEntityInfo>();

            public IDictionary<string, VariableDefaultValueInfo> VariableInfo { get; } = new Dictionary<string, VariableDefaultValueInfo>();
        }

        #endregion Nested Types
    }
}
