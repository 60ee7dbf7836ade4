namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Type names are stored as plain text, so each value must match the entries saved under it.
    /// </summary>
    public static class BindingTypeNames
    {
        #region Binding Type Names

        /// <summary>
        /// The <c>'Alarm'</c> binding type name.
        /// </summary>
        public const string Alarm = "Alarm";

        /// <summary>
        /// The <c>'AlarmGroup'</c> binding type name.
        /// </summary>
        public const string AlarmGroup = "AlarmGroup";

        /// <summary>
        /// The <c>'BindingSource'</c> binding type name.
        /// </summary>
        public const string BindingSource = "BindingSource";

        /// <summary>
        /// The <c>'Converter'</c> binding type name.
        /// </summary>
        public const string Converter = "Converter";

        /// <summary>
        /// The <c>'DataLogging'</c> binding type name.
        /// </summary>
        public const string DataLogging = "DataLogging";

        /// <summary>
        /// The <c>'DirectText'</c> binding type name.
        /// </summary>
        public const string DirectText = "DirectText";

        /// <summary>
        /// The <c>'Driver'</c> binding type name.
        /// </summary>
        public const string Driver = "Driver";

        /// <summary>
        /// The <c>'Expression'</c> binding type name.
        /// </summary>
        public const string Expression = "Expression";

        /// <summary>
        /// The <c>'FontSize'</c> binding type name.
        /// </summary>
        public const string FontSize = "FontSize";

        /// <summary>
        /// The <c>'FontType'</c> binding type name.
        /// </summary>
        public const string FontType = "FontType";

        /// <summary>
        /// The <c>'GraphicObject'</c> binding type name.
        /// </summary>
        public const string GraphicObject = "GraphicObject";

        /// <summary>
        /// The <c>'LanguageTable'</c> binding type name.
        /// </summary>
        public const string LanguageTable = "LanguageTable";

        /// <summary>
        /// The <c>'LoggingGroup'</c> binding type name.
        /// </summary>
        public const string LoggingGroup = "LoggingGroup";

        /// <summary>
        /// The <c>'NamedConstant'</c> binding type name.
        /// </summary>
        public const string NamedConstant = "NamedConstant";

        /// <summary>
        /// The <c>'Object'</c> binding type name.
        /// </summary>
        public const string Object = "Object";

        /// <summary>
        /// The <c>'OperationLog'</c> binding type name.
        /// </summary>
        public const string OperationLog = "OperationLog";

        /// <summary>
        /// The <c>'Recipe'</c> binding type name.
        /// </summary>
        public const string Recipe = "Recipe";

        /// <summary>
        /// The <c>'RecipeBindingIdentifier'</c> binding type name.
        /// </summary>
        public const string RecipeBindingIdentifier = "RecipeBindingIdentifier";

        /// <summary>
        /// The <c>'RecipeControl'</c> binding type name.
        /// </summary>
        public const string RecipeControl = "RecipeControl";

        /// <summary>
        /// The <c>'RecipeFamily'</c> binding type name.
        /// </summary>
        public const string RecipeFamily = "RecipeFamily";

        /// <summary>
        /// The <c>'RecipeGroup'</c> binding type name.
        /// </summary>
        public const string RecipeGroup = "RecipeGroup";

        /// <summary>
        /// The <c>'RecipeIngredient'</c> binding type name.
        /// </summary>
        public const string RecipeIngredient = "RecipeIngredient";

        /// <summary>
        /// The <c>'Resource'</c> binding type name.
        /// </summary>
        public const string Resource = "Resource";

        /// <summary>
        /// The <c>'SecurityLevel'</c> binding type name.
        /// </summary>
        public const string SecurityLevel = "SecurityLevel";

        /// <summary>
        /// The <c>'Target'</c> binding type name.
        /// </summary>
        public const string Target = "Target";

        /// <summary>
        /// The <c>'Variable'</c> binding type name.
        /// </summary>
        public const string Variable = "Variable";

        #endregion // Binding Type Names
    }
}
