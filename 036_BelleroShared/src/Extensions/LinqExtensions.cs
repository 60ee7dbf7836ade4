/*
 * Extension helpers for sequences, lists and dictionaries: set conversion, bulk adds that reserve
 * capacity first, indexed iteration, predicate-based search and removal, tree flattening, async
 * filtering and a read-only view. Public methods check arguments at once and may hand off to a
 * private iterator, so a null argument fails at the call rather than on first enumeration.
 * AddRange grows List targets through EnsureCapacity and EnsureCapacityCore before adding.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Domain.Core;
using Domain.Core.Common;

namespace Bellero.Shared.Extensions
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Returns something with a cheap Contains: null throws, an ISet comes back unchanged, and
        /// a source that fails the generic-type check is copied into a new HashSet, which drops
        /// duplicates, so Count can be lower than the source's.
        /// </summary>
        public static ICollection<T> ToSearchableCollection<T>(this IEnumerable<T> collection)
        {
            return collection switch {
                null => throw new ArgumentNullException(nameof(collection)),
                ISet<T> set => set,
                {} when collection.GetType() is {IsGenericType: true} type
                        && type.GetGenericTypeDefinition() ==  KeyCollectionType
                             => TypeExtensions.Cast<ICollection<T>>(collection),
                _ => new HashSet<T>(collection)
            };
        }
        
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }
        
        /// <summary>
        /// Appends source to target after reserving room for count more items; List targets then
        /// take the bulk List.AddRange path, other collections get one Add per item.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> target, IEnumerable<T> source, int count = 0)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (target == null)
                throw Exceptions.ArgumentNull(nameof(target));
            
            // Zero means work it out: a collection source supplies its Count, anything else leaves
            // 0 and reserves nothing. Example: a List of 10 and a 5-item array reserve room for
            // 15.
            if (count == 0)
            {
                if (source is ICollection<T> typedCollection)
                    count = typedCollection.Count;
                else if (source is IReadOnlyCollection<T> typedReadOnlyCollection)
                    count = typedReadOnlyCollection.Count;
            }
            
            if(target is IList<T> list)
                list.EnsureCapacity(count);

            if (target is List<T> typedTarget)
            {
                typedTarget.AddRange(source);
                return;
            }

            foreach (T item in source)
                target.Add(item);
        }

        /// <summary>
        /// List instances grow Capacity directly, lists implementing ICanConfigureCapacity are
        /// passed the count, and any other IList is left as it is.
        /// </summary>
        public static void EnsureCapacity<T>(this IList<T> list, int additionalItemsCount)
        {
            if(list == null)
                throw new ArgumentNullException(nameof(list));
            
            if (list is List<T> typedList)
            {
                EnsureCapacityCore(typedList, additionalItemsCount);
                return;
            }

            if(list is ICanConfigureCapacity canConfigureCapacity)
                canConfigureCapacity.EnsureCapacity(additionalItemsCount);
        }
        
        private static void EnsureCapacityCore<T>(List<T> list, int additionalItemsCount)
        {
            // Capacity only grows. Example: Count 10, Capacity 16 and 8 more items give 18, so
            // Capacity becomes 18; 4 more give 14, which fits, so nothing changes; zero or
            // negative counts do nothing.
            int capacity = list.Count + additionalItemsCount;
            if (list.Capacity < capacity)
                list.Capacity = capacity;
        }

        /// <summary>
        /// Items are added one by one as objects, so the target's own Add decides which types it
        /// accepts.
        /// </summary>
        public static void AddRange(this IList target, IEnumerable source)
        {
            if (target == null)
                throw Exceptions.ArgumentNull(nameof(target));

            if (source == null)
                throw Exceptions.ArgumentNull(nameof(source));
            
            foreach (object item in source)
                target.Add(item);
        }

        /// <summary>
        /// For the framework dictionaries a key already present, or repeated within source, makes
        /// Add throw partway, leaving the pairs added before it in place.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<(TKey, TValue)> source)
        {
            if (target == null)
                throw Exceptions.ArgumentNull(nameof(target));

            if (source == null)
                throw Exceptions.ArgumentNull(nameof(source));

            foreach ((TKey key, TValue value) in source)
                target.Add(key, value);
        }
        
        /// <summary>
        /// Calls action with each element and its zero-based position and reports whether there was
        /// any element. Example: [a, b, c] calls (a, 0), (b, 1), (c, 2) and returns true; an empty
        /// sequence returns false.
        /// </summary>
        public static bool ForEach<T>(this IEnumerable<T> collection, Action<T, int> action)
        {
            if (collection == null)
                throw Exceptions.ArgumentNull(nameof(collection));

            if (action == null)
                throw Exceptions.ArgumentNull(nameof(action));
        
            int index = 0;
            bool result = false;
            foreach (T item in collection)
            {
                result = true;
                action(item, index++);
            }

            return result;
        }
        
        public static bool ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            if (collection == null)
                throw Exceptions.ArgumentNull(nameof(collection));

            if (action == null)
                throw Exceptions.ArgumentNull(nameof(action));

            bool result = false;
            foreach (T item in collection)
            {
                result = true;
                action.Invoke(item);
            }

            return result;
        }

        /// <summary>
        /// The class constraint makes default null, so a stored null and a missing key look the
        /// same to the caller.
        /// </summary>
        public static TValue? GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> source, TKey key)
        where TValue : class
        {
            if(source == null)
                throw Exceptions.ArgumentNull(nameof(source));
            
            return source.TryGetValue(key, out TValue? result) ? result : default;
        }

        /// <summary>
        /// The dictionary classes implement both IDictionary and IReadOnlyDictionary, so for them the
        /// call above would compete with the framework's own GetValueOrDefault; these overloads
        /// settle it on the IDictionary form.
        /// </summary>
        public static TValue? GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        where TValue : class
        {
            return GetValueOrDefault((IDictionary<TKey, TValue>)source, key);
        }

        public static TValue? GetValueOrDefault<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> source, TKey key)
        where TValue : class
        {
            return GetValueOrDefault((IDictionary<TKey, TValue>)source, key);
        }

        /// <summary>
        /// Builds a new set on each call, so later changes to the source don't reach it; duplicates
        /// collapse to one entry.
        /// </summary>
        public static HashSet<T> ToHashedSet<T>(this IEnumerable<T> collection)
        {
            if(collection == null)
                throw Exceptions.ArgumentNull(nameof(collection));
            
            return new HashSet<T>(collection);
        }
        
        public static HashSet<T> ToHashedSet<T>(this IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            if(collection == null)
                throw Exceptions.ArgumentNull(nameof(collection));
            
            return new HashSet<T>(collection, comparer);
        }
        
        /// <summary>
        /// Lets callers add loose items inline, as in ids.Union(a, b); Union drops duplicates
        /// across both parts while Concat below keeps them, and both defer enumeration.
        /// </summary>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> source, params T[] elements)
        {
            return Enumerable.Union(source, elements);
        }
        
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, params T[] elements)
        {
            return Enumerable.Concat(source, elements);
        }

        /// <summary>
        /// Capacity is a starting size, not a limit: a longer source still fits, and a negative
        /// value makes the List constructor throw.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);

            return list;
        }

        /// <summary>
        /// Flattens a tree depth-first, each item followed by all its descendants before its next
        /// sibling. Example: roots [A, E], A with children [B, C] and B with [D], yield A, B, D, C,
        /// E. A null callback or null child list means no children.
        /// </summary>
        public static IEnumerable<T> EnumerateHierarchy<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>?>? childrenCallback)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));

            return source.EnumerateHierarchyImpl(childrenCallback);
        }

        /// <summary>
        /// Nests one iterator per depth; the callback must not lead back to an ancestor, because
        /// nothing tracks visited items and the walk would not end.
        /// </summary>
        private static IEnumerable<T> EnumerateHierarchyImpl<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>?>? childrenCallback)
        {
            foreach (T item in source)
            {
                yield return item;

                IEnumerable<T>? children = childrenCallback?.Invoke(item);
                if (children == null)
                    continue;
                
                foreach (T child in EnumerateHierarchyImpl(children, childrenCallback))
                    yield return child;
            }
        }
    
        /// <summary>
        /// GenericComparer throws if compare is null; Enumerable.OrderBy is stable and deferred, so
        /// equal keys keep source order and sorting happens on enumeration.
        /// </summary>
        public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Comparison<TKey> compare)
        {
            if(keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));
            
            var comparer = new GenericComparer<TKey>(compare);
            return Enumerable.OrderBy(source, keySelector, comparer);
        }

        public static IEnumerable<T> OrderByDescending<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, Comparison<TKey> compare)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));
            
            var comparer = new GenericComparer<TKey>(compare);
            return Enumerable.OrderByDescending(source, keySelector, comparer);
        }

        /// <summary>
        /// The source check runs at call time; the iterator starts only when the caller enumerates
        /// the async stream.
        /// </summary>
        public static IAsyncEnumerable<T> WhereAsync<T>(this IEnumerable<T> source, Func<T, Task<bool>> predicate)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));
            
            return source.WhereImplAsync(predicate);
        }

        /// <summary>
        /// Elements are tested one at a time in source order: the next is fetched only after the
        /// current predicate task completes, so predicates never overlap. The finally disposes the
        /// enumerator even when the consumer stops early or a predicate throws.
        /// </summary>
        private static async IAsyncEnumerable<T> WhereImplAsync<T>(this IEnumerable<T> source, Func<T, Task<bool>> predicate)
        {
            IEnumerator<T> enumerator = source.GetEnumerator();
            
            try
            {
                // Fetching the first element before the loop means an empty source yields nothing
                // and never calls the predicate.
                if (enumerator.MoveNext())
                {
                    for (;;)
                    {
                        var current = enumerator.Current;
                        if (await predicate(current).ConfigureAwait(false))
                            yield return current;

                        if(!enumerator.MoveNext())
                            break;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
        }

        /// <summary>
        /// Returns the position of the first match in enumeration order, or -1 for no match or an
        /// empty sequence; enumeration stops at the first hit.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
        
            int index = 0;
            foreach (T item in source)
            {
                if (predicate.Invoke(item))
                    return index;
            
                index++;
            }

            return -1;
        }
        
        /// <summary>
        /// Example: [1, 5, 3, 5] with x == 5 gives 1 here and 3 from LastIndexOf, which scans from
        /// the end.
        /// </summary>
        public static int IndexOf<T>(this IList<T> source, Func<T, bool> predicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            
            for (int i = 0; i < source.Count; i++)
            {
                if (predicate.Invoke(source[i]))
                    return i;
            }

            return -1;
        }

        public static int LastIndexOf<T>(this IList<T> source, Func<T, bool> predicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (predicate.Invoke(source[i]))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Removes matches in place and returns how many went. index advances only when an item
        /// stays, because RemoveAt shifts the rest down. Example: [2, 4, 5] removing even numbers
        /// removes at 0 twice, keeps 5 and returns 2.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> source, Func<T, bool> predicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));
            
            int index = 0, count = 0;
            while (index < source.Count)
            {
                if (predicate.Invoke(source[index]))
                {
                    source.RemoveAt(index);
                    count++;
                }
                else
                    index++;
            }

            return count;
        }

        /// <summary>
        /// Removes only the first match; with none the list is untouched and false comes back. A
        /// null predicate is rejected inside the IndexOf overload.
        /// </summary>
        public static bool RemoveFirst<T>(this IList<T> source, Func<T, bool> predicate)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            int index = source.IndexOf(predicate);
            if (index < 0)
                return false;
            
            source.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Goes through ConcurrentDictionary's ICollection of pairs, whose Remove deletes the entry
        /// only when the key maps to an equal value; a missing key or different value returns
        /// false.
        /// </summary>
        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> source, TKey key, TValue value)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));
            
            return ((ICollection<KeyValuePair<TKey, TValue>>)source).Remove(new KeyValuePair<TKey, TValue>(key, value));
        }

        public static IMultiValueDictionary<TKey, TSource> ToMultiValueDictionary<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            return ToMultiValueDictionary(source, keySelector, null);
        }

        /// <summary>
        /// Fills a new dictionary eagerly, adding each item under the key keySelector returns, in
        /// source order; a null comparer picks the parameterless constructor.
        /// </summary>
        public static IMultiValueDictionary<TKey, TSource> ToMultiValueDictionary<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey>? keyComparer)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));

            if (keySelector == null)
                throw new ArgumentNullException(nameof(keySelector));

            var dictionary = keyComparer == null
                                ? new MultiValueDictionary<TKey, TSource>()
                                : new MultiValueDictionary<TKey, TSource>(keyComparer);

            foreach (TSource item in source)
                dictionary.Add(keySelector(item), item);

            return dictionary;
        }

        /// <summary>
        /// Returns a view, not a copy: reads go to source, so its later changes show through, and
        /// any change to the result throws NotSupportedException. The name resolves to the nested
        /// class below, not System.Collections.ObjectModel.ReadOnlyCollection.
        /// </summary>
        public static ICollection<T> AsReadOnly<T>(this ICollection<T> source)
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));

            return new ReadOnlyCollection<T>(source);
        }

        private static readonly Type KeyCollectionType = typeof(KeyedCollection<,>);
        
        /// <summary>
        /// Forwards every read to the wrapped collection and reports IsReadOnly; Add, Clear and
        /// Remove throw with the shared message.
        /// </summary>
        private sealed class ReadOnlyCollection<T> : IReadOnlyCollection<T>, ICollection<T>
        {
            private readonly ICollection<T> _collection;
            private const string Error = "Collection is read only.";
            
            public ReadOnlyCollection(ICollection<T> collection)
            {
                _collection = collection;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return _collection.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(T item)
            {
                throw new NotSupportedException(Error);
            }

            public void Clear()
            {
                throw new NotSupportedException(Error);
            }

            public bool Contains(T item)
            {
                return _collection.Contains(item);
            }

            public void CopyTo(T[] array, int arrayIndex)
            {
                _collection.CopyTo(array, arrayIndex);
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException(Error);
            }

            public int Count => _collection.Count;
            public bool IsReadOnly => true;
        }
    }
}
