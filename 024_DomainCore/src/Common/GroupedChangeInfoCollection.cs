using System;
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// Represents a collection of <see cref="ChangeInfoCollection"/>s.
    /// </summary>
    public class GroupedChangeInfoCollection : IReadOnlyCollection<ChangeInfoCollection>
    {
        /// <summary>
        /// Get the collection of <see cref="ChangeInfoCollection"/>.
        /// </summary>
        public IReadOnlyCollection<ChangeInfoCollection> AllChanges => _allChanges.Values;

        /// <summary>
        /// Gets the number of key/value pairs contained in the <see cref="ChangeInfoCollection"/>.
        /// </summary>
        public int Count => _allChanges.Count;

        /// <summary>
        /// Add ChangeInfoCollection object grouped by screenUniqueId if screenId exists then adds the ChangeInfoCollection to existing ChangeInfoCollection object.
        /// </summary>
        /// <param name="changes">ChangeInfoCollection collection.</param>
        public void AddChanges(ChangeInfoCollection changes)
        {
            if (changes == null)
            { 
                throw new ArgumentNullException(nameof(changes));
            }

            // A null screen id and an explicit Guid.Empty land in the same group.
            var screenId = changes.ScreenUniqueId ?? Guid.Empty;
            if (_allChanges.TryGetValue(screenId, out var existingChanges))
            {
                // The first collection added for a screen is stored by reference and receives
                // later merges, so the caller's instance is modified. If it is frozen, AddRange
                // throws.
                existingChanges.AddRange(changes);
                // AddRange already copies the binding types, so this adds them again; the hash set
                // drops the repeats.
                foreach (var changedBinding in changes.ChangedBindingTypes)
                {
                    existingChanges.ChangedBindingTypes.Add(changedBinding);
                }
            }
            else
            {
                _allChanges.Add(screenId, changes);
            }
        }
        /// <summary>
        /// Add ChangeInfoCollection collection grouped by screenUniqueId if screenId exists then adds the ChangeInfoCollection to existing ChangeInfoCollection object.
        /// </summary>
        /// <param name="changes">changes.</param>
        public void AddChanges(IEnumerable<ChangeInfoCollection> changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            foreach (var item in changes)
            {
                AddChanges(item);
            }
        }

        public IEnumerator<ChangeInfoCollection> GetEnumerator()
        {
            return AllChanges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly Dictionary<Guid, ChangeInfoCollection> _allChanges = new Dictionary<Guid, ChangeInfoCollection>();
    }
}
