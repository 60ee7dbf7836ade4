/*
 * Holds the named values of an enumeration type, kept in strictly ascending order of value, where
 * values are compared according to the owner's base type kind. Add, Insert, Remove, RemoveAt,
 * Clear and the indexer setter refuse to run while the owner's attached link is read-only. The
 * adding paths also reject values above the owner's maximum and values that break the order. Each
 * item in the list has its change event routed into this list's internal OnElementChanged, so an
 * item edit and an addition, removal or replacement are all reported the same way. Add appends
 * when the value exceeds the last one; otherwise it hands off to Insert, which finds the sorted
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    public sealed class EnumerationValueList : ICollection, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Supplies the read-only flag of the attached link, the maximum allowed value and the base
        /// type kind that every comparison in this list uses.
        /// </summary>
        private readonly EnumerationDataType _Owner;
        /// <summary>
        /// Kept sorted by Value with no two equal values by Add, Insert and the indexer setter.
        /// </summary>
        private readonly List<ValueOfEnumerationDataType> _InternalList;
        #endregion
        #region Constructors
        public EnumerationValueList(EnumerationDataType TheOwner)
        {
            _Owner = TheOwner;
            _InternalList = new List<ValueOfEnumerationDataType>();
        }
        #endregion

        #region Public Properties
        public int Count
        {
            get
            {
                return _InternalList.Count;
            }
        }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public ValueOfEnumerationDataType this[int Index]
        {
            get
            {
                return _InternalList[Index];
            }
            set
            {
                // The new value must lie strictly between its neighbours. For example, in 1,3,5,
                // setting index 1 to 4 passes, while setting it to 5 fails because 5 is not lower
                // than 5.
                if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException(_Owner.AttachedToLink);
                if (Index < 0 || Index >= _InternalList.Count) throw new ArgumentException("Index out of Range");
                if ((ulong)value.Value > _Owner.MaximumValue) throw new ArgumentException("value", "ValueOfEnumerationDataType can't be represented by the Enumeration; value is to hight!");
                if (Index > 0 && !Utilities.TypedValue1IsLowerThanValue2(_InternalList[Index - 1].Value, value.Value, _Owner.BaseOfType)) throw new ArgumentException("Enumeration value out of order or already in the list");
                if (Index < _InternalList.Count - 1 && !Utilities.TypedValue1IsLowerThanValue2(value.Value, _InternalList[Index + 1].Value, _Owner.BaseOfType)) throw new ArgumentException("Enumeration value out of order or already in the list");

                // The displaced item is detached and disposed before the new one is stored and
                // subscribed, so it no longer raises this list's event.
                ValueOfEnumerationDataType item = _InternalList[Index];
                UnsubscribeToElementChangedEvent(item);
                item.Dispose();
                _InternalList[Index] = value;
                SubscribeToElementChangedEvent(value);
                RaiseEventOnElementChanged();
            }
        }
        public DataTypeKind ValuesDataTypeKind
        {
            get
            {
                return _Owner.BaseOfType;
            }
        }
        public EnumerationDataType Owner
        {
            get { return _Owner; }
        } 
        #endregion
        #region Public Methods
        public IEnumerator GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }
        /// <summary>
        /// Copying to an array is not supported and always throws; use GetArrayOfValues instead.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            throw new InvalidOperationException();
        }
        public ValueOfEnumerationDataType FindItemforValue(object TheValueToFind)
        {
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                // object.Equals compares content, so a boxed value equal to an item's value is
                // found even when boxed separately.
                if (object.Equals(item.Value, TheValueToFind)) return item;
            }
            return null;
        }
        /// <summary>
        /// Compares names with ordinal, case-sensitive string equality and returns the first match,
        /// or null if none is found.
        /// </summary>
        public ValueOfEnumerationDataType FindItemforName(string TheName)
        {
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                if (item.Name == TheName) return item;
            }
            return null;
        }
        /// <summary>
        /// Return a array of Values, corresponding to the items in the list
        /// </summary>
        /// <returns></returns>
        public object[] GetArrayOfValues()
        {
            object[] retval = new object[_InternalList.Count];
            int index = 0;
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                retval[index] = item.Value;
                index++;
            }
            return retval;
        }
        public void UpdateFrom(System.Collections.ArrayList ListOfValues)
        {
            if (ListOfValues == null) throw new ArgumentNullException("ListOfValues");
            // The list is rebuilt only if the count differs or some item differs by position
            // according to its own Equals. An identical list leaves everything untouched and
            // raises no event.
            bool SomethingChanged = false;
            if (ListOfValues.Count != _InternalList.Count) SomethingChanged = true;
            if (!SomethingChanged)
            {
                for (int i = 0; i < _InternalList.Count; i++)
                {
                    if (!((object)_InternalList[i]).Equals(ListOfValues[i])) { SomethingChanged = true; break; }
                }
            }
            if (SomethingChanged)
            {
                // Old items are unsubscribed and disposed unless reused, and items copied in here
                // are subscribed; order and duplicate checks are not applied.
                foreach (ValueOfEnumerationDataType old in _InternalList)
                {
                    UnsubscribeToElementChangedEvent(old);
                    if (!ListOfValues.Cast<object>().Any(o => ReferenceEquals(o, old))) old.Dispose();
                }
                _InternalList.Clear();
                foreach (ValueOfEnumerationDataType item in ListOfValues)
                {
                    _InternalList.Add(item);
                    SubscribeToElementChangedEvent(item);
                }
                RaiseEventOnElementChanged();
            }
        }
        /// <summary>
        /// Rejects a null item, a null value, a blank name, a value above the owner's maximum and a
        /// duplicate. Each accepted item is subscribed and one change event is raised.
        /// </summary>
        public void Add(ValueOfEnumerationDataType TheValue)
        {
            if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheValue == null) throw new ArgumentNullException("TheValue", "ValueOfEnumerationDataType argument cannot be null!");
            if (TheValue.Value == null || string.IsNullOrWhiteSpace(TheValue.Name)) throw new ArgumentException("TheValue", "ValueOfEnumerationDataType argument has an invalid value or invalid Name!");
            if ((ulong)TheValue.Value > _Owner.MaximumValue) throw new ArgumentException("TheValue", "ValueOfEnumerationDataType can't be represented; value to hight!");

            if (_InternalList.Count == 0)
            {
                _InternalList.Add(TheValue);
                SubscribeToElementChangedEvent(TheValue);
                RaiseEventOnElementChanged();
                return;
            }
            // A value lower than the current last one cannot simply be appended. Insert rechecks
            // it and places it in order.
            if (Utilities.TypedValue1IsLowerThanValue2(TheValue.Value, _InternalList[_InternalList.Count - 1].Value, _Owner.BaseOfType))
            {
                Insert(TheValue);
                return;
            }
            // At this point the value is not lower than the last, so it can only be equal (a
            // duplicate) or higher. For example, with 1,3,5, adding 5 throws and adding 7 is
            // appended.
            if (Utilities.TypedValuesAreEqual(TheValue.Value, _InternalList[_InternalList.Count - 1].Value, _Owner.BaseOfType)) throw new ArgumentException("Enumeration value already in the list");
            _InternalList.Add(TheValue);
            SubscribeToElementChangedEvent(TheValue);
            RaiseEventOnElementChanged();
        }
        /// <summary>
        /// Insert each value sorted in ascending order of Value
        /// </summary>
        public void Insert(ValueOfEnumerationDataType TheValue)
        {
            if (TheValue == null) throw new ArgumentNullException("TheValue", "TheValue can't be null");
            if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException("The SymbolLink is ReadOnly");
            if (TheValue.Value == null || string.IsNullOrWhiteSpace(TheValue.Name)) throw new ArgumentNullException("TheValue", "ValueOfEnumerationDataType argument has an invalid alue or invalid Name!");
            if ((ulong)TheValue.Value > _Owner.MaximumValue)
            {
                throw new ArgumentException("TheValue", "ValueOfEnumerationDataType can't be represented; value to hight!");
            }

            // Walks the list until it reaches the first item not lower than the new value. The
            // equality test runs first, so a duplicate at that position is caught. For example,
            // inserting 4 into 1,3,5 stops at index 2 and gives 1,3,4,5.
            int i;
            for (i = 0; i < _InternalList.Count; i++)
            {
                if (Utilities.TypedValuesAreEqual(TheValue.Value, _InternalList[i].Value, _Owner.BaseOfType)) throw new ArgumentException("Enumeration value already in the list");
                if (!Utilities.TypedValue1IsLowerThanValue2(_InternalList[i].Value, TheValue.Value, _Owner.BaseOfType)) break;
            }
            _InternalList.Insert(i, TheValue);
            SubscribeToElementChangedEvent(TheValue);
            RaiseEventOnElementChanged();
        }
        /// <summary>
        /// Detaches the item from change reporting without disposing it. An item that is not in the
        /// list is ignored without an event.
        /// </summary>
        public void Remove(ValueOfEnumerationDataType TheItem)
        {
            if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheItem == null) throw new ArgumentNullException("TheItem", "ValueOfEnumerationDataType argument cannot be null!");
            if (!_InternalList.Contains(TheItem)) return;
            UnsubscribeToElementChangedEvent(TheItem);
            _InternalList.Remove(TheItem);
            RaiseEventOnElementChanged();
        }
        /// <summary>
        /// An out-of-range index throws from the list access before anything is detached.
        /// </summary>
        public void RemoveAt(int TheIndex)
        {
            if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException(_Owner.AttachedToLink);
            ValueOfEnumerationDataType item = _InternalList[TheIndex];
            UnsubscribeToElementChangedEvent(item);
            _InternalList.RemoveAt(TheIndex);
            RaiseEventOnElementChanged();
        }
        /// <summary>
        /// Unlike Remove, this disposes every item. An empty list returns early and raises no
        /// event.
        /// </summary>
        public void Clear()
        {
            if (_Owner.AttachedToLink.ReadOnly) throw new LinkAccessException(_Owner.AttachedToLink);
            if (_InternalList.Count == 0) return;
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                item.OnElementChanged -= RaiseEventOnElementChanged;
                item.Dispose();
            }
            _InternalList.Clear();
            RaiseEventOnElementChanged();
        }
        /// <summary>
        /// Same teardown as Clear, but it skips the read-only check and raises no event.
        /// </summary>
        public void Dispose()
        {
            if (_InternalList.Count == 0) return;
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                item.OnElementChanged -= RaiseEventOnElementChanged;
                item.Dispose();
            }
            _InternalList.Clear();
        }
        /// <summary>
        /// Returns the HashCode for this object
        /// </summary>
        /// <returns>Returns the HashCode for this object</returns>
        public override int GetHashCode()
        {
            int HashCode = 0;
            int partial;
            foreach (ValueOfEnumerationDataType item in _InternalList)
            {
                partial = item.GetHashCode();
                HashCode = HashCode + partial ^ partial;
            }
            return HashCode;
        }
        /// <summary>
        /// Compares the items of both lists one by one
        /// </summary>
        public bool Equals(EnumerationValueList With)
        {
            if (With == null) return false;
            if (_InternalList.Count != With._InternalList.Count) return false;
            for (int i = 0; i < _InternalList.Count; i++)
            {
                if (!_InternalList[i].Equals(With._InternalList[i])) return false;
            }
            return true;
        }
        #endregion 
        #region Internal Methods and Events
        /// <summary>
        /// Raised after every structural change and whenever a subscribed item reports its own
        /// change.
        /// </summary>
        internal event InternalSubElementEventHandler OnElementChanged;
        /// <summary>
        /// Clears this list (subject to the read-only check), then copies each source value as a
        /// clone bound to this list's owner. Since the source is sorted, each Add appends in turn.
        /// </summary>
        internal void CloneFrom(EnumerationDataType TheOwner)
        {
            Clear();
            foreach (ValueOfEnumerationDataType item in TheOwner.Values)
            {
                ValueOfEnumerationDataType newValue = item.Clone(_Owner);
                Add(newValue);
            }
        }
        #endregion
        #region Private Methods
        private void SubscribeToElementChangedEvent(ValueOfEnumerationDataType TheItem)
        {
            TheItem.OnElementChanged += RaiseEventOnElementChanged;
        }
        private void UnsubscribeToElementChangedEvent(ValueOfEnumerationDataType TheItem)
        {
            TheItem.OnElementChanged -= RaiseEventOnElementChanged;
        }
        /// <summary>
        /// Serves both as the handler attached to every item and as the list's own trigger. It does
        /// nothing when no one is listening.
        /// </summary>
        private void RaiseEventOnElementChanged()
        {
            if (OnElementChanged != null)
            {
                OnElementChanged();
            }
        }
        #endregion
    }
}
