/*
 * Converts conventional model data onto a PropertyObject. InitializeObject seeds it from a
 * property dictionary, and TrySetPropertyValue handles one full-named property, returning a
 * SetValueResult.
 */
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    internal interface IConventionalModelSchemaConverter
    {
        void InitializeObject(PropertyObject propertyObject, IDictionary<string, object> properties);

        SetValueResult TrySetPropertyValue(
            PropertyObject propertyObject,
            string fullName,
            IDictionary<string, object> originalValue);
    }

    internal enum SetValueResult
    {
        Continue,
        Ignore,
        /// <summary>
        /// Skips the parent property but lets its children continue.
        /// </summary>
        IgnoreParentContinueForChildren
    }
}
