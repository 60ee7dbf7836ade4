/*
 * Describes a change to an ElementCollection for the parent host: the source collection, whether
 * items were added or removed, and the affected elements. A null source or list, or an empty list,
 * makes the constructor throw.
 */
using System;
using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class ElementCollectionChangedEventArgs : EventArgs
    {
        public ElementCollectionChangedEventArgs(ElementCollection sourceCollection, bool added, IList<IElement> changedItems)
        {
            SourceCollection = sourceCollection ?? throw new ArgumentNullException(nameof(sourceCollection));
            ChangedItems = changedItems ?? throw new ArgumentNullException(nameof(changedItems));

            if (changedItems.Count == 0)
                throw new ArgumentOutOfRangeException(nameof(changedItems));

            Added = added;
        }

        /// <summary>
        /// A single element is checked for null and then wrapped in a one-item array.
        /// </summary>
        public ElementCollectionChangedEventArgs(ElementCollection sourceCollection, bool added, IElement changedItem)
            : this(sourceCollection, added, new[] {changedItem ?? throw new ArgumentNullException(nameof(changedItem))})
        {
        }

        public IList<IElement> ChangedItems { get; }

        public bool Added { get; }

        public ElementCollection SourceCollection { get; }
    }
}
