/*
 * Plain data holders with public fields and no behaviour of their own. Each pairs a data type, a
 * symbol or a pending definition with a resolving key or with progress flags that the using code
 * sets and reads.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    public class SourceDataTypeElement
    {
        public string ResolvingKey;
        /// <summary>
        /// Typed as Object, so any kind of source location can be held here.
        /// </summary>
        public Object SourceLocation;
        public bool Done;
        public bool IsNew;
        public DataTypeBase CorrespondingLoadedType;
    }

    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }

    public class ExistingSymbolListItem
    {
        public Symbol TheSymbol;
        public bool HasBeenUpdated;
    }

    public class FutureSymbol
    {
        public Object TheSymbolDefinition;
        public string ResolvingKey;
        public string SymbolName;
    }
}
