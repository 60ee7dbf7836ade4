/*
 * Holds the child definitions of one PropertyDefinition, keeping the list order and a
 * case-insensitive name index in step through the InsertItem, SetItem, RemoveItem and ClearItems
 * overrides. Adding an item points its Parent at the owning definition and marks it as added,
 * which blocks later changes to its name and base; removing undoes both. The string indexer
 * resolves a full property path segment by segment: numeric segments pick an item by position, and
 * other segments go through the name index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class PropertyDefinitionCollection : FreezableList<PropertyDefinition>
    {
        [NonSerialized]
        private readonly PropertyDefinition _owner;

        /// <summary>
        /// Keyed by the item's PropertyName, which itself falls back to BasePropertyName. Keys
        /// compare without case, so "Width" and "width" collide and adding the second throws.
        /// </summary>
        [NonSerialized]
        private readonly Dictionary<string, PropertyDefinition> _dictionary = new Dictionary<string, PropertyDefinition>(StringComparer.OrdinalIgnoreCase);

        public PropertyDefinitionCollection()
        {
        }

        /// <summary>
        /// Only this constructor records an owner; items added to a collection built any other way
        /// get a null Parent.
        /// </summary>
        public PropertyDefinitionCollection(PropertyDefinition owner)
        {
            _owner = owner;
        }

        public PropertyDefinitionCollection(IEnumerable<PropertyDefinition> items) : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected PropertyDefinitionCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public PropertyDefinition this[string propertyName] => TryGetNested(propertyName);

        /// <summary>
        /// Gets a direct item form the collection with the specified property name.
        /// </summary>
        /// <param name="propertyName">The direct child property name.</param>
        /// <returns>Return the direct child with the specified name. Does not search recursively.</returns>
        public PropertyDefinition GetDirectItem(string propertyName)
        {
            // Searches this level only; an unknown name gives null rather than an exception.
            return _dictionary.TryGetValue(propertyName, out var match) ? match : null;
        }

        private PropertyDefinition TryGetNested(string propertyFullName)
        {
            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            PropertyDefinition parent = null;
            var propertyDefinitions = this;
            // For segments "Item", "2", "SubA": "Item" is found by name, "2" picks position 2
            // among Item's children, and "SubA" is looked up by name among that child's children.
            foreach (var segment in propertyFullName.EnumeratePropertyNames())
            {
                // if a property is a list, the child element will be referenced by [index]. So the name used will be numeric here. 
                if (PrimitiveValueConverter.TryConvert(segment, out int index))
                {
                    parent = propertyDefinitions.GetAtOrNull(index);
                    if (parent == null)
                    {
                        return null;
                    }

                    propertyDefinitions = parent.Children;
                }
                else
                {
                    // A name segment directly under a list definition is not matched, so children
                    // of a list must be reached through an index segment.
                    if (parent?.IsList == true)
                    {
                        return null;
                    }

                    if (propertyDefinitions._dictionary.TryGetValue(segment, out parent))
                    {
                        propertyDefinitions = parent.Children;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return parent;
        }

        private PropertyDefinition GetAtOrNull(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Index must be zero or a positive number.");
            }

            if (Count == 0)
            {
                return null;
            }

            // An index past the end falls back to the first item; for example, index 5 in a
            // two-item collection returns item 0.
            if (index >= Count)
            {
                index = 0;
            }

            return this[index];
        }

        public bool Contains(string propertyName)
        {
            return !string.IsNullOrEmpty(propertyName) && _dictionary.ContainsKey(propertyName);
        }

        protected override void InsertItem(int index, PropertyDefinition item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.IsAddedInCollection)
            {
                throw new InvalidOperationException("PropertyDefinition already belongs to another collection.");
            }

            var key = GetKey(item);
            // An item with no name is skipped without error: it is not indexed, not added to the
            // list and gets no owner.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // The key is added before the list changes, so a duplicate name throws and leaves both
            // the list and the index unchanged.
            _dictionary.Add(key, item);

            base.InsertItem(index, item);

            SetOwner(item);
        }

        protected override void ClearItems()
        {
            // Owner links are cleared first, while the items can still be enumerated.
            foreach (var propertyDefinition in this)
            {
                UnsetOwner(propertyDefinition);
            }

            _dictionary.Clear();

            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            UnsetOwner(item);
            _dictionary.Remove(GetKey(item));

            base.RemoveItem(index);
        }

        protected override void SetItem(int index, PropertyDefinition item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.IsAddedInCollection)
            {
                throw new InvalidOperationException("PropertyDefinition already belongs to another collection.");
            }

            var definition = this[index];
            _dictionary.Remove(GetKey(definition));
            UnsetOwner(definition);

            // The old item's key is removed first, so replacing an item with one of the same name
            // succeeds.
            _dictionary.Add(GetKey(item), item);

            base.SetItem(index, item);

            SetOwner(item);
        }

        private static string GetKey(PropertyDefinition value) => value.PropertyName ?? value.BasePropertyName;

        private void SetOwner(PropertyDefinition item)
        {
            item.Parent = _owner;
            item.IsAddedInCollection = true;
        }

        private static void UnsetOwner(PropertyDefinition item)
        {
            item.Parent = null;
            item.IsAddedInCollection = false;
        }

        /// <summary>
        /// Flattens this instance
        /// </summary>
        public IEnumerable<PropertyDefinition> Flatten() => Flatten(this);

        /// <summary>
        /// Depth-first and lazy: each definition is yielded before all of its descendants, and the
        /// walk advances only as the caller enumerates.
        /// </summary>
        private static IEnumerable<PropertyDefinition> Flatten(PropertyDefinitionCollection propertyDefinitions)
        {
            foreach (var propertyDefinition in propertyDefinitions)
            {
                yield return propertyDefinition;
                foreach (var childDefinition in Flatten(propertyDefinition.Children))
                {
                    yield return childDefinition;
                }
            }
        }
    }
}
