using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Bellero.Core
{
	/// <summary>
	///   Helper methods for serialization.
	/// </summary>
	public static class SerializationHelper
	{
		/// <summary>
		///   Asynchronously loads all property objects of a certain type from the specified file.
		///   Performs all I/O operations in another thread.
		/// </summary>
		/// <remarks>
		///   Note that the deserialization is actually not much faster,
		///   so the main purpose of this method is to avoid I/O operations on the main thread,
		///   which may freeze the UI.
		/// </remarks>
		/// <typeparam name="T">Type of property objects to load.</typeparam>
		/// <param name="serializer">Serializer to use.</param>
		/// <param name="filePath">Path to the file.</param>
		/// <param name="options">Optional deserialization options.</param>
		public static IAsyncEnumerable<T> DeserializeAllNonBlockingAsync<T>(
			this IPropertyObjectSerializer serializer,
			string filePath,
			PropertyObjectDeserializationOptions options = null)
			where T : PropertyObject
		{
			if (serializer == null) {
				throw new ArgumentNullException(nameof(serializer));
			}
			if (filePath == null) {
				throw new ArgumentNullException(nameof(filePath));
			}
			// Arguments are checked here, outside the iterator, so a null throws at the call
			// instead of at the first MoveNextAsync.
			return DeserializeAllNonBlockingCoreAsync<T>(serializer, filePath, options);
		}

		private static async IAsyncEnumerable<T> DeserializeAllNonBlockingCoreAsync<T>(
			IPropertyObjectSerializer serializer,
			string filePath,
			PropertyObjectDeserializationOptions options = null)
			where T : PropertyObject
		{
			// Task.Run moves the work of starting the deserialization, including opening the file,
			// onto a pool thread; ConfigureAwait(true) resumes on the caller's context so items
			// are yielded there.
			var asyncEnumerable = await
				Task.Run(() => serializer.DeserializeAllAsync<T>(filePath, options)).ConfigureAwait(true);

			var enumerator = asyncEnumerable.GetAsyncEnumerator();

			try
			{
				// Each MoveNextAsync resumes on the captured context, so the consumer's loop body
				// stays on the UI thread.
				while (await enumerator.MoveNextAsync())
				{
					var element = enumerator.Current;
					yield return element;
				}
			}
			finally
			{
				// Disposal runs even when the consumer stops early or an item throws, so the
				// underlying reader is released.
				await enumerator.DisposeAsync();
			}
		}
	}
}
