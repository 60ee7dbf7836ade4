namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents the ObjectType value. This helper is supervised; maintain order and in harmony with the <see cref="Domain.Core.Common.ObjectType"/> Enum.
    /// </summary>
    public static class ObjectTypeHelper
    {
        /// <summary>
        /// The order is supervised: values are implicit, so adding or moving a member renumbers the
        /// ones after it and breaks the match with Domain.Core.Common.ObjectType.
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// Unknown is 0, so a default value of this enum means unknown.
            /// </summary>
            Unknown = 0,
            Object,
            Variable,
            Recipe,
            LanguageTable,
            RecipeControl,
            Alarm,
            AlarmGroup,
            DataLogging,
            TargetConfigurations,
            OperationLog,
            NamedConstant,
            BindingNode,
            LocalVariable
        }
    }
}
