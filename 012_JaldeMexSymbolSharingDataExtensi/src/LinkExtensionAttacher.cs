/*
 * Keeps an extension object on every group, data type, symbol and sub-symbol of the monitored
 * lists, each one built by the derived class's OnCreateExtension. Assigning ForDataTypeList or
 * ForSymbolList walks that list once, recursing through groups and managed sub-symbol trees to set
 * each ItemExtension. It then subscribes to the list's added and removing events so later items
 * are handled the same way, and detaching reverses each step and sets ItemExtension to null. The
 * two constructor flags decide which of the two lists may be monitored at all, and Dispose (also
 * reached from the finalizer) detaches whatever is still monitored.
 */
using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
    /// <summary>
    /// This class can be used to attach extension to Link, DataTypeList or SymbolList.
    /// To use, derive your own LinkExtensionAttacher class and override OnCreateExtension.
    /// </summary>
    public abstract class LinkExtensionAttacher : IDisposable
    {
        #region Properties
        /// <summary>
        /// Currently monitored lists; a non-null one has had extensions set on its items and
        /// handlers hooked on it and on every nested list, so it must go through the matching
        /// Detach method before being replaced or cleared.
        /// </summary>
        private DataTypeList _MonitoredDataTypeList;
        private SymbolList _MonitoredSymbolList;
        /// <summary>
        /// Fixed at construction; when false, the matching For... setter ignores every assignment,
        /// so that getter stays null and nothing of that kind is ever attached.
        /// </summary>
        private bool _ManageDataTypes;
        private bool _ManageSymbols;


        #endregion Properties

        #region Events and abstract implementation method
        /// <summary>
        /// Returns the extension to attach to the ForItem
        /// </summary>
        /// <param name="ForItem"></param>
        /// <returns></returns>
        protected abstract IItemExtension OnCreateExtension(IItemCommonProperties ForItem);

        #endregion

        #region constructor and destructor
        /// <summary>
        /// Create an extension attacher
        /// </summary>
        public LinkExtensionAttacher(bool ManageDataTypes, bool ManageSymbols)
        {
            _ManageDataTypes = ManageDataTypes;
            _ManageSymbols = ManageSymbols;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LinkExtensionAttacher()
        {
            // Finalization goes through the same detach path as an explicit Dispose.
            Dispose();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Set or Get the DataTypeList to attach the extension
        /// </summary>
        public DataTypeList ForDataTypeList
        {
            get { return _MonitoredDataTypeList; }
            set
            {
                // An assignment is dropped silently, not rejected, when data types were not
                // enabled in the constructor.
                if (!_ManageDataTypes)
                {
                    return;
                }

                // Assigning the list already monitored is a no-op, so its items keep their current
                // extensions instead of having them recreated.
                if (_MonitoredDataTypeList != value)
                {
                    // The old list is fully detached before the new one is attached, so assigning
                    // null only detaches.
                    if (_MonitoredDataTypeList != null)
                    {
                        DetachFromExistingDataTypeList(_MonitoredDataTypeList);
                        _MonitoredDataTypeList = null;
                    }

                    _MonitoredDataTypeList = value;
                    if (_MonitoredDataTypeList != null)
                    {
                        AttachToExistingDataTypeList(_MonitoredDataTypeList);
                    }
                }
            }
        }
        /// <summary>
        /// Set or Get the SymbolList to attach the extention
        /// </summary>
        public SymbolList ForSymbolList
        {
            get { return _MonitoredSymbolList; }
            set
            {
                // Same gating, same-instance check and detach-then-attach order as
                // ForDataTypeList, applied to symbols.
                if (!_ManageSymbols)
                {
                    return;
                }
                if (_MonitoredSymbolList != value)
                {
                    if (_MonitoredSymbolList != null)
                    {
                        DetachFromExistingSymbolList(_MonitoredSymbolList);
                        _MonitoredSymbolList = null;
                    }

                    _MonitoredSymbolList = value;
                    if (_MonitoredSymbolList != null)
                    {
                        AttachToExistingSymbolList(_MonitoredSymbolList);
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Detach all the Extension from Symbols, DataTypes or DataTypeGroup or SymbolsGroup
        /// </summary>
        public void Dispose()
        {
            // Each list is detached and its field cleared, so a second call finds both fields null
            // and does nothing.
            if (_MonitoredDataTypeList != null)
            {
                DetachFromExistingDataTypeList(_MonitoredDataTypeList);
                _MonitoredDataTypeList = null;
            }
            if (_MonitoredSymbolList != null)
            {
                DetachFromExistingSymbolList(_MonitoredSymbolList);
                _MonitoredSymbolList = null;
            }
        }
        #endregion

        #region DataTypeList

        /// <summary>
        /// attach to all elements of a DataTypeList
        /// </summary>
        /// <param name="TheDataTypeList"></param>
        private void AttachToExistingDataTypeList(DataTypeList TheDataTypeList)
        {
            // A group recurses into its nested DataTypes list, which then gets its own added and
            // removing subscriptions; every other item is treated as a data type.
            foreach (DataTypeListItem Item in TheDataTypeList)
            {
                if (Item is DataTypesGroup)
                    AttachToADataTypeGroup(Item as DataTypesGroup);
                else
                    AttachToDataType(Item as DataTypeBase);
            }
            // Handlers are hooked after the existing items are processed, so items present now are
            // attached by the loop and only later additions by the handler.
            TheDataTypeList.OnElementAdded += new DataTypesListEventHandler(DataTypeList_OnElementAdded);
            TheDataTypeList.OnElementRemoving += new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
        }
        private void DetachFromExistingDataTypeList(DataTypeList TheDataTypeList)
        {
            foreach (DataTypeListItem Item in TheDataTypeList)
            {
                if (Item is DataTypesGroup)
                    DetachFromDataTypeGroup(Item as DataTypesGroup);
                else
                    DetachFromDataType(Item as DataTypeBase);
            }
            // Removal uses new delegates for the same method and target, which C# treats as equal
            // to the ones added, so the earlier subscriptions are removed.
            TheDataTypeList.OnElementAdded -= new DataTypesListEventHandler(DataTypeList_OnElementAdded);
            TheDataTypeList.OnElementRemoving -= new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
        }

        private void AttachToADataTypeGroup(DataTypesGroup TheGroup)
        {
            // The group gets its own extension before its children are attached; detaching clears
            // the group's extension first in the same way.
            TheGroup.ItemExtension = OnCreateExtension(TheGroup);
            AttachToExistingDataTypeList(TheGroup.DataTypes);
        }
        private void DetachFromDataTypeGroup(DataTypesGroup TheGroup)
        {
            TheGroup.ItemExtension = null;
            DetachFromExistingDataTypeList(TheGroup.DataTypes);
        }

        private void AttachToDataType(DataTypeBase ADataType)
        {
            ADataType.ItemExtension = OnCreateExtension(ADataType);
            AttachToDataTypeSubElement(ADataType);
        }
        private void DetachFromDataType(DataTypeBase ADataType)
        {
            ADataType.ItemExtension = null;
            DetachFromDataTypeSubElement(ADataType);
        }

        private void AttachToDataTypeSubElement(DataTypeBase TheDataType)
        {
        }
        private void DetachFromDataTypeSubElement(DataTypeBase TheDataType)
        {
        }

        private void DataTypeList_OnElementAdded(DataTypeList TheList, IItemCommonProperties TheItem)
        {
            // While an item's owner is changing, both the added and removing handlers return
            // early, so an item moved between lists keeps the extension it already has instead of
            // having it cleared and recreated.
            if(TheItem.OwnerIsChanging)
                return;
            DataTypeListItem Item = TheItem as DataTypeListItem;
            if (Item is DataTypesGroup)
                AttachToADataTypeGroup(Item as DataTypesGroup);
            else
                AttachToDataType(Item as DataTypeBase);
        }
        private void DataTypeList_OnElementRemoving(DataTypeList TheList, IItemCommonProperties TheItem)
        {
            if (TheItem.OwnerIsChanging)
                return;
            DataTypeListItem Item = TheItem as DataTypeListItem;
            if (Item is DataTypesGroup)
                DetachFromDataTypeGroup(Item as DataTypesGroup);
            else
                DetachFromDataType(Item as DataTypeBase);
        }

        private void DataTypeGroup_OnParentGroupChanged(IItemCommonProperties TheItem)
        {
        }

        private void DataTypeList_OnGroupOwnerChanged(DataTypeBase TheDataType)
        {
        }
        #endregion DataTypeList

        #region DataType Fields
        private void Fields_OnElementAdded(Field TheField)
        {
        }
        private void Fields_OnElementRemoving(Field TheField)
        {
        }
        #endregion DataType Fields

        #region SymbolList
        /// <summary>
        /// attach to all elements of a SymbolList
        /// </summary>
        /// <param name="TheSymbolList"></param>
        private void AttachToExistingSymbolList(SymbolList TheSymbolList)
        {
            // Same walk as for data types: symbol groups recurse into their Symbols list, other
            // items are attached as symbols, then the list's events are hooked.
            foreach (SymbolsListItem Item in TheSymbolList)
            {
                if (Item is SymbolsGroup)
                    AttachToASymbolsGroup(Item as SymbolsGroup);
                else
                    AttachToSymbol(Item as Symbol);
            }
            TheSymbolList.OnElementAdded += new SymbolListEventHandler(SymbolList_OnElementAdded);
            TheSymbolList.OnElementRemoving += new SymbolListEventHandler(SymbolList_OnElementRemoving);
        }
        private void DetachFromExistingSymbolList(SymbolList TheSymbolList)
        {
            foreach (SymbolsListItem Item in TheSymbolList)
            {
                if (Item is SymbolsGroup)
                    DetachFromSymbolsGroup(Item as SymbolsGroup);
                else
                    DetachFromASymbol(Item as Symbol);
            }
            TheSymbolList.OnElementAdded -= new SymbolListEventHandler(SymbolList_OnElementAdded);
            TheSymbolList.OnElementRemoving -= new SymbolListEventHandler(SymbolList_OnElementRemoving);
        }

        private void AttachToASymbolsGroup(SymbolsGroup TheGroup)
        {
            TheGroup.ItemExtension = OnCreateExtension(TheGroup);
            AttachToExistingSymbolList(TheGroup.Symbols);
        }
        private void DetachFromSymbolsGroup(SymbolsGroup TheGroup)
        {
            TheGroup.ItemExtension = null;
            DetachFromExistingSymbolList(TheGroup.Symbols);
        }

        private void AttachToSymbol(Symbol TheSymbol)
        {
            // Besides the extension and any managed sub-symbol tree, each symbol is watched for
            // changes to ManageSubElements so its sub-symbols can be attached or detached when
            // that flag flips.
            TheSymbol.ItemExtension = OnCreateExtension(TheSymbol);
            AttachToSubSymbols(TheSymbol);
            TheSymbol.OnManageSubElementsChanged += new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
        }
        private void DetachFromASymbol(Symbol TheSymbol)
        {
            // Clears the extension, then the sub-symbol tree only if ManageSubElements is set,
            // then unhooks the flag handler.
            TheSymbol.ItemExtension = null;
            DetachFromSubSymbols(TheSymbol);
            TheSymbol.OnManageSubElementsChanged -= new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
        }

        private void SymbolList_OnElementAdded(SymbolList TheList, IItemCommonProperties TheItem)
        {
            // Same owner-change guard as for data types.
            if(TheItem.OwnerIsChanging)
                return;
            SymbolsListItem Item = TheItem as SymbolsListItem;
            if (Item is SymbolsGroup)
                AttachToASymbolsGroup(Item as SymbolsGroup);
            else
                AttachToSymbol(Item as Symbol);
        }
        private void SymbolList_OnElementRemoving(SymbolList TheList, IItemCommonProperties TheItem)
        {
            if (TheItem.OwnerIsChanging)
                return;
            SymbolsListItem Item = TheItem as SymbolsListItem;
            if (Item is SymbolsGroup)
                DetachFromSymbolsGroup(Item as SymbolsGroup);
            else
                DetachFromASymbol(Item as Symbol);
        }
        private void SymbolsGroup_OnGroupOwnerChanged(SymbolsGroup TheItem)
        {
        }
        private void SymbolListItem_OnGroupOwnerChanged(IItemCommonProperties TheItem)
        {
        }
        #endregion SymbolList

        #region Symbol subElement
        private void AttachToSubSymbols(SymbolBase TheSymbolBase)
        {
            // Sub-symbols are attached only when ManageSubElements is true; otherwise neither the
            // children nor the sub-symbol list events are touched.
            if(TheSymbolBase.ManageSubElements)
            {
                foreach (SubSymbol ThisSubSymbol in TheSymbolBase.SubSymbols)
                {
                    ThisSubSymbol.ItemExtension = OnCreateExtension(ThisSubSymbol);
                    // Recursion covers deeper levels: each sub-symbol is itself a SymbolBase, so
                    // its own children are attached only if its own flag is set, and it is watched
                    // for that flag changing.
                    AttachToSubSymbols(ThisSubSymbol);
                    ThisSubSymbol.OnManageSubElementsChanged+=new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
                }
                TheSymbolBase.SubSymbols.OnSubSymbolAdded += new SubSymbolListEventHandler(SubSymbols_OnSubSymbolAdded);
                TheSymbolBase.SubSymbols.OnSubSymbolRemoving+=new SubSymbolListEventHandler(SubSymbols_OnSubSymbolRemoving);
            }

        }
        private void DetachFromSubSymbols(SymbolBase TheSymbolBase)
        {
            // The flag is checked so that only a tree AttachToSubSymbols would have built is torn
            // down.
            if(TheSymbolBase.ManageSubElements)
            {
                DetachSubSymbolTree(TheSymbolBase);
            }
        }
        /// <summary>
        /// Unlike DetachFromSubSymbols this does not check the flag, which the change handler
        /// needs: once ManageSubElements has become false, the guarded version would skip a tree
        /// that is still attached. Nested levels still go through the guarded version.
        /// </summary>
        private void DetachSubSymbolTree(SymbolBase TheSymbolBase)
        {
            foreach (SubSymbol ThisSubSymbol in TheSymbolBase.SubSymbols)
            {
                ThisSubSymbol.ItemExtension = null;
                DetachFromSubSymbols(ThisSubSymbol);
                ThisSubSymbol.OnManageSubElementsChanged-=new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
            }
            TheSymbolBase.SubSymbols.OnSubSymbolAdded -= new SubSymbolListEventHandler(SubSymbols_OnSubSymbolAdded);
            TheSymbolBase.SubSymbols.OnSubSymbolRemoving -= new SubSymbolListEventHandler(SubSymbols_OnSubSymbolRemoving);
        }

        /// <summary>
        /// A sub-symbol added later gets the same treatment as those found during the initial walk.
        /// </summary>
        private void SubSymbols_OnSubSymbolAdded(SubSymbol TheSubSymbol)
        {
            TheSubSymbol.ItemExtension = OnCreateExtension(TheSubSymbol);
            AttachToSubSymbols(TheSubSymbol);
            TheSubSymbol.OnManageSubElementsChanged += new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
        }
        private void SubSymbols_OnSubSymbolRemoving(SubSymbol TheSubSymbol)
        {
            TheSubSymbol.ItemExtension = null;
            DetachFromSubSymbols(TheSubSymbol);
            TheSubSymbol.OnManageSubElementsChanged -= new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
        }

        /// <summary>
        /// Shared by symbols and sub-symbols; the sender is read as SymbolBase and the new flag
        /// value picks attach or detach. Only the children change: the item's own extension and
        /// this handler stay in place.
        /// </summary>
        private void TheSymbol_OnManageSubElementsChanged(IItemCommonProperties TheItem)
        {
            SymbolBase ThisSubSymbol = TheItem as SymbolBase;
            if (ThisSubSymbol.ManageSubElements)
            {
                AttachToSubSymbols(ThisSubSymbol);
            }
            else
            {
                DetachSubSymbolTree(ThisSubSymbol);
            }
        }
        #endregion Symbol subElement
    }
}
