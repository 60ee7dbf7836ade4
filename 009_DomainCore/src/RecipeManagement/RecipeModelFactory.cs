/*
 * Converts in both directions between persistence entities and domain models for recipe families,
 * groups, recipes, ingredients, recipe data and the recipe control. Conversion to a model is an
 * instance method because it creates the model through the injected property object factory.
 * Conversion to an entity is static and builds a plain entity. The nesting is family, then groups,
 * then recipes and ingredients, then recipe data. Converting to models sorts children by Order,
 * while converting to entities keeps the model's list order. The class also prepares a group's
 * recipes and ingredients for an add. Recipes are handled first, and their map is then used to
 * rebuild each ingredient's recipe data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Factory with the ability to convert between FamilyEntity and RecipeFamily.
    /// </summary>
    internal class RecipeModelFactory
    {
        #region Private Fields
        /// <summary>
        /// Used by every ConvertToModel overload except the one for recipe data, so each domain
        /// object is created as a property object of its matching ObjectType instead of with new.
        /// </summary>
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        #endregion Private Fields

        #region Public Constructors
        public RecipeModelFactory(IPropertyObjectFactory propertyObjectFactory)
        {
            _propertyObjectFactory = propertyObjectFactory
                ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }
        #endregion Public Constructors

        #region Internal Methods
        /// <summary>
        /// Converts an entity to a RecipeFamily.
        /// </summary>
        /// <param name="entity">The entity to convert to domain model.</param>
        /// <returns>RecipeFamily domain model.</returns>
        internal RecipeFamily ConvertToModel(FamilyEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var model = _propertyObjectFactory
                .CreatePropertyObject<RecipeFamily>(ObjectType.RecipeFamily);
            model.UniqueId = entity.UniqueId;
            model.Id = entity.Id;
            model.Order = entity.Order;
            model.Name = entity.Name;
            model.Label = entity.Label;
            model.Description = entity.Description;
            model.RecipeGroups.EnsureCapacity(entity.RecipeGroups.Count);
            // Groups are sorted in ascending Order, and OrderBy keeps entity order for ties.
            // Select(ConvertToModel) resolves to the GroupEntity overload, so each group is
            // converted recursively together with its recipes and ingredients.
            model.RecipeGroups.AddRange(entity.RecipeGroups
                .OrderBy(e => e.Order)
                .Select(ConvertToModel));
            return model;
        }

        internal static FamilyEntity ConvertToEntity(RecipeFamily model)
        {
            // A null model is rejected inside UpdateEntity before its RecipeGroups list is read.
            var entity = UpdateEntity(new FamilyEntity(), model);
            entity.RecipeGroups.EnsureCapacity(model.RecipeGroups.Count);
            // Groups are appended in the model's list order without sorting.
            entity.RecipeGroups.AddRange(model.RecipeGroups.Select(ConvertToEntity));
            return entity;
        }

        /// <summary>
        /// Copies only the scalar fields and leaves the entity's RecipeGroups untouched, so
        /// updating an existing entity does not replace its groups.
        /// </summary>
        internal static FamilyEntity UpdateEntity(FamilyEntity entity, RecipeFamily model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            entity.UniqueId = model.UniqueId;
            entity.Id = model.Id;
            entity.Order = model.Order;
            entity.Name = model.Name;
            entity.Label = model.Label;
            entity.Description = model.Description;
            return entity;
        }

        /// <summary>
        /// Converts an entity to a RecipeControl.
        /// </summary>
        /// <param name="entity">The entity to convert to domain model.</param>
        /// <returns>RecipeControl domain model.</returns>
        internal RecipeControl ConvertToModel(RecipeControlEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var control = _propertyObjectFactory.CreatePropertyObject<RecipeControl>(ObjectType.RecipeControl);
            control.UniqueId = entity.UniqueId;
            control.Id = entity.Id;
            control.Name = entity.Name;
            control.FamilyID = entity.FamilyID;
            control.GroupID = entity.GroupID;
            control.RecipeID = entity.RecipeID;
            control.ExportImportDataLocation = entity.ExportImportDataLocation;
            control.ExportImportFolderName = entity.ExportImportFolderName;
            control.RecipeDataDirection = entity.RecipeDataDirection;
            control.DataLocation = entity.DataLocation;
            control.EncryptDatabase = entity.EncryptDatabase;
            return control;
        }

        internal static RecipeControlEntity ConvertToEntity(RecipeControl model)
        {
            return UpdateEntity(new RecipeControlEntity(), model);
        }

        /// <summary>
        /// The recipe control has no child collections, so conversion is a field-for-field copy in
        /// both directions.
        /// </summary>
        internal static RecipeControlEntity UpdateEntity(RecipeControlEntity entity, RecipeControl model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            entity.UniqueId = model.UniqueId;
            entity.Id = model.Id;
            entity.Name = model.Name;
            entity.FamilyID = model.FamilyID;
            entity.GroupID = model.GroupID;
            entity.RecipeID = model.RecipeID;
            entity.ExportImportDataLocation = model.ExportImportDataLocation;
            entity.ExportImportFolderName = model.ExportImportFolderName;
            entity.RecipeDataDirection = model.RecipeDataDirection;
            entity.DataLocation = model.DataLocation;
            entity.EncryptDatabase = model.EncryptDatabase;
            return entity;
        }

        /// <summary>
        /// Converts an entity to a RecipeGroup.
        /// </summary>
        /// <param name="entity">The entity to convert to domain model.</param>
        /// <returns>RecipeGroup domain model.</returns>
        internal RecipeGroup ConvertToModel(GroupEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var model = _propertyObjectFactory
                .CreatePropertyObject<RecipeGroup>(ObjectType.RecipeGroup);
            model.UniqueId = entity.UniqueId;
            model.FamilyId = entity.FamilyId;
            model.Id = entity.Id;
            model.Order = entity.Order;
            model.Name = entity.Name;
            model.Label = entity.Label;
            model.Description = entity.Description;
            model.FamilyName = entity.FamilyName;
            model.Recipes.EnsureCapacity(entity.Recipes.Count);
            // Recipes and ingredients are each sorted by their own Order before being converted
            // recursively.
            model.Recipes.AddRange(entity.Recipes
                .OrderBy(e => e.Order)
                .Select(ConvertToModel));
            model.Ingredients.EnsureCapacity(entity.Ingredients.Count);
            model.Ingredients.AddRange(entity.Ingredients
                .OrderBy(e => e.Order)
                .Select(ConvertToModel));
            return model;
        }

        internal static GroupEntity ConvertToEntity(RecipeGroup model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            // UpdateEntity copies only the scalars; this method then appends the converted recipes
            // and ingredients in model order.
            var entity = UpdateEntity(new GroupEntity(), model);
            entity.Recipes.EnsureCapacity(model.Recipes.Count);
            entity.Recipes.AddRange(model.Recipes.Select(ConvertToEntity));
            entity.Ingredients.AddRange(model.Ingredients.Select(ConvertToEntity));
            return entity;
        }

        /// <summary>
        /// Like the family update, this leaves the entity's Recipes and Ingredients collections
        /// unchanged.
        /// </summary>
        internal static GroupEntity UpdateEntity(GroupEntity entity, RecipeGroup model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            entity.UniqueId = model.UniqueId;
            entity.FamilyId = model.FamilyId;
            entity.FamilyName = model.FamilyName;
            entity.Id = model.Id;
            entity.Order = model.Order;
            entity.Name = model.Name;
            entity.Label = model.Label;
            entity.Description = model.Description;
            return entity;
        }

        internal static IngredientEntity ConvertToEntity(Ingredient model)
        {
            return UpdateEntity(new IngredientEntity(), model);
        }

        internal static IngredientEntity UpdateEntity(IngredientEntity entity, Ingredient model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            entity.UniqueId = model.UniqueId;
            entity.GroupId = model.GroupId;
            entity.GroupName = model.GroupName;
            entity.FamilyId = model.FamilyId;
            entity.FamilyName = model.FamilyName;
            entity.Order = model.Order;
            entity.Name = model.Name;
            entity.Label = model.Label;
            entity.Description = model.Description;
            entity.InputMode = model.InputMode;
            entity.OverwriteInputRange = model.OverwriteInputRange;
            entity.InputMin = model.InputMin;
            entity.InputMax = model.InputMax;
            // Unlike the family and group updates, this one replaces the child collection.
            // Clearing first makes the entity's RecipeData match the model's exactly instead of
            // accumulating entries across repeated updates.
            entity.RecipeData.Clear();
            entity.RecipeData.EnsureCapacity(model.RecipeData.Count);
            entity.RecipeData.AddRange(model.RecipeData.Select(ConvertToEntity));

            return entity;
        }

        /// <summary>
        /// Converts an entity to an Ingredient.
        /// </summary>
        /// <param name="entity">The entity to convert to domain model.</param>
        /// <returns>Ingredient domain model.</returns>
        internal Ingredient ConvertToModel(IngredientEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var model = _propertyObjectFactory
                .CreatePropertyObject<Ingredient>(ObjectType.Ingredient);
            model.UniqueId = entity.UniqueId;
            model.Order = entity.Order;
            model.Name = entity.Name;
            model.Label = entity.Label;
            model.Description = entity.Description;
            model.InputMode = entity.InputMode;
            model.OverwriteInputRange = entity.OverwriteInputRange;
            model.InputMin = entity.InputMin;
            model.InputMax = entity.InputMax;
            model.GroupId = entity.GroupId;
            model.GroupName = entity.GroupName;
            model.FamilyId = entity.FamilyId;
            model.FamilyName = entity.FamilyName;
            model.RecipeData.EnsureCapacity(entity.RecipeData.Count);
            // The recipe data keeps entity order with no sorting. Each item's IngredientName is
            // overwritten with this ingredient's Name, replacing any name taken from the
            // Ingredient navigation property in ConvertToModel(RecipeDataEntity).
            model.RecipeData.AddRange(entity.RecipeData
                .Select(ConvertToModel)
                .Select(d =>
                {
                    d.IngredientName = entity.Name;
                    return d;
                }));
            return model;
        }

        internal static RecipeEntity ConvertToEntity(Recipe model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            return UpdateEntity(new RecipeEntity(), model);
        }

        internal static RecipeEntity UpdateEntity(RecipeEntity entity, Recipe model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            entity.UniqueId = model.UniqueId;
            entity.GroupId = model.GroupId;
            entity.GroupName = model.GroupName;
            entity.FamilyId = model.FamilyId;
            entity.FamilyName = model.FamilyName;
            entity.Id = model.Id;
            entity.Order = model.Order;
            entity.Name = model.Name;
            entity.Label = model.Label;
            entity.Description = model.Description;
            // Replaces the entity's RecipeData in the same way as the ingredient update, so a
            // repeated update does not duplicate entries.
            entity.RecipeData.Clear();
            entity.RecipeData.EnsureCapacity(model.RecipeData.Count);
            entity.RecipeData.AddRange(model.RecipeData.Select(ConvertToEntity));

            return entity;
        }

        /// <summary>
        /// Converts an entity to a Recipe.
        /// </summary>
        /// <param name="entity">The entity to convert to domain model.</param>
        /// <returns>Recipe domain model.</returns>
        internal Recipe ConvertToModel(RecipeEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var model = _propertyObjectFactory
                .CreatePropertyObject<Recipe>(ObjectType.Recipe);
            model.UniqueId = entity.UniqueId;
            model.Id = entity.Id;
            model.Order = entity.Order;
            model.Name = entity.Name;
            model.Label = entity.Label;
            model.Description = entity.Description;
            model.GroupId = entity.GroupId;
            model.GroupName = entity.GroupName;
            model.FamilyId = entity.FamilyId;
            model.FamilyName = entity.FamilyName;
            // Clears before filling so the model holds only the entity's recipe data in entity
            // order.
            model.RecipeData.Clear();
            model.RecipeData.EnsureCapacity(entity.RecipeData.Count);
            model.RecipeData.AddRange(entity.RecipeData.Select(ConvertToModel));
            return model;
        }

        internal static RecipeDataEntity ConvertToEntity(RecipeData model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            // Carries only the two keys and the value; IngredientName and Id are not written to
            // the entity.
            return new RecipeDataEntity
            {
                IngredientId = model.IngredientId,
                RecipeId = model.RecipeId,
                Value = model.Value,
            };
        }

        internal static RecipeData ConvertToModel(RecipeDataEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var model = new RecipeData
            {
                IngredientId = entity.IngredientId,
                RecipeId = entity.RecipeId,
                Value = entity.Value,
            };
            // Both navigation properties are optional. IngredientName and Id are filled only when
            // the related Ingredient or Recipe entity is present, otherwise they keep their
            // defaults. Id comes from the linked recipe's Id, not from the data row.
            if (entity.Ingredient != null) { model.IngredientName = entity.Ingredient.Name; }
            if (entity.Recipe != null) { model.Id = entity.Recipe.Id; }
            return model;
        }

        /// <summary>
        /// The call order is required. The recipe step fills entityInfo.Recipes, and the ingredient
        /// step reads that map to build each ingredient's recipe data. Clearing it afterwards means
        /// the next group starts with an empty map, while the order counters and per-group
        /// generators carry over.
        /// </summary>
        public static void PrepareRecipesAndIngredientsWithChangesForAdd(RecipeGroup group,
            AddOperationOptions operationOptions,
            ChangeResult results,
            RecipeDbExistingInfoForAddBase entityInfo)
        {
            PrepareModelsAndChangesForRecipes(group, operationOptions, results, entityInfo);
            PrepareModelsAndChangesForIngredients(group, operationOptions, results, entityInfo);

            entityInfo.Recipes.Clear();
        }

        private static void PrepareModelsAndChangesForRecipes(RecipeGroup group,
            AddOperationOptions operationOptions,
            ChangeResult results,
            RecipeDbExistingInfoForAddBase entityInfo)
        {
            // Generators are keyed by the group's unique id, so all recipes added to one group in
            // this operation share one name and id history.
            var existingInfo = entityInfo.GetRecipeKeyGenerators(group.UniqueId);

            foreach (var recipe in group.Recipes)
            {
                var uniqueId = recipe.UniqueId;

                var isNewUniqueId = recipe.UniqueId == Guid.Empty;
                var isAddDuplicateOption = operationOptions.AddOperationOption == AddOperationOption.AddDuplicate;
                if (isNewUniqueId || isAddDuplicateOption)
                {
                    recipe.UniqueId = Guid.NewGuid();
                }
                // The map key is the recipe's original id unless that id was empty. For example,
                // with AddDuplicate a recipe with id A gets a new id B but is stored under A, so
                // ingredient data whose RecipeId is A still finds it and is then relinked to B. A
                // recipe that arrives with an empty id is stored under its new id.
                entityInfo.Recipes[isNewUniqueId ? recipe.UniqueId : uniqueId] = recipe;

                // Name and Id both pass through the group's generators together with the add
                // option, and the results replace the incoming values.
                recipe.Name = existingInfo.NameGenerator.GetNextName(recipe.Name,
                    nameof(Recipe), operationOptions.AddOperationOption);
                recipe.Id = existingInfo.IdGenerator.GetNextId(recipe.Id, operationOptions.AddOperationOption);
                // Pre-increment: with RecipeMaxOrder at 10, three recipes get orders 11, 12 and
                // 13, and the counter is left at 13.
                recipe.Order = ++entityInfo.RecipeMaxOrder;

                // Parent fields are copied from the group, so the group's UniqueId, FamilyId and
                // names must already be final before this runs.
                recipe.GroupId = group.UniqueId;
                recipe.FamilyId = group.FamilyId;
                recipe.GroupName = group.Name;
                recipe.FamilyName = group.FamilyName;

                // The Add change is recorded only after id, name, order and parent fields are set
                // on the recipe.
                results.Changes.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(recipe, null));
            }
        }

        private static void PrepareModelsAndChangesForIngredients(RecipeGroup group,
            AddOperationOptions operationOptions,
            ChangeResult results,
            RecipeDbExistingInfoForAddBase entityInfo)
        {
            // Ingredients use only a name generator; their Id is not regenerated here.
            var nameGenerator = entityInfo.GetIngredientNameGenerator(group.UniqueId);

            foreach (var ingredient in group.Ingredients)
            {
                // Uses the same new-id rule as recipes, but keeps no map from old to new
                // ingredient ids.
                if (ingredient.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AddDuplicate)
                {
                    ingredient.UniqueId = Guid.NewGuid();
                }

                ingredient.Name = nameGenerator.GetNextName(ingredient.Name,
                    nameof(Ingredient), operationOptions.AddOperationOption);
                ingredient.Order = ++entityInfo.IngredientMaxOrder;
                ingredient.GroupId = group.UniqueId;
                ingredient.FamilyId = group.FamilyId;
                ingredient.GroupName = group.Name;
                ingredient.FamilyName = group.FamilyName;

                // Binding information is prepared, and then the Add change is recorded for the
                // ingredient with its final id, name and order.
                PatchHelper.PrepareBindingInfos(ingredient, results, false);
                results.Changes.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(ingredient, null));

                // The existing data is indexed by RecipeId, which holds the recipe ids from before
                // the add. ToDictionary throws if two entries share a RecipeId.
                var recipeDataGenerators = ingredient.RecipeData.ToDictionary(d => d.RecipeId);
                // The list is rebuilt from scratch. Data for recipes not in this add is dropped,
                // and every added recipe gets exactly one entry.
                ingredient.RecipeData.Clear();
                ingredient.RecipeData.EnsureCapacity(entityInfo.Recipes.Count);

                foreach (KeyValuePair<Guid, Recipe> pair in entityInfo.Recipes)
                {
                    // A recipe without existing data for this ingredient gets a new entry whose
                    // Value is an empty string.
                    var recipeData = recipeDataGenerators.GetValueOrDefault(pair.Key)
                        ?? new RecipeData() { Value = String.Empty };

                    // Links the entry to the recipe's generated Id and new UniqueId, and to this
                    // ingredient's final id and name.
                    recipeData.Id = pair.Value.Id;
                    recipeData.RecipeId = pair.Value.UniqueId;
                    recipeData.IngredientId = ingredient.UniqueId;
                    recipeData.IngredientName = ingredient.Name;

                    ingredient.RecipeData.Add(recipeData);
                }
            }
        }
        #endregion Internal Methods
    }
}
