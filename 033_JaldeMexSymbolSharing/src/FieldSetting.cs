using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Accon.AGLink.AGL4;

namespace JaldeMex.SymbolSharing
{
    /// <summary>Used to describe the fields of a future data type
    /// </summary>
    internal class FieldSetting : IComparable<FieldSetting>, IComparer
    {
        public IntPtr Handle;               /// <summary>Handle to the source data type node</summary>
        public uint Order;                  ///< Order in the type description
        public Field ExistingField;         /// <summary>In some case where a type is modified</summary>
        public string Name;                 ///< Field name, may be change if already exist in the type description, so it ends differently what is stored in the TIAOriginalName member
        public string TIAOriginalName;      ///< Must never change, unless type is brand new to the project
        public AccessMode Access;
        public SystemType SystemType;       ///< Source is an AGL type, this is the AGL type of the data
        public DataTypeKind Kind;           ///< Source comes from XML, this is not an AGL type but rather the description we created in XML equivalent to the non precise type reported by the AGL 
        public bool IsSystem;               ///< Is true if the field is marked as belonging to a system, to mark this way the field is not enough, this is only to keep track of it in the internal manager
        public bool Generated;              ///< Is a consequence of the need to have a correct field name
        public bool IsPointer;              ///< Used to keep the memory of a pointer destination or to mark the targeted type
        /// <summary>
        /// Matches on TIAOriginalName against each field signature, not on Name, since Name may
        /// have been altered; leaves null when nothing matches.
        /// </summary>
        public void FindExistingField(FieldList InFieldList)
        {
            ExistingField = null;
            foreach (Field AnExistingField in InFieldList)
            {
                if (AnExistingField.Signature.ToString() == TIAOriginalName)
                {
                    ExistingField = AnExistingField;
                    break;
                }
            }
        }

        #region IComparable<FieldSetting> Members

        /// <summary>
        /// Orders by Order alone; equal orders compare as 0, so ties keep no defined sequence under
        /// ArrayList.Sort.
        /// </summary>
        public int CompareTo(FieldSetting other)
        {
            if (Order < other.Order)
                return -1;
            else if (Order > other.Order)
                return 1;
            else
                return 0;
        }

        #endregion

        #region IComparer Members

        /// <summary>
        /// Same ordering as CompareTo for untyped callers; throws InvalidCastException if either
        /// object is not a FieldSetting.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((FieldSetting)x).Order < ((FieldSetting)y).Order)
                return -1;
            else if (((FieldSetting)x).Order > ((FieldSetting)y).Order)
                return 1;
            else
                return 0;
        }

        #endregion
    }
}
