/*
 * Pairs a property definition with a status. The definition is fixed at construction and cannot be
 * null, while the status can change later.
 */
using System;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
    public class PropertyStatusInfo
    {
        public PropertyStatusInfo(PropertyDefinition propertyDefinition, PropertyStatus propertyStatus)
        {
            PropertyDefinition = propertyDefinition ?? throw new ArgumentNullException(nameof(propertyDefinition));
            PropertyStatus = propertyStatus;
        }

        public PropertyStatus PropertyStatus { get; set; }

        public PropertyDefinition PropertyDefinition { get; }
    }
}
