using System;
using System.IO;
using Domain.Core.BindingSystem;
using Newtonsoft.Json;

namespace Domain.Core.PropertySystem.Serialization
{
    /// <summary>
    /// Reads the JSON definition files of the property system: property definitions (.propDef and
    /// Global.globaldef), type definitions and enum definitions. The JSON members carry the names
    /// of the definition classes' properties, e.g.
    /// <c>[{ "PropertyName": "Width", "PropertyType": "Int", "DefaultValue": 100 }]</c>.
    /// </summary>
    internal static class PropertyDefinitionSerializer
    {
        public static T DeserializeFromFile<T>(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            using (var reader = new StreamReader(filePath))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return CreateSerializer().Deserialize<T>(jsonReader);
            }
        }

        private static JsonSerializer CreateSerializer()
        {
            var serializer = JsonSerializer.CreateDefault();
            // Default values are kept as written: a date-like string stays a string and is
            // converted later against the property's type like every other default.
            serializer.DateParseHandling = DateParseHandling.None;
            serializer.Converters.Add(new BindingTypeCollectionConverter());
            return serializer;
        }

        /// <summary>
        /// Binding sources listed in a file override the ones a base property definition would add
        /// (see <see cref="PropertyDefinition"/>.BasePropertyDefinition), so a collection read from
        /// a file is marked as overridden.
        /// </summary>
        private sealed class BindingTypeCollectionConverter : JsonConverter<BindingTypeCollection>
        {
            public override bool CanWrite => false;

            public override BindingTypeCollection ReadJson(JsonReader reader, Type objectType, BindingTypeCollection existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return existingValue;
                }

                var collection = existingValue ?? new BindingTypeCollection();
                collection.IsOverriden = true;
                collection.AddRange(serializer.Deserialize<BindingType[]>(reader));
                return collection;
            }

            public override void WriteJson(JsonWriter writer, BindingTypeCollection value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
