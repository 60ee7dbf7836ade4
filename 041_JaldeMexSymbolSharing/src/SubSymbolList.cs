using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace JaldeMex.SymbolSharing
{
    [DebuggerDisplay("NbSuSymbols = {Count}")]

    /// <summary>
    /// Represents a list of sub-symbols for a given symbol.
    /// A sub-symbol is a sub element of a symbol. a sub symbol is either a field in a structure or function block or a dimempension in an array.
	/// The purpose of the sub-symbol list is to be able to reference sub symbols in a data type and create HMI alarms/events associated to these sub symbols.
    /// </summary>
    public sealed class SubSymbolList : ICollection, IDisposable
    {
        SymbolBase _Owner;
        DataTypeBase _AttachedType;

        readonly List<SubSymbol> _InternalList;

        //
        // For function block only
        //
        ItemCommonPropertiesEventHandler _WhenSubSymbolModified;

        /// <summary>
        /// These three indexes split the flat list into function block sections, kept in the order
        /// inputs, in/outs, outputs, parameters. Each index is where its section starts, so for 2
        /// inputs, 3 in/outs, 1 output and 2 parameters they hold 2, 5 and 6, and Count is 8. Every
        /// add, remove and clear of a function block field must shift the indexes of the sections
        /// after it, or later lookups will land in the wrong section.
        /// </summary>
        int _InOutFieldsStartIndex;
        int _OutputFieldsStartIndex;
        int _ParametersStartIndex;
        bool _Disposed;

        #region Internal Methods

        internal SubSymbolList(SymbolBase TheOwner)
        {
            _Owner = TheOwner;

            _InternalList = new List<SubSymbol>();
            // The handler is stored once in a field so that the same delegate instance is used for
            // every += and -=. Unsubscribing from a sub-symbol then reliably removes it again.
            _WhenSubSymbolModified = RaiseEventOnListChanged;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets/Sets the data type whose sub symbols must be build for this list.
        /// </summary>
        public DataTypeBase AttachedType
        {
            get { return _AttachedType; }
            internal set
            {
                // A change is applied only when the type actually differs, so setting the same
                // type again neither rebuilds the list nor raises events.
                if(_AttachedType != value)
                {
                    if (value == null)
                    {
                        // ClearList must run while _AttachedType still holds the old type, because
                        // it unsubscribes from that type's events.
                        ClearList();
                        _AttachedType = null;
                        return;
                    }

                    // The old type is cleared before the new one is stored, for the same reason:
                    // detaching needs the previous type.
                    if (_AttachedType != null)
                        ClearList();

                    _AttachedType = value;
                    // The list subscribes to the new type before building, so that changes to the
                    // type made after this point keep the list in step.
                    AttachToDataType();

                    BuildSubSymbolList();
                }
            }
        }

        #endregion

        #region ICollection members

        /// <summary>
        /// Indicates the list count
        /// </summary>
        public int Count => _InternalList.Count;

        /// <summary>
        /// Indicates whether the list is synchonized.
        /// </summary>
        public bool IsSynchronized => false;

        /// <summary>
        /// Indicates the object used to synchonize the list.
        /// </summary>
        public object SyncRoot => this;

        /// <summary>
        /// Gets a list enumerator.
        /// </summary>
        /// <returns>The list enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }

        /// <summary>
        /// (Not supported)
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        public void CopyTo(Array array, int index)
        {
            // This always throws, whatever the arguments.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets the sub symbol at position <paramref name="Index"/>
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public SubSymbol this[int Index]
        {
            get => _InternalList[Index];
            // The list can only be changed through the data type events, so assigning through the
            // indexer always throws.
            set => throw new SymbolsSharingException("SubSymbolList is read only");
        }

        /// <summary>
        /// Gets a sub-symbol whose ID is <paramref name="WithID"/>
        /// </summary>
        /// <param name="WithID">ID of the sub-symbol to get.</param>
        /// <returns>A <see cref="SubSymbol"/>.</returns>
        public SubSymbol GetByID(string WithID)
        {
            SubSymbol Result = null;

            // This is a linear scan that returns the first item whose ID matches, or null when
            // none does.
            foreach (SubSymbol SuSym in _InternalList)
            {
                if (SuSym.ID == WithID)
                {
                    Result = SuSym;
                    break;
                }
            }

            return Result;
        }
        
        /// <summary>
        /// Gets a sub symbol whose name/path is <paramref name="WithName"/>
        /// </summary>
        /// <param name="WithName"></param>
        /// <returns></returns>
        public SubSymbol GetByName(string WithName)
        {
            SubSymbol Result = null;

            // This is a linear scan that returns the first item whose Name matches, or null when
            // none does.
            foreach(SubSymbol SuSym in _InternalList)
            {
                if(SuSym.Name == WithName)
                {
                    Result = SuSym;
                    break;
                }
            }

            return Result;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this list and all its items.
        /// </summary>
        public void Dispose()
        {
            // The flag is set first so that a data type replacement arriving during or after
            // disposal is ignored by WhenDataTypeReplaced.
            _Disposed = true;

            ClearList();
            
            _Owner = null;
            _AttachedType = null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Compares this list with another one, item by item.
        /// </summary>
        /// <param name="With">The list to compare with.</param>
        /// <returns>true if both lists hold equal items in the same order.</returns>
        public bool Equals(SubSymbolList With)
        {
            // A null argument throws rather than returning false. Lists are equal only when they
            // have the same count and each pair of items at the same position is equal.
            if (With == null)
                throw new ArgumentNullException(nameof(With));

            if (Count != With.Count)
                return false;

            for (int i = 0; i < Count; i++)
            {
                SymbolsListItem ThisItem = this[i];
                SymbolsListItem OtherItem = With[i];

                if (!ThisItem.Equals(OtherItem))
                    return false;
            }

            return true;
        }

        #endregion

        #region public events

        /// <summary>
        /// Raised when a sub symbol is added to this list
        /// </summary>
        public event SubSymbolListEventHandler OnSubSymbolAdded;

        /// <summary>
        /// Raised when a sub symbol is moved from its location to another
        /// </summary>
        public event SubSymbolListEventHandler OnSubSymbolMoved;

        /// <summary>
        /// Raised when a sub symbol is removing from this list.
        /// </summary>
        /**
         * If you homehow hold a reference to the removing list item and try to use its property, 
         * you'll got a ObjectDisposed exception.
         **/
        public event SubSymbolListEventHandler OnSubSymbolRemoving;

        /// <summary>
        /// Raised when this list as changed, after adding/removing items, or if the data type is changed.
        /// </summary>
        public event SubSymbolListEventHandler OnListChanged;

        #endregion

        #region internal methods

        /// <summary>
        /// Removes all items from this list.
        /// </summary>
        internal void ClearList()
        {
            // The list detaches from the data type first, so the type raises no more events into
            // this list while its items are being disposed.
            if(_AttachedType != null)
                DetachFromDataType();

            foreach (SubSymbol SuSym in _InternalList)
            {
                // The removing event fires before each item is disposed, so handlers can still
                // read the item's properties.
                RaiseEventOnSubSymbolRemoving(SuSym);

                SuSym.OnItemModified -= _WhenSubSymbolModified;
                SuSym.Dispose();
            }

            _InternalList.Clear();
        }

        /// <summary>
        /// Rebuilds the list items.
        /// </summary>
        /**
         * Should be called when the list items needs a rebuilding due to a data type change (like after changing a array size).
         */
        internal void InvalidateList()
        {
            ClearList();
            AttachToDataType();
            BuildSubSymbolList();
        }

        /// <summary>
        /// Should be called after the owner has changed to ensure all item's full name are updated.
        /// </summary>
        internal void UpdateFullNames()
        {
            foreach(SubSymbol SuSym in _InternalList)
            {
                SuSym.ForceFullNameUpdate();
            }
        }

        /// <summary>
        /// Makes a deep copy.
        /// </summary>
        /// <param name="TheOwner">The symbol that will self assigned to the item.</param>
        /// <returns>A <see cref="SubSymbolList"/>containing items that clone from this list.</returns>
        internal SubSymbolList Clone(SymbolBase TheOwner)
        {
            var Result = new SubSymbolList(TheOwner);

            // The clone gets the type directly and never calls AttachToDataType. It therefore
            // holds copies of the items but is not subscribed to the type's change events.
            Result._AttachedType = _AttachedType;

            foreach (SubSymbol SuSym in _InternalList)
            {
                SubSymbol NewSubSymbol = SuSym.Clone(TheOwner);

                // Each copy is subscribed to the clone's own handler, so changes to it raise the
                // clone's OnListChanged and not this list's.
                NewSubSymbol.OnItemModified += Result._WhenSubSymbolModified;

                Result._InternalList.Add(NewSubSymbol);
            }

            return Result;
        }

        internal void BuildSubSymbolList()
        {
            // Only structures, function blocks and arrays produce sub-symbols. Any other kind
            // leaves the list as it is. Items are appended, so a rebuild on a list that is not
            // empty adds to what is already there.
            switch (_AttachedType.Kind)
            {
                case ComplexDataTypeKind.Structure:

                    // OnListChanged is raised once, with null, and only when at least one
                    // sub-symbol was added. An empty type raises nothing.
                    if (BuildListForStructure())
                        RaiseEventOnListChanged(null);

                    break;

                case ComplexDataTypeKind.FunctionBlock:

                    if (BuildListForFunctionBlock())
                        RaiseEventOnListChanged(null);

                    break;

                case ComplexDataTypeKind.Array:

                    if (BuildListForArray())
                        RaiseEventOnListChanged(null);

                    break;
            }
        }

        #endregion

        #region structure sub-symbols

        private bool BuildListForStructure()
        {
            bool Result = false;
            StructureDataType AttachedStruct = (StructureDataType)_AttachedType;

            foreach (Field TheField in AttachedStruct.Fields)
            {
                Result = true;

                var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);
                NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

                _InternalList.Add(NewSubSymbol);

                OnSubSymbolAdded?.Invoke(NewSubSymbol);
            }

            return Result;
        }

        void ForStructure_OnElementAdded(Field TheField)
        {
            var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);
            NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

            // FieldOrder doubles as the flat index, because a structure's sub-symbols are kept in
            // the same order as its fields.
            _InternalList.Insert((int)TheField.FieldOrder, NewSubSymbol);

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        void ForStructure_OnElementRemoving(Field TheField)
        {
            // A removal on an empty list is ignored, for example when fields are removed before
            // any sub-symbol was built.
            if (_InternalList.Count == 0)
                return;

            var Symbol = _InternalList[(int)TheField.FieldOrder] as FieldSubSymbol;
            Symbol.OnItemModified -= _WhenSubSymbolModified;

            // The removing event is raised while the item is still in the list and not yet
            // disposed.
            RaiseEventOnSubSymbolRemoving(Symbol);

            _InternalList.RemoveAt((int)TheField.FieldOrder);

            Symbol.Dispose();
        }

        void StructureOnFieldMoved(FieldList FromList, uint PreviousOrder, uint NewOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (FromList.IsRemovingFields)
                return;

            var Symbol = _InternalList[(int)PreviousOrder] as FieldSubSymbol;

            // The item is removed and then inserted, so NewOrder is its index after the removal.
            // Moving the item at 0 to 2 in [A,B,C] gives [B,C,A].
            _InternalList.RemoveAt((int)PreviousOrder);
            _InternalList.Insert((int)NewOrder, Symbol);

            // Only structure moves force the modified flag on the moved sub-symbol. Function block
            // moves do not.
            Symbol.ForceModfiedFlag();

            RaiseEventOnSubSymbolMoved(Symbol);
            RaiseEventOnListChanged(Symbol);

        }

        void StructureOnFieldListClear(FieldList FromList)
        {
            foreach(SubSymbol SuSym in this)
            {
                RaiseEventOnSubSymbolRemoving(SuSym);

                SuSym.OnItemModified -= _WhenSubSymbolModified;
                SuSym.Dispose();
            }

            _InternalList.Clear();
        }

        #endregion

        #region Function block sub-symbols

        private bool BuildListForFunctionBlock()
        {
            bool Result = false;
            FunctionBlockDataType AttachedFB = (FunctionBlockDataType)_AttachedType;

            foreach (Field TheField in AttachedFB.InputFields)
            {
                Result = true;

                var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

                NewSubSymbol.OnItemModified += _WhenSubSymbolModified;


                _InternalList.Add(NewSubSymbol);

                OnSubSymbolAdded?.Invoke(NewSubSymbol);
            }

            _InOutFieldsStartIndex = _InternalList.Count; ;

            foreach (Field TheField in AttachedFB.InOutFields)
            {
                Result = true;

                var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

                NewSubSymbol.OnItemModified += _WhenSubSymbolModified;


                _InternalList.Add(NewSubSymbol);

                OnSubSymbolAdded?.Invoke(NewSubSymbol);
            }

            _OutputFieldsStartIndex = _InternalList.Count;

            foreach (Field TheField in AttachedFB.OutputFields)
            {
                Result = true;

                var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

                NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

                _InternalList.Add(NewSubSymbol);

                OnSubSymbolAdded?.Invoke(NewSubSymbol);
            }

            _ParametersStartIndex = _InternalList.Count;

            foreach (Field TheField in AttachedFB.Parameters)
            {
                Result = true;

                var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

                NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

                _InternalList.Add(NewSubSymbol);

                OnSubSymbolAdded?.Invoke(NewSubSymbol);
            }

            return Result;
        }

        private void ForFunctionBlock_OnInputElementAdded(Field TheField)
        {
            var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

            NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

            // An input's own order is already its flat index, because the inputs section always
            // starts at 0. Every later section start moves up by one.
            _InternalList.Insert((int)TheField.FieldOrder, NewSubSymbol);

            _InOutFieldsStartIndex++;
            _OutputFieldsStartIndex++;
            _ParametersStartIndex++;

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        private void ForFunctionBlock_OnInOutElementAdded(Field TheField)
        {
            var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

            NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

            // FieldOrder is the position inside the field's own section, so the section start is
            // added to get the flat index. For example, in/out order 1 with in/outs starting at 2
            // goes to index 3. The later section starts are then moved up by one.
            _InternalList.Insert((int)TheField.FieldOrder + _InOutFieldsStartIndex, NewSubSymbol);

            _OutputFieldsStartIndex++;
            _ParametersStartIndex++;

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        private void ForFunctionBlock_OnOutputElementAdded(Field TheField)
        {
            var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

            NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

            _InternalList.Insert((int)TheField.FieldOrder + _OutputFieldsStartIndex, NewSubSymbol);

            _ParametersStartIndex++;

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        private void ForFunctionBlock_OnParameterElementAdded(Field TheField)
        {
            var NewSubSymbol = new FieldSubSymbol(_Owner, TheField);

            NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

            _InternalList.Insert((int)TheField.FieldOrder + _ParametersStartIndex, NewSubSymbol);

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        private void ForFunctionBlock_OnInputElementRemoving(Field TheField)
        {
            // When the inputs section is empty, its start-of-next-section index is 0, and the
            // removal is ignored. Without this, indexing the list would hit an in/out or throw.
            if (_InternalList.Count == 0 || _InOutFieldsStartIndex == 0)
                return;

            var Symbol = _InternalList[(int)TheField.FieldOrder] as FieldSubSymbol;
            Symbol.OnItemModified -= _WhenSubSymbolModified;

            // The boundaries are lowered before the removing event is raised, so handlers already
            // see the section sizes without this item.
            _InOutFieldsStartIndex--;
            _OutputFieldsStartIndex--;
            _ParametersStartIndex--;

            RaiseEventOnSubSymbolRemoving(Symbol);

            _InternalList.RemoveAt((int)TheField.FieldOrder);

            Symbol.Dispose();
        }

        private void ForFunctionBlock_OnInOutElementRemoving(Field TheField)
        {
            // When the in/outs section is empty, its two boundary indexes are equal, and there is
            // nothing to remove.
            if (_InternalList.Count == 0 || _InOutFieldsStartIndex == _OutputFieldsStartIndex)
                return;

            var Symbol = _InternalList[(int)TheField.FieldOrder + _InOutFieldsStartIndex] as FieldSubSymbol;
            Symbol.OnItemModified -= _WhenSubSymbolModified;

            _OutputFieldsStartIndex--;
            _ParametersStartIndex--;

            RaiseEventOnSubSymbolRemoving(Symbol);

            _InternalList.RemoveAt((int)TheField.FieldOrder + _InOutFieldsStartIndex);

            Symbol.Dispose();
        }

        private void ForFunctionBlock_OnOutputElementRemoving(Field TheField)
        {
            // When the outputs section is empty, it starts at Count, and the removal is ignored.
            if (_InternalList.Count == 0 || _OutputFieldsStartIndex == _InternalList.Count)
                return;

            var Symbol = _InternalList[(int)TheField.FieldOrder + _OutputFieldsStartIndex] as FieldSubSymbol;
            Symbol.OnItemModified -= _WhenSubSymbolModified;

            _ParametersStartIndex--;

            RaiseEventOnSubSymbolRemoving(Symbol);

            _InternalList.RemoveAt((int)TheField.FieldOrder + _OutputFieldsStartIndex);

            Symbol.Dispose();
        }

        private void ForFunctionBlock_OnParameterElementRemoving(Field TheField)
        {
            // When the parameters section is empty, it starts at Count, and the removal is
            // ignored.
            if (_InternalList.Count == 0 || _ParametersStartIndex == _InternalList.Count)
                return;

            var Symbol = _InternalList[(int)TheField.FieldOrder + _ParametersStartIndex] as FieldSubSymbol;
            Symbol.OnItemModified -= _WhenSubSymbolModified;

            RaiseEventOnSubSymbolRemoving(Symbol);

            _InternalList.RemoveAt((int)TheField.FieldOrder + _ParametersStartIndex);

            Symbol.Dispose();
        }

        private void ForFunctionBlock_OnInputFieldMoved(FieldList FromList, uint PreviousOrder, uint NewOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (FromList.IsRemovingFields)
                return;

            var Symbol = _InternalList[(int)PreviousOrder] as FieldSubSymbol;

            _InternalList.RemoveAt((int)PreviousOrder);
            _InternalList.Insert((int)NewOrder, Symbol);

            RaiseEventOnSubSymbolMoved(Symbol);
            RaiseEventOnListChanged(Symbol);
        }

        private void ForFunctionBlock_OnInOutFieldMoved(FieldList FromList, uint PreviousOrder, uint NewOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (FromList.IsRemovingFields)
                return;

            // Moves carry orders local to the section, so the section start is added to both the
            // old and the new position. The section sizes do not change, so no boundary needs
            // adjusting.
            var Symbol = _InternalList[(int)PreviousOrder + _InOutFieldsStartIndex] as FieldSubSymbol;

            _InternalList.RemoveAt((int)PreviousOrder + _InOutFieldsStartIndex);
            _InternalList.Insert((int)NewOrder + _InOutFieldsStartIndex, Symbol);

            RaiseEventOnSubSymbolMoved(Symbol);
            RaiseEventOnListChanged(Symbol);
        }

        private void ForFunctionBlock_OnOutputFieldMoved(FieldList FromList, uint PreviousOrder, uint NewOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (FromList.IsRemovingFields)
                return;

            var Symbol = _InternalList[(int)PreviousOrder + _OutputFieldsStartIndex] as FieldSubSymbol;

            _InternalList.RemoveAt((int)PreviousOrder + _OutputFieldsStartIndex);
            _InternalList.Insert((int)NewOrder + _OutputFieldsStartIndex, Symbol);

            RaiseEventOnSubSymbolMoved(Symbol);
            RaiseEventOnListChanged(Symbol);
        }

        private void ForFunctionBlock_OnParameterFieldMoved(FieldList FromList, uint PreviousOrder, uint NewOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (FromList.IsRemovingFields)
                return;

            var Symbol = _InternalList[(int)PreviousOrder + _ParametersStartIndex] as FieldSubSymbol;

            _InternalList.RemoveAt((int)PreviousOrder + _ParametersStartIndex);
            _InternalList.Insert((int)NewOrder + _ParametersStartIndex, Symbol);

            RaiseEventOnSubSymbolMoved(Symbol);
            RaiseEventOnListChanged(Symbol);
        }
        private void ForFunctionBlock_OnInputFieldListClear(FieldList FromList)
        {
            // This walks backwards from the last input down to index 0. Because of that, each
            // RemoveAt leaves the indexes still to visit unchanged. Each pass also moves every
            // later section start down by one.
            int ListIndex = _InOutFieldsStartIndex - 1;

            for (int i = ListIndex; i >= 0; i--)
            {
                var Symbol = _InternalList[i];

                RaiseEventOnSubSymbolRemoving(Symbol);

                Symbol.OnItemModified -= _WhenSubSymbolModified;

                _InternalList.RemoveAt(i);

                Symbol.Dispose();

                _InOutFieldsStartIndex--;
                _OutputFieldsStartIndex--;
                _ParametersStartIndex--;
            }
        }

        private void ForFunctionBlock_OnInOutFieldListClear(FieldList FromList)
        {
            // This walks backwards through the in/outs only, stopping at their start index, so
            // inputs are left untouched.
            int ListIndex = _OutputFieldsStartIndex -1;

            for(int i = ListIndex;i >= _InOutFieldsStartIndex;i--)
            {
                var Symbol = _InternalList[i];

                RaiseEventOnSubSymbolRemoving(Symbol);

                Symbol.OnItemModified -= _WhenSubSymbolModified;

                _InternalList.RemoveAt(i);

                Symbol.Dispose();

                _OutputFieldsStartIndex--;
                _ParametersStartIndex--;
            }
        }

        private void ForFunctionBlock_OnOutputFieldListClear(FieldList FromList)
        {
            // This goes from the last output down to the outputs start, so the parameters section
            // is left untouched. Each pass lowers the parameters start by one.
            int ListIndex = _ParametersStartIndex - 1;

            for (int i = ListIndex; i >= _OutputFieldsStartIndex; i--)
            {
                var Symbol = _InternalList[i];

                RaiseEventOnSubSymbolRemoving(Symbol);

                Symbol.OnItemModified -= _WhenSubSymbolModified;

                _InternalList.RemoveAt(i);

                Symbol.Dispose();

                _ParametersStartIndex--;
            }
        }

        private void ForFunctionBlock_OnParameterListClear(FieldList FromList)
        {
            int ListIndex = this.Count - 1;

            // This removes only the items from the parameters start to the end of the list,
            // walking backwards so the indexes stay valid during RemoveAt.
            for (int i = ListIndex; i >= _ParametersStartIndex; i--)
            {
                var Symbol = _InternalList[i];

                RaiseEventOnSubSymbolRemoving(Symbol);

                Symbol.OnItemModified -= _WhenSubSymbolModified;

                _InternalList.RemoveAt(i);

                Symbol.Dispose();
            }
        }

        #endregion

        #region Array sub-symbols

        bool BuildListForArray()
        {
            bool Result = false;
            ArrayDataType AttachedArray = (ArrayDataType)_AttachedType;

            if (AttachedArray.Dimensions.Count > 0)
            {
                foreach (ArrayDimension TheDimension in AttachedArray.Dimensions)
                {
                    Result = true;

                    // At bellero every array sub-symbol is created with 0 as its third
                    // argument. Dimensions added later pass their Order instead.
                    var NewSubSymbol = new ArraySubSymbol(_Owner, TheDimension, 0);
                    NewSubSymbol.OnItemModified += _WhenSubSymbolModified;

                    _InternalList.Add(NewSubSymbol);

                    OnSubSymbolAdded?.Invoke(NewSubSymbol);
                }
            }

            return Result;
        }

        private void ForDimensions_OnDimensionRemoving(ArrayDimensionList TheList, ArrayDimension TheDimension)
        {
            ArraySubSymbol Result = null;

            // The sub-symbol is looked up by its attached dimension rather than by position. If
            // none matches, the removing event fires with null and nothing is removed.
            foreach (ArraySubSymbol SuSym in this)
            {
                if (SuSym.AttachedToDimension == TheDimension)
                {
                    Result = SuSym;
                    break;
                }
            }

            RaiseEventOnSubSymbolRemoving(Result);
            _InternalList.Remove(Result);
        }

        private void ForDimensions_OnDimensionAdded(ArrayDimensionList TheList, ArrayDimension TheDimension)
        {
            var NewSubSymbol = new ArraySubSymbol(_Owner, TheDimension, TheDimension.Order);
            NewSubSymbol.OnItemModified += _WhenSubSymbolModified.Invoke;

            // The dimension's Order is used as the flat index, so it must lie between 0 and Count.
            _InternalList.Insert(TheDimension.Order, NewSubSymbol);

            RaiseEventOnSubSymbolAdded(NewSubSymbol);
        }

        #endregion

        #region event handler

        private void RaiseEventOnListChanged(IItemCommonProperties TheItem)
        {
            OnListChanged?.Invoke((SubSymbol)TheItem);
        }

        private void RaiseEventOnSubSymbolMoved(SymbolsListItem TheItem)
        {
            OnSubSymbolMoved?.Invoke((SubSymbol)TheItem);
        }
        private void RaiseEventOnSubSymbolRemoving(SymbolsListItem TheItem)
        {
            // A null item is passed through as null, because the array removal can report a
            // dimension that has no sub-symbol.
            if (OnSubSymbolRemoving != null)
            {
                if (TheItem != null)
                    OnSubSymbolRemoving.Invoke((SubSymbol)TheItem);
                else
                    OnSubSymbolRemoving.Invoke(null);
            }

            // Every removal also raises OnListChanged, after the removing event.
            RaiseEventOnListChanged(TheItem);
        }

        private void RaiseEventOnSubSymbolAdded(SymbolsListItem TheItem)
        {
            OnSubSymbolAdded?.Invoke((SubSymbol)TheItem);
            // Every addition raises OnSubSymbolAdded and then OnListChanged. The bulk build
            // methods invoke only OnSubSymbolAdded per item and signal the list change once at the
            // end.
            RaiseEventOnListChanged(TheItem);
        }

        private void TheField_OnFieldOrderChanged(Field TheField, uint PreviousOrder)
        {
            //
            // We ignore this even when we know that the list is currently removing fields, since it means
            // we are destroying the list, and we don't want to remove and insert as we're doing it below.
            //
            if (TheField.OwnerList.IsRemovingFields)
                return;

            int NewOrder = (int)TheField.FieldOrder;

            FieldSubSymbol MovedItem = _InternalList[(int)PreviousOrder] as FieldSubSymbol;
            FieldSubSymbol Victim = _InternalList[NewOrder] as FieldSubSymbol;

            // When the item at the new position already carries that order, the list is taken as
            // being in step already and nothing is moved.
            if (Victim.AttachedToField.FieldOrder == NewOrder)
                return;

            _InternalList.RemoveAt((int)PreviousOrder);
            _InternalList.Insert(NewOrder, MovedItem);
        }

        private void AttachToDataType()
        {
            _AttachedType.OnDataTypeReplaced += WhenDataTypeReplaced;

            switch (_AttachedType.Kind)
            {
                case ComplexDataTypeKind.Structure:

                    StructureDataType TheStructure = (StructureDataType)_AttachedType;
                    TheStructure.Fields.OnElementAdded += ForStructure_OnElementAdded;
                    TheStructure.Fields.OnElementRemoving += ForStructure_OnElementRemoving;
                    TheStructure.Fields.OnFieldMoved += StructureOnFieldMoved;
                    TheStructure.Fields.OnFieldListClear += StructureOnFieldListClear;

                    break;

                case ComplexDataTypeKind.FunctionBlock:

                    FunctionBlockDataType TheFunctionBlock = (FunctionBlockDataType)_AttachedType;

                    TheFunctionBlock.InputFields.OnElementAdded += ForFunctionBlock_OnInputElementAdded;
                    TheFunctionBlock.InOutFields.OnElementAdded += ForFunctionBlock_OnInOutElementAdded;
                    TheFunctionBlock.OutputFields.OnElementAdded += ForFunctionBlock_OnOutputElementAdded;
                    TheFunctionBlock.Parameters.OnElementAdded += ForFunctionBlock_OnParameterElementAdded;

                    TheFunctionBlock.InputFields.OnElementRemoving += ForFunctionBlock_OnInputElementRemoving;
                    TheFunctionBlock.InOutFields.OnElementRemoving += ForFunctionBlock_OnInOutElementRemoving;
                    TheFunctionBlock.OutputFields.OnElementRemoving += ForFunctionBlock_OnOutputElementRemoving;
                    TheFunctionBlock.Parameters.OnElementRemoving += ForFunctionBlock_OnParameterElementRemoving;

                    TheFunctionBlock.InputFields.OnFieldMoved += ForFunctionBlock_OnInputFieldMoved;
                    TheFunctionBlock.InOutFields.OnFieldMoved += ForFunctionBlock_OnInOutFieldMoved;
                    TheFunctionBlock.OutputFields.OnFieldMoved += ForFunctionBlock_OnOutputFieldMoved;
                    TheFunctionBlock.Parameters.OnFieldMoved += ForFunctionBlock_OnParameterFieldMoved;

                    TheFunctionBlock.InputFields.OnFieldListClear += ForFunctionBlock_OnInputFieldListClear;
                    TheFunctionBlock.InOutFields.OnFieldListClear += ForFunctionBlock_OnInOutFieldListClear;
                    TheFunctionBlock.OutputFields.OnFieldListClear += ForFunctionBlock_OnOutputFieldListClear;
                    TheFunctionBlock.Parameters.OnFieldListClear += ForFunctionBlock_OnParameterListClear;
                    break;

                case ComplexDataTypeKind.Array:

                    ArrayDataType TheArray = (ArrayDataType)_AttachedType;
                    TheArray.Dimensions.OnDimensionAdded += ForDimensions_OnDimensionAdded;
                    TheArray.Dimensions.OnDimensionRemoving += ForDimensions_OnDimensionRemoving;
                    break;
            }

        }

        private void DetachFromDataType()
        {
            _AttachedType.OnDataTypeReplaced -= WhenDataTypeReplaced;

            switch (_AttachedType.Kind)
            {
                case ComplexDataTypeKind.Structure:

                    StructureDataType TheStructure = (StructureDataType)_AttachedType;
                    TheStructure.Fields.OnElementAdded -= ForStructure_OnElementAdded;
                    TheStructure.Fields.OnElementRemoving -= ForStructure_OnElementRemoving;
                    TheStructure.Fields.OnFieldMoved -= StructureOnFieldMoved;
                    TheStructure.Fields.OnFieldListClear -= StructureOnFieldListClear;

                    break;

                case ComplexDataTypeKind.FunctionBlock:

                    FunctionBlockDataType TheFunctionBlock = (FunctionBlockDataType)_AttachedType;

                    TheFunctionBlock.InputFields.OnElementAdded -= ForFunctionBlock_OnInputElementAdded;
                    TheFunctionBlock.InOutFields.OnElementAdded -= ForFunctionBlock_OnInOutElementAdded;
                    TheFunctionBlock.OutputFields.OnElementAdded -= ForFunctionBlock_OnOutputElementAdded;
                    TheFunctionBlock.Parameters.OnElementAdded -= ForFunctionBlock_OnParameterElementAdded;

                    TheFunctionBlock.InputFields.OnElementRemoving -= ForFunctionBlock_OnInputElementRemoving;
                    TheFunctionBlock.InOutFields.OnElementRemoving -= ForFunctionBlock_OnInOutElementRemoving;
                    TheFunctionBlock.OutputFields.OnElementRemoving -= ForFunctionBlock_OnOutputElementRemoving;
                    TheFunctionBlock.Parameters.OnElementRemoving -= ForFunctionBlock_OnParameterElementRemoving;

                    TheFunctionBlock.InputFields.OnFieldMoved -= ForFunctionBlock_OnInputFieldMoved;
                    TheFunctionBlock.InOutFields.OnFieldMoved -= ForFunctionBlock_OnInOutFieldMoved;
                    TheFunctionBlock.OutputFields.OnFieldMoved -= ForFunctionBlock_OnOutputFieldMoved;
                    TheFunctionBlock.Parameters.OnFieldMoved -= ForFunctionBlock_OnParameterFieldMoved;

                    TheFunctionBlock.InputFields.OnFieldListClear -= ForFunctionBlock_OnInputFieldListClear;
                    TheFunctionBlock.InOutFields.OnFieldListClear -= ForFunctionBlock_OnInOutFieldListClear;
                    TheFunctionBlock.OutputFields.OnFieldListClear -= ForFunctionBlock_OnOutputFieldListClear;
                    TheFunctionBlock.Parameters.OnFieldListClear -= ForFunctionBlock_OnParameterListClear;

                    break;

                case ComplexDataTypeKind.Array:

                    ArrayDataType TheArray = (ArrayDataType)_AttachedType;
                    TheArray.Dimensions.OnDimensionAdded -= ForDimensions_OnDimensionAdded;
                    TheArray.Dimensions.OnDimensionRemoving -= ForDimensions_OnDimensionRemoving;
                    break;
            }
        }

        #endregion

        #region Event handlers

        private void WhenDataTypeReplaced(DataTypeBase CurrentDataType, DataTypeBase ByNewDataType)
        {
            if (_Disposed)
                return;
            
            // While the owner's link update is in progress, replacements are ignored and the list
            // keeps its current items.
            if (_Owner.AttachedToLink.State != SymbolsLinkState.UpdateInProgress)
            {
                ClearList();

                // The new type is attached only if it is a structure, function block or array. For
                // any other kind the list is left cleared.
                switch (ByNewDataType.Kind)
                {
                    case ComplexDataTypeKind.Structure:
                    case ComplexDataTypeKind.FunctionBlock:
                    case ComplexDataTypeKind.Array:

                        AttachedType = ByNewDataType;

                        break;
                }
            }
        }

        #endregion
    }


}
