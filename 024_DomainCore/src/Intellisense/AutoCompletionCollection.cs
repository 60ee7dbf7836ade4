/*
 * Read-only view of auto completion items, made from its own list followed by any appended
 * collections, which are kept by reference rather than copied. Enumeration and Count walk all of
 * them on each call, so later changes to an appended collection show up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Intellisense
{
	/// <summary>
	/// Contains a set of auto completion results
	/// </summary>
	public sealed class AutoCompletionCollection : IReadOnlyCollection<AutoCompletionItem>, ICollection
	{
		/// <summary>
		/// Gets a <see cref="AutoCompletionInfo"/> instance indicating the properties relating to the auto completion.
		/// </summary>
		/// <value>
		/// The auto completion information.
		/// </value>
		public AutoCompletionInfo AutoCompletionInfo { get; }

        private readonly List<AutoCompletionItem> _items;
		private readonly List<ICollection<AutoCompletionItem>> _appendedCollections;

		public AutoCompletionCollection(AutoCompletionInfo autoCompletionInfo)
		{
			AutoCompletionInfo = autoCompletionInfo;
			_items = new List<AutoCompletionItem>();
			_appendedCollections = new List<ICollection<AutoCompletionItem>>();
		}

        /// <summary>
        /// The collection is added as a whole; its items are not checked or merged, so an item held
        /// in two collections appears twice.
        /// </summary>
        public void Append(ICollection<AutoCompletionItem> items)
        {
            if (items == null)
	        {
		        throw new ArgumentNullException(nameof(items));
            }

            _appendedCollections.Add(items);
        }

        private IEnumerable<ICollection<AutoCompletionItem>> EnumerateAll()
        {
			yield return _items;
			foreach (var c in _appendedCollections)
			{
				yield return c;
			}
		}

		public IEnumerator<AutoCompletionItem> GetEnumerator()
		{
			return EnumerateAll().SelectMany(item => item).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(AutoCompletionItem item)
		{
			_items.Add(item);
		}

		public bool Contains(AutoCompletionItem item)
		{
			// AutoCompletionItem defines no equality operator, so this compares references and may
			// scan every collection.
			return this.Any(i => i == item);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				// Sums the count of the own list and the count of each appended collection; for
				// example, 2 own items plus collections of 3 and 4 items gives 9.
				return EnumerateAll().Select(e => e.Count).Sum();
			}
		}

		bool ICollection.IsSynchronized => false;

		object ICollection.SyncRoot { get; }
	}
}
