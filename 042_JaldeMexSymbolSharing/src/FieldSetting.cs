// FieldSetting, FieldSettingList and FieldSettingComparer are the SUS module's (030), copied into this assembly; the
// field setting here also carries the field's comment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Used to store future field infos (datatype update)
    /// </summary>
    [DebuggerDisplay("{ID}:{Order}|{ExistingField.ID}")]
    public class FieldSetting : IComparable<FieldSetting>, IComparer
    {
        /// <summary>
        /// ID of the field
        /// </summary>
        public string ID;
        /// <summary>
        /// Future order within its parent complex types (cannot be negative)
        /// </summary>
        public UInt32 Order;
        /// <summary>
        /// Existing field instance if exists
        /// </summary>
        public Field ExistingField;
        /// <summary>
        /// Future settings in XML Node
        /// </summary>
        public XmlNode FutureFieldInfo;
        /// <summary>
        /// Comment of the field in the file
        /// </summary>
        public string Comment;

        #region Compare utility (IComparable<FieldSetting>,IComparer)

        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int CompareTo(FieldSetting other)
        {
            if (Order < other.Order)
            {
                return -1;
            }
            if (Order > other.Order)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Compare current instance with another one to determine is this one is "greater" than the second or no
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }
        #endregion
    }

    /// <summary>
    /// Used as a typed collection
    /// </summary>
    public class FieldSettingList : ArrayList
    {
        /// <summary>
        /// Find a FieldSetting instance having this ID. None found, return null.
        /// </summary>
        public FieldSetting Find(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return Item;
                }
            }
            return null;
        }

        /// <summary>
        /// Indicates if there is a specialized type with this ID in the list (if not this field should be discarded)
        /// </summary>
        public bool AFieldExistWithID(string WithID)
        {
            foreach (FieldSetting Item in this)
            {
                if (Item.ID == WithID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sort items following their new Order attribute, and ensure the result is correct.
        /// </summary>
        public bool SortAndCheck()
        {
            Sort(new FieldSettingComparer());
            uint SavePos = 0;
            foreach (FieldSetting Item in this)
            {
                if (Item.Order != SavePos)
                {
                    return false;       // Due to bad settings
                }
                SavePos++;
            }
            return true;
        }
    }

    /// <summary>
    /// Used to compare two FieldSetting (index comparer)
    /// </summary>
    public class FieldSettingComparer : IComparer
    {
        /// <summary>
        /// Default comparer
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
            {
                return -1;
            }
            if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
            {
                return 1;
            }
            return 0;
        }
    }
}
