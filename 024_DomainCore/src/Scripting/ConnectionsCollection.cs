/*
 * Observable list of a block's connections in which no two entries share both a point index and a
 * part name. Null and empty part names count as the same part. Every insertion path funnels
 * through InsertItem, which throws on a duplicate, except TryAdd, which reports false instead.
 * Replacing an entry by index is refused, so the uniqueness rule cannot be bypassed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Represents a strongly typed list of <see cref="ScriptBlockConnection"/> object.
    /// </summary>
    internal sealed class ConnectionsCollection : ObservableCollection<ScriptBlockConnection>, IConnectionsCollection
    {
        /// <inheritdoc/>
        public bool HasConnection(int pointIndex, string propertyName)
        {
            return GetByPointIndex(pointIndex, propertyName) != null;
        }

        /// <inheritdoc/>
        public ScriptBlockConnection GetByPointIndex(int pointIndex, string propertyName)
        {
            // Linear scan that returns the first match, or null when there is none.
            return this.FirstOrDefault(p => p.Point == pointIndex && EqualOrEmpty(p.Part, propertyName));
        }

        void IConnectionsCollection.Add(ScriptBlockConnection connection)
        {
            // Goes through ObservableCollection.Add, which ends in the InsertItem override, so a
            // duplicate throws here.
            Add(connection);
        }

        bool IConnectionsCollection.RemoveByPointIndex(int pointIndex, string propertyName)
        {
            // Removes at most the first match and reports whether one was found.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Point == pointIndex && EqualOrEmpty(this[i].Part, propertyName))
                {
                    RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to add the specified connection to the collection.
        /// </summary>
        /// <param name="item">The <see cref="ScriptBlockConnection"/> to be added.</param>
        /// <returns>true if the connection was added successfully; false if connection with same target point exists.</returns>
        public bool TryAdd(ScriptBlockConnection item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Checking first lets TryAdd return false where InsertItem would throw.
            if (HasConnection(item.Point, item.Part))
            {
                return false;
            }

            // Calls the base insert directly to append at the end without repeating the duplicate
            // check.
            base.InsertItem(Count, item);
            return true;
        }

        /// <inheritdoc/>
        protected override void InsertItem(int index, ScriptBlockConnection item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (HasConnection(item.Point, item.Part))
            {
                throw new InvalidOperationException("Duplicate connection.");
            }

            base.InsertItem(index, item);
        }

        /// <inheritdoc/>
        protected override void SetItem(int index, ScriptBlockConnection item)
        {
            // Index assignment always throws, so entries can only be added or removed, never
            // swapped in place.
            throw new NotSupportedException(nameof(item));
        }

        private static bool EqualOrEmpty(string str1, string str2)
        {
            // For example, null and "" match, while "A" and "a" do not, because the comparison is
            // ordinal and case-sensitive.
            if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
            {
                return true;
            }

            return string.Equals(str1, str2, StringComparison.Ordinal);
        }
    }
}
