/*
 * Holds per-field information for an update. Each FieldSetting pairs an existing Field with the
 * XML node of its future definition, keyed by ID and placed by Order. FieldSettingList stores
 * these settings in an untyped ArrayList and offers linear lookups by ID. SortAndCheck orders the
 * list and confirms that the orders run 0, 1, 2 and so on. All three comparisons look only at
 * Order.
 */
using System;
using System.Collections;
using System.Xml;

namespace JaldeMex.SymbolSharing
{

    /// <summary>
    /// Keep info of fields in sorted order
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ID}:{Order}|{ExistingField.ID}")]
    public class FieldSetting : IComparable<FieldSetting>, IComparer
    {
        public string ID;

        public string Name;

        public uint Order;

        public Field ExistingField;

        public XmlNode FutureFieldInfo;

        /// <summary>
        /// ID and Name play no part in this comparison, so two settings with equal Order compare as
        /// 0.
        /// </summary>
        public int CompareTo(FieldSetting other)
        {
            if (this.Order < other.Order)
            {
                return -1;
            }
            else if (this.Order > other.Order)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gives the same result as FieldSettingComparer. An argument that is not a FieldSetting
        /// throws InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            {
                return 0;
            }
        }
    }

    public class FieldSettingList : ArrayList
    {
        /// <summary>
        /// Returns the first setting whose ID matches, or null if none does. The string == operator
        /// compares ordinally and is case-sensitive.
        /// </summary>
        public FieldSetting Find(string WithID)
        {
            foreach (FieldSetting setting in this)
            {
                if (setting.ID == WithID)
                {
                    return setting;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the same answer as Find(WithID) != null.
        /// </summary>
        public bool AFieldExistWithID(string WithID)
        {
            foreach (FieldSetting setting in this)
            {
                if (setting.ID == WithID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// order field settings and check if it starts with 0 and that there is no holes
        /// </summary>
        /// <returns></returns>
        public bool SortAndCheck()
        {
            // ArrayList.Sort is not stable, so settings with equal Order may end up in any order.
            // The loop below still rejects such duplicates.
            this.Sort(new FieldSettingComparer());

            // test if elements have different orders
            uint expectedOrder = 0;
            // Orders {2,0,1} sort to 0,1,2 and pass. Orders {0,0,1} fail at the second item, where
            // 1 is expected. Orders {1,2} fail at the first item. An empty list returns true.
            foreach (FieldSetting setting in this)
            {
                if (setting.Order != expectedOrder)
                {
                    return false;
                }

                expectedOrder++;
            }
            return true;
        }
    }

    public class FieldSettingComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            {
                return 0;
            }
        }
    }
}
