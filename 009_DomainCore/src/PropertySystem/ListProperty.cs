using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    internal sealed class ListProperty : CollectionPropertyBase, IListProperty, IPropertyInternal, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Fields
        
        /// <summary>
        /// Enables clients to detect whenever the list has changed.
        /// </summary>
        /// <exception cref="InvalidOperationException">An attempt is made to change the list while the
        /// <see cref="INotifyCollectionChanged.CollectionChanged" /> event is being raised in response to a previous
        /// list change.</exception>
        private event NotifyCollectionChangedEventHandler _collectionChanged;
                
        /// <summary>
        /// Event PropertyChanged
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged;
        
        #endregion

        #region Events
        
        event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add { _collectionChanged += value; }
            remove { _collectionChanged -= value; }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        
        #endregion

        #region Private Constants

        private const string IndexerName = "Item[]";
        
        #endregion

        #region Constructors
        public ListProperty(
            PropertyObject propertyObject,
            string name,
            string type,
            IEnumerable<IProperty> properties,
            int defaultElementCount,
            int listStartIndex = 0)
            : base(propertyObject, name, type, properties, listStartIndex)
        {
            _defaultElementCount = defaultElementCount;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns True if list is set to default value.
        /// </summary>
        public override bool IsDefault()
        {
            // The list is default only when it holds its default number of elements and the base
            // default check also holds.
            return (Count == _defaultElementCount) && base.IsDefault();
        }

        /// <summary>
        /// Returns true if element is struct List.
        /// </summary>
        public bool IsStructList()
        {
            // A list counts as a struct list when its element type is neither a primitive type
            // name nor a known enum definition.
            return !Type.TryParseToEnum(out PrimitiveType _) && PropertyHelper.EnumDefinitionStore.GetEnumDefinition(Type) == null;
        }

        #endregion Public Methods

        #region Protected Methods
        
        protected override void AddProperty(IProperty property)
        {
            ValidateReEntry();

            // Elements must arrive in order, each named with the next index offset by
            // ListStartIndex. With ListStartIndex 1 and Count 2, only the name "3" is accepted.
            if (!property.Name.TryParseToInt32(out int index) || (index != Count + ListStartIndex))
            {
                throw Exceptions.ArgumentInvalid(nameof(property), "Name of the IListProperty element must be its index.");
            }

            base.AddProperty(property);
        }
        
        protected override void ClearProperties()
        {
            ValidateReEntry();
            base.ClearProperties();
        }
        
        #endregion Protected Methods

        #region Private Methods
        
        /// <summary>
        /// Helper method to disallow changing list inside the event handler.
        /// Only predictable behavior is guaranteed then.
        /// </summary>
        private void ValidateReEntry()
        {
            if (_changeEventInProgress)
            {
                throw Exceptions.InvalidOperation("Change is in progress.");
            }
        }

        /// <summary>
        /// Removes the property at the specified index from the collection. The last index must be removed first,
        /// otherwise this method fails.
        /// </summary>
        /// <param name="index"></param>
        protected override IProperty RemoveProperty(int index)
        {
            ValidateReEntry();
            return base.RemoveProperty(index);
        }
        
        /// <summary>
        /// Adds specified number of new properties to list and copies values from first element.
        /// </summary>
        /// <param name="count"></param>
        public void Add(int count)
        {
            Add(count, PropertyCopyOption.CopyFromFirst);
        }
        
        /// <summary>
        /// Adds specified number of new properties to list and applies the specified copy option.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="copyOption"></param>
        public void Add(int count, PropertyCopyOption copyOption)
        {
            Insert(Count, count, copyOption);
        }

        /// <summary>
        /// Inserts specified number of properties at the specified index and copies values from first element.
        /// </summary>
        /// <param name="index">Zero-based index at which item/s should be inserted</param>
        /// <param name="count">Number of elements to insert.</param>
        public void Insert(int index, int count)
        {
            Insert(index, count, PropertyCopyOption.CopyFromFirst);
        }

        /// <summary>
        /// Inserts specified number of properties at the specified index and applies the specified copy option.
        /// </summary>
        /// <param name="index">Zero-based index at which item/s should be inserted.</param>
        /// <param name="count">Number of elements to insert.</param>
        /// <param name="copyOption">Specifies how to create new objects.</param>
        public void Insert(int index, int count, PropertyCopyOption copyOption)
        {
            // Passing index equal to Count appends; Add relies on this.
            if (index < 0 || index > Count)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(index), 0, Count);
            }
            // A count of zero or less is refused, so every successful insert changes the list and
            // raises notifications.
            if (count < 1)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(count));
            }
            // New elements are built before any element is moved, so with CopyFromFirst or
            // CopyFromLast the source is taken from the list as it stands before the insert. On an
            // empty list they are always created fresh.
            List<IProperty> newProperties = Enumerable.Range(index, count).Select(i => CreateListElementProperty(i + ListStartIndex, copyOption)).ToList();

            Insert(index, newProperties);
        }
        
        private void Insert(int index, IList<IProperty> properties)
        {
            // Elements after the insert point are captured before removal, so they can be renamed
            // and appended after the new ones. For example, inserting 2 at index 1 into a list of
            // 4 captures the elements at 1..3, removes them, adds the 2 new ones and re-adds the 3
            // under names 3..5.
            List<IProperty> moved = index == Count ? null : Items.Skip(index).ToList(Count - index);
            // An Add notification with item and index is raised only when exactly one element is
            // appended at the end; any other shape of change is reported as a Reset.
            bool singleItemAdded = properties.Count == 1 && index == Count;
            int originalCount = Count;

            // remove moving properties
            while (index < Count)
            {
                RemoveProperty(index);
            }

            // Add the added properties
            properties.ForEach(AddProperty);

            // Add moving properties back in
            moved?.ForEach(property =>
            {
                // A re-added element is renamed to its new position because AddProperty refuses an
                // element whose name is not Count plus ListStartIndex.
                property.SetName((Count + ListStartIndex).ToString(CultureInfo.InvariantCulture));
                AddProperty(property);
            });

            if (singleItemAdded)
            {
                OnCollectionAdd(Items[Count - 1], index);
            }
            else
            {
                OnCollectionReset();
            }

            // The owner is notified once per operation with the old and new counts, after the
            // collection notification has finished.
            PropertyObject?.RaisePropertyChanged(new PropertyValueChangedEventArgs(FullName, originalCount, Count));
        }
        
        int IListProperty.GetDefaultElementCount()
        {
            return _defaultElementCount;
        }
        
        /// <summary>
        /// Removes the element from the list at the specified index.
        /// </summary>
        /// <param name="index">Index of element in list to be removed.</param>
        public void Remove(int index)
        {
            RemoveRange(index, 1);
        }

        /// <summary>
        /// Removes range of elements from the list.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
        /// <param name="count">The number of elements to remove.</param>
        public void RemoveRange(int index, int count)
        {
            if (index < 0 || index >= Count)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(index));
            }
            if (count < 1)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(count));
            }
            // Together with the check on index, this keeps the range inside the list; a range
            // reaching past the end throws before anything is changed.
            if (index + count > Count)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(count));
            }

            int originalCount = Count;
            // A Remove notification is raised only for a single removal at the last position. A
            // removal in the middle renumbers the later elements and is reported as a Reset.
            bool singleItemRemoved = count == 1 && index == Count - 1;
            int removeLastIndex = index + count;

            // Find properties that will move.
            var moved = removeLastIndex == Count ? null : Items.Skip(removeLastIndex).ToList(Count - removeLastIndex);

            // Only the last removed element is kept, which is the single item reported when
            // singleItemRemoved holds.
            IProperty property = null;
            // Everything from index to the end is removed, including the elements that will move,
            // and those are then re-added under shifted names. For example, RemoveRange(1, 2) on 5
            // elements removes 1..4 and re-adds the former 3 and 4 as 1 and 2.
            while (index < Count)
            {
                property = RemoveProperty(index);
            }

            // move the properties after the removed ones down to fill the empty spot.
            moved?.ForEach(p =>
            {
                p.SetName((Count + ListStartIndex).ToString(CultureInfo.InvariantCulture));
                AddProperty(p);
            });

            // specify the item removed as the start of the Collection changed event whenever only 1 item
            // was removed and it was last, otherwise it is a reset.
            if (singleItemRemoved)
            {
                OnCollectionRemove(property, index);
            }
            else
            {
                OnCollectionReset();
            }

            PropertyObject?.RaisePropertyChanged(new PropertyValueChangedEventArgs(FullName, originalCount, Count));
        }

        /// <summary>
        /// Removes all properties. Size of the list will be 0.
        /// </summary>
        public void Clear()
        {
            int originalCount = Count;

            // ClearProperties checks for re-entry first, so a Clear made from a handler throws
            // before any element is removed.
            ClearProperties();

            // Clearing always reports a Reset, even when the list was already empty.
            OnCollectionReset();
            PropertyObject?.RaisePropertyChanged(new PropertyValueChangedEventArgs(FullName, originalCount, Count));
        }

        private void OnCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnCollectionAdd(object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        private void OnCollectionRemove(object item, int index)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// Raise CollectionChanged event to any listeners.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The flag is set for the whole notification, including the Count and indexer
                // PropertyChanged calls, so any add, insert, remove or clear made from a handler
                // throws. The finally block clears the flag even when a handler throws.
                _changeEventInProgress = true;
                OnPropertyChanged("Count");
                // "Item[]" is the name used to tell listeners that the indexer values changed.
                OnPropertyChanged(IndexerName);
                _collectionChanged?.Invoke(this, e);
            }
            finally
            {
                _changeEventInProgress = false;
            }
        }

        /// <summary>
        /// PropertyChanged event (per <see cref="INotifyPropertyChanged" />).
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        

        #endregion Private Methods

        #region IPropertyInternal

        void IPropertyInternal.SetValueInternal(object value)
        {
            // A list has no single value to set; it changes only through its add, insert, remove
            // and clear methods.
            throw new NotSupportedException("Internal Value setting is not supported for list property");
        }

        #endregion

        #region List-Specific Methods
        private IProperty CreateListElementProperty(int index, PropertyCopyOption copyOption)
        {
            if (Count == 0 || copyOption == PropertyCopyOption.CreateNew)
            {
                return PropertyHelper.PropertyFactory.CreateListElementProperty(PropertyObject, FullName, index);
            }
            // CopyFromLast copies the current last element; any other copy option apart from
            // CreateNew copies the first element.
            IProperty sourceProperty = copyOption == PropertyCopyOption.CopyFromLast ? Items[Items.Count - 1] : Items[0];
            return PropertyHelper.PropertyFactory.CreateFromProperty(PropertyObject, sourceProperty, index.ToString(CultureInfo.InvariantCulture));
        }
        #endregion

        #region LINQ-Support

        int IListProperty.ListStartIndex => ListStartIndex;
        
        #endregion LINQ-Support

        #region Private Fields
        private bool _changeEventInProgress;
        private readonly int _defaultElementCount;
        #endregion Private Fields
    }
}
