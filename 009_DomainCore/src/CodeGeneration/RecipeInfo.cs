/*
 * Defines the recipe entries collected per screen: a shared base type and two sealed kinds with
 * different identities. A control is identified only by ControlId. An ingredient is identified by
 * Family, Group and Ingredient compared ordinally, and Name and Type play no part in either
 * identity. Because ScreenOutput.AddRecipe checks Contains on a RecipeInfo list, these overrides
 * decide which recipes count as duplicates. A control never equals an ingredient, since each
 * Equals requires the other object to be its own type.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Empty base that exists only as a common element type for the recipe list.
    /// </summary>
    public class RecipeInfo
    {
    }

    public sealed class RecipeControlInfo : RecipeInfo, IEquatable<RecipeControlInfo>
    {
        public RecipeControlInfo(string name, string recipeType, long recipeControlId)
        {
            Name = name;
            Type = recipeType;
            ControlId = recipeControlId;
        }

        public string Name { get; }

        public string Type { get; }

        public long ControlId { get; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is RecipeControlInfo other && Equals(other);
        }

        public bool Equals(RecipeControlInfo other)
        {
            if (other is null)
            {
                return false;
            }

            // Two controls with the same ControlId are equal even if their Name or Type differ.
            return ControlId.Equals(other.ControlId);
        }

        public override int GetHashCode()
        {
            return ControlId.GetHashCode() * 397;
        }
    }

    public sealed class RecipeIngredientInfo : RecipeInfo, IEquatable<RecipeIngredientInfo>
    {
        public RecipeIngredientInfo(string name, string type, string familyName, string groupName, string ingredientName)
        {
            Name = name;
            Type = type;
            Family = familyName;
            Group = groupName;
            Ingredient = ingredientName;
        }

        public string Name { get; }

        public string Type { get; }

        public string Family { get; }

        public string Group { get; }

        public string Ingredient { get; }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is RecipeIngredientInfo other && Equals(other);
        }

        public bool Equals(RecipeIngredientInfo other)
        {
            if (other is null)
            {
                return false;
            }

            // Name and Type are ignored, so entries differing only there are duplicates; a null
            // Family, Group or Ingredient on this instance throws.
            return Family.Equals(other.Family, StringComparison.Ordinal) &&
                   Group.Equals(other.Group, StringComparison.Ordinal) &&
                   Ingredient.Equals(other.Ingredient, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // The hash combines the same three fields Equals compares, so equal ingredients always
            // hash alike.
            return (Family.GetHashCode() * 397) ^ Group.GetHashCode() ^ Ingredient.GetHashCode();
        }
    }
}
