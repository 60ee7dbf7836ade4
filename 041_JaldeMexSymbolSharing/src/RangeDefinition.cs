/*
 * Holds the set of AllowedValues entries that defines which values an item accepts. Add rejects
 * entries that are invalid or that intersect existing ones, and keeps the list sorted. Every
 * mutating call first runs CheckWhetherSymbolsLinkIsReadOnly, which throws when the attached
 * item's link is read only. The range subscribes to each entry's OnValueChanged, so edits inside
 * an entry, as well as adds, removals and clears, surface as one OnRangeDefinitionChanged event.
 * Entries must name this range as Owner, so copies are built with Item.Clone(target).
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using JaldeMex.SymbolSharing.Utility;

#endregion

namespace JaldeMex.SymbolSharing
{
    public class RangeDefinition : ICollection, IEnumerable, IDisposable
    {
        #region Read Accessor - Internal type detection

        /// <summary>
        /// Indexes the sorted list, so position reflects sort order rather than insertion order; an
        /// out-of-range index throws from the underlying List.
        /// </summary>
        public AllowedValues this[int Index] { get { return _InternalList[Index]; } }

        #endregion Read Accessor - Access override

        #region Fields

        /// <summary>
        /// Its link's ReadOnly flag gates every change, and it validates values when the range is
        /// empty.
        /// </summary>
        readonly IItemCommonProperties _AttachedToItem;
        
        /// <summary>
        /// Set by Dispose so that Clear skips the read-only check and raises no change event.
        /// </summary>
        bool _Disposing;

        List<AllowedValues> _InternalList = new List<AllowedValues>();
        /// <summary>
        /// The internal setter only replaces the kind; ChangeRangeDefinitionDataType is the path
        /// that also converts the entries.
        /// </summary>
        DataTypeKind _RangeValueDataType;

        #endregion

        #region Constructors / Destructor

        public RangeDefinition(IItemCommonProperties AttachedTo, DataTypeKind RangeValueDataType)
        {
            _AttachedToItem = AttachedTo;
            _RangeValueDataType = RangeValueDataType;
        }
        #endregion

        #region Public interface

        public DataTypeKind RangeValueDataType
        {
            get { return _RangeValueDataType; }
            internal set { _RangeValueDataType = value; }
        }
        public int Count
        {
            get { return _InternalList.Count; }
        }
        public bool IsSynchronized
        {
            get { return false; }
        }
        public object SyncRoot
        {
            get { return _InternalList; }
        }
        public IEnumerator GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }
        public void CopyTo(Array array, int index)
        {
            throw new InvalidOperationException(); 
        }     
        public void Dispose()
        {
        	// The flag is set before Clear so clearing works even on a read-only link and stays
        	// silent.
        	_Disposing = true;
        	
            Clear();
        }
        
        public override int GetHashCode()
        {
        	// XOR makes the hash independent of order, and an empty range hashes to 0.
        	int Value = 0;
        	
        	foreach( AllowedValues ElementValue in _InternalList)
        	{
        		Value ^= ElementValue.GetHashCode();
        	}
            return Value;
        }
        
        /// <summary>
        /// This overload compares entries by index; both lists are kept sorted, so ranges holding
        /// equal entries line up position by position.
        /// </summary>
        public bool Equals(RangeDefinition With)
        {
            if (With == null)
            {
            	return false;
            }

            if (_InternalList.Count != With.Count)
            {
                return false;
            }
            
            for (int Counter = 0; Counter < _InternalList.Count; Counter++)
            {
	            if (!_InternalList[Counter].Equals(With[Counter]))
	            {
	                return false;
	            }
            }
            return true;
        }
        
        public void Add(AllowedValues Item)
        {
            if (Item == null)
            {
                throw new ArgumentNullException("Item", "AllowedValues argument cannot be null!");
            }

            // The read-only check comes before the owner and validity checks, so a read-only link
            // reports LinkAccessException even for a bad item.
            CheckWhetherSymbolsLinkIsReadOnly();

            // The entry must have been created for this range, for example through Clone(this).
            if (Item.Owner != this)
            {
                throw new SymbolsSharingException("Invalid Owner");
            }
            
            if (!CanItemBeAdded(Item))
            {
                throw new SymbolsSharingException("SimpleRange is not valid");
            }

            _InternalList.Add(Item);
            // Subscribing lets later edits of the entry raise this range's change event.
            Item.OnValueChanged += this.RaiseOnRangeDefinitionChanged;
            // Example: adding an entry for 5 and then one for 1 leaves this[0] holding the 1
            // entry.
            _InternalList.Sort();
            
            RaiseOnRangeDefinitionChanged();
        }

        public void Remove(AllowedValues Item)
        {
            if (Item == null)
            {
                throw new ArgumentNullException("Item", "Item argument cannot be null!");
            }

            CheckWhetherSymbolsLinkIsReadOnly();

            // Removing an entry that is not present is a silent no-op with no event.
            if (!_InternalList.Contains(Item))
            {
                return;
            }

            UnsubscribeFromRangeDefinitionChangedEvent(Item);
            _InternalList.Remove(Item);

            RaiseOnRangeDefinitionChanged();
        }
        public void RemoveAt(int Index)
        {
            CheckWhetherSymbolsLinkIsReadOnly();

            // Unlike Clear, Remove and RemoveAt do not dispose the removed entry.
            AllowedValues IemToBeRemoved = _InternalList[Index];
            UnsubscribeFromRangeDefinitionChangedEvent(IemToBeRemoved);
            _InternalList.RemoveAt(Index);

            RaiseOnRangeDefinitionChanged();
        }

        public void Clear()
        {
            CheckWhetherSymbolsLinkIsReadOnly();

            // An empty range returns early, so clearing it raises no event.
            if (_InternalList.Count == 0)
            {
                return;
            }

            // Unsubscribing first means nothing an entry raises while being disposed reaches this
            // range.
            UnsubscribeFromRangeDefinitionChangedEvent(_InternalList);

            for (int Index = 0; Index < _InternalList.Count; Index++)
            {
                this[Index].Dispose();
            }
            _InternalList.Clear();

            if (!_Disposing)
            {
                RaiseOnRangeDefinitionChanged();
            }
        }

        /// <summary>
        /// With no entries, the attached item decides. Otherwise any one accepting entry suffices.
        /// Example: with entries 1..3 and 7, a value of 7 passes through the second entry and 5
        /// fails.
        /// </summary>
        public bool IsValidValue(dynamic TheValue)
        {
            if (Count == 0)
            {
                return Utilities.IsValidValueForitem(_AttachedToItem, TheValue);
            }

            foreach (AllowedValues Item in this)
            {
                if (Item.IsValidValue(TheValue))
                {
                    return true;
                }
            }

            return false;
        }


        #region CloneFrom

        /// <summary>
        /// Replaces the content with clones owned by this range. The data types must match,
        /// otherwise CloneOperationException is thrown. The source order is copied as is, with no
        /// sort or intersection check.
        /// </summary>
        public void CloneFrom(RangeDefinition RangeDefinitionToClone)
        {
            CheckWhetherSymbolsLinkIsReadOnly();

            if (_RangeValueDataType != RangeDefinitionToClone._RangeValueDataType)
            {
                throw new CloneOperationException("Source DataType not consistent with Range to be clonned");
            }

            // Captured before clearing so the event can be skipped when the new content hashes the
            // same, as when cloning identical entries.
            int BeforeModifiedHashCode = GetHashCode();

            UnsubscribeFromRangeDefinitionChangedEvent(_InternalList);

            for (int Index = 0; Index < _InternalList.Count; Index++)
            {
                this[Index].Dispose();
            }
            _InternalList.Clear();

            foreach (AllowedValues Item in RangeDefinitionToClone._InternalList)
            {
                // Clone(this) makes this range the new entry's Owner.
                AllowedValues NewAllowedValue = Item.Clone(this);
                _InternalList.Add(NewAllowedValue);
                NewAllowedValue.OnValueChanged += this.RaiseOnRangeDefinitionChanged;
            }
            
            if (BeforeModifiedHashCode != GetHashCode())
            {
                RaiseOnRangeDefinitionChanged();
            }
        }
        #endregion

        /// <summary>
        /// Returns null for an empty range; otherwise it returns the first value of the
        /// lowest-sorted entry.
        /// </summary>
        public object GetFirstRangeValue()
        {
            object FirstValue = null;

            if (_InternalList.Count > 0)
            {
                AllowedValues AllowedValue = _InternalList[0];
                FirstValue = AllowedValue.GetFirstRangeValue();
            }
            return FirstValue;
        }
        #endregion

        #region Public internal interface

        /// <summary>
        /// Converts each entry's values to the new kind through Utilities.MakeValueForType. Entries
        /// whose conversion throws ArgumentOutOfRangeException are dropped. Any other AllowedValues
        /// subclass raises an ArgumentException that is not caught here.
        /// </summary>
        internal void ChangeRangeDefinitionDataType(DataTypeKind ToTypeKind)
        {
            CheckWhetherSymbolsLinkIsReadOnly();
            
            if(ToTypeKind == _RangeValueDataType)
            {
                return;
            }
            
            // The new kind is stored before any entry is converted.
            _RangeValueDataType = ToTypeKind;
            
            // Failed entries are collected and removed after the loop, because removing from a
            // List during foreach invalidates the enumerator.
            List<AllowedValues> ValuesToRemove = new List<AllowedValues>();
            foreach(AllowedValues Range in _InternalList)
            {
                try
                {
                    // For SimpleRange, Step, LowerValue and UpperValue are converted in that
                    // order. A throw on a later one leaves the earlier ones converted before the
                    // entry is dropped.
                    if( Range is SimpleValue )
                    {
                        (Range as SimpleValue).Value = Utilities.MakeValueForType((Range as SimpleValue).Value, ToTypeKind);
                    }
                    else if( Range is SimpleRange)
                    {
                        (Range as SimpleRange).Step = Utilities.MakeValueForType((Range as SimpleRange).Step, ToTypeKind);
                        (Range as SimpleRange).LowerValue = Utilities.MakeValueForType((Range as SimpleRange).LowerValue, ToTypeKind);
                        (Range as SimpleRange).UpperValue = Utilities.MakeValueForType((Range as SimpleRange).UpperValue, ToTypeKind);
                    }
                    else
                    {
                        throw new ArgumentException("Not supported AllowedValues derived class!","AllowedValues");
                    }
                }catch(ArgumentOutOfRangeException)
                {
                    ValuesToRemove.Add(Range);
                }
            }
            
            foreach(AllowedValues Range in ValuesToRemove)
            {
                _InternalList.Remove(Range);
            }
        }
        
        /// <summary>
        /// Entries that do not belong to this range always pass. A member entry fails if its
        /// current values intersect any other entry. On success the list is re-sorted, since the
        /// entry may have moved.
        /// </summary>
        internal bool ValidateAllowedValueChange(AllowedValues TheValue)
        {
            if(!_InternalList.Contains(TheValue))
            {
                return true;
            } 

            foreach (AllowedValues Range in _InternalList)
            {
                // Skips the entry itself so it is not compared with itself.
                if (Range == TheValue)
                {
                    continue;
                }

                if (Range.IsIntersectingWith(TheValue))
                {
                    return false;
                }
            }

            _InternalList.Sort();
            return true;
        }
        
        /// <summary>
        /// Copies go through Add, so each one is validated, subscribed and sorted. Because the copy
        /// shares the attached item, a read-only link makes Clone throw LinkAccessException.
        /// </summary>
        internal RangeDefinition Clone()
        {
            RangeDefinition MyCopy = new RangeDefinition(_AttachedToItem, _RangeValueDataType);

            foreach (AllowedValues Item in this)
            {
                MyCopy.Add(Item.Clone(MyCopy));
            }

            return MyCopy;
        }
        
        #region Events
        /// <summary>
        /// Raised with no arguments on any content or entry change.
        /// </summary>
        internal event InternalSubElementEventHandler OnRangeDefinitionChanged;
        #endregion Events
        #endregion

        #region Private services

        #region Adding
        /// <summary>
        /// An entry is refused if it is invalid, already contained, or overlaps an existing entry.
        /// </summary>
        bool CanItemBeAdded(AllowedValues TheItem)
        {
            if (!TheItem.IsValid)
            {
                return false;
            }

            if (_InternalList.Contains(TheItem))
            {
                return false;
            }

            foreach (AllowedValues OtherItem in this)
            {
                if (OtherItem.IsIntersectingWith(TheItem))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks every pair once, and throws ArgumentException on the first intersecting pair.
        /// </summary>
        void CheckWhetherPassedCollectionItemsAreNotIntersecting(IEnumerable<AllowedValues> TheCollection)
        {
            List<AllowedValues> TempList = TheCollection.ToList();

            for (int Counter = 0; Counter < TempList.Count; Counter++)
            {
                for (int OtherCounter = Counter + 1; OtherCounter < TempList.Count; OtherCounter++)
                {
                    if (TempList[Counter].IsIntersectingWith(TempList[OtherCounter]))
                    {
                        throw new System.ArgumentException("Collection items are intersecting!", "Collection");
                    }
                }
            }
        }

        #endregion

        #region Events related
        void RaiseOnRangeDefinitionChanged()
        {
            // The null check lets changes happen when there are no subscribers.
            if (OnRangeDefinitionChanged != null)
            {
                OnRangeDefinitionChanged();
            }
        }

        void SubscribeItemsToValueChangedEvent(IEnumerable<AllowedValues> Collection)
        {
            foreach (AllowedValues Item in Collection)
            {
                Item.OnValueChanged += this.RaiseOnRangeDefinitionChanged;
            }
        }
        void UnsubscribeFromRangeDefinitionChangedEvent(AllowedValues Item)
        {
            Item.OnValueChanged -= this.RaiseOnRangeDefinitionChanged;
        }
        void UnsubscribeFromRangeDefinitionChangedEvent(IEnumerable<AllowedValues> Collection)
        {
            foreach (AllowedValues Item in Collection)
            {
                Item.OnValueChanged -= this.RaiseOnRangeDefinitionChanged;
            }
        }
        #endregion Events related
        #endregion Private services

        #region Error handling

        void CheckWhetherSymbolsLinkIsReadOnly()
        {
            // A null link imposes no restriction, and disposal bypasses the check entirely.
            if (!_Disposing && (_AttachedToItem.AttachedToLink != null) && _AttachedToItem.AttachedToLink.ReadOnly)
            {
                throw new LinkAccessException("RangeDefinition cannot be changed because SymbolsLink is read only!");
            }
        }
        #endregion Error handling
    }
}
