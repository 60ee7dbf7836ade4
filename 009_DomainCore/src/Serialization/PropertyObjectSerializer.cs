/*
 * Reads JSON from files, streams or strings into PropertyObject instances, and writes objects back
 * out as JSON. Reading parses with Newtonsoft.Json and a JsonToDictionaryConverter into a
 * dictionary or a list, then hands each dictionary to a DictionaryToPropertyObjectConverter.
 * Writing uses System.Text.Json with a PropertyObjectConverterFactory plus any System.Text.Json
 * converters supplied in the options. File reads take a static read lock and file writes take a
 * write lock, so file-path calls through this class are coordinated across all instances in the
 * process. Most async methods do their work synchronously and return completed tasks; only
 * SerializeAll awaits, to buffer its input sequence first.
 */
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.Serialization
{
	public class PropertyObjectSerializer : IPropertyObjectSerializer
	{
		/// <summary>
		/// Static, so the lock is shared by every instance. File-path reads can overlap each other,
		/// but a file-path write excludes them; the stream overloads never take it.
		/// </summary>
		private static readonly System.Threading.ReaderWriterLockSlim Lock = new System.Threading.ReaderWriterLockSlim();

		private readonly DictionaryToPropertyObjectConverter _converter;

		public PropertyObjectSerializer(IPropertyObjectFactory factory, IEnumDefinitionStore enumDefinitionStore)
		{
			_converter = new DictionaryToPropertyObjectConverter(factory, enumDefinitionStore, null);
		}

		#region Deserialize

		public IAsyncEnumerable<T> DeserializeAllAsync<T>(string filePath, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
		{
			if (filePath == null)
			{
				throw new ArgumentNullException(nameof(filePath));
			}

			// The whole list is built before the async sequence is returned, so parse and format
			// errors are thrown from this call rather than during enumeration.
			return DeserializeObjectsImpl<T>(filePath, options).AsAsyncEnumerable();
		}


		public IAsyncEnumerable<T> DeserializeAllAsync<T>(Stream stream, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			return DeserializeObjectsImpl<T>(stream, options).AsAsyncEnumerable();
		}


		public Task<T> DeserializeAsync<T>(string filePath, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
		{
			if (filePath == null)
			{
				throw new ArgumentNullException(nameof(filePath));
			}
			// The result is computed synchronously, so failures are thrown directly instead of
			// through a faulted task.
			return Task.FromResult(DeserializeObjectImpl<T>(filePath, options));
		}

		public Task<T> DeserializeAsync<T>(Stream stream, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			return Task.FromResult(DeserializeObjectImpl<T>(stream, options));
		}

		public T DeserializeFromString<T>(string input, PropertyObjectDeserializationOptions options = null) where T :
			PropertyObject
		{
			if (input == null)
			{
				throw new ArgumentNullException(nameof(input));
			}
			// The string is encoded as UTF-8, and DeserializeObjectImpl disposes this stream in
			// its using block.
			var stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(input));
			stream.Seek(0, SeekOrigin.Begin);
			return DeserializeObjectImpl<T>(stream, options);
		}

		private IList<T> DeserializeObjectsImpl<T>(string filePath, PropertyObjectDeserializationOptions options = null) where T : PropertyObject
		{
			try
			{
				Lock.EnterReadLock();
				// FileMode.Open throws if the file is missing. FileShare.Read lets concurrent
				// readers open the same file, and the callee takes ownership of the stream and
				// disposes it.
				var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				return DeserializeObjectsImpl<T>(stream, options);
			}
			finally
			{
				Lock.ExitReadLock();
			}
		}

		private IList<T> DeserializeObjectsImpl<T>(Stream stream, PropertyObjectDeserializationOptions options)
			where T : PropertyObject
		{
			try
			{
				var list = new List<T>();
				var result = Read(stream);
				// The dictionary test must come before the IEnumerable test, because a Dictionary
				// is itself enumerable. A top-level object yields a one-element list, and an array
				// yields one object per element.
				if (result is Dictionary<string, object> dictionary)
				{
					list.Add((T)ConvertToPropertyObject(dictionary, options));
				}
				else if (result is IEnumerable enumerable)
				{
					// ConvertFromList is lazy, and AddRange drives it here. A non-object element
					// throws partway through, and the partly filled list is discarded.
					list.AddRange(ConvertFromList<T>(enumerable, options));
				}
				else
				{
					throw InvalidFormat("File format not supported.");
				}

				return list;
			}
			finally
			{
				// Disposes caller-supplied streams too, including on failure.
				stream.Dispose();
			}
		}

		private IEnumerable<T> ConvertFromList<T>(IEnumerable list, PropertyObjectDeserializationOptions options)
			where T : PropertyObject
		{
			foreach (var item in list)
			{
				if (item is Dictionary<string, object> dictionary)
				{
					yield return (T)ConvertToPropertyObject(dictionary, options);
				}
				else
				{
					throw InvalidFormat("File format not supported.");
				}
			}
		}

		private T DeserializeObjectImpl<T>(string filePath, PropertyObjectDeserializationOptions options = null)
			where T : PropertyObject
		{
			try
			{
				Lock.EnterReadLock();
				var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read,
					FileShare.Read);
				// Forwards synchronously to the stream overload, which disposes the FileStream
				// before the read lock is released.
				return DeserializeObjectImplAsync<T>(stream, options);
			}
			finally
			{
				Lock.ExitReadLock();
			}
		}

		private T DeserializeObjectImplAsync<T>(Stream stream, PropertyObjectDeserializationOptions options) where T : PropertyObject
		{
			return DeserializeObjectImpl<T>(stream, options);
		}

		private T DeserializeObjectImpl<T>(Stream stream, PropertyObjectDeserializationOptions options)
			where T : PropertyObject
		{
			using (stream)
			{
				var result = Read(stream);
				// Only a single top-level object is accepted here, so an array is rejected even
				// when it holds one element.
				if (result is Dictionary<string, object> dictionary)
				{
					return (T)ConvertToPropertyObject(dictionary, options);
				}

				throw InvalidFormat("File format not supported.");
			}
		}

		internal static object Read(Stream stream)
		{
			var (serializer, reader) = CreateSerializerAndReader(stream);
			// Disposing the StreamReader also closes the underlying stream, because it was created
			// without leaveOpen. Later disposals of that stream are repeats.
			using (reader)
			{
				return serializer.Deserialize(reader, JsonToDictionaryConverter.DictionaryType);
			}
		}

		private static (Newtonsoft.Json.JsonSerializer, StreamReader) CreateSerializerAndReader(Stream stream)
		{
			// Input nested deeper than 512 levels makes Newtonsoft throw a reader exception
			// instead of recursing further.
			var serializerSettings = new JsonSerializerSettings
			{
				MaxDepth = 512
			};
			var serializer = Newtonsoft.Json.JsonSerializer.CreateDefault(serializerSettings);

			var converter = new JsonToDictionaryConverter();
			serializer.Converters.Add(converter);
			var reader = new StreamReader(stream);

			return (serializer, reader);
		}

		private PropertyObject ConvertToPropertyObject(IDictionary<string, object> objectInfo, PropertyObjectDeserializationOptions options)
		{
			return _converter.ConvertToPropertyObject(objectInfo, options, false);
		}

		#endregion

		#region Serialize

		public Task SerializeAllAsync(string filePath, IAsyncEnumerable<PropertyObject> propertyObjects, PropertyObjectSerializationOptions options = null)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException(nameof(filePath));
			}
			if (propertyObjects == null)
			{
				throw new ArgumentNullException(nameof(propertyObjects));
			}

			return SerializeAllCoreAsync(filePath, propertyObjects, options);
		}

		private static async Task SerializeAllCoreAsync(string filePath, IAsyncEnumerable<PropertyObject> propertyObjects, PropertyObjectSerializationOptions options)
		{
			// The entire sequence is buffered before the file is opened, so the write lock is
			// never held while waiting on the producer.
			var list = await propertyObjects.ToListAsync().ConfigureAwait(false);

			Serialize(filePath, list, options);
		}


		public Task SerializeAllAsync(Stream stream, IAsyncEnumerable<PropertyObject> propertyObjects, PropertyObjectSerializationOptions options = null)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}
			if (propertyObjects == null)
			{
				throw new ArgumentNullException(nameof(propertyObjects));
			}

			return SerializeAllCoreAsync(stream, propertyObjects, options);
		}

		private static async Task SerializeAllCoreAsync(Stream stream, IAsyncEnumerable<PropertyObject> propertyObjects, PropertyObjectSerializationOptions options)
		{
			var list = await propertyObjects.ToListAsync().ConfigureAwait(false);

			Serialize(stream, list, options);
		}

		/// <summary>
		/// Null checks happen inside Serialize, so they throw synchronously rather than returning a
		/// faulted task.
		/// </summary>
		public Task SerializeAsync(string filePath, object value, PropertyObjectSerializationOptions options = null)
		{
			Serialize(filePath, value, options);

			return Task.CompletedTask;
		}

		public Task SerializeAsync(Stream stream, object value, PropertyObjectSerializationOptions options = null)
		{
			Serialize(stream, value, options);
			return Task.CompletedTask;
		}

		public static void Serialize(string filePath, object value, PropertyObjectSerializationOptions options = null)
		{
			if (filePath == null)
			{
				throw ArgumentNull(nameof(filePath));
			}
			if (value == null)
			{
				throw ArgumentNull(nameof(value));
			}

			try
			{
				Lock.EnterWriteLock();
				// FileMode.Create truncates an existing file. FileShare.None together with the
				// write lock keeps readers out until writing finishes.
				using (var stream =
					new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					SerializeImpl(stream, value, options);
				}
			}
			finally
			{
				Lock.ExitWriteLock();
			}
		}

		public static void Serialize(Stream stream, object value, PropertyObjectSerializationOptions options = null)
		{
			if (stream == null)
			{
				throw ArgumentNull(nameof(stream));
			}

			if (value == null)
			{
				throw ArgumentNull(nameof(value));
			}

			// Takes no lock and leaves the stream open, because disposing Utf8JsonWriter flushes
			// it without closing the stream.
			SerializeImpl(stream, value, options);
		}


		public static string SerializeAsString(object value, PropertyObjectSerializationOptions options = null)
		{
			if (value == null)
			{
				throw ArgumentNull(nameof(value));
			}

			using (var stream = new MemoryStream())
			{
				SerializeImpl(stream, value, options);
				stream.Seek(0, SeekOrigin.Begin);
				// ToArray copies the whole buffer regardless of position, and the bytes are
				// decoded as UTF-8, matching the encoding Utf8JsonWriter wrote.
				return UTF8Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void SerializeImpl(Stream stream, object value, PropertyObjectSerializationOptions options)
		{
			if (options == null)
			{
				// A null options value falls back to defaults, so Format, EmitDefaultValue and
				// Converters are always readable below.
				options = new PropertyObjectSerializationOptions();
			}

			var serializerOptions = new JsonSerializerOptions()
			{
				WriteIndented = options.Format,
				DefaultIgnoreCondition = options.EmitDefaultValue ? JsonIgnoreCondition.Never : JsonIgnoreCondition.WhenWritingDefault
			};

			// The factory is added before user converters. System.Text.Json uses the first
			// converter that can handle a type, so the factory wins for any type it accepts.
			serializerOptions.Converters.Add(new PropertyObjectConverterFactory(options));
			// Entries that are not System.Text.Json converters are skipped silently.
			serializerOptions.Converters.AddRange(options.Converters.OfType<System.Text.Json.Serialization.JsonConverter>());

			var writeOptions = new JsonWriterOptions
			{
				Indented = options.Format,
				SkipValidation = true
			};

			using (var writer = new Utf8JsonWriter(stream, writeOptions))
			{
				// The runtime type is passed so that members of derived types are written, not
				// just those of object. Disposing the writer flushes its buffered bytes to the
				// stream.
				System.Text.Json.JsonSerializer.Serialize(writer, value, value.GetType(), serializerOptions);
			}
		}
		#endregion
	}
}
