/*
 * Keeps the shared state for one add operation: the required recipe control reference, running
 * maximum order counters for recipes and ingredients, the recipes being added keyed by id, and
 * ExistingEntityInfo instances that are created on first request. There are separate maps for
 * recipe generators by group, ingredient generators by group and group generators by family.
 * Asking twice for the same id returns the same instance, so names and ids produced earlier in the
 * operation stay visible to later calls.
 */
using System;
using System.Collections.Generic;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.RecipeManagement
{
    internal class RecipeDbExistingInfoForAddBase : ExistingEntityInfo
    {
        #region Internal Properties
        public NameIdPair RecipeControlInfo { get; }
        public bool IncludedRecipeControlChanges { get; set; }
        /// <summary>
        /// Callers pre-increment these counters. If IngredientMaxOrder is 4, the next two
        /// ingredients get orders 5 and 6, and the counter is left at 6.
        /// </summary>
        public long IngredientMaxOrder { get; set; }
        public long RecipeMaxOrder { get; set; }
        /// <summary>
        /// Keyed by the recipe's unique id from before the add. The preparation in
        /// RecipeModelFactory fills this map while handling a group's recipes and clears it after
        /// handling that group's ingredients.
        /// </summary>
        public IDictionary<Guid, Recipe> Recipes { get; } = new Dictionary<Guid, Recipe>();
        #endregion Internal Properties

        #region Private Fields
        private readonly Dictionary<Guid, ExistingEntityInfo> _recipeExistingInfoByGroup = new Dictionary<Guid, ExistingEntityInfo>();
        private readonly Dictionary<Guid, ExistingEntityInfo> _ingredientExistingInfoByGroup = new Dictionary<Guid, ExistingEntityInfo>();
        private readonly Dictionary<Guid, ExistingEntityInfo> _groupExistingInfoByFamily = new Dictionary<Guid, ExistingEntityInfo>();
        #endregion Private Fields

        #region Internal Constructors
        public RecipeDbExistingInfoForAddBase(NameIdPair recipeControlInfo)
        {
            RecipeControlInfo = recipeControlInfo ?? throw new ArgumentNullException(nameof(recipeControlInfo));
        }
        #endregion Internal Constructors

        #region Internal Methods
        public ExistingEntityInfo GetRecipeKeyGenerators(Guid groupId)
        {
            return GetOrCreateGenerators(_recipeExistingInfoByGroup, groupId);
        }

        public UniqueNameGenerator GetIngredientNameGenerator(Guid groupId)
        {
            // Ingredients use their own per-group map, separate from recipes, so ingredient names
            // and recipe names in one group are generated independently.
            return GetOrCreateGenerators(_ingredientExistingInfoByGroup, groupId).NameGenerator;
        }

        public ExistingEntityInfo GetGroupKeyGenerators(Guid familyId)
        {
            return GetOrCreateGenerators(_groupExistingInfoByFamily, familyId);
        }
        #endregion Internal Methods

        #region Protected Methods
        /// <summary>
        /// Looks up the entry for the id and, if it is missing, stores and returns a new empty
        /// ExistingEntityInfo. Every later call with that id gets that same object.
        /// </summary>
        protected static ExistingEntityInfo GetOrCreateGenerators(Dictionary<Guid, ExistingEntityInfo> generators, Guid groupId)
        {
            if (generators.TryGetValue(groupId, out var existingGenerators))
            {
                return existingGenerators;
            }

            var newGenerators = new ExistingEntityInfo();
            generators.Add(groupId, newGenerators);
            return newGenerators;
        }
        #endregion Protected Methods
    }
}
