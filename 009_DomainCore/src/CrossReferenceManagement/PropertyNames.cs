/*
 * Maps object kinds to a single property name each, for alarms, variables, recipes and recipe
 * controls. The control region pairs control object names with their property names.
 */
namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// 定义XML中使用的属性名
    /// </summary>
    internal static class PropertyNames
    {
        public const string AlarmProperty = "Message";
        public const string VariableProperty = "InitialValue";
        public const string RecipeProperty = "Label";
        public const string RecipeControlProperty = "ExportImportFolderName";

        #region Control related property names

        public const string DropDownListObjectName = "DropdownList";
        public const string DropDownListPropertyName = "Items";

        public const string AlarmSummaryObjectName = "AlarmSummary";
        public const string AlarmSummaryPropertyName = "Title";

        /// <summary>
        /// IngredientViewer has no property name paired with it here, and neither does
        /// NavigationSwitch below.
        /// </summary>
        public const string IngredientViewerObjectName = "IngredientViewer";

        public const string NStateLampObjectName = "NStateLamp";
        /// <summary>
        /// Unlike the other names, this one is a dotted path with a * segment in place of a single
        /// state.
        /// </summary>
        public const string NStateLampPropertyName = "States.*.Text";

        public const string NavigationSwitchObjectName = "NavigationSwitch";

        #endregion Control related property names
    }
}
