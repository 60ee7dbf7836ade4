/*
 * Turns a property object tree into JSON through System.Text.Json, for writing only. The factory
 * keeps one set of serialization options and hands it to every converter it creates, so all of
 * them follow the same exclusion and default rules. Write lays out the header keys, the CLR
 * properties, the dynamic properties and the children, in that order. WriteProperty decides
 * whether a dynamic property appears at all, and WritePropertyValue and WriteValue choose its JSON
 * shape. Children and nested property objects go back through Write, so the whole tree is written
 * with the same options.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Domain.Core.Serialization
{
    /// <summary>
    /// Writes property objects in the form that DictionaryToPropertyObjectConverter reads back:
    /// one JSON object per property object with Type, SubType, UniqueId and Name, the [DataMember]
    /// CLR properties, the dynamic properties by name (a struct as an object, a list as an array, a
    /// disabled value as [false, value], bindings and resources as objects) and the Children array.
    /// Reading goes through the dictionary path, so this converter only writes.
    /// </summary>
    internal sealed class PropertyObjectConverterFactory : JsonConverterFactory
    {
        private readonly PropertyObjectSerializationOptions _options;

        public PropertyObjectConverterFactory(PropertyObjectSerializationOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// True for PropertyObject and any type derived from it.
        /// </summary>
        public override bool CanConvert(Type typeToConvert) => typeof(PropertyObject).IsAssignableFrom(typeToConvert);

        /// <summary>
        /// The requested type is not used; each call returns a new converter that shares the
        /// factory's options.
        /// </summary>
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) => new PropertyObjectConverter(_options);

        private sealed class PropertyObjectConverter : JsonConverter<PropertyObject>
        {
            private readonly PropertyObjectSerializationOptions _options;

            public PropertyObjectConverter(PropertyObjectSerializationOptions options)
            {
                _options = options;
            }

            public override PropertyObject Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Any deserialization of a property object through serializer options that hold
                // this factory ends here with NotSupportedException.
                throw new NotSupportedException("Property objects are read through PropertyObjectSerializer.");
            }

            public override void Write(Utf8JsonWriter writer, PropertyObject value, JsonSerializerOptions options)
            {
                if (value == null)
                {
                    writer.WriteNullValue();
                    return;
                }

                writer.WriteStartObject();

                // ExcludeTypeName also suppresses SubType, and a null SubType is never written
                // even when types are included.
                if (!_options.ExcludeTypeName)
                {
                    writer.WriteString(KnownProperties.TypeProperty, value.Type.ToString());
                    if (value.SubType != null)
                    {
                        writer.WriteString(KnownProperties.SubTypeProperty, value.SubType);
                    }
                }

                if (!_options.ExcludeUniqueId)
                {
                    writer.WriteString(KnownProperties.UniqueIdProperty, value.UniqueId.ToString());
                }

                if (!_options.ExcludeName && value.Name != null)
                {
                    writer.WriteString(KnownProperties.NameProperty, value.Name);
                }

                if (_options.IncludeClrProperties)
                {
                    // CLR properties go before the dynamic properties, so the header keys always
                    // lead the object.
                    WriteClrProperties(writer, value, options);
                }

                // Looked up once per object from its Type and may be null; every use below
                // tolerates null. Each child gets its own lookup when Write runs for it.
                var transformer = _options.GetPropertyTransformer(value.Type);
                foreach (var property in value.Properties)
                {
                    WriteProperty(writer, value, property, transformer, options);
                }

                // An object without children gets no Children key at all rather than an empty
                // array.
                if (!_options.ExcludeChildren && value.Children.Count > 0)
                {
                    writer.WritePropertyName(KnownProperties.ChildrenProperty);
                    writer.WriteStartArray();
                    foreach (var child in value.Children)
                    {
                        Write(writer, child, options);
                    }

                    writer.WriteEndArray();
                }

                writer.WriteEndObject();
            }

            private void WriteClrProperties(Utf8JsonWriter writer, PropertyObject value, JsonSerializerOptions options)
            {
                var type = value.GetType();
                var accessor = ClrPropertyAccessor.CreateAccessor(type);
                foreach (var info in ClrPropertyAccessor.GetPropertiesToSerialize(type))
                {
                    // A CLR property whose serialized name matches a header key is skipped, so
                    // that key is never written twice in one object.
                    if (IsKnownProperty(info.NameToSerialize))
                    {
                        continue;
                    }

                    var propertyValue = accessor.GetValue(value, info.PropertyName);
                    // A value equal to its default is dropped only when neither the options nor
                    // the property itself ask for defaults. The static Equals also treats two
                    // nulls as equal.
                    if (!_options.EmitDefaultValue && !info.EmitDefault && Equals(propertyValue, info.DefaultValue))
                    {
                        continue;
                    }

                    writer.WritePropertyName(info.NameToSerialize);
                    WriteValue(writer, propertyValue, options);
                }
            }

            private static bool IsKnownProperty(string name) =>
                name == KnownProperties.TypeProperty || name == KnownProperties.SubTypeProperty || name == KnownProperties.UniqueIdProperty ||
                name == KnownProperties.NameProperty || name == KnownProperties.ChildrenProperty;

            private void WriteProperty(Utf8JsonWriter writer, PropertyObject owner, IProperty property, IPropertyValueTransformer transformer, JsonSerializerOptions options)
            {
                // Only changed values are written unless defaults are asked for, like the
                // dictionary form of a property object.
                if (!_options.EmitDefaultValue && property.IsDefault())
                {
                    return;
                }

                // The transformer receives the full name, but the key written below is the short
                // Name. A null result means no transform was applied.
                var transformResult = transformer?.Transform(owner, property.FullName, property.Type, property.GetValue());
                if (transformResult?.Skip == true)
                {
                    // Skip drops the property completely, its key included.
                    return;
                }

                // Without IncludeBinding the bindings are left to the binding store.
                if (transformResult == null && !_options.IncludeBinding && property.GetValue() is BindingValue)
                {
                    return;
                }

                // The key is written only after every filter has passed, so a skipped property
                // never leaves a dangling name behind.
                writer.WritePropertyName(property.Name);
                if (transformResult != null)
                {
                    WriteValue(writer, transformResult.Value, options);
                    return;
                }

                WritePropertyValue(writer, owner, property, transformer, options);
            }

            private void WritePropertyValue(Utf8JsonWriter writer, PropertyObject owner, IProperty property, IPropertyValueTransformer transformer, JsonSerializerOptions options)
            {
                switch (property)
                {
                    // The list case is tested before the struct case. List items go through
                    // WritePropertyValue, not WriteProperty, so they are never filtered or
                    // transformed one by one. Struct members go through WriteProperty and each
                    // passes the default, transform and binding checks.
                    case IListProperty listProperty:
                        writer.WriteStartArray();
                        foreach (var item in listProperty)
                        {
                            WritePropertyValue(writer, owner, item, transformer, options);
                        }

                        writer.WriteEndArray();
                        break;
                    case IPropertyCollection structProperty:
                        writer.WriteStartObject();
                        foreach (var child in structProperty)
                        {
                            WriteProperty(writer, owner, child, transformer, options);
                        }

                        writer.WriteEndObject();
                        break;
                    // Only a disabled value takes the array form. A disabled value of 5 is written
                    // as [false, 5], while an enabled 5 is written as plain 5.
                    case ISingleValueProperty singleValueProperty when !singleValueProperty.IsEnabled:
                        // The persisted form of a disabled value is [enabled, value].
                        writer.WriteStartArray();
                        writer.WriteBooleanValue(false);
                        // The inner value still passes through WriteValue, so a disabled binding
                        // or resource is written as its object form inside the array.
                        WriteValue(writer, singleValueProperty.Value, options);
                        writer.WriteEndArray();
                        break;
                    default:
                        WriteValue(writer, property.GetValue(), options);
                        break;
                }
            }

            private void WriteValue(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
            {
                switch (value)
                {
                    case null:
                        writer.WriteNullValue();
                        return;
                    case BindingValue bindingValue:
                        WriteBindingValue(writer, bindingValue, options);
                        return;
                    case ResourceValue resourceValue:
                        writer.WriteStartObject();
                        writer.WriteString(nameof(ResourceValue.DisplayValue), resourceValue.DisplayValue);
                        writer.WritePropertyName(nameof(ResourceValue.Value));
                        WriteValue(writer, resourceValue.Value, options);
                        writer.WriteString(nameof(ResourceValue.Type), resourceValue.Type.ToString());
                        writer.WriteEndObject();
                        return;
                    // A property object held as a value is written in full by Write, children
                    // included.
                    case PropertyObject propertyObject:
                        Write(writer, propertyObject, options);
                        return;
                }

                var valueType = value.GetType();
                // A converter from SerializationConverters takes precedence over System.Text.Json,
                // but only when it also confirms it can handle the runtime type.
                var converter = SerializationConverters.GetSerializationValueConverter(valueType);
                if (converter?.CanConvert(valueType) == true)
                {
                    converter.Write(writer, valueType, value);
                    return;
                }

                // The runtime type is passed rather than the declared object type, so the value's
                // own members are written.
                JsonSerializer.Serialize(writer, value, valueType, options);
            }

            private void WriteBindingValue(Utf8JsonWriter writer, BindingValue bindingValue, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WriteString(KnownProperties.BindingType, bindingValue.BindingType.ToString());
                writer.WriteString(KnownProperties.BindingText, bindingValue.BindingText);
                // When WriteOnlyBindingText is set, the object holds just the binding type and
                // text, and mode, converter and fallback are left out.
                if (!_options.WriteOnlyBindingText)
                {
                    writer.WriteString(KnownProperties.BindingMode, bindingValue.BindingMode.ToString());
                    if (bindingValue.ConverterName != null)
                    {
                        writer.WriteString(KnownProperties.ConverterName, bindingValue.ConverterName);
                    }

                    if (bindingValue.ConverterId != null)
                    {
                        // ConverterId is nullable, so Value is read only after the null check.
                        writer.WriteString(KnownProperties.ConverterId, bindingValue.ConverterId.Value.ToString());
                    }

                    if (bindingValue.FallbackValue != null)
                    {
                        writer.WritePropertyName(KnownProperties.FallbackValue);
                        // The fallback goes back through WriteValue, so it may itself be a
                        // resource, a property object or any other supported value.
                        WriteValue(writer, bindingValue.FallbackValue, options);
                    }
                }

                writer.WriteEndObject();
            }
        }
    }
}
