/*
 * Gathers the message keys raised while converting legacy data, with one string constant for each
 * converted area, such as alarms, variables, recipes, screens and bindings. Each constant carries
 * a GraphicEditorImportantMessage attribute that names a resource entry, which ties the key to
 * that entry for any code that reads the attribute. The key is the string value, not the field
 * name.
 */
using Domain.Core.MessageService;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// These are const fields, so their values are copied into calling code at compile time.
    /// Renaming a field keeps the key, but editing a value changes the key for every user once they
    /// are rebuilt.
    /// </summary>
    internal static class CompatibilityMessageKey
    {
        [GraphicEditorImportantMessage(Resources.ALM_00003)]
        public const string ConvertingLegacyAlarm = "MSG_CONVERTING_ALARM";

        [GraphicEditorImportantMessage(Resources.ALM_00004)]
        public const string ConvertingLegacyVariable = "MSG_CONVERTING_VARIABLE";

        [GraphicEditorImportantMessage(Resources.ALM_00005)]
        public const string ConvertingLegacyUserManagement = "MSG_CONVERTING_USER";

        [GraphicEditorImportantMessage(Resources.ALM_00006)]
        public const string ConvertingLegacyRecipe = "MSG_CONVERTING_RECIPE";

        [GraphicEditorImportantMessage(Resources.ALM_00007)]
        public const string ConvertingLegacyDriver = "MSG_CONVERTING_DRIVER";

        [GraphicEditorImportantMessage(Resources.ALM_00010)]
        public const string ConvertingLegacyTarget = "MSG_CONVERTING_TARGET";

        [GraphicEditorImportantMessage(Resources.ALM_00011)]
        public const string ConvertingLegacyScreen = "MSG_CONVERTING_SCREEN";

        [GraphicEditorImportantMessage(Resources.ALM_00012)]
        public const string ConvertingLegacyLanguage = "MSG_CONVERTING_LANGUAGE";

        [GraphicEditorImportantMessage(Resources.ALM_00013)]
        public const string ConvertingLegacyProject = "MSG_CONVERTING_PROJECT";

        [GraphicEditorImportantMessage(Resources.ALM_00014)]
        public const string ConvertingLegacyBinding = "MSG_CONVERTING_BINDING";

        /// <summary>
        /// Unlike the keys above, these last two keys are not named after a single legacy object
        /// kind.
        /// </summary>
        [GraphicEditorImportantMessage(Resources.ALM_00020)]
        public const string ConvertingMultipleObjects = "MSG_CONVERTING_MULTIPLE_OBJECTS";

        [GraphicEditorImportantMessage(Resources.ALM_00021)]
        public const string ConvertingDataLogging = "MSG_CONVERTING_DATALOGGING";
    }
}
