/*
 * Keeps a tree of PropertyDefinition objects in two views: a hierarchical
 * PropertyDefinitionCollection that holds the top-level definitions, with each child placed in its
 * parent's Children, and a flat Guid-keyed dictionary that indexes every definition at every
 * depth. Add and Remove update both views. If changing the tree throws, they restore the item's
 * own dictionary entry before rethrowing. Count, Contains, enumeration and CopyTo read the flat
 * dictionary, so they include nested definitions. The string indexer and serialization use the
 * hierarchy, and deserialization rebuilds the dictionary by re-adding each stored top-level item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class CompoundObjectPropertyDefinitionCollection : ICollection<PropertyDefinition>, ISerializable
    {
        /// <summary>
        /// Flat index of every added definition and its descendants. A root with two children gives
        /// three entries here.
        /// </summary>
        private readonly Dictionary<Guid, PropertyDefinition> _idDefinitionMap = new Dictionary<Guid, PropertyDefinition>();
        /// <summary>
        /// Root of the tree, holding only definitions added without a parent.
        /// </summary>
        private readonly PropertyDefinitionCollection _items = new PropertyDefinitionCollection();

        internal PropertyDefinitionCollection HierarchicalItems
        {
            get { return _items; }
        }

        public CompoundObjectPropertyDefinitionCollection()
        {
        }

        /// <summary>
        /// Each definition is added at the top level, and its existing descendants are indexed
        /// through AddChildrenToMap. A repeated Id makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public CompoundObjectPropertyDefinitionCollection(PropertyDefinitionCollection items)
            : this()
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (PropertyDefinition definition in items)
            {
                Add(definition);
            }
        }

        /// <summary>
        /// Reads the stored hierarchy and routes it through the public constructor. A null info
        /// reaches it as null items and throws ArgumentNullException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected CompoundObjectPropertyDefinitionCollection(SerializationInfo info, StreamingContext context)
            : this((PropertyDefinitionCollection) info?.GetValue("_items", typeof(PropertyDefinitionCollection)))
        {
        }

        #region ICollection<PropertyDefinition> Members
        /// <summary>
        /// Counts nested definitions too, so a root with two children reports 3, not 1.
        /// </summary>
        public int Count
        {
            get { return _idDefinitionMap.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null instead of throwing when the Id is not indexed.
        /// </summary>
        public PropertyDefinition this[Guid id]
        {
            get
            {
                return _idDefinitionMap.TryGetValue(id, out PropertyDefinition definition)
                    ? definition
                    : null;
            }
        }
        /// <summary>
        /// Resolves the name against the hierarchical collection, using that collection's lookup
        /// rules.
        /// </summary>
        public PropertyDefinition this[string propertyFullName]
        {
            get { return _items[propertyFullName]; }
        }

        [ExcludeFromCodeCoverage]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_items", _items);
        }

        public void Add(PropertyDefinition item)
        {
            Add(item, null);
        }

        /// <summary>
        /// The parent must already be indexed; otherwise InvalidOperationException is thrown. The
        /// item then goes into the parent's Children instead of the root list.
        /// </summary>
        public void Add(PropertyDefinition item, Guid? parentId)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.Id == null)
            {
                throw new ArgumentException("Id cannot be null.", nameof(item));
            }

            var items = _items;
            if (parentId != null)
            {
                if (!_idDefinitionMap.TryGetValue(parentId.Value, out PropertyDefinition parentDefinition))
                {
                    throw new InvalidOperationException("Parent must be added before adding child to the collection.");
                }

                items = parentDefinition.Children;
            }

            // The Id is indexed before the tree is touched, so a duplicate Id throws here and
            // leaves the tree unchanged.
            _idDefinitionMap.Add(item.Id.Value, item);

            try
            {
                items.Add(item);
                
                AddChildrenToMap(item);
            }
            catch (Exception)
            {
                // Removes the item's own entry so a failed insertion does not leave it indexed.
                _idDefinitionMap.Remove(item.Id.Value);
                throw;
            }
        }

        /// <summary>
        /// Removes the given property.
        /// </summary>
        /// <param name="item">Property to be removed.</param>
        /// <returns>true if the property was successfully removed;
        /// otherwise, false.</returns>
        public bool Remove(PropertyDefinition item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.Id == null)
            {
                throw new ArgumentException("Id cannot be null.", nameof(item));
            }

            // Picks the list that actually holds the item from its Parent; items without a Parent
            // live in the root list.
            var items = item.Parent?.Children ?? _items;
            // An Id that is not indexed returns false without touching the tree.
            if (!_idDefinitionMap.Remove(item.Id.Value))
            {
                return false;
            }

            try
            {
                items.Remove(item);
                RemoveChildrenFromMap(item);
                return true;
            }
            catch (Exception)
            {
                // Puts the item's entry back if removing it from the tree or unindexing its
                // descendants throws.
                _idDefinitionMap.Add(item.Id.Value, item);
                throw;
            }
        }

        /// <summary>
        /// Walks the subtree depth first, indexing each descendant. A descendant with a null Id or
        /// a duplicate Id throws.
        /// </summary>
        private void AddChildrenToMap(PropertyDefinition item)
        {
            foreach (var child in item.Children)
            {
                _idDefinitionMap.Add(child.Id.Value, child);
                AddChildrenToMap(child);
            }
        }

        /// <summary>
        /// Walks the subtree depth first, dropping each descendant's entry. Ids that are already
        /// absent are ignored, because Dictionary.Remove only returns false for them.
        /// </summary>
        private void RemoveChildrenFromMap(PropertyDefinition item)
        {
            foreach (var child in item.Children)
            {
                _idDefinitionMap.Remove(child.Id.Value);
                RemoveChildrenFromMap(child);
            }
        }

        public void Clear()
        {
            _idDefinitionMap.Clear();
            _items.Clear();
        }

        public bool Contains(PropertyDefinition item)
        {
            // Searches the dictionary values one by one with equality, so nested definitions count
            // as contained.
            return ((ICollection<PropertyDefinition>) _idDefinitionMap.Values).Contains(item);
        }

        public void CopyTo(PropertyDefinition[] array, int arrayIndex)
        {
            _idDefinitionMap.Values.CopyTo(array, arrayIndex);
        }

        public IEnumerator<PropertyDefinition> GetEnumerator()
        {
            // Yields definitions in dictionary order, not in tree order.
            return _idDefinitionMap.Values.GetEnumerator();
        }

        [ExcludeFromCodeCoverage]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
