using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    ///     It contains the information to map the list item names to the legacy ones in the beginning.
    /// </summary>
    internal static class ListItemPropertyNameMapper
    {
        /// <summary>
        ///     Maps from the list item name to the legacy one, if any.
        /// </summary>
        internal static bool TryListPropertyItemName(ListItemPropertyName listItemPropertyName, out string propertyName)
        {
            // Null is rejected explicitly, because a null dictionary key would throw a less
            // descriptive exception.
            if (listItemPropertyName == null)
            {
                throw new ArgumentNullException(nameof(listItemPropertyName));
            }

            return Mapper.TryGetValue(listItemPropertyName, out propertyName);
        }

        /// <summary>
        /// Keyed by value equality of ListItemPropertyName, so new instances with the same fields
        /// find these entries.
        /// </summary>
        private static readonly Dictionary<ListItemPropertyName, string> Mapper =
            new()
            {
                { new ListItemPropertyName(ObjectType.GraphicObject, "SlideContentDisplay", "ContentIdList"), "ContentId" },
                { new ListItemPropertyName(ObjectType.GraphicObject, "DropdownList", "Items"), "Item" },
            };
    }
}
