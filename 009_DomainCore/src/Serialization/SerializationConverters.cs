/*
 * Holds the process-wide converter registries used for serialization and deserialization, along
 * with the converters registered in them. Deserialization value converters are keyed by CLR type
 * and start empty. Deserialization property-value converters are keyed by property type name with
 * ordinal comparison, and serialization value converters are keyed by CLR type. Each lookup throws
 * on a null key and returns null when nothing is registered, leaving callers to fall back or fail
 * on their own.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Domain.Core.Serialization
{
    public static class SerializationConverters
    {
        private static readonly Dictionary<Type, IDeserializationValueConverter> DeserializationValueConverters = GetDeserializationValueConverters();
        private static readonly Dictionary<string, IDeserializationPropertyValueConverter> DeserializationPropertyValueConverters = GetDeserializationPropertyValueConverters();
        private static readonly Dictionary<Type, ISerializationValueConverter> SerializationValueConverters = GetSerializationValueConverters();

        static Dictionary<Type, IDeserializationValueConverter> GetDeserializationValueConverters()
        {
            return new Dictionary<Type, IDeserializationValueConverter>() {
            };
        }

        static Dictionary<string, IDeserializationPropertyValueConverter> GetDeserializationPropertyValueConverters()
        {
            // One instance serves all three script-block type names, as the converter has no
            // fields.
            var skipBlockConnectionDeserializer = new SkipBlockConnectionConverter();
            return new Dictionary<string, IDeserializationPropertyValueConverter>(StringComparer.Ordinal)
            {
                { "ScriptBlock", skipBlockConnectionDeserializer},
                { "AttachedScriptBlock", skipBlockConnectionDeserializer},
                { "AttachedActionScriptBlock", skipBlockConnectionDeserializer},
                { "Points", new PointsValueDeserializationConverter() }
            };
        }

        /// <summary>
        /// Adds or replaces the converter for a type name, and later lookups see it; both arguments
        /// must be non-null.
        /// </summary>
        public static void RegisterPropertyValueDeserializer(string propertyType, IDeserializationPropertyValueConverter deserializer)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }
            DeserializationPropertyValueConverters[propertyType] = deserializer ?? throw new ArgumentNullException(nameof(deserializer));
        }

        static Dictionary<Type, ISerializationValueConverter> GetSerializationValueConverters()
        {
            return new Dictionary<Type, ISerializationValueConverter>() {
                { typeof(PointsValue), new PointsValueSerializationConverter() }
            };
        }

        public static IDeserializationValueConverter GetDeserializationValueConverter(Type propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }
            if (!DeserializationValueConverters.TryGetValue(propertyType, out var value))
            {
                return null;
            }
            return value;
        }

        public static IDeserializationPropertyValueConverter GetDeserializationPropertyValueConverter(string propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }
            if (!DeserializationPropertyValueConverters.TryGetValue(propertyType, out var value))
            {
                return null;
            }
            return value;
        }

        public static ISerializationValueConverter GetSerializationValueConverter(Type propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }
            if (!SerializationValueConverters.TryGetValue(propertyType, out var value))
            {
                return null;
            }
            return value;
        }
    }

    public class SkipBlockConnectionConverter : IDeserializationPropertyValueConverter
    {
        public bool CanCovert(string typeName)
        {
            // Accepts only the three script-block names, compared case-sensitively.
            return "ScriptBlock".Equals(typeName, StringComparison.Ordinal) ||
                "AttachedScriptBlock".Equals(typeName, StringComparison.Ordinal) ||
                "AttachedActionScriptBlock".Equals(typeName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reduces the value to whatever its Guid conversion yields.
        /// </summary>
        public object Covert(string typeName, object value)
        {
            return PrimitiveType.Guid.TryConvert(value);
        }
    }

    public class PointsValueDeserializationConverter : IDeserializationPropertyValueConverter
    {
        public bool CanCovert(string typeName)
        {
            return typeName == "Points";
        }

        public object Covert(string typeName, object value)
        {
            // Accepts any raw value and hands it to the PointsValue constructor.
            return new PointsValue(value);
        }
    }

    public class PointsValueSerializationConverter : ISerializationValueConverter
    {
        private static readonly Type PointsType = typeof(PointsValue);
        /// <summary>
        /// Matches only the exact PointsValue type, not derived types.
        /// </summary>
        public bool CanConvert(Type type)
        {
            return type == PointsType;
        }

        /// <summary>
        /// Reports string support for every type, not only PointsValue.
        /// </summary>
        public bool CanConvertToString(Type type)
        {
            return true;
        }

        /// <summary>
        /// Joins the points with commas and no spaces; any other value becomes an empty string.
        /// </summary>
        public string ConvertToString(Type type, object value)
        {
            if (value is PointsValue points)
            {
                return string.Join(",", points);
            }
            return string.Empty;
        }

        public void Write(Utf8JsonWriter writer, Type type, object value)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            // Writes the points as a single JSON string, not as an array.
            writer.WriteStringValue(ConvertToString(type, value));            
        }
    }
}
