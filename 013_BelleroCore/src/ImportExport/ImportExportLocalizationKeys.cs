/*
 * Holds fixed resource key strings for the import and export dialog labels, each exposed as a
 * read-only property.
 */
namespace Bellero.Core.ImportExport
{
    /// <summary>
    /// Resource keys for the import and export dialog texts, resolved through the
    /// "Bellero.Main.Localization" resource set.
    /// </summary>
    public static class ImportExportLocalizationKeys
    {
        public static string Source => "DLG_IMPORT_EXPORT_TEXT_SOURCE";
        public static string AddToExisting => "DLG_IMPORT_EXPORT_TEXT_ADD";
        /// <summary>
        /// The recipe-specific variants are picked by ImportDialogViewModelBase for
        /// ObjectType.RecipeGroup in place of the generic keys.
        /// </summary>
        public static string AddToExistingRecipes => "DLG_IMPORT_EXPORT_TEXT_ADD_RECIPE";
        public static string ReplaceExisting => "DLG_IMPORT_EXPORT_TEXT_REPLACE";
        public static string ReplaceExistingRecipes => "DLG_IMPORT_EXPORT_TEXT_REPLACE_RECIPE";
        public static string Create => "DLG_IMPORT_EXPORT_TEXT_CREATE";
        public static string CreateRecipeGroup => "DLG_IMPORT_EXPORT_TEXT_CREATE_RECIPE";
        public static string UndoRedoMessage => "DLG_IMPORT_EXPORT_TEXT_CLEAR_UNDO_STACK";
        public static string Extension => "DLG_IMPORT_EXPORT_TEXT_EXTENSION";
        public static string Delimiter => "DLG_IMPORT_EXPORT_TEXT_DELIMITER";
        public static string Destination => "DLG_IMPORT_EXPORT_TEXT_DESTINATION";
        public static string EquipmentName => "DLG_IMPORT_EXPORT_TEXT_EQUIPMENTNAME";
        public static string ScanRate => "DLG_IMPORT_EXPORT_TEXT_SCAN_RATE";
    }
}
