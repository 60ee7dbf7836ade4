using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.RecipeManagement;

// Using the same class name creates ambiguous reference in the calling code. Since the type is internal, it is fine to have
// different name: https://stackoverflow.com/questions/41509374/c-sharp-reusing-the-class-name-in-derived-namespace)
internal static class RecipePatchHelper
{
    /// <summary>
    /// Arguments are validated here so the core routine can assume they are all non-null.
    /// </summary>
    public static void ApplyPatches(Ingredient model, IPatch<Ingredient> patch, Func<ChangeInfo> changeFactory, RecipePatchResult<Ingredient> patchResults)
    {
        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        if (patch is null)
        {
            throw new ArgumentNullException(nameof(patch));
        }

        if (changeFactory is null)
        {
            throw new ArgumentNullException(nameof(changeFactory));
        }

        if (patchResults is null)
        {
            throw new ArgumentNullException(nameof(patchResults));
        }

        ApplyPatchesCore(model, patch, changeFactory, patchResults);
    }

    /// <summary>
    /// Patch operations whose path parses as a Guid are per-recipe values. They are applied
    /// directly and removed from the patch. The remaining operations are applied to the model
    /// through normal bindings.
    /// </summary>
    private static void ApplyPatchesCore(Ingredient model, IPatch<Ingredient> patch, Func<ChangeInfo> changeFactory, RecipePatchResult<Ingredient> patchResults)
    {
        // Note: It is assumed that patches do not contain paths that does not exist in the model - the caller must have checked for it.
        var changeInfo = changeFactory();

        // Since patch is also meant for another entity, we have to find properties specific to ingredient control
        var i = 0;
        ChangeInfo? updatedChangeInfo = null;
        Dictionary<Guid, RecipeData>? recipeData = null;
        while (i < patch.Operations.Count)
        {
            var operation = patch.Operations[i];
            if (PrimitiveValueConverter.TryConvert(operation.Path, out Guid recipeId))
            {
                // The lookup is built lazily, only when the first recipe-value operation appears.
                recipeData ??= model.RecipeData.ToDictionary(r => r.RecipeId);
                if (ApplyDataPatch(operation, recipeId, recipeData, patchResults))
                {
                    changeInfo.PropertyFullNames.Add(recipeId.ToDbString());
                }

                // i is not advanced here because removing the operation shifts the next one into
                // slot i.
                patch.RemoveOperationAt(i);
            }
            else
            {
                i++;
                // A Name change gets its own Updated entry rather than joining the PossibleUpdate
                // entry. If Name appears more than once, only the last entry gets its full name
                // set below.
                if (operation.Path == "Name")
                {
                    // Client may not send family level names and group level names and just send name changes
                    updatedChangeInfo = changeFactory();
                    updatedChangeInfo.PropertyFullNames.Add("Name");
                    patchResults.Changes.Add(ChangeType.Updated, updatedChangeInfo);
                }
                else
                {
                    changeInfo.PropertyFullNames.Add(operation.Path);
                }
            }
        }

        // Bindings and ApplyTo are skipped when every operation was a recipe-value one.
        if (patch.Operations.Count > 0)
        {
            PatchHelper.PreparePatchesForBindings(model, patch, patchResults);
            patch.ApplyTo(model);
        }

        // The full name is computed after the patch, so a Name change is reflected in it.
        var fullName = PropertyObjectExtensions.CombineNames(model.FamilyName, model.GroupName, model.Name);
        changeInfo.ObjectFullName = fullName;
        if (updatedChangeInfo != null)
        {
            // Client may not send family level names and group level names and just send "Name"
            updatedChangeInfo.ObjectFullName = fullName;
        }

        // It is not an error if change info does not have property full names. When model is saved (PropertyObject.IsModified is false,
        // the call succeeds but results contains no changes. That logic does not need to be in this particular code because if a
        // change info has zero property full names it implies that the result contains both no updates. However, this approach
        // avoids another loop to check for Updates count.
        if (changeInfo.PropertyFullNames.Count > 0)
        {
            patchResults.Changes.Add(ChangeType.PossibleUpdate, changeInfo);
        }
    }

    /// <summary>
    /// Returns true only when the stored value actually changes. An unchanged value adds nothing to
    /// the change list or the save list.
    /// </summary>
    private static bool ApplyDataPatch(PatchOperation operation, Guid recipeId, Dictionary<Guid, RecipeData> recipeData,
        RecipePatchResult<Ingredient> patchResult)
    {
        var value = PrimitiveValueConverter.ConvertToString(operation.Value);
        // A recipe id in the patch with no matching data row on the model throws
        // InvalidDataException.
        if (!recipeData.TryGetValue(recipeId, out var ingredientData))
        {
            throw new InvalidDataException("Recipe data is missing in db.");
        }

        // Values are compared as strings after conversion, so an equivalent value in a different
        // type counts as unchanged.
        if (Equals(ingredientData.Value, value))
        {
            return false;
        }

        ingredientData.Value = value;
        var entity = RecipeModelFactory.ConvertToEntity(ingredientData);
        patchResult.RecipeDataToUpdate.Add(entity);
        return true;
    }
}
