/*
 * Reads JSON into a loose tree through the static Deserialize methods, which use
 * JsonToDictionaryConverter. The instance methods then turn each dictionary into a PropertyObject
 * through the injected factory. Before each factory call, the options' TypeName and SubTypeName
 * fill in the Type and SubType entries only where these are missing or empty. DeserializeAsync
 * expects a single JSON object. DeserializeAllAsync accepts a null root, a single object or an
 * array of objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Bellero.Shared;

using Domain.Core.PropertySystem;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Domain.Core.Serialization
{
    /// <summary>
    /// Deserializes <see cref="IPropertyObject"/>.
    /// </summary>
    public class LegacyPropertyObjectDeserializer
    {
        /// <summary>
        /// Used for every dictionary-to-object conversion in the instance methods.
        /// </summary>
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyPropertyObjectDeserializer"/> class.
        /// </summary>
        /// <param name="propertyObjectFactory">
        /// The factory used to create new instances of <see cref="IPropertyObject"/>.
        /// </param>
        public LegacyPropertyObjectDeserializer(IPropertyObjectFactory propertyObjectFactory)
        {
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }

        /// <summary>
        /// Deserializes the specified file to an object.
        /// </summary>
        public static object Deserialize(string file)
        {
            if (file == null) throw Exceptions.ArgumentNull(nameof(file));

            using var reader = new StreamReader(file);
            return Deserialize(reader);
        }

        /// <summary>
        /// Deserializes using the specified text reader to an object.
        /// </summary>
        public static object Deserialize(TextReader reader)
        {
            if (reader == null) throw Exceptions.ArgumentNull(nameof(reader));

            // MaxDepth caps nesting at 512 levels; deeper input makes the read fail.
            var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
            {
                MaxDepth = 512
            });

            serializer.Converters.Add(new StringEnumConverter());
            serializer.Converters.Add(new JsonToDictionaryConverter());

            // Asking for DictionaryType makes the serializer pick JsonToDictionaryConverter, which
            // returns whatever the root token is. A root array therefore comes back as
            // List<object>, which is why the result is typed object and callers test it.
            return serializer.Deserialize(reader, JsonToDictionaryConverter.DictionaryType);
        }

        public async Task<T> DeserializeAsync<T>(
            string filePath, PropertyObjectDeserializationOptions options = null) where T: PropertyObject
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            // The file stays open until the awaited deserialization has finished.
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return await DeserializeAsync<T>(stream, options).ConfigureAwait(false);
        }

        public Task<T> DeserializeAsync<T>(
            Stream stream, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // Disposing the StreamReader also closes the caller's stream.
            using var reader = new StreamReader(stream);
            // A root array, scalar or null is rejected here.
            if (!(Deserialize(reader) is IDictionary<string, object> obj))
                throw new NotSupportedException("Object is cannot be converted to PropertyObject.");

            // All work has already run synchronously, so the returned task is already complete.
            return DeserializeAsync<T>(obj, options);
        }

        public IAsyncEnumerable<T> DeserializeAllAsync<T>(
            string filePath, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            // The stream is not disposed here; the iterator's StreamReader closes it once
            // enumeration begins.
            var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return DeserializeAllAsync<T>(stream, options);
        }

        #region Internal implementation

        public Task<T> DeserializeAsync<T>(
            IDictionary<string, object> objectInfo,
            PropertyObjectDeserializationOptions options = null) where T : PropertyObject
        {
            if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));

            // Only a missing, null or empty Type is filled in, and the caller's dictionary is
            // changed in place. For example, {"Type": ""} with TypeName "X" becomes {"Type": "X"}.
            if (options?.TypeName != null && !HasTypeName(objectInfo))
                objectInfo[nameof(PropertyObject.Type)] = options.TypeName;

            if (options?.SubTypeName != null && !HasSubTypeName(objectInfo))
                objectInfo[nameof(PropertyObject.SubType)] = options.SubTypeName;

            // The cast throws if the factory builds an object that is not a T.
            return Task.FromResult((T)_propertyObjectFactory.CreatePropertyObject(objectInfo));
        }

        public async IAsyncEnumerable<T> DeserializeAllAsync<T>(
            Stream stream, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
        {
            // As with any async iterator, this check runs only when enumeration starts, not when
            // the method is called.
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            object collection;
            
            await Task.CompletedTask.ConfigureAwait(false);

            // The whole document is parsed and the stream closed before the first item is yielded.
            using (var reader = new StreamReader(stream))
                collection = Deserialize(reader);

            // A JSON null root gives an empty sequence.
            if (collection == null)
                yield break;

            // A single object root yields exactly one item.
            if (collection is IDictionary<string, object> obj)
            {
                if (options?.TypeName != null && !HasTypeName(obj))
                    obj[nameof(PropertyObject.Type)] = options.TypeName;

                if (options?.SubTypeName != null && !HasSubTypeName(obj))
                    obj[nameof(PropertyObject.SubType)] = options.SubTypeName;

                var res = (T)_propertyObjectFactory.CreatePropertyObject(obj);
                yield return res;
            }
            else if (collection is IEnumerable enumerable)
            {
                // A root string is also IEnumerable, so its characters fail the check below. A
                // non-object element throws only when it is reached, after earlier items have
                // already been yielded.
                foreach (var element in enumerable)
                {
                    if (!(element is IDictionary<string, object> c))
                        throw new NotSupportedException("Object is cannot be converted to PropertyObject.");

                    if (options?.TypeName != null && !HasTypeName(c))
                        c[nameof(PropertyObject.Type)] = options.TypeName;

                    if (options?.SubTypeName != null && !HasSubTypeName(c))
                        c[nameof(PropertyObject.SubType)] = options.SubTypeName;

                    var res = (T)_propertyObjectFactory.CreatePropertyObject(c);
                    yield return res;
                }
            }
        }

        /// <summary>
        /// A value whose ToString is empty counts as missing, the same as a null value or an absent
        /// key.
        /// </summary>
        private static bool HasTypeName(IDictionary<string, object> objectInfo)
            => objectInfo.TryGetValue(nameof(PropertyObject.Type), out var value) && !string.IsNullOrEmpty(value?.ToString());

        private static bool HasSubTypeName(IDictionary<string, object> objectInfo)
            => objectInfo.TryGetValue(nameof(PropertyObject.SubType), out var value) && !string.IsNullOrEmpty(value?.ToString());

        #endregion
    }
}
