/*
 * Plain data holders for symbol and data-type data read from XML. Pending type elements keep their
 * XML node, a Processed flag and the loaded type. Existing types and symbols carry a
 * HasBeenUpdated flag. Field settings pair a sort order with an existing field or the XML of a
 * field still to be built, and FieldSettingList sorts them and checks their order. FutureSymbol
 * holds a symbol definition node and its requested settings until the symbol is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
namespace JaldeMex.SymbolSharing
{
    public class SourceDataTypeElement
    {
        /// <summary>
        /// Contains the ID attribute of the element.
        /// </summary>
        public string ID;
        /// <summary>
        /// Contains the Name attribute of the element.
        /// </summary>
        public string Name;
        /// <summary>
        /// Points to the portion of the XML document that contains the element.
        /// </summary>
        public XmlNode SourceLocation;
        /// <summary>
        /// Indicate if the content of this element has been analyzed after the creation of the type. To provide or remove possible reentrance.
        /// </summary>
        public bool Processed;

        public DataTypeBase CorrespondingLoadedType;
    }

    [DebuggerDisplay("{TheDataType.ID}, Updated:{HasBeenUpdated}")]
    public class ExistingDataType
    {
        public bool HasBeenUpdated;

        public DataTypeBase TheDataType;
    }

    [DebuggerDisplay("{TheSymbol.ID}, Updated:{HasBeenUpdated}")]
    public class ExistingSymbolListItem
    {
        public Symbol TheSymbol;
        public bool HasBeenUpdated;
        public SymbolsGroup Owner;
    }

    [DebuggerDisplay("{ID}, Order= {Order},{ExistingField.ID}")]
    public class FieldSetting : IComparable<FieldSetting>, System.Collections.IComparer
    {
        public string ID;
        public uint Order;
        public Field ExistingField;
        public XmlNode FutureFieldInfo;

        /// <summary>
        /// Orders ascending by Order using explicit comparisons, because subtracting two uint
        /// values would wrap instead of going negative.
        /// </summary>
        public int CompareTo(FieldSetting other)
        {
            if (this.Order < other.Order)
                return -1;
            else if (this.Order > other.Order)
                return 1;
            return 0;
        }

        /// <summary>
        /// Non-generic form of the same ascending Order comparison. Either argument that is not a
        /// FieldSetting throws InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
                return -1;
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
                return 1;
            return 0;
        }
    }

    public class FieldSettingList : System.Collections.ArrayList
    {
        /// <summary>
        /// Linear scan that returns the first item whose ID matches exactly (ordinal,
        /// case-sensitive), or null if none matches. Every element must be a FieldSetting, or the
        /// foreach cast throws.
        /// </summary>
        public FieldSetting Find(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                    return Item;
            }
            return null;
        }

        public bool AFieldExistWithID(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts the list in place, then returns true only if the orders run 0, 1, 2, … with no
        /// gaps or duplicates. For example, {2,0,1} gives true, {0,2} fails at the second item and
        /// {0,0} fails on the duplicate. The list stays sorted even when false is returned, and an
        /// empty list returns true.
        /// </summary>
        public bool SortAndCheck()
        {
            this.Sort(new FieldSettingComparer());
            Int64 Index = 0;
            foreach (FieldSetting Item in this)
            {
                // Order widens to ulong for the comparison with the running index.
                if (Item.Order != (ulong)Index)
                    return false;
                Index++;
            }
            return true;
        }
    }

    /// <summary>
    /// Same ascending Order comparison as FieldSetting.Compare, passed to ArrayList.Sort by
    /// SortAndCheck.
    /// </summary>
    public class FieldSettingComparer : System.Collections.IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
                return -1;
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
                return 1;
            return 0;
        }

        #endregion
    }

    public class FutureSymbol
    {
        public XmlNode TheSymbolDefinition;
        public string ResolvingKey;
        public string SymbolName;
        public SymbolsGroup FutureOwnerGroup;
        public bool LookForAccess;
        public bool IsInput;
        public SymbolType TypeOfSymbol;

        public enum SymbolType
        {
            Standard,
            Analog,
            Digital,
            HighSpeedCounter,
            FastCounter,
            Counter,
            Timer,
            UserFunctionBlock,
            Constant,
            Custom
        }
        public DataTypeKind SymbolKind;
        public DataTypeBase AssociatedDataType;
        public string OffsetString;
        public bool NameGenerated;
        public uint IOIndex;
        public string Comment;
        public OriginType WishedOrigin;
        public AccessMode WishedAccess;
        public ValueModificationRateType TargetRateType;
    }
}
