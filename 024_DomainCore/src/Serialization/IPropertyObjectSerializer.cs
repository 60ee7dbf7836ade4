/*
 * Writes values to a file path or a stream and reads property objects back, either one at a time
 * or as asynchronous sequences. Options default to null throughout.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;

namespace Domain.Core.Serialization
{
    public interface IPropertyObjectSerializer
    {
        /// <summary>
        /// Serialize value to file path
        /// </summary>
        /// <param name="filePath">File path to save</param>
        /// <param name="value">value to serialize</param>
        Task SerializeAsync(string filePath, object value,
            PropertyObjectSerializationOptions options = null);

        /// <summary>
        /// Stream overload of the file-path SerializeAsync above.
        /// </summary>
        Task SerializeAsync(Stream stream, object value,
            PropertyObjectSerializationOptions options = null);

        /// <summary>
        /// Consumes the objects as an IAsyncEnumerable instead of a finished collection.
        /// </summary>
        Task SerializeAllAsync(string filePath, IAsyncEnumerable<PropertyObject> propertyObjects,
            PropertyObjectSerializationOptions options = null);

        Task SerializeAllAsync(Stream stream, IAsyncEnumerable<PropertyObject> propertyObjects,
            PropertyObjectSerializationOptions options = null);

        Task<T> DeserializeAsync<T>(string filePath, PropertyObjectDeserializationOptions options = null)
            where T : PropertyObject;

        Task<T> DeserializeAsync<T>(Stream stream, PropertyObjectDeserializationOptions options = null)
            where T : PropertyObject;

        /// <summary>
        /// The only synchronous member; it reads from a string instead of a path or stream.
        /// </summary>
        T DeserializeFromString<T>(string input, PropertyObjectDeserializationOptions options = null)
            where T : PropertyObject;

        /// <summary>
        /// Returns an IAsyncEnumerable to consume with await foreach, with T limited to
        /// PropertyObject.
        /// </summary>
        IAsyncEnumerable<T> DeserializeAllAsync<T>(string filePath, PropertyObjectDeserializationOptions options = null)
            where T : PropertyObject;

        IAsyncEnumerable<T> DeserializeAllAsync<T>(Stream stream,
            PropertyObjectDeserializationOptions options = null)
            where T : PropertyObject;
    }
}
