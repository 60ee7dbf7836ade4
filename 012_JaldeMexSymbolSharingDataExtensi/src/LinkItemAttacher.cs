/*
 * Mirrors the contents of a data type list and a symbol list into a subclass by calling its
 * OnCreateItem and OnDeleteItem hooks. Assigning ForDataTypeList or ForSymbolList walks the
 * existing groups and items, recursing into nested group lists and, for symbols whose
 * ManageSubElements is set, into sub-symbols. It then subscribes to the lists' add and remove
 * events so later changes reach the same hooks. Replacing a list, assigning null or calling
 * Dispose unsubscribes from the previous list and walks it again with the detach methods. The
 * constructor flags decide which of the two lists can be assigned at all.
 */
using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.DataExtension
{
	public delegate IItemExtension ItemExtensionProviderEventhandler(IItemExtensionType ForExtensionType);

	/// <summary>
	/// This abstract class allows you to pattern objects to any item 
	/// performed in a SymbolSharing link to manage automatically 
	/// and without code from a GUI, creation and deletion of those new IItemExtensionPatterns.
	/// </summary>
	public abstract class LinkItemAttacher : IDisposable
	{
		/// <summary>
		/// Lists currently being watched; null means nothing is attached, and a non-null list has
		/// this instance's handlers subscribed until it is replaced or disposed.
		/// </summary>
		private DataTypeList _MonitoredDataTypeList;
		private SymbolList _MonitoredSymbolList;
		/// <summary>
		/// Fixed at construction; when false the matching setter ignores every assignment, so that
		/// list stays null and no hooks fire for it.
		/// </summary>
		private bool _ManageDataTypes;
		private bool _ManageSymbols;

		/// <summary>
		/// Called for each group, data type, symbol or sub-symbol as it is attached, whether it was
		/// already in a list when assigned or was added later.
		/// </summary>
		protected abstract void OnCreateItem(IItemCommonProperties ForItem);

		protected abstract void OnModifyItem(IItemCommonProperties ForItem);

		/// <summary>
		/// Called for groups and sub-symbols as they are detached or removed.
		/// </summary>
		protected abstract void OnDeleteItem(IItemCommonProperties ForItem);
		public LinkItemAttacher(bool ManageDataTypes, bool ManageSymbols)
		{
			_ManageDataTypes = ManageDataTypes;
			_ManageSymbols = ManageSymbols;
		}

		~LinkItemAttacher()
		{
			Dispose();
		}

		public DataTypeList ForDataTypeList{
			get {
				return _MonitoredDataTypeList;
			}

			// Assigning the same list does nothing; assigning another detaches the old one first,
			// so its handlers are gone before the new list's items are announced, and assigning
			// null only detaches.
			set {
				if (!(_ManageDataTypes))
					return;
				if (_MonitoredDataTypeList != value)
				{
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

		public SymbolList ForSymbolList{
			get {
				return _MonitoredSymbolList;
			}

			// Same detach-then-attach order as ForDataTypeList, gated by the symbols flag instead.
			set {
				if (!(_ManageSymbols))
					return;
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

		/// <summary>
		/// Detaches both lists with the same walks a setter uses on null, regardless of the
		/// constructor flags; a second call finds both fields null and does nothing.
		/// </summary>
		public void Dispose()
		{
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

		private void AttachToExistingDataTypeList(DataTypeList TheDataTypeList)
		{
			foreach (DataTypeListItem ANode in TheDataTypeList) 
			{
				// A group goes through AttachToADataTypeGroup, which also subscribes to the
				// group's own list, so every nested list in the tree gets its own handlers.
				if (ANode is DataTypesGroup)
					AttachToADataTypeGroup(((DataTypesGroup)ANode));
				else
					AttachToDataType(((DataTypeBase)ANode));
			}
			TheDataTypeList.OnElementAdded += new DataTypesListEventHandler(DataTypeList_OnElementAdded);
			TheDataTypeList.OnElementRemoving += new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
		}

		private void DetachFromExistingDataTypeList(DataTypeList TheDataTypeList)
		{
			foreach (DataTypeListItem ANode in TheDataTypeList) 
			{
				if (ANode is DataTypesGroup)
					DetachFromDataTypeGroup(((DataTypesGroup)ANode));
				else
					DetachFromDataType(((DataTypeBase)ANode));
			}
			// A fresh delegate still removes the earlier subscription because delegates compare
			// equal when they wrap the same method on the same instance.
			TheDataTypeList.OnElementAdded -= new DataTypesListEventHandler(DataTypeList_OnElementAdded);
			TheDataTypeList.OnElementRemoving -= new DataTypesListEventHandler(DataTypeList_OnElementRemoving);
		}

		private void AttachToADataTypeGroup(DataTypesGroup TheGroup)
		{
			// The group is announced before its members, so a subclass sees a parent before its
			// children.
			OnCreateItem(TheGroup);
			AttachToExistingDataTypeList(TheGroup.DataTypes);
		}

		private void DetachFromDataTypeGroup(DataTypesGroup TheGroup)
		{
			OnDeleteItem(TheGroup);
			DetachFromExistingDataTypeList(TheGroup.DataTypes);
		}

		private void AttachToDataType(DataTypeBase ADataType)
		{
			OnCreateItem(ADataType);
			AttachToDataTypeSubElement(ADataType);
		}

		private void DetachFromDataType(DataTypeBase ADataType)
		{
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
			// An item whose owner is changing is being moved rather than added, so it is not
			// announced; the removing handler skips it the same way, leaving its attachment
			// unchanged.
			if (TheItem.OwnerIsChanging)
				return;
			if (TheItem is DataTypesGroup)
				AttachToADataTypeGroup(((DataTypesGroup)TheItem));
			else
				AttachToDataType(((DataTypeBase)TheItem));
		}

		private void DataTypeList_OnElementRemoving(DataTypeList TheList, IItemCommonProperties TheItem)
		{
			if (TheItem.OwnerIsChanging)
				return;
			if (TheItem is DataTypesGroup)
				DetachFromDataTypeGroup(((DataTypesGroup)TheItem));
			else
				DetachFromDataType(((DataTypeBase)TheItem));
		}

		private void DataTypeGroup_OnParentGroupChanged(IItemCommonProperties TheItem)
		{
		}

		private void DataTypeList_OnGroupOwnerChanged(DataTypeBase TheDataType)
		{
		}

		private void Fields_OnElementAdded(Field TheField)
		{
			OnCreateItem(TheField);
		}

		private void Fields_OnElementRemoving(Field TheField)
		{
			OnDeleteItem(TheField);
		}

		private void AttachToExistingSymbolList(SymbolList TheSymbolList)
		{
			foreach (SymbolsListItem ANode in TheSymbolList) 
			{
				if (ANode is SymbolsGroup)
					AttachToASymbolsGroup(((SymbolsGroup)ANode));
				else
					AttachToSymbol(((Symbol)ANode));
			}
			TheSymbolList.OnElementAdded += new SymbolListEventHandler(SymbolList_OnElementAdded);
			TheSymbolList.OnElementRemoving += new SymbolListEventHandler(SymbolList_OnElementRemoving);
		}

		private void DetachFromExistingSymbolList(SymbolList TheSymbolList)
		{
			foreach (SymbolsListItem Anode in TheSymbolList) 
			{
				if (Anode is SymbolsGroup)
					DetachFromSymbolsGroup(((SymbolsGroup)Anode));
				else
					DetachFromASymbol(((Symbol)Anode));
			}
			TheSymbolList.OnElementAdded -= new SymbolListEventHandler(SymbolList_OnElementAdded);
			TheSymbolList.OnElementRemoving -= new SymbolListEventHandler(SymbolList_OnElementRemoving);
		}

		private void AttachToASymbolsGroup(SymbolsGroup TheGroup)
		{
			OnCreateItem(TheGroup);
			AttachToExistingSymbolList(TheGroup.Symbols);
		}

		private void DetachFromSymbolsGroup(SymbolsGroup TheGroup)
		{
			OnDeleteItem(TheGroup);
			DetachFromExistingSymbolList(TheGroup.Symbols);
		}

		private void AttachToSymbol(Symbol TheSymbol)
		{
			OnCreateItem(TheSymbol);
			AttachToSubSymbols(TheSymbol);
			// Subscribing to the flag's change lets a later toggle of ManageSubElements attach or
			// detach the sub-symbols.
			TheSymbol.OnManageSubElementsChanged += new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
		}

		private void DetachFromASymbol(Symbol TheSymbol)
		{
			// The extension is cleared here, while the sub-symbols are reported through
			// OnDeleteItem by DetachFromSubSymbols.
			TheSymbol.ItemExtension = null;
			DetachFromSubSymbols(TheSymbol);
			TheSymbol.OnManageSubElementsChanged -= new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
		}

		private void SymbolList_OnElementAdded(SymbolList TheList, IItemCommonProperties TheItem)
		{
			if (TheItem.OwnerIsChanging)
				return;
			if (TheItem is SymbolsGroup)
				AttachToASymbolsGroup(((SymbolsGroup)TheItem));
			else
				AttachToSymbol(((Symbol)TheItem));
		}

		private void SymbolList_OnElementRemoving(SymbolList TheList, IItemCommonProperties TheItem)
		{
			if (TheItem.OwnerIsChanging)
				return;
			if (TheItem is SymbolsGroup)
				DetachFromSymbolsGroup(((SymbolsGroup)TheItem));
			else
				DetachFromASymbol(((Symbol)TheItem));
		}

		private void SymbolsGroup_OnGroupOwnerChanged(SymbolsGroup TheItem)
		{
		}

		private void SymbolListItem_OnGroupOwnerChanged(IItemCommonProperties TheItem)
		{
		}

		private void AttachToSubSymbols(SymbolBase TheSymbolBase)
		{
			// With ManageSubElements false nothing is announced or subscribed, so the sub-symbols
			// stay unseen until the flag turns on.
			if (TheSymbolBase.ManageSubElements)
			{
				foreach (SubSymbol ASub in TheSymbolBase.SubSymbols) 
				{
					OnCreateItem(ASub);	
					// Recursion reaches sub-symbols of sub-symbols, each level gated by its own
					// ManageSubElements flag.
					AttachToSubSymbols(ASub);
					ASub.OnManageSubElementsChanged  += new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
				}
				TheSymbolBase.SubSymbols.OnSubSymbolAdded += new SubSymbolListEventHandler(SubSymbols_OnSubSymbolAdded);
				TheSymbolBase.SubSymbols.OnSubSymbolRemoving += new SubSymbolListEventHandler(SubSymbols_OnSubSymbolRemoving);
			}	
		}

		private void DetachFromSubSymbols(SymbolBase TheSymbolBase)
		{
			if (TheSymbolBase.ManageSubElements)
				DetachFromSubSymbolsAlways(TheSymbolBase);
		}

		/// <summary>
		/// Skips the flag test because it is also called right after ManageSubElements turns false,
		/// when DetachFromSubSymbols would do nothing and leave the handlers subscribed.
		/// </summary>
		private void DetachFromSubSymbolsAlways(SymbolBase TheSymbolBase)
		{
			{
				foreach (SubSymbol ASub in TheSymbolBase.SubSymbols) 
				{
					OnDeleteItem(ASub);	
					DetachFromSubSymbols(ASub);
					ASub.OnManageSubElementsChanged  -= new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
				}
				TheSymbolBase.SubSymbols.OnSubSymbolAdded -= new SubSymbolListEventHandler(SubSymbols_OnSubSymbolAdded);
				TheSymbolBase.SubSymbols.OnSubSymbolRemoving -= new SubSymbolListEventHandler(SubSymbols_OnSubSymbolRemoving);
			}	
		}

		private void SubSymbols_OnSubSymbolAdded(SubSymbol TheSubSymbol)
		{
				OnCreateItem(TheSubSymbol);	
				AttachToSubSymbols(TheSubSymbol);
				TheSubSymbol.OnManageSubElementsChanged  += new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
		}

		private void SubSymbols_OnSubSymbolRemoving(SubSymbol TheSubSymbol)
		{
			OnDeleteItem(TheSubSymbol);	
			DetachFromSubSymbols(TheSubSymbol);
			TheSubSymbol.OnManageSubElementsChanged  -= new SymbolsListItemEventHandler(TheSymbol_OnManageSubElementsChanged);
		}

		/// <summary>
		/// Runs after ManageSubElements changes on a symbol or sub-symbol, which must be a
		/// SymbolBase; true attaches its sub-symbols, false detaches them without consulting the
		/// flag.
		/// </summary>
		private void TheSymbol_OnManageSubElementsChanged(IItemCommonProperties TheItem)
		{
			SymbolBase TheSymbol = TheItem as SymbolBase;
			if (TheSymbol.ManageSubElements)
				AttachToSubSymbols(TheSymbol);
			else
				DetachFromSubSymbolsAlways(TheSymbol);
		}
	}
}
