/*
 * Turns JSON into plain trees of Dictionary<string, object> and List<object>, and can only read,
 * never write. ReadJson hands the reader to ReadValue, which looks at the current token.
 * ReadObject and ReadArray loop over tokens and call ReadValue for each member or element, so
 * nested objects and arrays become nested dictionaries and lists. Comment tokens are skipped
 * wherever they appear. Input that ends before a closing token raises a
 * JsonSerializationException.
 */
using System;
using System.Collections.Generic;

using Bellero.Shared;

using Newtonsoft.Json;

namespace Domain.Core.Serialization
{
    internal class JsonToDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// Public so LegacyPropertyObjectDeserializer can ask the serializer for this type and so
        /// get this converter.
        /// </summary>
        public static readonly Type DictionaryType = typeof(Dictionary<string, object>);
        private static readonly Type ListType = typeof(List<object>);

        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // objectType parameter is never null, but other implementors are sometimes not cleared of ReSharper warnings
            // ReSharper disable once HeuristicUnreachableCode
            if (objectType == null) throw Exceptions.ArgumentNull(nameof(objectType));

            // True for these two types and for any class derived from them.
            return DictionaryType.IsAssignableFrom(objectType) || ListType.IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null) throw Exceptions.ArgumentNull(nameof(reader));

            return ReadValue(reader);
        }

        private object ReadValue(JsonReader reader)
        {
            // The reader must already be on the value's first token; comments before it are
            // stepped over, and running out of input while skipping them throws.
            while (reader.TokenType == JsonToken.Comment)
            {
                if (!reader.Read())
                    throw DeserializationException();
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader);

                case JsonToken.StartArray:
                    return ReadArray(reader);

                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.Boolean:
                case JsonToken.Date:
                case JsonToken.Undefined:
                case JsonToken.Bytes:
                case JsonToken.Null:
                case JsonToken.String:
                    // Scalars are returned as the reader's own Value, so Null and Undefined give
                    // null.
                    return reader.Value;

                default:
                    // Reached when a structural token such as EndObject, EndArray or PropertyName
                    // appears where a value is expected.
                    throw DeserializationException(
                        $"Unexpected token when converting IDictionary<string, object>: {reader.TokenType}.");
            }
        }

        private object ReadArray(JsonReader reader)
        {
            var list = new List<object>();

            // Called while the reader is on StartArray, so each Read moves to the next element;
            // for [1,[2]] the inner array recurses and the result is a list holding 1 and a nested
            // list holding 2.
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.Comment:
                        break;

                    default:
                        var v = ReadValue(reader);
                        list.Add(v);
                        break;

                    // Returning leaves the reader on EndArray, so the caller's next Read moves
                    // past it.
                    case JsonToken.EndArray:
                        return list;
                }
            }

            // Read returned false before EndArray, meaning the input was cut short.
            throw DeserializationException();
        }

        private object ReadObject(JsonReader reader)
        {
            var obj = new Dictionary<string, object>();

            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.PropertyName:
                        if (reader.Value == null)
                            throw DeserializationException();
                        var propertyName = reader.Value.ToString();

                        // Moves off the PropertyName token so ReadValue starts on the value
                        // itself.
                        if (!reader.Read())
                            throw DeserializationException();

                        var v = ReadValue(reader);

                        // The indexer overwrites, so a repeated key keeps its last value instead
                        // of throwing.
                        obj[propertyName] = v;
                        break;

                    case JsonToken.Comment:
                        break;

                    // Tokens not matched here are ignored without error.
                    case JsonToken.EndObject:
                        return obj;
                }
            }

            // Input ended before EndObject.
            throw DeserializationException();
        }

        private static Exception DeserializationException(string message = null)
        {
            // Callers that pass no message get the unexpected-end text.
            return new JsonSerializationException(
                message ?? "Unexpected end when reading IDictionary<string, object>.");
        }
    }
}
