/*
 * Manages recipe families, groups, ingredients and recipes, and checks capacity limits before
 * anything is added. Repositories come from the base class's CreateRepository, backed by a
 * RecipeRepositoryFactory, and a new one is created for each call. Adds pass through
 * ValidateLimitAndPrepareForAddAsync, which enforces three limits from ServiceDependencies.Limits:
 * recipes per group, ingredients per group, and a total "recipe data" count, where one group adds
 * recipes × ingredients. During validation, FillAdditionalDataForValidationAsync gathers the
 * ingredients and loads the variables they are bound to. Export and import read a few settings and
 * hand the work to exporter and importer objects that receive this service.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.ValidationSystem;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.VariableManagement;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
    internal sealed class RecipeService : VirtualizedServiceBase, IRecipeService, IServiceBase
    {
        /// <summary>
        /// Passes null as the first base argument, and a repository factory built from the service
        /// provider; every CreateRepository call below is served by that factory.
        /// </summary>
        public RecipeService(IServiceDependencies serviceDependencies)
            : base(null, new RecipeRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
        }

        /// <summary>
        /// Adding is allowed when current total + requested stays within the limit; e.g. with a
        /// limit of 1000 and 990 stored, adding 10 gives 1000 and returns true, while adding 11
        /// returns false.
        /// </summary>
        public async Task<bool> CanAddRecipeDataAsync(int recipeDataCountToAdd, CancellationToken cancellationToken = default)
        {
            var totalCount = await GetRecipeDataTotalCountAsync(cancellationToken).ConfigureAwait(false);
            return recipeDataCountToAdd + totalCount <= ServiceDependencies.Limits.Recipes;
        }

        /// <summary>
        /// The total recipe data count is read from the family repository.
        /// </summary>
        public Task<int> GetRecipeDataTotalCountAsync(CancellationToken cancellationToken = default)
            => CreateFamilyRepository().GetRecipeDataCountAsync(cancellationToken);

        /// <summary>
        /// Each helper builds a new repository and casts it to the concrete type that has the
        /// recipe-specific queries used here.
        /// </summary>
        private GroupRepository CreateGroupRepository() => CreateRepository<RecipeGroup>().Cast<GroupRepository>();
        private FamilyRepository CreateFamilyRepository() => CreateRepository<RecipeFamily>().Cast<FamilyRepository>();
        private IngredientRepository CreateIngredientRepository() => CreateRepository<Ingredient>().Cast<IngredientRepository>();

        /// <summary>
        /// This method is not async, so a null list throws ArgumentNullException straight to the
        /// caller and not through the returned task.
        /// </summary>
        public Task<ChangeInfoCollection> InsertIngredientsAsync(IList<Ingredient> ingredients, Guid groupId,
                                                                 long startOrder, AddOperationOptions options = null,
                                                                 CancellationToken cancellationToken = default)
        {
            if (ingredients == null)
            {
                throw new System.ArgumentNullException(nameof(ingredients));
            }

            // Null options become a new default instance, so the limit check in the core method
            // always receives an object.
            options ??= new AddOperationOptions();

            return InsertIngredientsCoreAsync(ingredients, groupId, startOrder, options, cancellationToken);
        }

        /// <summary>
        /// The base class calls this during validation. The case is chosen by the runtime type of
        /// the Models dictionary, and each case reduces its models to ingredients keyed by
        /// UniqueId. A dictionary of any other model type matches no case, so nothing is filled.
        /// </summary>
        protected override async Task FillAdditionalDataForValidationAsync<TModel>(ChangeResult<TModel> changeResults, IValidationContext validationContext)
        {
            switch (changeResults.Models)
            {
                case IDictionary<Guid, Ingredient> validateIngredientModels:
                    await FillVariableInfoAsync(validateIngredientModels, validationContext).ConfigureAwait(false);
                    break;
                case IDictionary<Guid, RecipeFamily> validateRecipeFamilyModels:
                    {
                        // Flattens families to their groups and then to those groups' ingredients.
                        // ToDictionary throws if two ingredients share a UniqueId.
                        var ingredients = validateRecipeFamilyModels.Values.
                            SelectMany(recipeFamily => recipeFamily.RecipeGroups, (recipeFamily, recipeGroup) => new { recipeFamily, recipeGroup }).
                            SelectMany(a => a.recipeGroup.Ingredients, (a, ingredient) => ingredient).
                            ToDictionary(ingredient => ingredient.UniqueId);
                        await FillVariableInfoAsync(ingredients, validationContext).ConfigureAwait(false);
                    }

                    break;
                case IDictionary<Guid, RecipeGroup> validateReciperegroupModels:
                    {
                        // Same as the family case, one level shorter: groups are flattened
                        // straight to their ingredients.
                        var ingredients = validateReciperegroupModels.Values.
                            SelectMany(recipeGroup => recipeGroup.Ingredients, (recipeGroup, ingredient) => ingredient).
                            ToDictionary(ingredient => ingredient.UniqueId);
                        await FillVariableInfoAsync(ingredients, validationContext).ConfigureAwait(false);
                    }

                    break;
            }
        }

        /// <summary>
        /// Order matters: limits are checked first, then the repository inserts, then the results
        /// are finalized and notified through the shared validation context. The context is created
        /// before any of these steps and disposed in finally, so it is released even when the limit
        /// check or the insert throws.
        /// </summary>
        private async Task<ChangeInfoCollection> InsertIngredientsCoreAsync(IList<Ingredient> models, Guid groupId,
                                                                            long startOrder, AddOperationOptions options,
                                                                            CancellationToken cancellationToken)
        {
            var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
            try
            {
                // When a limit is exceeded this throws before the repository is touched, so
                // nothing is inserted.
                await ValidateLimitAndPrepareForAddAsync(models, options).ConfigureAwait(false);
                var results = await CreateIngredientRepository().InsertIngredientsAsync(models, groupId, startOrder, options, cancellationToken).ConfigureAwait(false);
                await FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Add, sharedContext.Current).ConfigureAwait(false);
                return results.Changes;
            }
            finally
            {
                sharedContext?.Dispose();
            }
        }

        /// <summary>
        /// Collects the distinct variable ids bound to each ingredient's "Value" property, then
        /// loads those variables in one helper call. Every ingredient must already have its
        /// properties in the validation cache, or InvalidOperationException is thrown. Callers in
        /// this file pass no token, so the default is used.
        /// </summary>
        private async Task FillVariableInfoAsync(IDictionary<Guid, Ingredient> models,
                                           IValidationContext validationContext,
                                           CancellationToken cancellationToken = default)

        {
            // With no ingredients there is nothing to look up, so the method returns before it
            // touches the cache.
            if (models.Count == 0)
            {
                return;
            }

            // A HashSet keeps each id once, even when several ingredients are bound to the same
            // variable.
            var variableIds = new HashSet<Guid>();
            foreach (var model in models.Values)
            {
                var properties = await validationContext.Cache.GetPropertiesAsync(model.Type, model.UniqueId).ConfigureAwait(false)
                                 ?? throw new InvalidOperationException("Ingredient should Present in Cache");
                if (properties.TryGetPropertyValue("Value", out BindingValue value))
                {
                    // Only the first binding source is read; when its ObjectId is null the
                    // ingredient adds no id.
                    var objectId = value.BindingSources.First().ObjectId;
                    if (objectId != null)
                    {
                        variableIds.Add(objectId.Value);
                    }
                }
            }

            // If no ingredient is bound to a variable, the helper call is skipped.
            if (variableIds.Count == 0)
            {
                return;
            }

            await RecipeRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, models.Values, variableIds, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the RecipeDataDirection setting from the recipe control repository and builds
        /// export parameters for a single group. It then resolves the variable service for the same
        /// store and lets a RecipeExporter do the writing.
        /// </summary>
        public async Task<ExportResult> ExportGroupAsync(ExportGroupInfo exportGroupInfo, CancellationToken cancellationToken = default)
        {
            var result = await CreateRepository<RecipeControl>().
                                GetPropertyValuesAsync("RecipeDataDirection", null, cancellationToken).
                                FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            // The pattern fails both when no value was returned and when the value is of another
            // type; either case throws.
            if (result is not RecipeDataDirection dataDirection)
            {
                throw Exceptions.InvalidOperation("RecipeDataDirection property not found in Recipe Control");
            }

            var exportParams = new RecipeExportParams(exportGroupInfo.Destination, exportGroupInfo.GroupId,
                                                      dataDirection, exportGroupInfo.Delimiter);
            var variableService = ServiceDependencies.ServiceProvider.
                                    GetService<IServiceFactory<IVariableService>>().GetService(StoreInfo);
            var exporter = new RecipeExporter(this, variableService);
            return await exporter.ExportAsync(exportParams, exportGroupInfo.ProgressReporter, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Exports every group of one family, one file per group, into the destination folder,
        /// using the same RecipeDataDirection lookup as ExportGroupAsync.
        /// </summary>
        public async Task<ExportResult> ExportFamilyAsync(ExportFamilyInfo exportFamilyInfo, CancellationToken cancellationToken = default)
        {
            var result = await CreateRepository<RecipeControl>().
                                GetPropertyValuesAsync("RecipeDataDirection", null, cancellationToken).
                                FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (result is not RecipeDataDirection dataDirection)
            {
                throw Exceptions.InvalidOperation("RecipeDataDirection property not found in Recipe Control");
            }

            var exportParamsList = new List<ObjectExportParams>();
            // Only the group's name, numeric Id and UniqueId are projected. The results arrive as
            // an async stream that the loop below consumes.
            var exportFileInfoList = CreateRepository<RecipeGroup>().
                                        GetByFilterAsync(x => x.FamilyId == exportFamilyInfo.FamilyId, x => new ExportFileInfo(x.Name, x.Id, x.UniqueId), cancellationToken);
            await foreach (var exportFileInfo in exportFileInfoList.ConfigureAwait(false))
            {
                // The name is the numeric Id zero-padded to at least five digits, then the group
                // name and the extension; e.g. Id 7, name "Mix" and extension ".csv" give
                // "00007_Mix.csv". Invariant formatting keeps the digits independent of the
                // current culture.
                var fileName = FormattableString.Invariant($"{exportFileInfo.Id:D5}_{exportFileInfo.Name}{exportFamilyInfo.Extension}");
                // Each file's target group is the group's UniqueId, not its numeric Id.
                exportParamsList.Add(new RecipeExportParams(Path.Combine(exportFamilyInfo.Destination, fileName),
                                                            exportFileInfo.UniqueId, dataDirection, exportFamilyInfo.Delimiter));
            }

            // A family with no groups returns this result at once with the message key, and no
            // exporter or variable service is created.
            if (exportParamsList.Count == 0)
            {
                return new ExportResult(true, "ERROR_MESSAGE_UNSUCCESS_EXPORT");
            }

            // Wraps the per-group parameters together with the family destination so that one
            // multi-exporter runs all of them.
            var exportParams = new MultiExportParams(exportFamilyInfo.Destination, exportParamsList);
            var variableService = ServiceDependencies.ServiceProvider.
                                    GetService<IServiceFactory<IVariableService>>().GetService(StoreInfo);
            var exporter = new RecipeMultiExporter(this, variableService);
            return await exporter.ExportAsync(exportParams, exportFamilyInfo.ProgressReporter, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only AddToExisting selects adding; every other ImportOption value maps to replace.
        /// </summary>
        public Task<ImportResult> ImportGroupsAsync(ImportGroupsInfo importGroupsInfo, CancellationToken cancellationToken = default)
        {
            // A group file is imported into the target group: its recipes are added to the
            // group's recipes, or replace them.
            var operationOption = importGroupsInfo.ImportOption == ImportOption.AddToExisting ? RecipeImportOperationOption.ImportRecipesWithAdd :
                                                                                              RecipeImportOperationOption.ImportRecipesWithReplace;
            var importParams = new RecipeImportParams(importGroupsInfo.Source, ImportFileType.File, operationOption,
                                                      importGroupsInfo.GroupId, StoreInfo, importGroupsInfo.ProgressReporter);
            // A new importer is built from the service provider for each call, with this service
            // supplied as a constructor argument. Its task is returned without being awaited here.
            var importer = ServiceDependencies.ServiceProvider.CreateInstance<RecipeImporter>(this);
            return importer.ImportAsync(importParams, cancellationToken);
        }

        /// <summary>
        /// The default arm catches every ImportOption other than AddToExisting and ReplaceExisting
        /// and maps it to creating groups.
        /// </summary>
        public Task<ImportResult> ImportFamilyAsync(ImportFamilyInfo importFamilyInfo, CancellationToken cancellationToken = default)
        {
            // Group files are imported into the target family: added to its groups, replacing
            // them, or created as new groups.
            var operationOption = importFamilyInfo.ImportOption switch
            {
                ImportOption.AddToExisting => RecipeImportOperationOption.ImportGroupsWithAdd,
                ImportOption.ReplaceExisting => RecipeImportOperationOption.ImportGroupsWithReplace,
                _ => RecipeImportOperationOption.ImportGroupsWithCreate,
            };
            // The import targets the family by its UniqueId.
            var importParams = new RecipeImportParams(importFamilyInfo.Source, ImportFileType.File, operationOption,
                                                      importFamilyInfo.FamilyUniqueId, StoreInfo, importFamilyInfo.ProgressReporter);
            var importer = ServiceDependencies.ServiceProvider.CreateInstance<RecipeImporter>(this);
            return importer.ImportAsync(importParams, cancellationToken);
        }

        /// <summary>
        /// The public entry delegates to the private method, which adds change publishing.
        /// </summary>
        public Task<ChangeInfoCollection> SwapOrderAsync(Guid ingredient1UniqueId, Guid ingredient2UniqueId, Guid groupId, CancellationToken cancellationToken = default)
            => SwapIngredientOrderAsync(ingredient1UniqueId, ingredient2UniqueId, groupId, cancellationToken);

        /// <summary>
        /// Immutable projection of a group for family export: Id feeds the file name prefix, and
        /// UniqueId becomes the group id of that file's export parameters.
        /// </summary>
        private sealed class ExportFileInfo
        {
            public ExportFileInfo(string name, long id, Guid uniqueId)
            {
                Name = name;
                Id = id;
                UniqueId = uniqueId;
            }

            public string Name { get; }

            public long Id { get; }

            public Guid UniqueId { get; }
        }

        /// <summary>
        /// Swaps through the repository and then publishes the resulting changes. No limit check
        /// runs, since no item is added.
        /// </summary>
        private async Task<ChangeInfoCollection> SwapIngredientOrderAsync(Guid ingredient1UniqueId, Guid ingredient2UniqueId, Guid groupId, CancellationToken cancellationToken = default)
        {
            var changes = await CreateIngredientRepository().SwapOrderAsync(ingredient1UniqueId, ingredient2UniqueId, groupId, cancellationToken).ConfigureAwait(false);
            PublishChanges(changes);
            return changes;
        }

        /// <summary>
        /// Skips every check when the options set IgnoreLimits; null options do not skip. The case
        /// is chosen by the simple name of TModel. Families are checked through all of their groups
        /// taken together, and any other type throws NotSupported.
        /// </summary>
        protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models,
                                                                                 AddOperationOptions operationOptions)
        {
            if (operationOptions?.IgnoreLimits ?? false)
            {
                return;
            }

            switch (typeof(TModel).Name)
            {
                case nameof(RecipeFamily):
                    await ValidateCountOnRecipeGroupAdd(models.OfType<RecipeFamily>().SelectMany(x => x.RecipeGroups)).ConfigureAwait(false);
                    break;
                case nameof(RecipeGroup):
                    await ValidateCountOnRecipeGroupAdd(models.OfType<RecipeGroup>()).ConfigureAwait(false);
                    break;
                case nameof(Ingredient):
                    // Here TModel is Ingredient, so the collection can be cast directly with no
                    // filtering.
                    await ValidateCountOnIngredientsAdd((ICollection<Ingredient>)models).ConfigureAwait(false);
                    break;
                case nameof(Recipe):
                    await ValidateCountOnRecipesAdd(models.OfType<Recipe>()).ConfigureAwait(false);
                    break;
                default:
                    throw Exceptions.NotSupported(typeof(TModel).Name + " model does not support max limit validation");
            }
        }

        /// <summary>
        /// Groups the new recipes by GroupId and fetches the current counts for all those groups in
        /// one query. Each group's recipes plus the new ones must stay within RecipesPerGroup. Each
        /// new recipe adds one data entry per ingredient already in its group; e.g. adding 2
        /// recipes to a group with 4 ingredients adds 8. The total is checked only after every
        /// group has passed.
        /// </summary>
        private async Task ValidateCountOnRecipesAdd(IEnumerable<Recipe> recipes)
        {
            var groupRepo = CreateGroupRepository();
            var maxRecipes = ServiceDependencies.Limits.RecipesPerGroup;
            var maxRecipeData = ServiceDependencies.Limits.Recipes;

            var groupIdWithRecipes = recipes.ToMultiValueDictionary(x => x.GroupId);
            var recipeGroupChildrenCount = await groupRepo.GetRecipeGroupChildrenCountAsync(groupIdWithRecipes.Select(x => x.Key)).ConfigureAwait(false);

            var addedRecipeDataCount = 0;
            foreach (var groupRecipe in groupIdWithRecipes)
            {
                // A GroupId missing from the count result throws ArgumentCannotBeEmpty naming
                // GroupId.
                if (!recipeGroupChildrenCount.TryGetValue(groupRecipe.Key, out var childCountInfo))
                {
                    throw Exceptions.ArgumentCannotBeEmpty(nameof(recipes), nameof(Recipe.GroupId));
                }

                var addedRecipeCount = groupRecipe.Value.Count;
                var totalRecipes = childCountInfo.RecipeCount + addedRecipeCount;
                if (totalRecipes > maxRecipes)
                {
                    throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_RECIPE", maxRecipes);
                }

                addedRecipeDataCount += addedRecipeCount * childCountInfo.IngredientCount;
            }

            if (!await CanAddRecipeDataAsync(addedRecipeDataCount).ConfigureAwait(false))
            {
                throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_RECIPE_DATA", maxRecipeData);
            }
        }

        /// <summary>
        /// Mirrors the recipe check with the roles swapped. Each new ingredient adds one data entry
        /// per existing recipe in its group, so adding 3 ingredients to a group with 10 recipes
        /// adds 30 toward the total limit.
        /// </summary>
        private async Task ValidateCountOnIngredientsAdd(ICollection<Ingredient> ingredients)
        {
            var groupRepo = CreateGroupRepository();
            var maxIngredients = ServiceDependencies.Limits.IngredientsPerGroup;
            var maxRecipeData = ServiceDependencies.Limits.Recipes;

            var groupIdWithIngredients = ingredients.ToMultiValueDictionary(x => x.GroupId);
            var recipeGroupChildrenCount = await groupRepo.GetRecipeGroupChildrenCountAsync(groupIdWithIngredients.Keys).ConfigureAwait(false);

            var addedRecipeDataCount = 0;
            foreach (var groupIngredient in groupIdWithIngredients)
            {
                if (!recipeGroupChildrenCount.TryGetValue(groupIngredient.Key, out var childCountInfo))
                {
                    throw Exceptions.ArgumentCannotBeEmpty(nameof(ingredients), nameof(Ingredient.GroupId));
                }

                var addedIngredientCount = groupIngredient.Value.Count;
                var totalIngredients = childCountInfo.IngredientCount + addedIngredientCount;
                if (totalIngredients > maxIngredients)
                {
                    throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_INGREDIENT", maxIngredients);
                }

                addedRecipeDataCount += addedIngredientCount * childCountInfo.RecipeCount;
            }

            if (!await CanAddRecipeDataAsync(addedRecipeDataCount).ConfigureAwait(false))
            {
                throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_RECIPE_DATA", maxRecipeData);
            }
        }

        /// <summary>
        /// The groups are new, so their own collections are counted and no repository lookup is
        /// made. The ingredient limit is tested before the recipe limit. A group with 6 ingredients
        /// and 4 recipes adds 24 data entries.
        /// </summary>
        private async Task ValidateCountOnRecipeGroupAdd(IEnumerable<RecipeGroup> groups)
        {
            var maxRecipes = ServiceDependencies.Limits.RecipesPerGroup;
            var maxIngredients = ServiceDependencies.Limits.IngredientsPerGroup;
            var maxRecipeData = ServiceDependencies.Limits.Recipes;

            var addedRecipeDataCount = 0;
            foreach (var group in groups)
            {
                if (group.Ingredients.Count > maxIngredients)
                {
                    throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_INGREDIENT", maxIngredients);
                }

                if (group.Recipes.Count > maxRecipes)
                {
                    throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_RECIPE", maxRecipes);
                }

                addedRecipeDataCount += group.Ingredients.Count * group.Recipes.Count;
            }

            if (!await CanAddRecipeDataAsync(addedRecipeDataCount).ConfigureAwait(false))
            {
                throw Exceptions.ApplicationLimitExceeded("APPLICATION_LIMIT_RECIPE_DATA", maxRecipeData);
            }
        }
    }
}
