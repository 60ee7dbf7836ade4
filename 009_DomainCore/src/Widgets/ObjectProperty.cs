using Domain.Core.Common;

namespace Domain.Core.Widgets
{
    /// <summary>
    /// Separators used in the property paths of screen objects.
    /// </summary>
    public static class ObjectProperty
    {
        /// <summary>
        /// Joins a list item's path to the name of one of its properties, e.g. "States[2]" and
        /// "Variable" give "States[2].Variable".
        /// </summary>
        public const string UniqueItemPropertySeparator = PropertyObjectExtensions.NameSeparator;
    }
}
