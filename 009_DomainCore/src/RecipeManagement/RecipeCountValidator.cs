/*
 * Checks object counts against target limits and reports one ErrorInfo per check, marking only
 * over-limit counts as errors and the rest as messages. The configured object type picks the
 * check: per-group ingredient or recipe counts followed by the recipe data total, or the total
 * alone. Each check resolves the recipe service from the validation context's factory and store,
 * then awaits counts from it one after another.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Results are never filtered, so callers see an entry for every checked group, and ErrorLevel
    /// tells exceeded limits apart.
    /// </summary>
    internal class RecipeCountValidator : IObjectCountValidator
    {
        private readonly ObjectType _objectType;
        private readonly ITargetLimits _targetLimits;
        private readonly IValidationContext _validationContext;
        public RecipeCountValidator(ObjectType objectType, ITargetLimits targetLimits, IValidationContext validationContext)
        {
            this._targetLimits = targetLimits ?? throw Exceptions.ArgumentNull(nameof(targetLimits));
            this._validationContext = validationContext;
            this._objectType = objectType;
        }

        public Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            // RecipeGroup and Ingredient parents are checked for ingredient counts and Recipe
            // parents for recipe counts; BaseUnit only checks the total, and any other type yields
            // an empty result.
            switch (_objectType)
            {
                case ObjectType.RecipeGroup:
                    return ValidateIngredientOrRecipeCountsAsync(parentIds, true);
                case ObjectType.Recipe:
                    return ValidateIngredientOrRecipeCountsAsync(parentIds, false);
                case ObjectType.Ingredient:
                    return ValidateIngredientOrRecipeCountsAsync(parentIds, true);
                case ObjectType.BaseUnit:
                    return ValidateTotalDataCountAsync();
                default:
                    return Task.FromResult((ICollection<ErrorInfo>)Array.Empty<ErrorInfo>());
            }
        }

        private async Task<ICollection<ErrorInfo>> ValidateTotalDataCountAsync()
        {
            // The validation context is read only here and in the group check, so its service
            // factory and store info must be usable once validation runs.
            IRecipeService recipeService = _validationContext.ServiceFactory.GetService<IRecipeService>(_validationContext.StoreInfo);

            var errorInfo = await ValidateRecipeDataCountAsync(recipeService).ConfigureAwait(false);
            return new[] { errorInfo };
        }

        private async Task<ErrorInfo> ValidateRecipeDataCountAsync(IRecipeService recipeService)
        {
            int recipeDataCount = await recipeService.GetRecipeDataTotalCountAsync().ConfigureAwait(false);
            // The comparison is strict: with a limit of 1000, a total of 1000 gives Message and
            // 1001 gives Error.
            return new ErrorInfo
            {
                ErrorLevel = recipeDataCount > _targetLimits.Recipes ? ErrorLevel.Error : ErrorLevel.Message,
                ObjectType = ObjectType.BaseUnit,
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_RECIPEDATA",
                Metadata = new Dictionary<string, object>
                {
                    { "Parameters" , new object[] {  _targetLimits.Recipes } }
                },
            };
        }

        private async Task<ICollection<ErrorInfo>> ValidateIngredientOrRecipeCountsAsync(ICollection<Guid> groupIds, bool isIngredient)
        {
            IRecipeService recipeService = _validationContext.ServiceFactory.GetService<IRecipeService>(_validationContext.StoreInfo);
            // Metadata is fetched as RecipeGroup for every caller, and only parent ids found by
            // the service produce a group entry; an empty id collection leaves just the total
            // entry.
            IDictionary<Guid, ObjectMetadata> groupInfos = await recipeService.GetSourceMetadataAsync<RecipeGroup>(groupIds).ConfigureAwait(false);
            // The extra slot holds the recipe data total entry that is added after the loop.
            List<ErrorInfo> errorInfos = new List<ErrorInfo>(groupInfos.Count + 1);
            foreach (ObjectMetadata groupInfo in groupInfos.Values)
            {
                // Groups are counted one at a time, so entries follow the order of the metadata
                // dictionary's values.
                ErrorInfo errorInfo = await (isIngredient ? ValidateIngredientCountInGroupAsync(groupInfo, recipeService) :
                    ValidateRecipeCountInGroupAsync(groupInfo, recipeService)).ConfigureAwait(false);
                errorInfos.Add(errorInfo);
            }

            // The total check runs after the group checks, so the total entry is always last.
            var dataErrorInfo = await ValidateRecipeDataCountAsync(recipeService).ConfigureAwait(false);
            errorInfos.Add(dataErrorInfo);
            return errorInfos;
        }

        private async Task<ErrorInfo> ValidateIngredientCountInGroupAsync(ObjectMetadata groupInfo, IRecipeService recipeService)
        {
            // The count covers ingredients whose GroupId equals the group's unique id, which ties
            // this count to the group taken from the metadata.
            int ingredientCount = await recipeService.GetCountAsync<Ingredient>(x => x.GroupId == groupInfo.UniqueId)
                .ConfigureAwait(false);
            // With IngredientsPerGroup of 50, a group of 50 yields Message and 51 yields Error;
            // the group's id, name and parent ids are copied so the entry points back at it.
            return new ErrorInfo
            {
                ErrorLevel = ingredientCount > _targetLimits.IngredientsPerGroup ? ErrorLevel.Error : ErrorLevel.Message,
                ObjectType = ObjectType.BaseUnit,
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_INGREDIENTS",
                ObjectUniqueId = groupInfo.UniqueId,
                ObjectFullName = groupInfo.ObjectFullName,
                ParentIds =groupInfo.ParentIds,
                Metadata = new Dictionary<string, object>
                {
                    { "Parameters" , new[] { _targetLimits.IngredientsPerGroup } }
                },
            };
        }

        private async Task<ErrorInfo> ValidateRecipeCountInGroupAsync(ObjectMetadata groupInfo, IRecipeService recipeService)
        {
            int recipeCount = await recipeService.GetCountAsync<Recipe>(x => x.GroupId == groupInfo.UniqueId)
                .ConfigureAwait(false);
            // Works like the ingredient check, but counts Recipe objects in the group and compares
            // them with RecipesPerGroup, again with a strict greater-than test.
            return new ErrorInfo
            {
                ErrorLevel = recipeCount > _targetLimits.RecipesPerGroup ? ErrorLevel.Error : ErrorLevel.Message,
                ObjectType = ObjectType.BaseUnit,
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_RECIPES",
                ObjectUniqueId = groupInfo.UniqueId,
                ObjectFullName = groupInfo.ObjectFullName,
                ParentIds = groupInfo.ParentIds,
                Metadata = new Dictionary<string, object>
                {
                    { "Parameters" , new [] { _targetLimits.RecipesPerGroup } }
                },
            };
        }
    }
}
