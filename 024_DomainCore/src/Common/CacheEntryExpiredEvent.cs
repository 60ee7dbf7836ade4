using System;

namespace Domain.Core.Common
{
	/// <summary>
	/// Represents the event of a cache entry being expired.
	/// </summary>
	public class CacheEntryExpiredEvent : IEventPayload
	{
		/// <summary>
		/// Gets the unique cache key of an entry in cache.
		/// </summary>
		/// <value>
		/// The key.
		/// </value>
		public object Key { get; }


		public CacheEntryExpiredEvent(object key)
		{
			// A null key is rejected because the key identifies the expired entry.
			Key = key ?? throw new ArgumentNullException(nameof(key));
		}
	}
}
