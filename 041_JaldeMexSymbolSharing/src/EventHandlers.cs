/*
 * Declares the delegate signatures the engine's events use; each passes the changed object, and
 * the move delegates also pass the old and new order as uint. Those two carry CLSCompliant(false)
 * because uint parameters are not CLS-compliant, and FieldListEvenHandler is internal, so only
 * this assembly can use it.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    public delegate void AddressEventHandler(SymbolAddress TheAddress);

    public delegate void ConnectionEventHandler(IConnectionTo TheConnection);

    public delegate void ConnectionParameterEventHandler(ConnectionParameter Sender);

    public delegate void DataTypeEventHandler(DataTypeBase TheDataType);

    /// <summary>
    /// Passes the replaced type first and its replacement second.
    /// </summary>
    public delegate void DataTypeReplacedEventHandler(DataTypeBase CurrentDataType, DataTypeBase ByNewDataType);

    public delegate void DataTypesGroupEventHandler(DataTypesGroup TheGroup);

    public delegate void DataTypesListEventHandler(DataTypeList TheList, IItemCommonProperties TheItem);

    public delegate void DataTypesListItemEventHandler(IItemCommonProperties TheItem);

    public delegate void DynamicConnectionInternalEventHandler();

    public delegate void FieldEventHandler(Field TheField);

    internal delegate void FieldListEvenHandler(FieldList FromList);

    public delegate void FieldListItemEventHandler(FieldListItem TheItem);

    [CLSCompliant(false)]
    public delegate void FieldListMoveEventHandler(FieldList FromList, uint PreviousOrder, uint NewOrder);

    [CLSCompliant(false)]
    public delegate void FieldMoveEventHandler(Field TheField, uint PreviousOrder);
}
