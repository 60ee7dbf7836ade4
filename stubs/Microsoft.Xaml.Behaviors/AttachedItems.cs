// Stand-in for Microsoft.Xaml.Behaviors: keeps the items of a behavior, trigger or action collection attached to
// the object that the collection is attached to, as items are added, removed or replaced.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    internal sealed class AttachedItems<T> where T : DependencyObject
    {
        private readonly FreezableCollection<T> _items;
        private readonly Action<T, DependencyObject> _attach;
        private readonly Action<T> _detach;
        private readonly List<T> _attached = new List<T>();

        public AttachedItems(FreezableCollection<T> items, Action<T, DependencyObject> attach, Action<T> detach)
        {
            _items = items;
            _attach = attach;
            _detach = detach;
            ((INotifyCollectionChanged)items).CollectionChanged += (sender, e) => Update();
        }

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// A collection belongs to one object; attaching it to the object it already has does nothing.
        /// </summary>
        public void Attach(DependencyObject associatedObject)
        {
            if (ReferenceEquals(associatedObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another object.");
            }

            AssociatedObject = associatedObject ?? throw new ArgumentNullException(nameof(associatedObject));
            Update();
        }

        public void Detach()
        {
            foreach (var item in _attached)
            {
                _detach(item);
            }

            _attached.Clear();
            AssociatedObject = null;
        }

        /// <summary>
        /// Detaches the items that left the collection, then attaches the ones that came in.
        /// </summary>
        private void Update()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            for (int i = _attached.Count - 1; i >= 0; i--)
            {
                if (!_items.Contains(_attached[i]))
                {
                    _detach(_attached[i]);
                    _attached.RemoveAt(i);
                }
            }

            foreach (var item in _items)
            {
                if (!_attached.Contains(item))
                {
                    _attach(item, AssociatedObject);
                    _attached.Add(item);
                }
            }
        }
    }
}
