/*
 * Loads a recipe hierarchy from a database context into in-memory models: groups for the given
 * families, then ingredients and recipes for those groups, then recipe data linking ingredients to
 * recipes. Each level is read without change tracking and filtered by the dictionary keys of the
 * level above. Each row is converted by the model factory and attached to its parent's collection,
 * so the steps must run in that order. Groups and ingredients also get binding values from the
 * binding query provider. Static helpers set ingredients' variable data types and build the
 * initial value string a recipe stores for a variable.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.RecipeManagement
{
    #region VariableDefaultValueInfo

    /// <summary>
    /// Inputs for GetVariableInitialValueForRecipe: the variable's initial value, its data type
    /// name, and the Min and Max that are used only when InputRangeEnabled is true.
    /// </summary>
    internal sealed class VariableDefaultValueInfo
    {
        #region Ctor

        public VariableDefaultValueInfo(bool inputRangeEnabled, bool isExternalVariable, object initialValue, object min, object max, string dataType)
        {
            InitialValue = initialValue;
            Min = min;
            Max = max;
            DataType = dataType;
            InputRangeEnabled = inputRangeEnabled;
            IsExternalVariable = isExternalVariable;
        }

        #endregion

        #region Properties

        public object InitialValue { get; }

        public object Min { get; }

        public object Max { get; }

        public string DataType { get; }

        public bool InputRangeEnabled { get; }

        public bool IsExternalVariable { get; }

        #endregion
    }

    #endregion

    #region VariableDataTypeInfo

    /// <summary>
    /// Projection of a variable to its id and data type name, so FillVariableInfoAsync reads just
    /// these two values and can key the result by id.
    /// </summary>
    internal sealed class VariableDataTypeInfo
    {
        #region Ctor

        public VariableDataTypeInfo(Guid uniqueId, string dataType)
        {
            DataType = dataType;
            UniqueId = uniqueId;
        }

        #endregion

        #region Properties

        public Guid UniqueId { get; }

        public string DataType { get; }

        #endregion
    }

    #endregion

    internal class RecipeRepoHelper
    {
        #region fields

        private readonly IBindingQueryProvider _bindingQueryProvider;
        private readonly RecipeModelFactory _modelFactory;

        #endregion

        #region Ctor

        public RecipeRepoHelper(IBindingQueryProvider bindingQueryProvider, RecipeModelFactory modelFactory)
        {
            _bindingQueryProvider = bindingQueryProvider;
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Groups come first because the ingredient and recipe queries filter on the group ids that
        /// FillGroupsAsync returns.
        /// </summary>
        public async Task FillGroupsAndChildrenAsync(Dictionary<Guid, RecipeFamily> families, DbContext dbContext, CancellationToken cancellationToken)
        {
            var groups = await FillGroupsAsync(families, dbContext, cancellationToken).ConfigureAwait(false);
            await FillIngredientsAndRecipesAsync(groups, dbContext, cancellationToken).ConfigureAwait(false);
        }

        private async Task<Dictionary<Guid, RecipeGroup>> FillGroupsAsync(IDictionary<Guid, RecipeFamily> families, DbContext dbContext, CancellationToken cancellationToken)
        {
            // recipe group repository does not exist. 
            // Getting information from RecipeFamilyEntity because RecipeGroupsEntity references it and adding to Families.
            var groups = new Dictionary<Guid, RecipeGroup>();

            // EF Core translates Contains on the key collection into an IN filter, so only groups
            // of the passed families are read; ordering by Order keeps each family's RecipeGroups
            // in that order as they are appended.
            var query = dbContext.Set<GroupEntity>()
                .AsNoTracking()
                .Where(e => families.Keys.Contains(e.FamilyId))
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable();

            await foreach (var entity in query.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The filter guarantees this key exists; the family name is copied onto the entity
                // so the converted model carries it.
                var family = families[entity.FamilyId];
                entity.FamilyName = family.Name;

                var group = _modelFactory.ConvertToModel(entity);
                var bindings = _bindingQueryProvider.GetByTargetId(group.UniqueId);
                // Binding values are applied only when at least one binding targets this group.
                if (bindings.Count > 0)
                {
                    ServiceHelper.FillBindingValues(group, bindings);
                }

                family.RecipeGroups.Add(group);
                // Add throws on a repeated UniqueId, so group ids must be unique across all
                // families loaded in one call.
                groups.Add(group.UniqueId, group);
            }
            return groups;
        }

        public async Task FillIngredientsAndRecipesAsync(Dictionary<Guid, RecipeGroup> groups, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Both ingredients and recipes must be loaded before recipe data, because each data
            // row looks up its ingredient and its recipe in the returned dictionaries.
            var ingredients = await FillIngredientsAsync(groups, dbContext, cancellationToken).ConfigureAwait(false);
            var recipes = await FillRecipesAsync(groups, dbContext, cancellationToken).ConfigureAwait(false);
            await FillRecipeDataAsync(ingredients, recipes, dbContext, cancellationToken).ConfigureAwait(false);
        }

        private async Task<Dictionary<Guid, Ingredient>> FillIngredientsAsync(Dictionary<Guid, RecipeGroup> groups, DbContext dbContext, CancellationToken cancellationToken)
        {
            var ingredients = new Dictionary<Guid, Ingredient>();

            var query = dbContext.Set<IngredientEntity>()
                .AsNoTracking()
                .Where(e => groups.Keys.Contains(e.GroupId))
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable();

            await foreach (var entity in query.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                var group = groups[entity.GroupId];
                // Names and the family id come from the already built group model, so the model
                // factory receives them pre-filled on the entity.
                entity.GroupName = group.Name;
                entity.FamilyId = group.FamilyId;
                entity.FamilyName = group.FamilyName;

                var ingredient = _modelFactory.ConvertToModel(entity);
                var bindings = _bindingQueryProvider.GetByTargetId(ingredient.UniqueId);
                if (bindings.Count > 0)
                {
                    ServiceHelper.FillBindingValues(ingredient, bindings);
                }

                group.Ingredients.Add(ingredient);
                // Add throws on a repeated ingredient UniqueId within this call.
                ingredients.Add(ingredient.UniqueId, ingredient);
            }

            return ingredients;
        }

        private async Task<Dictionary<Guid, Recipe>> FillRecipesAsync(Dictionary<Guid, RecipeGroup> groups, DbContext dbContext, CancellationToken cancellationToken)
        {
            var recipes = new Dictionary<Guid, Recipe>();

            // Same pattern as ingredients, with the group's names copied onto each row, but no
            // binding values are applied to recipes.
            await dbContext.Set<RecipeEntity>()
                .AsNoTracking()
                .Where(e => groups.Keys.Contains(e.GroupId))
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable()
                .ForEachAsync(e =>
                {
                    var group = groups[e.GroupId];
                    e.GroupName = group.Name;
                    e.FamilyId = group.FamilyId;
                    e.FamilyName = group.FamilyName;

                    var recipe = _modelFactory.ConvertToModel(e);
                    group.Recipes.Add(recipe);
                    recipes.Add(recipe.UniqueId, recipe);
                }, false, cancellationToken)
                .ConfigureAwait(false);

            return recipes;
        }

        private static async Task FillRecipeDataAsync(Dictionary<Guid, Ingredient> ingredients, Dictionary<Guid, Recipe> recipes, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Only rows of loaded ingredients are read; each row's RecipeId must also be among the
            // loaded recipes, or the dictionary indexer throws KeyNotFoundException. The rows are
            // unordered, so RecipeData order follows what the database returns.
            await dbContext.Set<RecipeDataEntity>()
                .AsNoTracking()
                .Where(e => ingredients.Keys.Contains(e.IngredientId))
                .AsAsyncEnumerable()
                .ForEachAsync(e =>
                {
                    var ingredient = ingredients[e.IngredientId];
                    var recipe = recipes[e.RecipeId];

                    var data = RecipeModelFactory.ConvertToModel(e);
                    // The data takes the recipe's Id, not its UniqueId, and uses the ingredient's
                    // Label as its name.
                    data.Id = recipe.Id;
                    data.IngredientName = ingredient.Label;
                    ingredient.RecipeData.Add(data);
                }, false, cancellationToken)
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Sets VariableType on each ingredient bound to a variable. All candidate variables are
        /// fetched in one filtered query, projected to VariableDataTypeInfo and keyed by UniqueId;
        /// the null comparer gives default Guid equality.
        /// </summary>
        internal static async Task FillVariableInfoAsync(IServiceDependencies serviceDependencies, StoreInfo storeInfo, IEnumerable<Ingredient> ingredients, ICollection<Guid> variableIds, CancellationToken cancellationToken)
        {
            var variableService = serviceDependencies.ServiceFactory
                .GetService<IVariableService>(storeInfo);

            var allVariables = await variableService.GetByFilterAsync<Variable, VariableDataTypeInfo>(
                    v => variableIds.Contains(v.UniqueId),
                    v => new VariableDataTypeInfo(v.UniqueId, v.DataType),
                    cancellationToken
                )
                .ToDictionaryAsync(
                    v => v.UniqueId,
                    null,
                    cancellationToken)
                .ConfigureAwait(false);

            foreach (var ingredient in ingredients)
            {
                // Only a BindingValue of type Variable refers to a variable; any other value
                // leaves the ingredient untouched.
                if (!(ingredient.Value is BindingValue value) || value.BindingType != BindingType.Variable)
                {
                    continue;
                }

                // Only the first binding source is used; an empty source list yields null and the
                // ingredient is skipped.
                var variableId = value.BindingSources.FirstOrDefault()?.ObjectId;
                if (!variableId.HasValue)
                {
                    continue;
                }

                // An id that is not in variableIds or not returned by the service leaves
                // VariableType unchanged.
                if (allVariables.TryGetValue(variableId.Value, out var variableData))
                {
                    ingredient.VariableType = variableData.DataType;
                }
            }
        }

        /// <summary>
        /// Builds the string stored as a recipe's initial value for a variable: numeric values are
        /// checked against a range, and date, time and time span values become numbers.
        /// </summary>
        internal static string GetVariableInitialValueForRecipe(VariableDefaultValueInfo variableInfo)
        {
            if (variableInfo is null)
            {
                // this must be not possible
                return string.Empty;
            }

            if (Enum.TryParse<VariableTypes>(variableInfo.DataType, out var variableType) && variableType.IsNumericVariableType())
            {
                // With the input range off, the limits are the full range of the numeric type as
                // given by VariableHelper.
                var minValue = PrimitiveValueConverter.ConvertToString(variableInfo.InputRangeEnabled ? variableInfo.Min : VariableHelper.GetMinValue(variableType));
                var maxValue = PrimitiveValueConverter.ConvertToString(variableInfo.InputRangeEnabled ? variableInfo.Max : VariableHelper.GetMaxValue(variableType));
                var isValueInRange = OperatorEvaluator.Between(variableInfo.InitialValue, minValue, maxValue, variableType.ToPrimitiveType(), false, true, true);
                // Example: range enabled with Min 0 and Max 10, an InitialValue of 15 is out of
                // range and yields the string of 0, while 7 yields "7".
                return isValueInRange ? PrimitiveValueConverter.ConvertToString(variableInfo.InitialValue) : PrimitiveValueConverter.ConvertToString(minValue);
            }

            // If the data type name did not parse, variableType holds the enum's default value and
            // the switch runs on that.
            object value;
            switch (variableType)
            {
                case VariableTypes.Date:
                case VariableTypes.DateTime:
                    {
                        value = PrimitiveValueConverter.TryConvertToDateTime(variableInfo.InitialValue);
                        // Only a successful DateTime result is turned into a Unix time; any other
                        // result is passed on to the final string conversion as it is.
                        if (value is DateTime date)
                        {
                            // A Date keeps only its calendar day, taken as midnight UTC, before
                            // both kinds become a Unix time value.
                            value = variableType == VariableTypes.DateTime ?
                                date.ToUtcUnixTime() :
                                new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc).ToUtcUnixTime();
                        }

                        break;
                    }
                case VariableTypes.Time:
                    {
                        value = PrimitiveValueConverter.TryConvertTimeToMilliSeconds(variableInfo.InitialValue);
                        // The millisecond count must lie within the UInt32 range; otherwise 0 is
                        // stored.
                        value = OperatorEvaluator.Between(value, uint.MinValue, uint.MaxValue, Common.PrimitiveType.UInt32, true, true, true) ? value : 0;
                        break;
                    }
                case VariableTypes.TimeSpan:
                    {
                        // Stored as total seconds, so 1 min 30 s gives 90; a failed conversion
                        // gives null through the null-conditional access.
                        value = PrimitiveValueConverter.TryConvertToTimeSpan(variableInfo.InitialValue)?.TotalSeconds;
                        break;
                    }
                default:
                    {
                        // Remaining non-numeric types keep their initial value unchanged.
                        value = variableInfo.InitialValue;
                        break;
                    }
            }

            return PrimitiveValueConverter.ConvertToString(value);
        }

        #endregion
    }
}
