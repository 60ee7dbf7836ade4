/*
 * Keeps an ordered list of Field objects for one owning data type, and gives each field a
 * FieldOrder equal to its index. Every add, insert, remove, move or clear renumbers the affected
 * fields and sets the field's IsInList link to this list or back to null. The list subscribes to
 * each member's OnItemModified and re-raises it as OnElementChanged, and it raises its own added,
 * removing, moved and list-modified events. The flags IsRemovingFields, IsMovingField and
 * IsInternalReorderingField are true while the matching operation runs, so event handlers can see
 * what kind of change is in progress.
 */
namespace JaldeMex.SymbolSharing
{
    using System;
    /// <summary>
    /// Represents a FieldList
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("NbFields = {Count}")]
    public sealed class FieldList : System.Collections.ICollection, System.IDisposable
    {
        #region Implementation class Data

        /// <summary>
        /// True for the duration of Remove, RemoveAt, RemoveAll and Clear; Dispose does not set it.
        /// </summary>
        internal bool IsRemovingFields { get; set; }

        internal bool IsMovingField { get; set; }

        /// <summary>
        /// True only while the list itself writes FieldOrder values, and readable from outside
        /// through ListIsReorderingFields.
        /// </summary>
        internal bool IsInternalReorderingField { get; set; }

        private readonly DataTypeBase _Owner;

        private readonly System.Collections.Generic.List<Field> _InternalList;

        private readonly AccessMode _FieldsAccessMode;

        private readonly FieldListDirection _ListDirection;

        #endregion Implementation class Data

        #region Internal class Interface

        /// <summary>
        /// The list starts empty; the access mode and direction are fixed for its lifetime and only
        /// exposed through read-only properties.
        /// </summary>
        internal FieldList(DataTypeBase TheOwner, AccessMode WithAccessMode, FieldListDirection WithListDirection = FieldListDirection.FieldsDependent)
        {
            _Owner = TheOwner;
            _InternalList = new System.Collections.Generic.List<Field>();
            _FieldsAccessMode = WithAccessMode;
            _ListDirection = WithListDirection;
        }

        internal void CloneFrom(FieldList FieldListToClone)
        {
            // Each source field performs its own clone into this list through SimpleCloneTo, so
            // the source list is only read.
            foreach (Field TheField in FieldListToClone._InternalList)
            {
                TheField.SimpleCloneTo(this);
            }
        }

        internal void CopyContentFrom(FieldList FieldListToCopy, Utility.DataTypeCopyResolver UsingDataTypeCopyResolver, Utility.AddressCopyResolver UsingAddressCopyResolver)
        {
            foreach (JaldeMex.SymbolSharing.Field Ifld in FieldListToCopy._InternalList)
            {
                // A new Field is built against this list with an empty first text argument and the
                // source name, then takes its other properties from the source through the two
                // resolvers.
                JaldeMex.SymbolSharing.Field NewF = new JaldeMex.SymbolSharing.Field(this, "", Ifld.Name);
                NewF.CopyPropertiesFrom(Ifld, UsingDataTypeCopyResolver, UsingAddressCopyResolver);
            }
        }

        internal void InternalAdd(Field TheItem)
        {
            _InternalList.Add(TheItem);

            IsInternalReorderingField = true;
            // The new item is last, so its order is the new count minus one: adding to a list of 3
            // fields gives Count 4 and FieldOrder 3.
            TheItem.FieldOrder = System.Convert.ToUInt32(_InternalList.Count - 1);
            IsInternalReorderingField = false;

            // Steps run in this order: order assigned, membership set, change subscription made,
            // then OnElementAdded and finally OnFieldListModified, so handlers see a fully
            // attached field.
            TheItem.IsInList = this;
            SubscribeToItemModifiedEvent(TheItem);
            RaiseAddedEvent(TheItem);
            OnFieldListModified(TheItem);
        }

        internal void InternalInsert(int TheIndex, Field TheItem)
        {
            _InternalList.Insert(TheIndex, TheItem);

            // Every field from index 0 is renumbered, because the insertion shifts all later
            // fields by one: inserting X at 1 into [A,B,C] gives A=0, X=1, B=2, C=3.
            uint TheNumber = 0;
            IsInternalReorderingField = true;
            foreach (Field iField in _InternalList)
            {
                iField.FieldOrder = TheNumber;
                TheNumber++;
            }
            IsInternalReorderingField = false;

            TheItem.IsInList = this;
            SubscribeToItemModifiedEvent(TheItem);
            RaiseAddedEvent(TheItem);
            OnFieldListModified(TheItem);
        }

        /// <summary>
        /// Only the three public element events lose their subscribers; OnFieldMoved and the
        /// internal list events keep theirs.
        /// </summary>
        internal void ClearSpecificDataAndEvents()
        {
            this.OnElementAdded = null;
            this.OnElementChanged = null;
            this.OnElementRemoving = null;
        }

        #endregion Internal class Interface

        #region Public class Interface

        public System.Collections.IEnumerator GetEnumerator()
        {
            // This is the List<T> enumerator, so adding or removing fields while enumerating
            // throws InvalidOperationException; iterate over ToArraySnapshoot when the loop
            // changes the list.
            return _InternalList.GetEnumerator();
        }

        public void CopyTo(System.Array array, System.Int32 index)
        {
            throw new System.InvalidOperationException();
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public System.Int32 Count
        {
            get
            {
                return _InternalList.Count;
            }
        }

        /// <summary>
        /// The list itself serves as the lock object; no member of this class takes a lock.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// A null item and a field whose OwnerList is already set are both rejected before the list
        /// is touched.
        /// </summary>
        public void Add(Field TheItem)
        {
            if (TheItem == null)
                throw new System.ArgumentNullException("TheItem", "DataTypeListItem argument cannot be null!");

            if (TheItem.OwnerList != null)
                throw new SymbolsSharingException("The Field is already attached to a field list");

            InternalAdd(TheItem);
        }

        public void Insert(int TheIndex, Field TheItem)
        {
            // The read-only state of the owner's link is checked first, before the argument
            // checks.
            if (Owner.AttachedToLink.ReadOnly)
                throw new LinkAccessException(Owner.AttachedToLink);

            if (TheItem == null)
                throw new System.ArgumentNullException("TheItem", "DataTypeListItem argument cannot be null!");

            if (TheItem.OwnerList != null)
                throw new SymbolsSharingException("The Field is already attached to a field list");

            InternalInsert(TheIndex, TheItem);
        }

        public void Remove(Field TheItem)
        {
            // The flag is set before the argument checks, so a null argument leaves
            // IsRemovingFields true.
            IsRemovingFields = true;

            if (TheItem == null)
                throw new System.ArgumentNullException("TheItem", "Field argument cannot be null!");

            // A field that is not in this list is ignored: nothing is raised and nothing is
            // renumbered.
            if (_InternalList.Contains(TheItem) == false)
            {
                IsRemovingFields = false;
                return;
            }

            // OnElementRemoving runs while the field is still in the list and still subscribed, so
            // handlers can read its current order and membership.
            RaiseRemovingEvent(TheItem);
            UnsubscribeFromItemModifiedEvent(TheItem);

            _InternalList.Remove(TheItem);
            TheItem.IsInList = null;

            // The remaining fields are numbered again from zero to close the gap: removing B from
            // [A,B,C] leaves A=0, C=1. The removed field is detached but not disposed.
            System.UInt32 TheNumber = 0;
            IsInternalReorderingField = true;
            foreach (Field Ifld in _InternalList)
            {
                Ifld.FieldOrder = TheNumber;
                TheNumber++;
            }
            IsInternalReorderingField = false;

            OnFieldListModified(TheItem);
            IsRemovingFields = false;
        }

        public void RemoveAt(System.Int32 TheIndex)
        {
            IsRemovingFields = true;

            // An index outside the list makes the indexer throw ArgumentOutOfRangeException before
            // any event is raised.
            Field TheItem = _InternalList[TheIndex];

            RaiseRemovingEvent(TheItem);
            UnsubscribeFromItemModifiedEvent(TheItem);

            _InternalList.RemoveAt(TheIndex);
            TheItem.IsInList = null;

            System.UInt32 TheNumber = 0;
            IsInternalReorderingField = true;
            foreach (Field Ifld in _InternalList)
            {
                Ifld.FieldOrder = TheNumber;
                TheNumber++;
            }
            IsInternalReorderingField = false;

            OnFieldListModified(TheItem);
            IsRemovingFields = false;
        }

        [System.CLSCompliant(false)]
        public void MoveField(uint AtOrder, uint ToOrder)
        {
            IsMovingField = true;
            // Only ToOrder is checked against the count; AtOrder is used directly as an index.
            if (ToOrder >= _InternalList.Count)
            {
                throw new System.ArgumentOutOfRangeException("ToOrder index out of range");
            }

            // Moving to the same position is a no-op and raises no OnFieldMoved.
            if (AtOrder == ToOrder)
            {
                IsMovingField = false;
                return;
            }

            Field TheField = _InternalList[(int)AtOrder];

            // Only the fields between the two positions are renumbered. Moving from 1 to 3 in
            // [A,B,C,D,E]: B is removed, C and D become 1 and 2, B is inserted at 3 and gets 3,
            // and E keeps 4.
            if (AtOrder < ToOrder)
            {
                _InternalList.RemoveAt((int)AtOrder);
                IsInternalReorderingField = true;
                for (uint Num = AtOrder; Num <= (ToOrder - 1); Num++)
                {
                    _InternalList[(int)Num].FieldOrder = Num;
                }
                _InternalList.Insert((int)ToOrder, TheField);
                TheField.FieldOrder = ToOrder;
                IsInternalReorderingField = false;
            }
            else // MoveFrom > MoveTo
            {
                // Moving from 3 to 1 in [A,B,C,D,E] gives [A,D,B,C,E]; the loop then renumbers
                // from ToOrder to the end, so D=1, B=2, C=3 and E=4.
                _InternalList.RemoveAt((int)AtOrder);
                _InternalList.Insert((int)ToOrder, TheField);
                IsInternalReorderingField = true;
                for (uint Num = ToOrder; Num < _InternalList.Count; Num++)
                {
                    _InternalList[(int)Num].FieldOrder = Num;
                }
                IsInternalReorderingField = false;
            }

            if (OnFieldMoved != null)
                OnFieldMoved(this, AtOrder, ToOrder);

            IsMovingField = false;
        }

        public DataTypeBase Owner
        {
            get
            {
                return _Owner;
            }
        }

        public Field this[int Index]
        {
            get
            {
                return _InternalList[Index];
            }
        }

        public Field FindFieldByName(System.String WithName)
        {
            // A linear search with ordinal string equality; the first field in list order with
            // that name wins, and null means no match.
            foreach (Field it in _InternalList)
            {
                if (it.Name == WithName)
                {
                    return it;
                }
            }
            return null;
        }

        public void RemoveAll(System.Predicate<Field> Match)
        {
            IsRemovingFields = true;

            // FindAll gives a separate list, so the internal list can be changed while looping
            // over it. Each removed field is detached as in Remove, then the remaining fields are
            // renumbered from zero.
            System.Collections.Generic.List<Field> RemoveItems = _InternalList.FindAll(Match);
            foreach (Field iField in RemoveItems)
            {
                RaiseRemovingEvent(iField);
                UnsubscribeFromItemModifiedEvent(iField);
                _InternalList.Remove(iField);
                iField.IsInList = null;
            }

            // OnFieldListModified receives null here, meaning more than one field may have
            // changed, and it is raised only when at least one field was removed.
            if (RemoveItems.Count > 0)
            {
                System.UInt32 TheNumber = 0;
                IsInternalReorderingField = true;
                foreach (Field Ifld in _InternalList)
                {
                    Ifld.FieldOrder = TheNumber;
                    TheNumber++;
                }
                IsInternalReorderingField = false;

                if (OnFieldListModified != null)
                    OnFieldListModified(null);
            }
            RemoveItems.Clear();

            IsRemovingFields = false;
        }

        public void Clear()
        {
            // An empty list returns at once, so no clear or modified events are raised for it.
            if (_InternalList.Count == 0)
                return;

            // OnFieldListClear comes first, then one OnElementRemoving per field, while all fields
            // are still in the list.
            if (OnFieldListClear != null)
                OnFieldListClear(this);

            IsRemovingFields = true;
            RaiseRemovingEvent(_InternalList);
            UnsubscribeFromItemModifiedEvent(_InternalList);
            foreach (Field iField in _InternalList)
            {
                iField.IsInList = null;
                // Unlike Remove and RemoveAll, Clear disposes each field after detaching it.
                iField.Dispose();
            }
            _InternalList.Clear();


            if (OnFieldListModified != null)
                OnFieldListModified(null);
            IsRemovingFields = false;
        }

        public void Dispose()
        {

            // Unlike Clear, this raises OnFieldListClear even when the list is empty, interleaves
            // unsubscribe and OnElementRemoving for each field, disposes the fields, and raises no
            // OnFieldListModified.
            if (OnFieldListClear != null)
                OnFieldListClear(this);

            foreach (Field iField in _InternalList)
            {
                UnsubscribeFromItemModifiedEvent(iField);
                if (OnElementRemoving != null)
                    OnElementRemoving(iField);
                iField.IsInList = null;
                iField.Dispose();
            }

            _InternalList.Clear();
        }

        /// <summary>
        /// Receives the field that was added or removed, or null after a bulk change by RemoveAll
        /// or Clear.
        /// </summary>
        internal event FieldEventHandler OnFieldListModified;

        internal event FieldListEvenHandler OnFieldListClear;

        public event FieldEventHandler OnElementAdded;

        public event FieldEventHandler OnElementChanged;

        public event FieldEventHandler OnElementRemoving;

        public event FieldListMoveEventHandler OnFieldMoved;

        private void CheckWhetherPassedCollectionItemsHaveUniqueNames(System.Collections.Generic.IEnumerable<DataTypeListItem> TheCollection)
        {
            System.Collections.Generic.List<DataTypeListItem> TheItems = new System.Collections.Generic.List<DataTypeListItem>(System.Linq.Enumerable.ToList(TheCollection));
            for (var it1 = 0; it1 < System.Linq.Enumerable.Count(TheCollection); it1++)
            {
                for (var it2 = it1 + 1; it2 < System.Linq.Enumerable.Count(TheCollection); it2++)
                {
                    if (TheItems[it1].Name.Equals(TheItems[it2].Name))
                    {
                        // Names are not distinct
                        throw new System.ArgumentException("Collection items names are not distinct!", "Collection");
                    }
                }
            }
        }

        /// <summary>
        /// Delegates are equal when target and method match, so the new delegate built in the
        /// unsubscribe method removes this subscription.
        /// </summary>
        private void SubscribeToItemModifiedEvent(Field TheItem)
        {
            TheItem.OnItemModified += new ItemCommonPropertiesEventHandler(this.HasBeenModified);
        }

        private void UnsubscribeFromItemModifiedEvent(Field TheItem)
        {
            TheItem.OnItemModified -= new ItemCommonPropertiesEventHandler(this.HasBeenModified);
        }

        private void UnsubscribeFromItemModifiedEvent(System.Collections.Generic.IEnumerable<Field> TheCollection)
        {
            foreach (Field TheItem in TheCollection)
            {
                UnsubscribeFromItemModifiedEvent(TheItem);
            }
        }

        private void RaiseRemovingEvent(Field TheItem)
        {
            if (OnElementRemoving != null)
                OnElementRemoving(TheItem);
        }

        private void RaiseRemovingEvent(System.Collections.Generic.IEnumerable<Field> TheCollection)
        {
            if (OnElementRemoving != null)
            {
                foreach (Field TheField in TheCollection)
                {
                    OnElementRemoving(TheField);
                }
            }
        }

        private void RaiseAddedEvent(Field TheItem)
        {
            if (OnElementAdded != null)
                OnElementAdded(TheItem);
        }

        private void RaiseAddedEvent(System.Collections.Generic.IEnumerable<Field> TheCollection)
        {
            if (OnElementAdded != null)
            {
                foreach (Field TheField in TheCollection)
                {
                    OnElementAdded(TheField);
                }
            }
        }

        /// <summary>
        /// Re-raises a member's modification as OnElementChanged; an item that is not a Field
        /// reaches handlers as null through the as cast.
        /// </summary>
        private void HasBeenModified(IItemCommonProperties TheItem)
        {
            if (OnElementChanged != null)
            {
                if (TheItem == null)
                {
                    OnElementChanged(null);
                    return;
                }
                OnElementChanged(TheItem as Field);
            }
        }

        /// <summary>
        /// Fields are compared pairwise by position, so two lists holding equal fields in a
        /// different order are not equal; a null argument throws instead of returning false.
        /// </summary>
        public bool Equals(FieldList With)
        {
            if (With == null)
                throw new System.ArgumentNullException("With");

            if (_InternalList.Count != With._InternalList.Count)
                return false;

            for (int it = 0; it < _InternalList.Count; it++)
            {
                Field Content = _InternalList[it];
                Field WithContent = With._InternalList[it];
                if (!Content.Equals(WithContent))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Uses ordinal string equality on the ID and returns the first match, or null.
        /// </summary>
        public Field GetByID(string WithID)
        {
            foreach (Field field in _InternalList)
            {
                if (field.ID == WithID)
                {
                    return field;
                }
            }

            return null;
        }

        public bool ListIsReorderingFields
        {
            get
            {
                return IsInternalReorderingField;
            }
        }

        public FieldListDirection ListDirection
        {
            get
            {
                return _ListDirection;
            }
        }

        /// <summary>
        /// The array is a new copy of the field references, so later list changes do not affect it,
        /// while the fields themselves stay shared.
        /// </summary>
        public Field[] ToArraySnapshoot()
        {
            Field[] SnapShootArray = new Field[Count];
            int NbFld = 0;
            foreach (var Field in _InternalList)
            {
                SnapShootArray[NbFld] = Field;
                NbFld++;
            }

            return SnapShootArray;
        }

        public AccessMode FieldsAccessMode
        {
            get
            {
                return _FieldsAccessMode;
            }
        }
    }
}
#endregion Public class Interface
