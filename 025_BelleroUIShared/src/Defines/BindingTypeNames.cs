/*
 * String names of binding types; each value is spelled exactly like its constant name, so lookups
 * and comparisons can use either.
 */
namespace Bellero.UI.Shared.Defines
{
    public static class BindingTypeNames
    {
        public const string Alarm = "Alarm";
        public const string AlarmGroup = "AlarmGroup";
        public const string BindingSource = "BindingSource";
        public const string Converter = "Converter";
        public const string DataLogging = "DataLogging";
        public const string DirectText = "DirectText";
        public const string Driver = "Driver";
        public const string Expression = "Expression";
        public const string FontSize = "FontSize";
        public const string FontType = "FontType";
        public const string GraphicObject = "GraphicObject";
        public const string LanguageTable = "LanguageTable";
        public const string LoggingGroup = "LoggingGroup";
        public const string NamedConstant = "NamedConstant";
        public const string Object = "Object";
        public const string OperationLog = "OperationLog";
        public const string Recipe = "Recipe";
        public const string RecipeBindingIdentifier = "RecipeBindingIdentifier";
        public const string RecipeControl = "RecipeControl";
        public const string RecipeFamily = "RecipeFamily";
        public const string RecipeGroup = "RecipeGroup";
        public const string RecipeIngredient = "RecipeIngredient";
        public const string Resource = "Resource";
        public const string SecurityLevel = "SecurityLevel";
        public const string Target = "Target";
        public const string Variable = "Variable";
        /// <summary>
        /// LocalVariable is placed after Variable, outside the alphabetical order the other
        /// constants keep.
        /// </summary>
        public const string LocalVariable = "LocalVariable";
    }
}
