/*
 * Reads a property value as T through PrimitiveValueConverter and falls back to a default when the
 * collection is null or the conversion fails. The nullable overload lets a caller pass null as the
 * default for value types, and the last overload falls back to default(T).
 */
using System.Diagnostics.CodeAnalysis;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [ExcludeFromCodeCoverage]
    public static class PropertyCollectionExtensions
    {
        public static T GetValueOrDefault<T>(this IPropertyCollection properties, string propertyName, T defaultValue)
        {
            if (properties == null)
                return defaultValue;
            
            // The default is also returned when GetValue yields a value that cannot be converted
            // to T.
            return PrimitiveValueConverter.TryConvert(properties.GetValue(propertyName), out T value) ? value : defaultValue;
        }
        
        public static T? GetValueOrDefault<T>(this IPropertyCollection properties, string propertyName, T? defaultValue) where T : struct
        {
            if (properties == null)
                return defaultValue;

            return PrimitiveValueConverter.TryConvert(properties.GetValue(propertyName), out T value) ? value : defaultValue;
        }

        public static T GetValueOrDefault<T>(this IPropertyCollection properties, string propertyName)
        {
            if (properties == null)
                return default;

            return PrimitiveValueConverter.TryConvert(properties.GetValue(propertyName), out T value) ? value : default;
        }
    }
}
