/*
 * Internal strings for recipe import and export headers and markers. Many values differ from their
 * constant names. Several contain spaces, such as "Folder Name" and "Data Type". The type markers
 * are short codes: "TypeIR", "TypeRI", "TypeR" and "TypeRG". Entries built with nameof equal their
 * identifiers. Matching depends on exact text, including case and spaces.
 */
namespace Domain.Core.ImportExport
{
    internal static class RecipeImportExportConstants
    {
        internal const string FolderName = "Folder Name";
        internal const string IngredientRoot = "Ingredient Root";
        internal const string RootName = "Root Name";
        internal const string TypeIr = "TypeIR";
        internal const string TypeName = "Type Name";
        internal const string TypeRi = "TypeRI";
        internal const string IngredientRecipe = "Ingredient Recipe";
        internal const string RecipeIngredient = "Recipe Ingredient";
        internal const string TypeRecipe = "TypeR";
        internal const string AccessRight = nameof(AccessRight);
        internal const string TypeRg = "TypeRG";
        internal const string Name = nameof(Name);
        /// <summary>
        /// The value of Id is upper-case "ID", not its identifier's spelling.
        /// </summary>
        internal const string Id = "ID";
        internal const string Label = nameof(Label);
        internal const string Ingredient = nameof(Ingredient);
        internal const string Recipe = nameof(Recipe);
        internal const string RecipeGroup = nameof(RecipeGroup);
        internal const string DataType = "Data Type";
        internal const string IsEditable = nameof(IsEditable);
        internal const string Max = nameof(Max);
        internal const string Min = nameof(Min);
        internal const string TypeI = nameof(TypeI);
        internal const string UseVariableInputRange = nameof(UseVariableInputRange);
        internal const string Variable = nameof(Variable);
        /// <summary>
        /// The two direction phrases differ only in word order, so compare whole strings.
        /// </summary>
        internal const string ExportDirectionIr = "Ingredient and Recipe";
        internal const string ExportDirectionRi = "Recipe and Ingredient";
        internal const string RecipeDataDirection = "Recipe Data Direction";
    }
}
