/*
 * Keeps an ordered list of designer elements for a parent container, stored either in a WPF
 * VisualCollection supplied by the caller or in a private List, and keeps the parent's visual tree
 * in step with it. Every insert and removal goes through InsertItem or RemoveItem, and clearing
 * goes through ClearItems. These check the parent's thread and reentrancy, update the storage, run
 * the virtual hooks, initialize or clean up the element, tell the parent host, and then raise
 * PropertyChanged and CollectionChanged. RemoveAll and Clear set a shared flag so the host hears
 * about the batch once instead of once per item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class ElementCollection : IList<IElement>, IList, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Counts CollectionChanged dispatches in progress; CheckReentrancy reads it to reject
        /// changes made from inside a handler.
        /// </summary>
        private readonly SimpleMonitor _monitor = new SimpleMonitor();
        /// <summary>
        /// Holds either a List of IElement or a VisualCollection, and every member branches on
        /// which. Only the List path must attach and detach visuals on the parent by hand.
        /// </summary>
        private readonly ICollection _items;

        public ElementCollection(IElementContainer parent)
        {
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));
            _items = new List<IElement>();
        }

        /// <summary>
        /// With a VisualCollection, that collection itself parents the visuals inserted into it, so
        /// InsertItem and RemoveItem skip AddVisualChild and RemoveVisualChild on this path.
        /// </summary>
        public ElementCollection(VisualCollection source, IElementContainer parent)
        {
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));

            _items = source ?? throw new ArgumentNullException(nameof(source));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public event PropertyChangedEventHandler PropertyChanged;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Checks thread access on the parent's visual; when AsVisual gives null, the
        /// null-conditional call skips the check.
        /// </summary>
        protected void VerifyAccess()
        {
            Parent.AsVisual()?.VerifyAccess();
        }

        public IEnumerator<IElement> GetEnumerator()
        {
            // OfType drops any child of a VisualCollection that is not an IElement, so enumeration
            // can yield fewer items than Count, which reads the raw storage.
            return _items.OfType<IElement>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        int IList.Add(object value)
        {
            // The index is read before the insert because Add appends at Count; with three items,
            // the new element lands at index 3 and 3 is returned.
            var index = Count;
            Add((IElement) value);
            return index;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (IElement) value);
        }

        public void Add(IElement item)
        {
            Insert(Count, item);
        }

        public void Insert(int index, IElement item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Non-Visual elements are rejected because both the storage and the parent's visual
            // tree need a Visual.
            if (!(item is Visual))
                throw new ArgumentException("Item must be a Visual.", nameof(item));

            InsertItem(index, item);
        }

        /// <summary>
        /// The element is stored and attached before Initialize runs, and the host and the change
        /// listeners hear of it only after it is initialized; the Add event carries the insertion
        /// index.
        /// </summary>
        protected virtual void InsertItem(int index, IElement item)
        {
            VerifyAccess();
            CheckReentrancy();
            var visual = item.ToVisual();
            if (_items is VisualCollection internalItems)
            {
                internalItems.Insert(index, visual);
            }
            else
            {
                ((IList<IElement>) _items).Insert(index, item);
                Parent.AddVisualChild(visual);
            }

            OnItemInserted(index, item);
            item.Initialize();
            Parent.NotifyHost(new ElementCollectionChangedEventArgs(this, true, item));

            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        protected virtual void OnItemInserted(int index, IElement item)
        {
        }

        public void Clear()
        {
            ClearItems();
        }

        protected virtual void ClearItems()
        {
            // An empty collection returns at once, with no Reset event and no host notice, since
            // the host's event args reject an empty item list.
            if (Count == 0)
                return;

            VerifyAccess();
            CheckReentrancy();

            try
            {
                // Value 2 makes any RemoveItem run during the clear skip both the host notice and
                // the per-item change events; a single Reset is raised below instead.
                _bulkOperation = 2;

                // The snapshot is taken before clearing so the hook and the host still receive the
                // removed elements.
                var oldItems = new IElement[Count];
                _items.CopyTo(oldItems, 0);

                if (_items is VisualCollection visuals)
                {
                    // Cleanup runs on every element before Clear detaches them all.
                    DesignerExtensions.DoForAll(visuals.OfType<IElement>(), i => i.Cleanup());
                    visuals.Clear();
                }
                else
                {
                    var list = (IList<IElement>) _items;
                    // Removing from the end keeps each index valid; each visual is detached from
                    // the parent before its element is cleaned up.
                    while (Count > 0)
                    {
                        var index = Count - 1;
                        var itemToRemove = list[index];
                        list.RemoveAt(index);

                        Parent.RemoveVisualChild(itemToRemove.ToVisual());
                        itemToRemove.Cleanup();
                    }
                }

                OnClearItems(oldItems);
                Parent.NotifyHost(new ElementCollectionChangedEventArgs(this, false, oldItems));

                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                OnCollectionReset();
            }
            finally
            {
                // Runs even if a hook or handler throws, so later single removals notify normally
                // again.
                _bulkOperation = 0;
            }
        }

        protected virtual void OnClearItems(IElement[] oldItems)
        {
        }

        void IList.Remove(object value)
        {
            Remove((IElement) value);
        }

        public bool Remove(IElement item)
        {
            var index = IndexOf(item);
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            RemoveItem(index);
        }

        public int RemoveAll(IList<IElement> elements)
        {
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));

            // An empty list returns 0 at once, before the access check and without notifying the
            // host.
            if (elements.Count == 0)
                return 0;

            VerifyAccess();

            int removedElements;
            try
            {
                // Value 1 suppresses per-item host notices in RemoveItem but keeps the per-item
                // Count, indexer and Remove events; the host is notified once below with the list
                // as passed in.
                _bulkOperation = 1;

                if (_items is VisualCollection visualCollection)
                    removedElements = RemoveAllCore(elements, visualCollection);
                else
                    removedElements = RemoveAllCore(elements);
            }
            finally
            {
                _bulkOperation = 0;
            }

            Parent.NotifyHost(new ElementCollectionChangedEventArgs(this, false, elements));
            return removedElements;
        }

        private int RemoveAllCore(IList<IElement> elements, VisualCollection visualCollection)
        {
            var removedElements = 0;
            foreach (var elementToRemove in elements)
            {
                // Each element is looked up by its visual, since the VisualCollection holds
                // visuals; elements not found are skipped and not counted.
                var itemIndex = visualCollection.IndexOf(elementToRemove.ToVisual());
                if (itemIndex >= 0)
                {
                    RemoveItem(itemIndex);
                    removedElements++;
                }
            }

            return removedElements;
        }

        private int RemoveAllCore(IList<IElement> elements)
        {
            var removedElements = 0;
            var items = (IList<IElement>) _items;
            foreach (var elementToRemove in elements)
            {
                var itemIndex = items.IndexOf(elementToRemove);
                if (itemIndex >= 0)
                {
                    RemoveItem(itemIndex);
                    removedElements++;
                }
            }

            return removedElements;
        }

        public int RemoveAll(Predicate<IElement> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            List<IElement> removed;

            try
            {
                _bulkOperation = 1;

                if (_items is VisualCollection visualCollection)
                    removed = RemoveAllCore(visualCollection, predicate);
                else
                    removed = RemoveAllCore(predicate);
            }
            finally
            {
                _bulkOperation = 0;
            }

            // The host is notified only when something was removed, since its event args reject an
            // empty list.
            if (removed.Count > 0)
                Parent.NotifyHost(new ElementCollectionChangedEventArgs(this, false, removed));

            return removed.Count;
        }

        private List<IElement> RemoveAllCore(VisualCollection visualCollection, Predicate<IElement> predicate)
        {
            var i = 0;
            var removed = new List<IElement>();
            // The index advances only when the item stays, because a removal shifts the next item
            // into slot i. With a, b, c and a match on a and b, i stays 0 twice, c then moves it
            // to 1, and the loop ends returning a and b.
            while (i < visualCollection.Count)
            {
                var item = (IElement) visualCollection[i];
                if (predicate(item))
                {
                    removed.Add(item);
                    RemoveItem(i);
                }
                else
                {
                    i++;
                }
            }

            return removed;
        }

        private List<IElement> RemoveAllCore(Predicate<IElement> predicate)
        {
            var items = (IList<IElement>) _items;
            var i = 0;
            var removed = new List<IElement>();
            while (i < items.Count)
            {
                var item = items[i];
                if (predicate(item))
                {
                    removed.Add(item);
                    RemoveItem(i);
                }
                else
                {
                    i++;
                }
            }

            return removed;
        }

        public bool RemoveById(Guid id)
        {
            // Removes only the first element whose Id matches and returns false when none does.
            for (var i = 0; i < Count; i++)
                if (this[i].Id == id)
                {
                    RemoveAt(i);
                    return true;
                }

            return false;
        }

        protected virtual void RemoveItem(int index)
        {
            VerifyAccess();
            CheckReentrancy();
            // The element is read before removal because the index no longer refers to it
            // afterwards; OnItemRemoved and Cleanup then run on it.
            var item = this[index];
            if (_items is VisualCollection visuals)
            {
                visuals.RemoveAt(index);
            }
            else
            {
                var items = (IList<IElement>) _items;
                var visual = items[index].ToVisual();
                items.RemoveAt(index);
                Parent.RemoveVisualChild(visual);
            }

            OnItemRemoved(index, item);
            item.Cleanup();

            // The host is notified per item only outside bulk operations, while the change events
            // are skipped only during a clear (flag 2).
            if (_bulkOperation == 0)
                Parent.NotifyHost(new ElementCollectionChangedEventArgs(this, false, item));

            if (_bulkOperation != 2)
            {
                OnPropertyChanged("Count");
                OnPropertyChanged("Item[]");
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        protected virtual void OnItemRemoved(int index, IElement oldItem)
        {
        }

        bool IList.Contains(object value)
        {
            return Contains((IElement) value);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((IElement) value);
        }

        public bool Contains(IElement item)
        {
            // In VisualCollection mode, an item that is not a Visual is never reported as
            // contained.
            if (_items is VisualCollection internalItems)
                return item is Visual elem && internalItems.Contains(elem);

            return ((IList<IElement>) _items).Contains(item);
        }

        void ICollection<IElement>.CopyTo(IElement[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            _items.CopyTo(array, index);
        }

        public int Count => _items.Count;

        object ICollection.SyncRoot => _items.SyncRoot;

        bool ICollection.IsSynchronized => _items.IsSynchronized;

        public bool IsReadOnly => false;

        bool IList.IsFixedSize => false;

        public int IndexOf(IElement item)
        {
            // Null, and in VisualCollection mode any non-Visual item, yield -1 without searching.
            if (item == null)
                return -1;
            if (_items is VisualCollection internalCollection)
            {
                if (!(item is Visual elem))
                    return -1;
                return internalCollection.IndexOf(elem);
            }

            return ((IList<IElement>) _items).IndexOf(item);
        }

        object IList.this[int index]
        {
            get => this[index];
            set => this[index] = (IElement) value;
        }

        public IElement this[int index]
        {
            get
            {
                if (_items is VisualCollection visuals)
                    return (IElement) visuals[index];
                return ((IList<IElement>) _items)[index];
            }
            // Replacing an element by index is not supported; callers remove and insert instead.
            set => throw new NotSupportedException();
        }

        public IElementContainer Parent { get; }

        private const string IndexerName = "Item[]";

        private int _bulkOperation = 0;

        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler == null)
                return;

            // Handlers run inside BlockReentrancy, so the monitor is busy only for the handler
            // call, and using releases it even if a handler throws.
            using (BlockReentrancy())
            {
                handler(this, e);
            }
        }

        protected IDisposable BlockReentrancy()
        {
            _monitor.Enter();
            return _monitor;
        }

        protected void CheckReentrancy()
        {
            // A change from inside a CollectionChanged handler throws only when more than one
            // handler is subscribed; a single handler may still modify the collection.
            if (_monitor.Busy && CollectionChanged?.GetInvocationList().Length > 1)
                throw new InvalidOperationException("Reentrancy not allowed.");
        }

        private const int Two = 2;

        /// <summary>
        /// A counter rather than a flag, so nested dispatches keep it busy until the outermost one
        /// is disposed.
        /// </summary>
        private class SimpleMonitor : IDisposable
        {
            private int _busyCount;

            public void Enter()
            {
                _busyCount++;
            }

            public void Dispose()
            {
                _busyCount--;
            }

            public bool Busy => _busyCount > 0;
        }
    }
}
