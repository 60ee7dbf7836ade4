using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    [DebuggerDisplay("{ID}:{SourceLocation},{NbLines}-{TypeName},Done={Done}")]
    public class SourceDataTypeElement
    {
        public string ID;
        public bool Done;
        public bool InProgress;
        public bool IsNew;
        public string TypeName;
        public DataTypeBase CreatedType;
        public int SourceLocation = -1;
        public int NbLines = -1;
        public Object Data;
    }

    [DebuggerDisplay("ID = {TheDataType.ID}, DT :{TheDataType.Name} , Updated:{HasBeenUpdated}")]
    public class ExistingDataType
    {
        public DataTypeBase TheDataType;
        public bool HasBeenUpdated;
    }

    public class DimensionSetting : IComparable<DimensionSetting>, IComparer
    {
        public string ID;
        public int Order;
        public ArrayDimension ExistingDimension;
        public XmlNode FutureDimensionInfo;

        /// <summary>
        /// Need to compare arrays in the order they were defined => We can't rely on natural sort of ID
        /// We use Order then
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(Object x, Object y)
        {
            // Orders by definition order, not by ID, so "10" does not sort before "2" and
            // dimensions keep their declared sequence.
            if (((DimensionSetting)x).Order < (((DimensionSetting)y)).Order)
                return -1;
            else if (((DimensionSetting)x).Order > (((DimensionSetting)y)).Order)
                return 1;
            return 0;
        }

        /// <summary>
        /// Need to compare arrays in the order they were defined => We can't rely on natural sort of ID
        /// We use Order then
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(DimensionSetting other)
        {
            if (Order < other.Order)
                return -1;
            else if (Order > other.Order)
                return 1;
            return 0;
        }
    }

    /// <summary>
    /// Stand-alone comparer with the same Order rule, so a DimensionSettingList can be sorted
    /// without picking an arbitrary element as comparer.
    /// </summary>
    public class DimensionSettingComparer : IComparer
    {
        /// <summary>
        /// Need to compare arrays in the order they were defined => We can't rely on natural sort of ID
        /// We use Order then
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(Object x, Object y)
        {
            if (((DimensionSetting)x).Order < (((DimensionSetting)y)).Order)
                return -1;
            else if (((DimensionSetting)x).Order > (((DimensionSetting)y)).Order)
                return 1;
            return 0;
        }
    }

    public class DimensionSettingList : System.Collections.ArrayList
    {
        /// <summary>
        /// Find the dimension that has a given ID
        /// </summary>
        /// <param name="WithID">Dimension ID</param>
        /// <returns>null if not found</returns>
        public DimensionSetting Find(string WithID)
        {
            foreach (DimensionSetting aDimension in this)
            {
                // Uses ordinal string equality; IDs differing only by case are treated as
                // distinct.
                if (aDimension.ID == WithID)
                    return aDimension;
            }
            return null;
        }
        public bool ADimensionExistWithID(string WithID)
        {
            foreach (DimensionSetting aDimension in this)
            {
                if (aDimension.ID == WithID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts in place by Order, then requires the orders to be exactly 0,1,2,... with no gap or
        /// duplicate; e.g. orders {0,2} or {0,0} both return false. An empty list returns true.
        /// </summary>
        public bool SortAndCheck()
        {
            this.Sort(new DimensionSettingComparer());
            int ExpectedIndex = 0;
            foreach (DimensionSetting aFieldSetting in this)
            {
                if (aFieldSetting.Order != ExpectedIndex)
                    return false;
                ExpectedIndex = ExpectedIndex + 1;
            }
            return true;
        }
    }

    [DebuggerDisplay("{ID}:{Order}|{ExistingField.ID}")]
    public class FieldSetting : IComparable<FieldSetting>, IComparer
    {
        public string ID;
        /// <summary>
        /// Unsigned order, so a negative field position cannot be stored.
        /// </summary>
        public uint Order;
        public Field ExistingField;
        // The modules derived from this one (OmronClipboard, ConceptCCN) keep their own field description here and
        // read its members.
        public dynamic FutureFieldInfo;

        /// <summary>
        /// For Sorting in a List<> when set field order by order number
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(FieldSetting other)
        {
            if (Order < other.Order)
                return -1;
            else if (Order > other.Order)
                return 1;

            return 0;
        }

        /// <summary>
        /// For Sorting in a List<> when set field order by order number : for IComparer Interface
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(Object x, Object y)
        {
            if (((FieldSetting)x).Order < (((FieldSetting)y)).Order)
                return -1;
            else if (((FieldSetting)x).Order > (((FieldSetting)y)).Order)
                return 1;
            return 0;
        }


    }
    public class FieldSettingList : System.Collections.ArrayList
    {
        /// <summary>
        /// Find the field that has a given ID
        /// </summary>
        /// <param name="WithID">Field ID</param>
        /// <returns>null if not found</returns>
        public FieldSetting Find(string WithID)
        {
            foreach (FieldSetting aField in this)
            {
                if (aField.ID == WithID)
                    return aField;
            }
            return null;
        }
        public bool AFieldExistWithID(string WithID)
        {
            foreach (FieldSetting aField in this)
            {
                if (aField.ID == WithID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same contiguity rule as for dimensions: after sorting, orders must run 0..Count-1. The
        /// counter is ulong so comparing it with the uint Order needs no cast.
        /// </summary>
        public bool SortAndCheck()
        {
            this.Sort(new FieldSettingComparer());
            ulong ExpectedIndex = 0;
            foreach (FieldSetting aFieldSetting in this)
            {
                if (aFieldSetting.Order != ExpectedIndex)
                    return false;
                ExpectedIndex = ExpectedIndex + 1;
            }
            return true;
        }


    }

    /// <summary>
    /// Define order of Field
    /// </summary>
    public class FieldSettingComparer : IComparer
    {
        /// <summary>
        /// Compare 2 FieldSetting.Order for sorting FieldSettingList items using it's natural Sort methods
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < (((FieldSetting)y)).Order)
                return -1;
            else if (((FieldSetting)x).Order > (((FieldSetting)y)).Order)
                return 1;
            return 0;
        }
    }


    [DebuggerDisplay("{TheSymbol.ID}:{TheSymbol.Name}=>Updated={HasBeenUpdated}")]
    public class ExistingSymbolListItem
    {
        public Symbol TheSymbol;
        public bool HasBeenUpdated = false;
    }

    [DebuggerDisplay("{ResolvingKey}=>Processed={Processed}")]
    public class FutureSymbol
    {
        public CsvBasicFormat.CsvElement TheSymbolDefinition;
        /// <summary>
        /// The key names the source plus either the symbol ID, the symbol name or the CSV line
        /// number, whichever identifies the record.
        /// </summary>
        public string ResolvingKey; // Might be <Origin>[SymblID:SymbolID] | <Origine>[SymblName:SymbolName] | <Origine>[#L:LineNumber]
        public bool Processed;
        public Symbol UpdatedSymbol;
    }
}
