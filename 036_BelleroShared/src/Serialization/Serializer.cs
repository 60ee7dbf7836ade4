/*
 * Wraps Newtonsoft.Json to turn objects into JSON text, streams or files and back, either into a
 * requested type or, untyped, into nested Dictionary<string, object> and List<object> values.
 * Every path asks SerializerCache for the calling thread's single JsonSerializer, which
 * GetSerializer reconfigures on each call, so a serializer must be used before the next
 * GetSerializer call on that thread. Untyped reads install BasicContractResolver, whose contracts
 * carry BasicConverter; the typed string overload can instead add BasicConverter for one call.
 * Serialize(object) borrows a thread-cached StringBuilder and hands it back once the text is
 * taken.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Bellero.Shared.Serialization
{
    public static class Serializer
    {
        /// <summary>
        /// Shared by the typed string, stream and file overloads. With applyConverter, a
        /// BasicConverter is added to the thread's serializer for this call only; the finally
        /// removes it even when reading throws, so later calls on the same thread do not inherit
        /// it. The converter takes over types assignable to IDictionary&lt;string, object&gt;,
        /// including such members nested inside T.
        /// </summary>
        private static T Deserialize<T>(TextReader reader, bool applyConverter = false)
        {
            using (JsonTextReader jsonReader = new JsonTextReader(reader))
            {
                JsonSerializer serializer = SerializerCache.GetSerializer(false, false);
                BasicConverter converter = null;
                if (applyConverter)
                {
                    converter = new BasicConverter();
                    serializer.Converters.Add(converter);
                }
                try
                {
                    return serializer.Deserialize<T>(jsonReader);
                }
                finally
                {
                    if (converter != null)
                    {
                        serializer.Converters.Remove(converter);
                    }
                }
            }
        }

        /// <summary>
        /// doNotFormat is inverted into the format flag, so the default false gives indented
        /// output.
        /// </summary>
        private static void Serialize<T>(T obj, StreamWriter streamWriter, bool doNotFormat, bool ignoreNullValue = false)
        {
            SerializerCache.GetSerializer(!doNotFormat, false, ignoreNullValue).Serialize(streamWriter, obj);
        }

        /// <summary>
        /// Throws on null. capacity sizes the borrowed StringBuilder and a negative value means
        /// 256. Example: with the default, 256 is within the 360 limit, so a builder cached by an
        /// earlier call on this thread is reused if its Capacity is at least 256.
        /// </summary>
        public static string Serialize(object value, bool doNotFormat = false, int capacity = -1)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            JsonSerializer formatter = SerializerCache.GetSerializer(!doNotFormat, false);
            StringBuilder sb = SerializerCache.GetStringBuilder(capacity < 0 ? 256 : capacity);
            using (StringWriter textWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(textWriter))
                {
                    // Copies the serializer's indentation choice onto the writer that emits the
                    // text.
                    jsonWriter.Formatting = formatter.Formatting;
                    formatter.Serialize(jsonWriter, value);
                }
            }
            // Taken once both writers are closed; the builder then goes back to the cache unless
            // its capacity grew past 360.
            return SerializerCache.GetStringAndCache(sb);
        }

        public static void Serialize<T>(T obj, Stream stream, bool doNotFormat = false)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            // Disposing the StreamWriter also closes the caller's stream, so it cannot be written
            // to after this returns.
            using (StreamWriter streamWriter = new StreamWriter(stream))
            {
                Serialize(obj, streamWriter, doNotFormat);
            }
        }

        public static void SerializeToFile<T>(T obj, string filePath, bool doNotFormat = false, bool ignoreNullValue = false)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            // A bare file name has an empty directory part and needs no folder; otherwise any
            // missing folders are created first. An existing file is overwritten, since
            // StreamWriter(path) truncates it.
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (StreamWriter streamWriter = new StreamWriter(filePath))
            {
                Serialize(obj, streamWriter, doNotFormat, ignoreNullValue);
            }
        }

        /// <summary>
        /// Untyped read: the resolver installed by GetSerializer(false, true) sends the result
        /// through BasicConverter, so {"a":[1,"x"]} gives a dictionary whose "a" entry is a
        /// List&lt;object&gt; holding long 1 and string "x".
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                return SerializerCache.GetSerializer(false, true)
                    .Deserialize(reader, typeof(Dictionary<string, object>));
            }
        }

        /// <summary>
        /// A zero-length stream returns null instead of a parse result; reading Length needs a
        /// stream that supports seeking. The stream is closed when the reader is disposed.
        /// </summary>
        public static object Deserialize(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            using (StreamReader sr = new StreamReader(stream))
            {
                if (sr.BaseStream.Length == 0)
                {
                    return null;
                }
                JsonTextReader reader = new JsonTextReader(sr);
                return SerializerCache.GetSerializer(false, true)
                    .Deserialize(reader, typeof(Dictionary<string, object>));
            }
        }

        /// <exception cref="System.ArgumentNullException">Argument string json is null.</exception>
        public static T Deserialize<T>(string json, bool applyConverter = false)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            // applyConverter is passed straight to the TextReader overload, which handles adding
            // and removing the converter.
            using (StringReader reader = new StringReader(json))
            {
                return Deserialize<T>(reader, applyConverter);
            }
        }

        /// <summary>
        /// Plain typed read with no converter and Newtonsoft's default contract resolver, whatever
        /// type is asked for.
        /// </summary>
        public static object Deserialize(Type type, string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            using (StringReader reader = new StringReader(json))
            {
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    return SerializerCache.GetSerializer(false, false).Deserialize(jsonReader, type);
                }
            }
        }

        /// <exception cref="System.ArgumentNullException">Argument Stream inputStream is null.</exception>
        public static T Deserialize<T>(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }
            // The input stream is closed along with the reader, and no converter is applied.
            using (StreamReader reader = new StreamReader(inputStream))
            {
                return Deserialize<T>(reader);
            }
        }

        /// <exception cref="System.ArgumentNullException">Argument String filePath is null.</exception>
        public static object DeserializeFromFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            using (StreamReader sr = new StreamReader(filePath))
            {
                // An empty file gives null; otherwise the contents are read untyped, as in the
                // stream overload.
                if (sr.BaseStream.Length == 0)
                {
                    return null;
                }
                JsonTextReader reader = new JsonTextReader(sr);
                return SerializerCache.GetSerializer(false, true)
                    .Deserialize(reader, typeof(Dictionary<string, object>));
            }
        }

        /// <exception cref="System.ArgumentNullException">Argument String filePath is null.</exception>
        /// <exception cref="System.ArgumentException">Argument string filePath is Empty.</exception>
        public static T DeserializeFromFile<T>(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            using (StreamReader sr = new StreamReader(filePath))
            {
                // Typed read of the file's contents without BasicConverter.
                return Deserialize<T>(sr);
            }
        }

        /// <summary>
        /// Scans tokens at every depth and returns the value of the first property whose name
        /// matches ignoring case, so "id" in {"a":{"Id":5}} yields 5 for T int. Returns default(T)
        /// when no name matches or the name is the last token; blank arguments throw
        /// ArgumentNullException.
        /// </summary>
        public static T GetValueFromJsonString<T>(string jsonText, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(jsonText))
            {
                throw new ArgumentNullException(nameof(jsonText));
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            using (var reader = new JsonTextReader(new StringReader(jsonText)))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName
                        && propertyName.Equals(reader.Value?.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (!reader.Read())
                        {
                            break;
                        }
                        // A fresh serializer with default settings reads just the value at the
                        // current token, leaving the thread's cached serializer untouched.
                        var serializer = new JsonSerializer();
                        return serializer.Deserialize<T>(reader);
                    }
                }
                return default;
            }
        }

        /// <summary>
        /// ThreadStatic fields start as null on each thread and are filled lazily, so each thread
        /// gets its own serializer, resolver and builder without locking.
        /// </summary>
        public static class SerializerCache
        {
            /// <summary>
            /// Builders whose capacity exceeds this are neither handed out from nor stored in the
            /// cache.
            /// </summary>
            private const int MaxBuilderSize = 360;
            [ThreadStatic]
            private static StringBuilder _cachedInstance;
            [ThreadStatic]
            private static JsonSerializer _serializer;
            [ThreadStatic]
            private static BasicContractResolver _contractResolver;

            /// <summary>
            /// The serializer is created once per thread, then null handling, formatting and
            /// resolver are overwritten on every call, so settings from an earlier call never carry
            /// over. ReferenceLoopHandling.Ignore skips members that point back to an object
            /// already being written instead of throwing.
            /// </summary>
            public static JsonSerializer GetSerializer(bool format, bool applyConverter, bool ignoreNullValue = false)
            {
                if (_serializer == null)
                {
                    _serializer = new JsonSerializer { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
                }
                _serializer.NullValueHandling = ignoreNullValue ? NullValueHandling.Ignore : NullValueHandling.Include;                
                _serializer.Formatting = format ? Formatting.Indented : Formatting.None;
                if (applyConverter)
                {
                    // The resolver is likewise created once per thread and reused on later untyped
                    // calls.
                    _serializer.ContractResolver = _contractResolver ?? (_contractResolver = new BasicContractResolver());
                }
                else
                {
                    // Null restores Newtonsoft's default resolver, so BasicConverter is not
                    // attached for typed calls.
                    _serializer.ContractResolver = null;
                }
                return _serializer;
            }

            /// <summary>
            /// Hands out the cached builder only when it is large enough, clearing the slot while
            /// it is in use so a nested call on the same thread gets a new one. Example: capacity
            /// 300 with a cached builder of Capacity 256 yields a new builder and leaves the cached
            /// one in place.
            /// </summary>
            public static StringBuilder GetStringBuilder(int capacity = 16)
            {
                if (capacity > MaxBuilderSize)
                {
                    return new StringBuilder(capacity);
                }
                StringBuilder result = _cachedInstance;
                if (result == null || capacity > result.Capacity)
                {
                    return new StringBuilder(capacity);
                }
                _cachedInstance = null;
                // Clear empties the content but keeps the capacity.
                result.Clear();
                return result;
            }

            /// <summary>
            /// Larger builders are left for the garbage collector rather than kept.
            /// </summary>
            private static void Cache(StringBuilder sb)
            {
                if (sb.Capacity <= MaxBuilderSize)
                {
                    _cachedInstance = sb;
                }
            }

            /// <summary>
            /// Call once per builder from GetStringBuilder after all writing is done, since the
            /// builder may be handed out again by the next call on this thread.
            /// </summary>
            public static string GetStringAndCache(StringBuilder sb)
            {
                if (sb == null)
                {
                    throw new ArgumentNullException(nameof(sb));
                }
                string result = sb.ToString();
                Cache(sb);
                return result;
            }
        }

        /// <summary>
        /// Reads targets assignable to IDictionary&lt;string, object&gt; as plain values built
        /// recursively from the token stream, and writes such values back token by token. It has no
        /// fields, so one instance can serve many contracts.
        /// </summary>
        private sealed class BasicConverter : JsonConverter
        {
            private static readonly Type ObjectType = typeof(IDictionary<string, object>);

            public override bool CanConvert(Type objectType)
            {
                if (objectType == null)
                {
                    throw new ArgumentNullException(nameof(objectType));
                }
                // Example: Dictionary<string, object> passes, while Dictionary<string, string>
                // does not, because it does not implement IDictionary<string, object>.
                return ObjectType.IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader == null)
                {
                    throw new ArgumentNullException(nameof(reader));
                }
                return ReadValue(reader);
            }

            /// <summary>
            /// Skips leading comments, then dispatches on the current token; objects and arrays
            /// consume tokens up to their matching end token, while scalars return reader.Value
            /// without advancing. A property name or end token here throws.
            /// </summary>
            private object ReadValue(JsonReader reader)
            {
                while (reader.TokenType == JsonToken.Comment)
                {
                    if (!reader.Read())
                    {
                        throw new JsonSerializationException("Unexpected Token when converting IDictionary<string, object>");
                    }
                }
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        return ReadObject(reader);
                    case JsonToken.StartArray:
                        return ReadArray(reader);
                    case JsonToken.Integer:
                    case JsonToken.Float:
                    case JsonToken.String:
                    case JsonToken.Boolean:
                    case JsonToken.Undefined:
                    case JsonToken.Null:
                    case JsonToken.Date:
                    case JsonToken.Bytes:
                        return reader.Value;
                    default:
                        throw new JsonSerializationException(string.Format(CultureInfo.CurrentCulture, "Unexpected token when converting IDictionary<string, object>: {0}", reader.TokenType));
                }
            }

            /// <summary>
            /// Entered positioned on StartArray; each element is read with ReadValue, which leaves
            /// the reader on the element's last token so the next Read moves on. Comments are
            /// skipped, and running out of tokens before EndArray throws.
            /// </summary>
            private object ReadArray(JsonReader reader)
            {
                List<object> list = new List<object> { };
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.EndArray:
                            return list;
                        default:
                            object arrayItem = ReadValue(reader);
                            list.Add(arrayItem);
                            continue;
                        case JsonToken.Comment:
                            break;
                    }
                }
                throw new JsonSerializationException("Unexpected end when reading IDictionary<string, object>");
            }

            /// <summary>
            /// Collects name and value pairs until EndObject; a repeated name overwrites the
            /// earlier value, so the last one wins. Input ending before EndObject throws.
            /// </summary>
            private object ReadObject(JsonReader reader)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object> { };
                while (reader.Read())
                {
                    switch (reader.TokenType)
                    {
                        case JsonToken.PropertyName:
                            string propertyName = reader.Value.ToString();
                            if (!reader.Read())
                            {
                                throw new JsonSerializationException("Unexpected end when reading IDictionary<string, object>");
                            }
                            object value = ReadValue(reader);
                            dictionary[propertyName] = value;
                            break;
                        case JsonToken.EndObject:
                            return dictionary;
                        case JsonToken.Comment:
                            break;
                    }
                }
                throw new JsonSerializationException("Unexpected end when reading IDictionary<string, object>");
            }

            /// <summary>
            /// A null value throws here instead of being written as JSON null.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (writer == null)
                {
                    throw new ArgumentNullException(nameof(writer));
                }
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                WriteValue(writer, value);
            }

            /// <summary>
            /// A temporary JToken is built only to classify the value; objects and arrays are
            /// walked member by member, and every other kind goes to writer.WriteValue.
            /// </summary>
            private void WriteValue(JsonWriter writer, object value)
            {
                switch (Newtonsoft.Json.Linq.JToken.FromObject(value).Type)
                {
                    case Newtonsoft.Json.Linq.JTokenType.Object:
                        WriteObject(writer, value);
                        break;
                    case Newtonsoft.Json.Linq.JTokenType.Array:
                        WriteArray(writer, value);
                        break;
                    default:
                        writer.WriteValue(value);
                        break;
                }
            }

            /// <summary>
            /// Entries are written in the dictionary's enumeration order, each value through
            /// WriteValue so nested dictionaries and lists recurse.
            /// </summary>
            private void WriteObject(JsonWriter writer, object value)
            {
                IDictionary<string, object> dictionary = value as IDictionary<string, object>;
                if (dictionary == null)
                {
                    return;
                }
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> current in dictionary)
                {
                    writer.WritePropertyName(current.Key);
                    WriteValue(writer, current.Value);
                }
                writer.WriteEndObject();
            }

            /// <summary>
            /// Any IEnumerable is written element by element, each through WriteValue.
            /// </summary>
            private void WriteArray(JsonWriter writer, object value)
            {
                IEnumerable enumerable = value as IEnumerable;
                if (enumerable == null)
                {
                    return;
                }
                writer.WriteStartArray();
                foreach (object current in enumerable)
                {
                    WriteValue(writer, current);
                }
                writer.WriteEndArray();
            }
        }

        /// <summary>
        /// Attaches one shared BasicConverter to every contract it creates, whatever the type.
        /// </summary>
        public class BasicContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            private static readonly BasicConverter Converter = new BasicConverter();

            protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                contract.Converter = Converter;
                return contract;
            }
        }
    }
}
