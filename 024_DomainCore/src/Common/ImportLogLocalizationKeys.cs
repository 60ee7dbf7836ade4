/*
 * Holds string constants shaped as TXT_IMPORT_ keys for import log messages: public ones for
 * invalid names, types, data types, arrays, structure elements and variables, and internal ones
 * for recipe rows, ids, groups, ingredients, recipes and count limits.
 */
namespace Domain.Core.Common
{
    public static class ImportLogLocalizationKeys
    {
        /// <summary>
        /// Public const values are copied into any referencing assembly at compile time, so
        /// changing a key string here means rebuilding those callers.
        /// </summary>
        public const string InValidName = "TXT_IMPORT_INVALID_NAME";
        public const string TypeNotSupported = "TXT_IMPORT_TYPE_NOT_SUPPORTED";
        public const string InvalidType = "TXT_IMPORT_INVALID_TYPE";
        public const string InvalidDataType = "TXT_IMPORT_INVALID_DATA_TYPE";
        public const string InvalidVariableDataType = "TXT_IMPORT_INVALID_VARIABLE_DATA_TYPE";
        public const string TypeNotFound = "TXT_IMPORT_TYPE_NOT_FOUND";
        /// <summary>
        /// Constant names and key strings differ in wording, so search by the string value when
        /// tracing a key.
        /// </summary>
        public const string ArrayDimensionNotValid = "TXT_IMPORT_INVALID_ARRAY_DIMENSION";
        public const string StructureElementNotFound = "TXT_IMPORT_INVALID_NO_STRUCTURE_ELEMENT";
        public const string InvalidXsyVariable = "TXT_IMPORT_INVALID_XSY_VARIABLE";
        public const string InvalidUnityProVariable = "TXT_IMPORT_INVALID_UNITY_PRO_VARIABLE";

        // Recipe
        internal const string InvalidDataDirectionRow = "TXT_IMPORT_RECIPE_INVALID_DATA_DIRECTION";
        /// <summary>
        /// These keys are internal, so only this assembly and any friend assemblies can reference
        /// them.
        /// </summary>
        internal const string InvalidGroupRow = "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW";
        internal const string InvalidGroupId = "TXT_IMPORT_RECIPE_INVALID_GROUP_ID";
        internal const string InvalidIngredientRow = "TXT_IMPORT_RECIPE_INVALID_INGREDIENT_ROW";
        internal const string InvalidRecipeRow = "TXT_IMPORT_RECIPE_INVALID_RECIPE_ROW";
        internal const string InvalidRecipeId = "TXT_IMPORT_RECIPE_INVALID_RECIPE_ID";

        internal const string GroupValidationFailed = "TXT_IMPORT_RECIPE_GROUP_VALIDATION_FAILED";
        internal const string GroupDataNotPresent = "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND";
        /// <summary>
        /// This key lacks the RECIPE segment the neighbouring recipe keys carry, so don't filter
        /// recipe keys by prefix.
        /// </summary>
        internal const string IngredientsNotPresent = "TXT_IMPORT_INGREDIENT_NOT_FOUND";
        internal const string RecipesNotPresent = "TXT_IMPORT_RECIPES_NOT_FOUND";
        internal const string IngredientValidationFailed = "TXT_IMPORT_RECIPE_INGREDIENT_VALIDATION_FAILED";
        internal const string RecipeValidationFailed = "TXT_IMPORT_RECIPE_VALIDATION_FAILED";
        internal const string InvalidData = "TXT_IMPORT_RECIPE_INVALID_RECIPE_DATA";
        internal const string NoFileFound = "TXT_IMPORT_RECIPE_NO_FILE_FOUND";
        internal const string RecipeGroupNotExist = "TXT_IMPORT_RECIPE_GROUP_NOT_EXIST_PROJECT";
        /// <summary>
        /// The Over* keys name failures where the recipe, recipe data or ingredient count reaches
        /// its maximum; they only name messages and enforce no limit.
        /// </summary>
        internal const string OverRecipeCount = "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT";
        internal const string OverRecipeDataCount = "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT";
        internal const string OverIngredientCount = "TXT_IMPORT_RECIPE_INGREDIENT_COUNT_REACHES_MAXLIMIT";
    }
}
