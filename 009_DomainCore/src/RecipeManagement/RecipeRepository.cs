/*
 * Persists recipes through Entity Framework Core, converting between Recipe models and
 * RecipeEntity rows and reporting every add, patch, update and delete as a set of change records.
 * Each write path first loads what it needs in one pass: group and family names, the ingredients
 * of the affected groups with their bound values, names and ids already used per group, and
 * variable defaults. Per-recipe preparation then fills derived fields, builds the RecipeData
 * entries that link a recipe to each ingredient of its group, and records Modified changes for
 * those ingredients and for the recipe control. Afterwards the touched ingredients are pushed to
 * the cache and their bound variables requested for caching. Reads can attach RecipeData after the
 * base query runs.
 */
using System;
using System.Collections;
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
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Contains persistence operations for Recipe objects.
    /// </summary>
    internal class RecipeRepository : RepositoryBase<Recipe, RecipeEntity>
    {
        /// <summary>
        /// Built in the constructor from the store's property object factory and used for instance
        /// conversions of recipes and ingredients; entity conversions go through
        /// RecipeModelFactory's static methods instead.
        /// </summary>
        private readonly RecipeModelFactory _modelFactory;

        /// <summary>
        /// State gathered once per add call by GetExistingEntityInfoForAddAsync and read for each
        /// recipe in PrepareModelsAndChangesForAddAsync, so it is shared across all recipes of one
        /// batch and keyed by group id.
        /// </summary>
        private sealed class RecipeExistingInfo : ExistingEntityInfo
        {
            /// <summary>
            /// The single recipe control's id and name, read with FirstAsync, so loading fails when
            /// no recipe control row exists.
            /// </summary>
            public NameIdPair RecipeControlInfo { get; }

            /// <summary>
            /// Indicates whether changes related to the RecipeControl were included in
            /// changes or not.
            /// </summary>
            public bool IncludedRecipeControlChanges { get; set; }

            /// <summary>
            /// Group and family names per requested group; a recipe whose group id is not in this
            /// map makes the indexer in PrepareModelsAndChangesForAddAsync throw
            /// KeyNotFoundException.
            /// </summary>
            public IDictionary<Guid, GroupInfo> GroupInfoById { get; } = new Dictionary<Guid, GroupInfo>();

            /// <summary>
            /// Each group's ingredients as models, with any Value binding already substituted for
            /// the stored value.
            /// </summary>
            public MultiValueDictionary<Guid, Ingredient> IngredientsByGroupId { get; } = new MultiValueDictionary<Guid, Ingredient>();

            /// <summary>
            /// One ExistingEntityInfo per group whose id and name generators are seeded with the
            /// ids and names already used in that group, so new ids and names are chosen per group.
            /// </summary>
            public IDictionary<Guid, ExistingEntityInfo> Generators { get; } = new Dictionary<Guid, ExistingEntityInfo>();

            /// <summary>
            /// Default-value details keyed by variable full name, limited to the variables named by
            /// binding text on the batch's ingredients.
            /// </summary>
            public IDictionary<string, VariableDefaultValueInfo> VariableInfo { get; } =
                new Dictionary<string, VariableDefaultValueInfo>();

            public RecipeExistingInfo(NameIdPair recipeControlInfo)
            {
                RecipeControlInfo = recipeControlInfo;
            }
        }

        /// <summary>
        /// Patch state that adds the names of every recipe in the groups of the patched recipes, so
        /// a renamed recipe can be checked against its group.
        /// </summary>
        private sealed class RecipeExistingInfoForPatch : PatchEntityInfo<RecipeEntity, Recipe>
        {
            public MultiValueDictionary<Guid, string> ExistingNamesByGroup { get; }

            public RecipeExistingInfoForPatch(
                IDictionary<Guid, ModelPair<Recipe, RecipeEntity>> models,
                MultiValueDictionary<Guid, string> existingNamesByGroup)
                : base(models, null)
            {
                ExistingNamesByGroup = existingNamesByGroup;
            }
        }

        /// <summary>
        /// Update state carrying the ingredients of each affected group, so recipe values can be
        /// written onto their RecipeData.
        /// </summary>
        private sealed class RecipeUpdateEntityInfo : UpdateEntityInfo<RecipeEntity>
        {
            public MultiValueDictionary<Guid, Ingredient> IngredientsByGroup { get; }

            public RecipeUpdateEntityInfo(IDictionary<Guid, RecipeEntity> entities,
                MultiValueDictionary<Guid, Ingredient> ingredientsByGroup)
                : base(entities)
            {
                IngredientsByGroup = ingredientsByGroup;
            }
        }

        /// <summary>
        /// The property object factory is resolved for this store so the model factory converts
        /// objects in the store's context.
        /// </summary>
        public RecipeRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(
            dbPath, storeInfo, serviceDependencies)
        {
            var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new RecipeModelFactory(propertyObjectFactory);
        }

        public override ObjectType ObjectType => ObjectType.Recipe;

        public override string NamePrefix => "Recipe";

        protected override bool IsBindingTarget => false;

        protected override RecipeEntity ConvertToEntity(Recipe model)
        {
            return RecipeModelFactory.ConvertToEntity(model);
        }

        protected override Recipe ConvertToModel(RecipeEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        #region Create\Update\Delete

        /// <summary>
        /// Paged reads use the same view context as ordinary view reads.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            return CreateViewDbContext();
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new RecipeViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override DbContextBase CreateDbContext()
        {
            return new RecipeDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        #region Add

        /// <summary>
        /// Loads the recipe control, the groups of the batch, their ingredients and bindings, used
        /// ids and names per group, the highest Order and the defaults of bound variables, in that
        /// order, because later steps index into the maps filled by earlier ones.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(
            DbContext dbContext,
            IList<Recipe> models,
            CancellationToken cancellationToken)
        {
            // Distinct group ids of the batch; every query below is restricted to them.
            var groupIds = models.Select(f => f.GroupId).ToHashedSet();

            var variableNames = new HashSet<string>();
            var existingInfo = new RecipeExistingInfo(await dbContext.Set<RecipeControlEntity>().AsNoTracking()
                .Select(e => new NameIdPair(e.UniqueId, e.Name))
                .FirstAsync(cancellationToken).ConfigureAwait(false));

            // Each group found gets its info and a fresh generator pair, which the recipe query
            // further down seeds.
            await dbContext.Set<GroupEntity>().AsNoTracking().Where(e => groupIds.Contains(e.UniqueId)).Select(
                e => new GroupInfo(e.UniqueId, e.Name, e.FamilyId, e.RecipeFamily.Name))
                .ForEachAsync(e =>
                {
                    existingInfo.GroupInfoById[e.GroupId] = e;
                    existingInfo.Generators[e.GroupId] = new ExistingEntityInfo();
                }, cancellationToken).ConfigureAwait(false);

            // Bindings are keyed by ingredient id so each loaded ingredient can look up its own.
            var bindings = await GetIngredientBindingsInGroupAsync(groupIds, cancellationToken).ConfigureAwait(false);

            // RecipeData is included so the ingredient models carry the values already stored for
            // existing recipes.
            await dbContext.Set<IngredientEntity>()
                .AsNoTracking()
                .Include(e => e.RecipeData)
                .Where(e => groupIds.Contains(e.GroupId))
                .ForEachAsync(e =>
                {
                    // The group and family fields are filled on the entity before conversion so
                    // the ingredient model's names and parents come out complete.
                    var groupInfo = existingInfo.GroupInfoById[e.GroupId];
                    e.GroupName = groupInfo.GroupName;
                    e.FamilyId = groupInfo.FamilyId;
                    e.FamilyName = groupInfo.FamilyName;

                    var ingredient = _modelFactory.ConvertToModel(e);
                    if (bindings.TryGetValue(ingredient.UniqueId, out var binding))
                    {
                        ingredient.Value = binding.ToBindingValue(null);
                    }

                    // Binding text is taken as a variable full name; ingredients with no binding
                    // text add nothing.
                    var variableName = (ingredient.Value as BindingValue)?.BindingText ?? string.Empty;
                    if (!string.IsNullOrEmpty(variableName))
                    {
                        variableNames.Add(variableName);
                    }

                    existingInfo.IngredientsByGroupId.Add(e.GroupId, ingredient);
                }, cancellationToken).ConfigureAwait(false);

            // Every existing recipe in the batch's groups marks its Id and Name as used in its
            // group's generators, so generated values skip them.
            await dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => groupIds.Contains(e.GroupId))
                .Select(e => new
                {
                    Name = e.Name,
                    Id = e.Id,
                    GroupId = e.GroupId
                }).ForEachAsync(info =>
                {
                    var generators = existingInfo.Generators[info.GroupId];
                    generators.IdGenerator.AddUsedNumber(info.Id);
                    generators.NameGenerator.AddUsedName(info.Name);
                }, cancellationToken).ConfigureAwait(false);

            // The cast to long? makes MaxAsync return null on an empty table instead of throwing,
            // which becomes 0.
            existingInfo.MaxOrder = await dbContext.Set<RecipeEntity>()
                                        .AsNoTracking()
                                        .MaxAsync(v => (long?)v.Order, cancellationToken)
                                        .ConfigureAwait(false) ?? 0;

            var variableService = ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IVariableService>>()
                .GetService(StoreInfo);
            // Looks up only the variables collected above and records input range, whether the
            // source is a binding, initial value, min, max and data type.
            existingInfo.VariableInfo.AddRange(await variableService.GetByFilterAsync<Domain.Core.VariableManagement.Variable>(
                    v => variableNames.Contains(v.FullName), null, cancellationToken)
                .ToDictionaryAsync(v => v.FullName, v => new VariableDefaultValueInfo(v.InputRange, v.Source is BindingValue, v.InitialValue, v.Min, v.Max, v.DataType), null, cancellationToken)
                .ConfigureAwait(false), 0);
            return existingInfo;
        }

        /// <summary>
        /// Asks the binding service for ingredient targets with a parent among the groups and a
        /// "Value" binding, then keeps those whose target property is "Value", keyed by ingredient
        /// id; an ingredient with two such bindings makes ToDictionary throw.
        /// </summary>
        private async Task<Dictionary<Guid, Binding>> GetIngredientBindingsInGroupAsync(
            ICollection<Guid> groupIds,
            CancellationToken cancellationToken)
        {
            var bindings = await GetBindingService().GetByTargetFilterAsync<Binding>(
                    t => (int)t.ObjectType == (int)ObjectType.Ingredient && t.ParentIds.Any(groupIds.Contains) &&
                         t.Bindings.ContainsKey("Value"),
                    b => b.TargetProperty == "Value", null,
                    cancellationToken)
                .ConfigureAwait(false);
            return bindings.Where(p => p.BindingTarget.PropertyFullName == "Value").ToDictionary(b => b.BindingTarget.ObjectId);
        }

        /// <summary>
        /// Prepares one recipe of an add batch using the shared RecipeExistingInfo, records its
        /// Added change and the ingredient changes, and returns the entity to insert.
        /// </summary>
        protected override Task<RecipeEntity> PrepareModelsAndChangesForAddAsync(
            Recipe recipe,
            AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo,
            ChangeResult<Recipe> results,
            CancellationToken cancellationToken)
        {
            var existingInfo = (RecipeExistingInfo)existingEntityInfo;

            if (recipe.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.ForceAddWithNewIds)
            {
                // We need to generate new id if user calls AddMethodForceAddWithNewIds method even if
                // UniqueId has value. This is not preventing importer to match old id, because importer
                // creates new instances of objects for adding.
                recipe.UniqueId = Guid.NewGuid();
            }

            // Both lookups throw KeyNotFoundException when the recipe's group was not found while
            // loading.
            var existingGeneratorInfo = existingInfo.Generators[recipe.GroupId];
            var groupInfo = existingInfo.GroupInfoById[recipe.GroupId];

            // Captured before the generator fills the name, because it decides below whether
            // values come from variable defaults.
            var generateNames = string.IsNullOrEmpty(recipe.Name);
            // The group's name generator was seeded with the names already in that group, and gets
            // the prefix and the add option.
            recipe.Name = existingGeneratorInfo.NameGenerator.GetNextName(recipe.Name, GetNamePrefix(recipe),
                operationOptions.AddOperationOption);
            // Recipes can be created only based on recipe control (there is no such add operation for Recipe Special Type)
            // so we don't have to check for the SpecialType for new Id generation.
            recipe.Id = existingGeneratorInfo.IdGenerator.GetNextId(recipe.Id, operationOptions.AddOperationOption);
            // Group and family details are copied from the loaded group so the change info and
            // full name reflect them.
            recipe.GroupName = groupInfo.GroupName;
            recipe.FamilyId = groupInfo.FamilyId;
            recipe.FamilyName = groupInfo.FamilyName;

            // Only a generated name together with ForceAddWithNewIds triggers this; for a
            // generated name "R1" the label becomes "R1Label".
            var setRecipeValueToInitialValue = false;
            if (generateNames && operationOptions.AddOperationOption == AddOperationOption.ForceAddWithNewIds)
            {
                // For the full strategy we avoid this as the names from importer come sorted by name order,
                // and we want to match that order.
                setRecipeValueToInitialValue = true;
                recipe.Label = recipe.Name + "Label";
            }

            // Group first, then family, as parents for the ingredient change records.
            var parents = new[] { recipe.GroupId, recipe.FamilyId };
            // A group with no ingredients yields no RecipeData, so any supplied entries are
            // dropped.
            if (existingInfo.IngredientsByGroupId.TryGetValue(recipe.GroupId, out var ingredients))
            {
                PrepareRecipeDataForAdd(recipe, ingredients, parents, results, existingInfo.VariableInfo,
                    setRecipeValueToInitialValue);
            }
            else
            {
                recipe.RecipeData.Clear();
            }

            results.Changes.Add(ChangeType.Added, CreateChangeInfo(recipe));

            // The flag lives in the per-call info, so one Modified change for the recipe control
            // with property "FamilyID" is recorded per batch, however many recipes it adds.
            if (!existingInfo.IncludedRecipeControlChanges)
            {
                existingInfo.IncludedRecipeControlChanges = true;
                // We need to add a modified change for RecipeControl to reset ReplicationSummary
                // of the recipe controls on the client.
                var changeInfo = new ChangeInfo(ObjectType.RecipeControl, existingInfo.RecipeControlInfo.UniqueId,
                    existingInfo.RecipeControlInfo.Name);
                changeInfo.PropertyFullNames.Add("FamilyID");
                results.Changes.Add(ChangeType.Modified, changeInfo);
            }

            return Task.FromResult(ConvertToEntity(recipe));
        }

        /// <summary>
        /// Rebuilds the recipe's RecipeData as one entry per ingredient in the group, in ingredient
        /// order. Without setRecipeValueFromVariable, supplied entries are reused by ingredient
        /// name, missing ones get an empty value and entries naming no ingredient are dropped; for
        /// example, supplied "A" and "X" with ingredients A and B keep A, create B empty and drop
        /// X. With the flag, supplied values are ignored and each value is the bound variable's
        /// initial value, or empty. Each entry is also attached to its ingredient, and each
        /// ingredient gets a Modified change.
        /// </summary>
        private static void PrepareRecipeDataForAdd(
            Recipe recipe,
            ICollection<Ingredient> ingredients,
            IList<Guid> parentIds,
            ChangeResult<Recipe> results,
            IDictionary<string, VariableDefaultValueInfo> variableInfos,
            bool setRecipeValueFromVariable)
        {
            // Entries without an ingredient name are skipped; with repeated names the later entry
            // wins because of indexer assignment.
            var recipeDataMap = new Dictionary<string, RecipeData>(StringComparer.Ordinal);
            recipe.RecipeData.Where(d => !string.IsNullOrEmpty(d.IngredientName)).ForEach(d =>
                recipeDataMap[d.IngredientName] = d);
            recipe.RecipeData.Clear();

            recipe.RecipeData.EnsureCapacity(ingredients.Count);
            // The recipe's id in database form is the property name in each ingredient's change,
            // marking which recipe's value changed.
            var dbRecipeId = recipe.UniqueId.ToDbString();
            foreach (var ingredient in ingredients)
            {
                var recipeDataValue = string.Empty;

                var variableName = (ingredient.Value as BindingValue)?.BindingText ?? string.Empty;
                if (setRecipeValueFromVariable && !string.IsNullOrEmpty(variableName) &&
                    variableInfos.TryGetValue(variableName, out var variable))
                {
                    recipeDataValue = RecipeRepoHelper.GetVariableInitialValueForRecipe(variable);
                }

                var recipeData = !setRecipeValueFromVariable
                    ? recipeDataMap.GetValueOrDefault(ingredient.Name) ?? new RecipeData { Value = string.Empty }
                    : new RecipeData { Value = recipeDataValue };

                // Reused entries are re-keyed as well, because UniqueId and Id may have just been
                // regenerated.
                recipeData.RecipeId = recipe.UniqueId;
                recipeData.Id = recipe.Id;
                recipeData.IngredientId = ingredient.UniqueId;
                recipeData.IngredientName = ingredient.Name;

                ingredient.RecipeData.Add(recipeData);
                recipe.RecipeData.Add(recipeData);
                var changeInfo = new ChangeInfo(ingredient.Type, ingredient.SubType, ingredient.UniqueId, ingredient.FullName).WithParents(parentIds);
                changeInfo.PropertyFullNames.Add(dbRecipeId);
                results.Changes.Add(ChangeType.Modified, changeInfo);
            }
        }

        /// <summary>
        /// Runs once after all recipes of an add batch are prepared: the ingredients of every
        /// involved group, now carrying the new RecipeData, get variable info and go to the cache
        /// before the base completion runs.
        /// </summary>
        protected override async Task OnModelPreparationCompletedForAddAsync(
            ExistingEntityInfo existingEntityInfo,
            ChangeResult<Recipe> results)
        {
            var existingInfo = (RecipeExistingInfo)existingEntityInfo;
            var ingredients = new List<Ingredient>();
            var variableIds = new HashSet<Guid>();
            // Ingredients bound to a variable have their first binding source collected as a
            // variable id; other binding types add nothing.
            foreach (var ingredient in existingInfo.IngredientsByGroupId.SelectMany(i => i.Value))
            {
                ingredients.Add(ingredient);
                if (ingredient.Value is BindingValue bindingValue && bindingValue.BindingType == BindingType.Variable)
                {
                    var id = bindingValue.BindingSources.FirstOrDefault()?.ObjectId;
                    if (id.HasValue)
                    {
                        variableIds.Add(id.Value);
                    }
                }
            }

            // The variable lookup and cache request are skipped when no ingredient is bound to a
            // variable.
            if (variableIds.Count > 0)
            {
                await FillVariableInfoAndRequestToCacheAsync(ingredients, variableIds).ConfigureAwait(false);
            }

            // Push it to the global cache as well because for recipes new ingredients were
            // created.
            PushToCache(ingredients, ObjectType.Ingredient);

            await base.OnModelPreparationCompletedForAddAsync(existingEntityInfo, results).ConfigureAwait(false);
        }

        protected override InsertOperation<RecipeEntity> InsertBulkOverride(DbContext dbContext,
            IList<RecipeEntity> entities)
        {
            // We need to include the RecipeData also.
            return base.InsertBulkOverride(dbContext, entities).Include(r => r.RecipeData, null);
        }

        /// <summary>
        /// Recipe changes are built straight from the model's properties; this is used for add,
        /// patch and update.
        /// </summary>
        protected override ChangeInfo CreateChangeInfo(Recipe model)
        {
            return ChangeInfo.FromPropertyObject(model, null);
        }

        #endregion

        #region Patch

        /// <summary>
        /// Loads the patched recipes and the names of all recipes in their groups, for the name
        /// check in ValidateNamePatch.
        /// </summary>
        protected override async Task<PatchEntityInfo<RecipeEntity, Recipe>> GetExistingEntityInfoForPatchAsync(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            var models = new Dictionary<Guid, ModelPair<Recipe, RecipeEntity>>();
            var groupIds = new HashSet<Guid>();
            // Models are keyed by UniqueId with Add, so a repeated id throws.
            await EnumerateModelsAsync(uniqueIds, dbContext, null, cancellationToken)
                .ForEachAsync(m =>
                {
                    models.Add(m.Entity.UniqueId, m);
                    groupIds.Add(m.Entity.GroupId);
                }, false, cancellationToken).ConfigureAwait(false);

            // Names are kept in ordinal sets, so the comparison is case-sensitive.
            var namesByGroup = new MultiValueDictionary<Guid, string>(() => new HashSet<string>(StringComparer.Ordinal));
            await dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => groupIds.Contains(e.GroupId))
                .Select(e => new { Name = e.Name, GroupId = e.GroupId })
                .ForEachAsync(e => namesByGroup.Add(e.GroupId, e.Name), cancellationToken).ConfigureAwait(false);

            return new RecipeExistingInfoForPatch(models, namesByGroup);
        }

        /// <summary>
        /// Loads only the listed columns and takes group and family names through navigations;
        /// every other member of the projected entity, RecipeData included, stays at its default.
        /// Update loading uses this projection as well.
        /// </summary>
        protected override IQueryable<RecipeEntity> BuildQueryForPatchEntity(IQueryable<RecipeEntity> queryable)
        {
            return queryable.Select(e => new RecipeEntity
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Label = e.Label,
                Order = e.Order,
                UniqueId = e.UniqueId,
                GroupId = e.GroupId,
                GroupName = e.RecipeGroup.Name,
                FamilyId = e.RecipeGroup.FamilyId,
                FamilyName = e.RecipeGroup.RecipeFamily.Name
            });
        }

        /// <summary>
        /// Only Id and Name paths are checked: any Id operation throws, and other paths pass
        /// unchecked.
        /// </summary>
        protected override void ValidatePatchOverride(
            PatchEntityInfo<RecipeEntity, Recipe> existingEntityInfo,
            IPatch<Recipe> patch,
            RecipeEntity entity)
        {
            foreach (var operation in patch.Operations)
            {
                switch (operation.Path)
                {
                    case "Id":
                        throw new NotSupportedException("Recipe ID cannot be changed.");
                    case "Name":
                        ValidateNamePatch(existingEntityInfo, entity, operation);
                        break;
                }
            }
        }

        /// <summary>
        /// Rejects a new name already used in the recipe's group. The set includes the recipe's own
        /// current name, which is why an unchanged name returns first. With names "A" and "B" in a
        /// group, renaming A to "B" throws, while "a" passes because the comparison is ordinal.
        /// </summary>
        private void ValidateNamePatch(PatchEntityInfo<RecipeEntity, Recipe> existingEntityInfo, RecipeEntity entity, PatchOperation operation)
        {
            // The operation value is converted to a string before comparing.
            var newName = PrimitiveValueConverter.ConvertToString(operation.Value);
            if (newName == entity.Name)
            {
                // This situation happens for example when we add constraint for recipe group property,
                // since recipe group cannot be changed, we subtract strings and in remove operation
                // we have old value, so we don't even have to check the new name.
                return;
            }

            var existingNamesInGroup = ((RecipeExistingInfoForPatch)existingEntityInfo).ExistingNamesByGroup;
            if (!existingNamesInGroup.TryGetValue(entity.GroupId, out var namesInGroup))
            {
                // This case can happen when we apply patch that is going to be commited inside import,
                // where create operation is performed before patch operation, and at that time patch's
                // model is not added to the repository. Therefore, its group is not known.
                return;
            }

            if (namesInGroup.Contains(newName))
            {
                throw new InvalidNameException(
                    $"Another object with name '{newName}' already exists for Type '{ObjectType}'.");
            }
        }

        /// <summary>
        /// Applies the patch operations to the model, recording changes through CreateChangeInfo,
        /// then copies the model onto the loaded entity.
        /// </summary>
        protected override Task<RecipeEntity> PrepareModelsAndPatchResultsAsync(
            RecipeEntity entity,
            Recipe model,
            PatchEntityInfo<RecipeEntity, Recipe> existingEntityInfo,
            IPatch<Recipe> patch,
            ChangeResult<Recipe> patchResults)
        {
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);

            entity = RecipeModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        #endregion

        #region Delete

        protected async override Task<ChangeResult<Recipe>> DeleteByIdsOverrideAsync(
            ICollection<Guid> uniqueIds,
            DbContext dbContext,
            DeleteOperationOption deleteOptions,
            CancellationToken cancellationToken)
        {
            // For recipe, we read model and event info in single query, so we cannot use the base
            // methods for delete by ids.
            var changeResults = CreatePatchResult();
            // 1) read models
            var groupInfo = new Dictionary<Guid, GroupInfo>();
            // Ids of variables that the affected ingredients bind to, collected so they can be
            // requested to the cache.
            var variableIds = new HashSet<Guid>();
            var ingredientsDictionary = new Dictionary<Guid, Ingredient>();

            await dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => uniqueIds.Contains(e.UniqueId))
                .Select(e => new { e.UniqueId, e.Name, e.GroupId, GroupName = e.RecipeGroup.Name, e.RecipeGroup.FamilyId, FamilyName = e.RecipeGroup.RecipeFamily.Name })
                .ForEachAsync(e =>
                {
                    // The full name joins family, group and recipe name for the Removed change.
                    var fullName = PropertyObjectExtensions.CombineNames(e.FamilyName, e.GroupName, e.Name);
                    changeResults.Changes.Add(ChangeType.Removed,
                        new ChangeInfo(ObjectType, null, e.UniqueId, fullName, e.GroupId, e.FamilyId));
                    // Group details are recorded only for the first recipe seen in each group.
                    if (!groupInfo.ContainsKey(e.GroupId))
                    {
                        groupInfo[e.GroupId] = new GroupInfo(e.GroupId, e.GroupName, e.FamilyId, e.FamilyName);
                    }
                }, cancellationToken).ConfigureAwait(false);

            // Runs after the Removed changes are built, since those need the rows' names and group
            // details.
            await dbContext.DeleteByIdsAsync<RecipeEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);

            // Ingredients of every group that lost a recipe are loaded next and each gets a
            // Modified change.
            var bindings = await GetIngredientBindingsInGroupAsync(groupInfo.Keys, cancellationToken).ConfigureAwait(false);

            await dbContext.Set<IngredientEntity>()
                .AsNoTracking()
                .Include(e => e.RecipeData)
                .Where(e => groupInfo.Keys.Contains(e.GroupId))
                .ForEachAsync(e =>
                {
                    var gn = groupInfo[e.GroupId];
                    e.GroupName = gn.GroupName;
                    e.FamilyId = gn.FamilyId;
                    e.FamilyName = gn.FamilyName;

                    var ingredient = _modelFactory.ConvertToModel(e);
                    if (bindings.TryGetValue(e.UniqueId, out var binding))
                    {
                        ingredient.Value = binding.ToBindingValue(null);
                    }

                    // Only variable bindings contribute, and only their first source's id.
                    if (ingredient.Value is BindingValue bindingValue && bindingValue.BindingType == BindingType.Variable)
                    {
                        var id = bindingValue.BindingSources.FirstOrDefault()?.ObjectId;
                        if (id.HasValue)
                        {
                            variableIds.Add(id.Value);
                        }
                    }

                    changeResults.Changes.Add(ChangeType.Modified, ChangeInfo.FromPropertyObject(ingredient, null));
                    // Keyed by UniqueId so each ingredient is cached once.
                    ingredientsDictionary[ingredient.UniqueId] = ingredient;
                }, cancellationToken).ConfigureAwait(false);

            // Add the recipe control
            var recipeControlInfo = await dbContext.Set<RecipeControlEntity>()
                .AsNoTracking()
                .Select(e => new NameIdPair(e.UniqueId, e.Name))
                .FirstAsync(cancellationToken).ConfigureAwait(false);
            // This change is added once per delete call, even when no recipe matched the ids.
            var changeInfo = new ChangeInfo(ObjectType.RecipeControl, recipeControlInfo.UniqueId, recipeControlInfo.Name);
            changeInfo.PropertyFullNames.Add("FamilyID");
            changeResults.Changes.Add(ChangeType.Modified, changeInfo);

            if (variableIds.Count > 0)
            {
                await FillVariableInfoAndRequestToCacheAsync(ingredientsDictionary.Values, variableIds).ConfigureAwait(false);
            }

            // Add ingredients to cache since for recipes new ingredients were created.
            PushToCache(ingredientsDictionary.Values, ObjectType.Ingredient);

            // Holds the Removed recipes, the Modified ingredients and the recipe control change.
            return changeResults;
        }

        /// <summary>
        /// Never used, because DeleteByIdsOverrideAsync builds its changes itself.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<RecipeEntity> deleteQuery)
        {
            throw new NotSupportedException("DeleteByIdsOverrideAsync is implemented locally.");
        }

        #endregion

        #region Update

        /// <summary>
        /// Loads the stored recipes through the patch projection, collects group details per group,
        /// then loads those groups' ingredients with RecipeData and bindings.
        /// </summary>
        protected override async Task<UpdateEntityInfo<RecipeEntity>> GetExistingEntityInfoForUpdateAsync(
            ICollection<Guid> uniqueIds,
            DbContextBase dbContext,
            CancellationToken cancellationToken)
        {
            // The query is only composed here; it runs inside ForEachAsync after
            // BuildQueryForPatchEntity adds the projection.
            var entities = dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => uniqueIds.Contains(e.UniqueId));
            var groupInfo = new Dictionary<Guid, GroupInfo>();
            var recipes = new Dictionary<Guid, RecipeEntity>();

            await BuildQueryForPatchEntity(entities).ForEachAsync(e =>
            {
                // Add throws on a repeated UniqueId.
                recipes.Add(e.UniqueId, e);
                if (!groupInfo.ContainsKey(e.GroupId))
                {
                    groupInfo.Add(e.GroupId, new GroupInfo(e.GroupId, e.GroupName, e.FamilyId, e.FamilyName));
                }
            }, cancellationToken).ConfigureAwait(false);

            var ingredientsByGroup = new MultiValueDictionary<Guid, Ingredient>();
            var bindings = await GetIngredientBindingsInGroupAsync(groupInfo.Keys, cancellationToken).ConfigureAwait(false);
            await dbContext.Set<IngredientEntity>()
                .AsNoTracking()
                .Include(e => e.RecipeData)
                .Where(e => groupInfo.Keys.Contains(e.GroupId))
                .ForEachAsync(e =>
                {
                    var gn = groupInfo[e.GroupId];
                    e.GroupName = gn.GroupName;
                    e.FamilyId = gn.FamilyId;
                    e.FamilyName = gn.FamilyName;

                    var ingredient = _modelFactory.ConvertToModel(e);
                    if (bindings.TryGetValue(ingredient.UniqueId, out var binding))
                    {
                        ingredient.Value = binding.ToBindingValue(null);
                    }

                    ingredientsByGroup.Add(e.GroupId, ingredient);
                }, cancellationToken).ConfigureAwait(false);

            return new RecipeUpdateEntityInfo(recipes, ingredientsByGroup);
        }

        /// <summary>
        /// Records the recipe's Modified change, restores group and family details from the stored
        /// entity, and writes recipe values onto the group's ingredients before copying the model
        /// onto the entity.
        /// </summary>
        protected override Task<RecipeEntity> PrepareModelsAndChangesForUpdateAsync(
            Recipe model,
            RecipeEntity entity,
            AddOperationOptions operationOptions,
            UpdateEntityInfo<RecipeEntity> existingEntityInfo,
            ChangeResult<Recipe> patchResult,
            CancellationToken cancellationToken)
        {
            // The cast holds because CreateUpdateResult creates a RecipePatchResult.
            var recipePatchResult = (RecipePatchResult<Recipe>)patchResult;

            patchResult.Changes.Add(ChangeType.Modified, CreateChangeInfo(model));
            model.GroupName = entity.GroupName;
            model.FamilyId = entity.FamilyId;
            model.FamilyName = entity.FamilyName;

            // A group with no ingredients has no recipe values to write.
            if (((RecipeUpdateEntityInfo)existingEntityInfo).IngredientsByGroup.TryGetValue(model.GroupId,
                    out var ingredients))
            {
                PrepareRecipeDataForUpdate(model, ingredients, recipePatchResult);
            }

            entity = RecipeModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override ChangeResult<Recipe> CreateUpdateResult()
        {
            return new RecipePatchResult<Recipe>(StoreInfo);
        }

        /// <summary>
        /// For every ingredient, its RecipeData for this recipe takes the value of the recipe's
        /// entry with the same IngredientId, and each changed entry is queued as an entity for
        /// WriteAdditionalPatchDataAsync. Recipe entries for unknown ingredients are ignored, and
        /// every ingredient gets a Modified change even if nothing was copied. For example, a
        /// recipe entry for ingredient A with value "5" overwrites A's stored value for this
        /// recipe.
        /// </summary>
        private static void PrepareRecipeDataForUpdate(Recipe recipe, IEnumerable<Ingredient> ingredients,
            RecipePatchResult<Recipe> updatePatchResult)
        {
            // ToDictionary throws when the recipe holds two entries for the same ingredient.
            var recipeDataMap = recipe.RecipeData.ToDictionary(d => d.IngredientId);
            var dbRecipeId = recipe.UniqueId.ToDbString();
            foreach (var ingredient in ingredients)
            {
                foreach (var recipeData in ingredient.RecipeData.Where(r => r.RecipeId == recipe.UniqueId))
                {
                    if (recipeDataMap.TryGetValue(ingredient.UniqueId, out var newRecipeData))
                    {
                        recipeData.Value = newRecipeData.Value;
                        updatePatchResult.RecipeDataToUpdate.Add(RecipeModelFactory.ConvertToEntity(recipeData));
                    }
                }

                var changeInfo = ChangeInfo.FromPropertyObject(ingredient, null);
                changeInfo.PropertyFullNames.Add(dbRecipeId);
                updatePatchResult.Changes.Add(ChangeType.Modified, changeInfo);
            }
        }

        /// <summary>
        /// Writes the RecipeData queued during update preparation in one bulk update; other result
        /// types and an empty queue do nothing.
        /// </summary>
        protected async override Task WriteAdditionalPatchDataAsync(
            DbContext dbContext,
            ChangeResult<Recipe> patchResult,
            CancellationToken cancellationToken)
        {
            if (!(patchResult is RecipePatchResult<Recipe> recipePatchResult))
            {
                return;
            }

            if (recipePatchResult.RecipeDataToUpdate.Count > 0)
            {
                await dbContext.UpdateBulk(recipePatchResult.RecipeDataToUpdate)
                    .ExecuteAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Every ingredient loaded for the update is cached, not only those whose values changed.
        /// </summary>
        protected override void OnModelPreparationCompletedForUpdate(
            UpdateEntityInfo<RecipeEntity> existingEntityInfo,
            ChangeResult<Recipe> patchResult)
        {
            var existingInfo = (RecipeUpdateEntityInfo)existingEntityInfo;
            // We need to add updated ingredients to cache because ReplicationSummary can be
            // changed because of the variable value change.
            PushToCache(existingInfo.IngredientsByGroup.SelectMany(i => i.Value), ObjectType.Ingredient);
        }
        #endregion

        #endregion

        #region Read

        /// <summary>
        /// RecipeData is attached only when IncludeAdditionalData is set; the id count sizes the
        /// buffer.
        /// </summary>
        protected override IAsyncEnumerable<Recipe> GetByIdsOverrideAsync(
            ICollection<Guid> ids,
            DbContext dbContext,
            GetOptions options,
            CancellationToken cancellationToken)
        {
            var baseItems = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            return options.IncludeAdditionalData
                ? FillRecipeDataAsync(baseItems, ids?.Count ?? 0, dbContext, cancellationToken)
                : baseItems;
        }

        protected override IAsyncEnumerable<Recipe> GetByNamesOverrideAsync(
            ICollection<string> fullNames,
            DbContext dbContext,
            GetOptions options,
            CancellationToken cancellationToken)
        {
            var baseItems = GetByNamesCore(fullNames, dbContext, cancellationToken);
            return options.IncludeAdditionalData
                ? FillRecipeDataAsync(baseItems, fullNames.Count, dbContext, cancellationToken)
                : baseItems;
        }

        /// <summary>
        /// Matches each full name against "Family.Group.Name" built from the entity, for example
        /// "F.G.R", and returns results in Order order.
        /// </summary>
        private IAsyncEnumerable<Recipe> GetByNamesCore(
            ICollection<string> fullNames,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => fullNames.Contains(e.FamilyName + "." + e.GroupName + "." + e.Name))
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable()
                .Select(ConvertToModelWithBindings, cancellationToken);
        }

        /// <summary>
        /// No count hint is known for a filter, so 0 is passed.
        /// </summary>
        protected override IAsyncEnumerable<Recipe> GetByFilterOverrideAsync(
            Expression<Func<Recipe, bool>> predicate,
            DbContext dbContext,
            GetOptions options,
            CancellationToken cancellationToken)
        {
            var baseItems = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            return options.IncludeAdditionalData
                ? FillRecipeDataAsync(baseItems, 0, dbContext, cancellationToken)
                : baseItems;
        }

        /// <summary>
        /// Buffers every recipe before yielding any, because RecipeData for all of them is loaded
        /// in one query; results keep their input order.
        /// </summary>
        private static async IAsyncEnumerable<Recipe> FillRecipeDataAsync(
            IAsyncEnumerable<Recipe> recipes,
            int expectedCount,
            DbContext dbContext,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var recipesDictionary = new Dictionary<Guid, Recipe>();
            var groupIds = new HashSet<Guid>();
            var recipesList = new List<Recipe>(Math.Max(expectedCount, 1));
            await recipes.ForEachAsync(recipe =>
            {
                // A repeated UniqueId leaves the count unchanged, so that recipe is not added to
                // the list or group set again.
                var count = recipesDictionary.Count;
                recipesDictionary[recipe.UniqueId] = recipe;
                if (recipesDictionary.Count == count)
                {
                    return;
                }

                recipesList.Add(recipe);
                groupIds.Add(recipe.GroupId);
            }, false, cancellationToken).ConfigureAwait(false);

            // Maps every ingredient id in the recipes' groups to its name, for naming the
            // RecipeData entries.
            var ingredientIdNameMap = await dbContext.Set<IngredientEntity>().AsNoTracking().Where(e => groupIds.Contains(e.GroupId))
                .Select(e => new { UniqueId = e.UniqueId, Name = e.Name }).ToDictionaryAsync(e => e.UniqueId, e => e.Name, cancellationToken).ConfigureAwait(false);

            await FillRecipeDataAsync(recipesDictionary, ingredientIdNameMap, dbContext, cancellationToken).ConfigureAwait(false);
            foreach (var recipe in recipesList)
            {
                yield return recipe;
            }
        }

        /// <summary>
        /// Adds each stored RecipeData row to its recipe with the ingredient name and the recipe's
        /// Id; an ingredient id missing from the map makes the indexer throw.
        /// </summary>
        private static Task FillRecipeDataAsync(
            Dictionary<Guid, Recipe> recipes,
            Dictionary<Guid, string> ingredientIdNameMap,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return dbContext.Set<RecipeDataEntity>().AsNoTracking().Where(e => recipes.Keys.Contains(e.RecipeId))
                .ForEachAsync(e =>
                {
                    var recipe = recipes[e.RecipeId];
                    var recipeData = RecipeModelFactory.ConvertToModel(e);
                    recipeData.IngredientName = ingredientIdNameMap[e.IngredientId];
                    recipeData.Id = recipe.Id;
                    recipe.RecipeData.Add(recipeData);
                }, cancellationToken);
        }

        /// <summary>
        /// Fills variable details into the ingredients, then requests each variable id to the
        /// shared validation cache; it throws InvalidOperationException when no shared context
        /// exists and is not cancellable.
        /// </summary>
        private async Task FillVariableInfoAndRequestToCacheAsync(IEnumerable<Ingredient> ingredients, HashSet<Guid> variableIds)
        {
            await RecipeRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, ingredients, variableIds,
                CancellationToken.None).ConfigureAwait(false);

            var currentContext =
                ServiceDependencies.ValidationContextFactory.GetShared(StoreInfo) ??
                throw new InvalidOperationException("Cache not initialized");
            // Make sure variables are added to cache.
            variableIds.ForEach(id => currentContext.Cache.RequestToCache(id, ObjectType.Variable));
        }

        /// <summary>
        /// Metadata uses the "Family.Group.Name" full name and lists group, then family, as
        /// parents.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
            ICollection<Guid> objectIds,
            DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(r => objectIds.Contains(r.UniqueId))
                .Select(r => new ObjectMetadata(ObjectType.Recipe, null, r.UniqueId,
                    r.FamilyName + "." + r.GroupName + "." + r.Name, new[] { r.GroupId, r.FamilyId }))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }
        #endregion
    }
}
