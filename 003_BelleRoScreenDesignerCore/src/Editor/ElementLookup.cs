/*
 * Keeps an index of designer elements by id, plus a second index of elements whose Type is
 * ContentDisplay or SlideContentDisplay, and updates both from collection change events. Each
 * change covers the changed items together with the children of containers, so lookups by id also
 * find elements nested inside containers.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class ElementLookup
    {
        private readonly Dictionary<Guid, IElement> _elements = new Dictionary<Guid, IElement>();
        private readonly Dictionary<Guid, IElement> _contentDisplays = new Dictionary<Guid, IElement>();

        /// <summary>
        /// Any change whose Added flag is false is treated as a removal. Dictionary.Add throws if
        /// an id is already indexed, so adding the same element twice fails, while removing an
        /// unknown id does nothing.
        /// </summary>
        internal void Update(ElementCollectionChangedEventArgs change)
        {
            if (change.Added)
            {
                change.ChangedItems.EnumerateSelfAndDescendants(e => (e as IContainerElement)?.Children)
                    .DoForAll(element =>
                    {
                        _elements.Add(element.Id, element);
                        if (element.Type == "ContentDisplay" 
                            || element.Type == "SlideContentDisplay")
                        {
                            _contentDisplays.Add(element.Id, element);
                        }
                    });
                return;
            }

            change.ChangedItems.EnumerateSelfAndDescendants(e => (e as IContainerElement)?.Children)
                .DoForAll(element =>
                {
                    _elements.Remove(element.Id);
                    if (element.Type == "ContentDisplay" || element.Type == "SlideContentDisplay")
                    {
                        _contentDisplays.Remove(element.Id);
                    }
                });
        }

        /// <summary>
        /// Returns null rather than throwing when the id is not indexed.
        /// </summary>
        public IElement this[Guid elementId] =>
            _elements.TryGetValue(elementId, out var element) ? element : null;

        public ICollection<IElement> GetContentDisplays()
        {
            // This is the dictionary's live value collection, so it reflects later updates and is
            // not a snapshot.
            return _contentDisplays.Values;
        }

        /// <summary>
        /// Counts every indexed element, nested ones included.
        /// </summary>
        public int Count => _elements.Count;
    }
}
