/*
 * Stores FieldSetting objects in an untyped ArrayList and searches it linearly, either by the
 * current Name or by TIAOriginalName. SortAndCheck orders the entries by their Order numbers and
 * then checks that those numbers run 0, 1, 2 and so on, with no gap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Contain a each field describe its characteristics.
    /// </summary>
    internal class FieldSettingList : ArrayList
    {
        /// <summary>
        /// Returns the first entry whose current Name matches, or null when there is none.
        /// </summary>
        public FieldSetting Find(string WithName)
        {
            foreach (FieldSetting AField in this)
            {
                if (AField.Name == WithName)
                    return AField;
            }

            return null;
        }

        public bool AFieldExistWithName(string WithName)
        {
            foreach (FieldSetting AField in this)
            {
                if (AField.Name == WithName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares against TIAOriginalName rather than Name, so a field is still found by its
        /// source name after Name has been altered.
        /// </summary>
        public bool AFieldExistWithTIAName(string WithSignature)
        {
            foreach (FieldSetting AField in this)
            {
                if (AField.TIAOriginalName == WithSignature)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// "false" if it lacks an order number, or some numbers. 
        /// </summary>
        public bool SortAndCheck()
        {
            // Sorting comes first because the check below walks the entries in sequence.
            Sort(new FieldSettingComparer());

            // For example, orders 0,1,3 fail at the third entry because 3 != 2, and orders 0,1,1
            // also fail there, so duplicates are rejected. An empty list returns true.
            int expected = 0;
            foreach (FieldSetting setting in this)
            {
                if (setting.Order != expected)
                    return false;
                expected++;
            }
            return true;
        }
    }

    /// <summary>
    /// Orders field settings by their order number.
    /// </summary>
    internal class FieldSettingComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
                return -1;
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
                return 1;
            else
                return 0;
        }
    }
}
