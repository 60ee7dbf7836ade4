/*
 * Holds the ordered dimensions of one ArrayDataType in a List and keeps each dimension's Order
 * equal to its index after every add, insert, move or removal. Mutating calls first refuse a
 * read-only attached link, then check ownership and duplicates, renumber the shifted members, and
 * raise the internal OnListChanged for structural changes. The list subscribes to each member's
 * OnItemModified, so a change inside a dimension is relayed as OnDimensionInternalChanged and then
 * OnDimensionChanged. Removal sets IsDisposingElement around each member's Dispose, because
 * ArrayDimension.Dispose throws unless its owner's Dimensions has that flag set.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Handler for the public list events; it receives the list and the dimension that was added,
    /// changed or is about to be removed.
    /// </summary>
    public delegate void ArrayDimentionListEventHandler(ArrayDimensionList TheDimensionList, ArrayDimension TheDimension);

    /// <summary>
    /// Implements the non-generic ICollection: enumeration yields members in index order,
    /// IsSynchronized reports false and SyncRoot is the list itself.
    /// </summary>
    public sealed class ArrayDimensionList : ICollection, System.IDisposable
    {
        private readonly ArrayDataType _Owner;                  //!< Owner of the DimensionList
        /// <summary>
        /// A member's index here is its Order; every method that shifts positions rewrites Order
        /// for the shifted members.
        /// </summary>
        private List<ArrayDimension> _InternalList;               //!< Container of the DimensionList of ArrayDataType

        public ArrayDimensionList (ArrayDataType TheOwner)
        {
            _Owner = TheOwner;
            _InternalList = new List<ArrayDimension>();
        }

        public ArrayDataType ArrayOwner { get { return _Owner; }}
        public int Count { get { return _InternalList.Count; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        #region methods

        public IEnumerator GetEnumerator ()
        {
            return _InternalList.GetEnumerator();
        }

        /// <summary>
        /// Copying to an array is not supported and always throws.
        /// </summary>
        public void CopyTo (Array array, int index)
        {
            throw new InvalidOperationException();
        }

        public bool Contains (ArrayDimension TheItem)
        {
            return _InternalList.Contains(TheItem);
        }

        public int IndexOf (ArrayDimension TheItem)
        {
            return _InternalList.IndexOf(TheItem);
        }

        public ArrayDimension this[int Index]
        {
            get { return _InternalList[Index]; }
        }

        /// <summary>
        /// Appends and returns the new index, which is also the dimension's Order. ArrayDimension
        /// constructors that take no order call Dimensions.Add on their owner.
        /// </summary>
        public int Add(ArrayDimension TheItem)
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheItem == null)
                throw new ArgumentNullException("TheItem", "ArrayDimension argument cannot be null!");
            if (_Owner != TheItem.BelongsTo)
                throw new LinkAccessException("ArrayDimension doesn't belong to this ArrayDatatype");

            // Rejects both the same object and a different object carrying the same ID.
            this.VerifyDimensionNotAlreadyUsed(TheItem);

            _InternalList.Add(TheItem);
            // Order is set before subscribing, so the modification this raises on the new
            // dimension is not relayed as OnDimensionChanged.
            TheItem.Order = _InternalList.Count -1;
            this.SubscribeToDimensionChangedEvent(TheItem);
            this.RaiseEventOnListChanged();
            if (OnDimensionAdded != null)
                OnDimensionAdded(this, TheItem);            
            return _InternalList.Count - 1;
        }

        /// <summary>
        /// Inserts at TheIndex and renumbers from the end down to TheIndex. Example: [A,B] with C
        /// inserted at 1 becomes [A,C,B]; the loop sets B.Order to 2, then C.Order to 1. Already
        /// subscribed members whose Order changes raise OnDimensionChanged; a mismatched owner
        /// raises InvalidDataException here, whereas Add raises LinkAccessException.
        /// </summary>
        public void Insert (int TheIndex, ArrayDimension TheDimension)
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheDimension == null)
                throw new ArgumentNullException("TheItem", "ArrayDimension argument cannot be null!");
            if (_Owner != TheDimension.BelongsTo)
                throw new InvalidDataException("ArrayDimension doesn't belong to this ArrayDatatype");

            this.VerifyDimensionNotAlreadyUsed(TheDimension);

            // List.Insert throws ArgumentOutOfRangeException when TheIndex is below 0 or above
            // Count.
            _InternalList.Insert(TheIndex, TheDimension);
            
            // OnDimensionAdded fires before renumbering, so the shifted members still carry their
            // previous Order when handlers run.
            if (OnDimensionAdded != null)
                OnDimensionAdded(this, TheDimension);

            for(int i = _InternalList.Count - 1; i >= TheIndex; i--)
                _InternalList[i].Order = i;

            // The inserted dimension is subscribed only after renumbering, so its own Order change
            // is not relayed.
            this.SubscribeToDimensionChangedEvent(TheDimension);

            this.RaiseEventOnListChanged();
        }

        
        /// <summary>
        /// Change the order of Dimension inside ArrayDatatype
        /// </summary>
        /// <param name="NewIndex"></param>
        /// <param name="TheDimension"></param>
        public void ChangeDimensionOrderTo (int NewIndex, ArrayDimension TheDimension)
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheDimension == null)
                throw new ArgumentNullException("TheItem", "ArrayDimension argument cannot be null!");
            // NewIndex must address an existing slot, 0 to Count-1; on an empty list every value
            // is refused.
            if (NewIndex < 0 || NewIndex > _InternalList.Count - 1)
                throw new ArgumentOutOfRangeException("New Order of the Dimension is out of range 0.." + (_InternalList.Count - 1).ToString());

            // The current position is read from the dimension's Order, relying on Order matching
            // its index.
            int PreviousIndex = TheDimension.Order;
            if (NewIndex != PreviousIndex)
            {
                // A dimension from another list is refused only after the range check and only
                // when the index actually changes.
                if (_InternalList.Contains(TheDimension))
                {
                    _InternalList.Remove(TheDimension);
                    _InternalList.Insert(NewIndex, TheDimension);
                    // Renumbers from the end down to the lower of the two positions. Example:
                    // [A,B,C,D] moving B from 1 to 3 gives [A,C,D,B]; i runs 3 to 1 setting B=3,
                    // D=2, C=1, and A keeps 0.
                    for (int i = _InternalList.Count - 1, First = Math.Min(NewIndex, PreviousIndex); i >= First; i--)
                        _InternalList[i].Order = i;
                    // A move raises neither OnDimensionAdded nor OnDimensionRemoving, only
                    // OnListChanged plus OnDimensionChanged from each Order that changed.
                    this.RaiseEventOnListChanged();
                }
                else
                    throw new InvalidDataException("Owner of TheDimension is not the same than this current list");
            }
        }
        

        /// <summary>
        /// Does nothing, and raises no event, when the dimension is not in the list.
        /// </summary>
        public void Remove(ArrayDimension TheItem)
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            if (TheItem == null)
                throw new ArgumentNullException("TheItem", "ArrayDimension argument cannot be null!");
            if (_InternalList.Contains(TheItem))
            {
                // The removed dimension is unsubscribed first so its own later changes are not
                // relayed; OnDimensionRemoving fires while it is still in the list.
                this.UnsubscribeToDimensionChangedEvent(TheItem);
                if (OnDimensionRemoving != null)
                    OnDimensionRemoving(this, TheItem);

                _InternalList.Remove(TheItem);
                // Starts at the removed dimension's old Order, now the index of its successor.
                // Example: removing B from [A,B,C] sets C.Order to 1.
                for (int i = TheItem.Order; i < _InternalList.Count; i++)
                    _InternalList[i].Order = i;

                // ArrayDimension.Dispose throws unless its owner's Dimensions has this flag set;
                // it detaches and disposes the comment and releases the dimension's ID from the
                // link's generator.
                this.IsDisposingElement = true;
                TheItem.Dispose();
                IsDisposingElement = false;
                
                this.RaiseEventOnListChanged();
            }
        }

        public void RemoveAt(int TheIndex)
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            // The indexer throws ArgumentOutOfRangeException for an index outside 0 to Count-1,
            // before any event is raised.
            ArrayDimension ToRemove = _InternalList[TheIndex];
            if (ToRemove != null)
            {
                this.UnsubscribeToDimensionChangedEvent(ToRemove);
                if (OnDimensionRemoving != null)
                    OnDimensionRemoving(this, ToRemove);

                _InternalList.RemoveAt(TheIndex);
                for (int i = TheIndex; i < _InternalList.Count; i++)
                    _InternalList[i].Order = i;

                this.IsDisposingElement = true;
                ToRemove.Dispose();
                this.IsDisposingElement = false;
                
                this.RaiseEventOnListChanged();
            }
        }

        /// <summary>
        /// Removes all the Dimension, update the Owner attribute and raises OnDimensionListChanged
        /// </summary>
        public void Clear()
        {
            if (_Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(_Owner.AttachedToLink);
            // An empty list returns at once without raising OnListChanged.
            if (_InternalList.Count == 0)
                return;
            this.UnsubscribeToAllDimensionChangedEvent();
            this.IsDisposingElement = true;
            // Members are disposed while still in the list and are not renumbered; the list is
            // then emptied once and a single OnListChanged is raised.
            foreach (ArrayDimension Member in this)
            {
                if (OnDimensionRemoving != null)
                    OnDimensionRemoving(this, Member);
                Member.Dispose();
            }
            this.IsDisposingElement = false;
            _InternalList.Clear();
            this.RaiseEventOnListChanged();
        }

        /// <summary>
        /// Called from Owner or other to release the List. proper disposing of element is done here to allow unsubscribing and free resources in element.
        /// </summary>
        public void Dispose()
        {
            // Unlike Clear, no read-only check is made and OnListChanged is not raised, so a list
            // on a read-only link can still be released.
            if (_InternalList.Count == 0)
                return;
            this.UnsubscribeToAllDimensionChangedEvent();
            this.IsDisposingElement = true;
            foreach (ArrayDimension Member in _InternalList)
            {
                if (OnDimensionRemoving != null)
                    OnDimensionRemoving(this, Member);
                Member.Dispose();
            }
            this.IsDisposingElement = false;
            _InternalList.Clear();            
        }

        /// <summary>
        /// Compares position by position, so the same dimensions in another order are unequal;
        /// ArrayDimension.Equals compares Order, Comment, Size and StartIndex, not ID.
        /// </summary>
        public bool Equals(ArrayDimensionList With)
        {
            if (With == null)
                return false;

            // Count verify
            if (_InternalList.Count != With._InternalList.Count)
                return false;

            // Value-per-value verify
            for (int i = 0; i < _InternalList.Count; i++)
            {
                if (!_InternalList[i].Equals(With._InternalList[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search on ID; returns null when no member matches.
        /// </summary>
        public ArrayDimension GetByID(string WithID)
        {
            foreach (ArrayDimension Member in _InternalList)
            {
                if(Member.ID == WithID)
                    return Member;
            }
            return null;
        }
        #endregion


        #region events
        public event ArrayDimentionListEventHandler OnDimensionAdded;
        public event ArrayDimentionListEventHandler OnDimensionChanged;
        public event ArrayDimentionListEventHandler OnDimensionRemoving;
        #endregion

        #region properties

        /// <summary>
        /// Flag to avoid some unwanted Dimension disposing
        /// </summary>
        internal bool IsDisposingElement { get; set; }

        #endregion

        #region internal
        /// <summary>
        /// Clear runs first and throws on a read-only link. The clone is not added here: its
        /// constructor inserts it through TheOwner.Dimensions.Insert at the source's Order, keeping
        /// the source's ID, start index, size, comment and signature.
        /// </summary>
        internal void CloneFrom(ArrayDimensionList ArrayToClone)
        {
            this.Clear();
            foreach (ArrayDimension AnArrayDimension in ArrayToClone._InternalList)
                AnArrayDimension.Clone(_Owner);
        }

        /// <summary>
        /// OnListChanged reports structural changes (add, insert, move, remove, clear);
        /// OnDimensionInternalChanged reports a change inside any subscribed member.
        /// </summary>
        internal event InternalSubElementEventHandler OnListChanged;
        internal event InternalSubElementEventHandler OnDimensionInternalChanged;

        #endregion

        #region private
        /// <summary>
        /// Attached to each member's OnItemModified; raises the internal event first, then the
        /// public OnDimensionChanged.
        /// </summary>
        private void RaiseEventOnDimensionChanged(IItemCommonProperties TheDimension)
        {
            if (OnDimensionInternalChanged != null)
                OnDimensionInternalChanged();
            if (OnDimensionChanged != null)
                OnDimensionChanged(this, TheDimension as ArrayDimension);
        }
        private void RaiseEventOnListChanged()
        {
            if (OnListChanged != null)
                OnListChanged();
        }
        private void SubscribeToDimensionChangedEvent (ArrayDimension TheDimension)
        {
            TheDimension.OnItemModified += RaiseEventOnDimensionChanged;
        }
        private void SubscribeToDimensionChangedEvent (IEnumerable<ArrayDimension> TheCollection)
        {
            foreach (ArrayDimension aDimension in TheCollection)
                SubscribeToDimensionChangedEvent(aDimension);
        }
        private void UnsubscribeToDimensionChangedEvent(ArrayDimension TheDimension)
        {
            TheDimension.OnItemModified -= RaiseEventOnDimensionChanged;
        }
        private void UnsubscribeToAllDimensionChangedEvent()
        {
            foreach (ArrayDimension aDimension in _InternalList)
                this.UnsubscribeToDimensionChangedEvent(aDimension);
        }

        /// <summary>
        /// Guards Add and Insert: throws SymbolsSharingException for the same object or for any
        /// member with an equal ID.
        /// </summary>
        private void VerifyDimensionNotAlreadyUsed(ArrayDimension TheDimension)
        {
            if(_InternalList.Contains(TheDimension))
                throw new SymbolsSharingException("The Dimension " + TheDimension.ID + " already in DimensionList");
            // Same Dimension (with different object reference) test
            foreach (ArrayDimension aDimension in _InternalList)
                if (aDimension.ID == TheDimension.ID)
                    throw new SymbolsSharingException("A Dimension with same ID (" + TheDimension.ID + ") already exists in DimensionList");
        }
        #endregion
    }
}
