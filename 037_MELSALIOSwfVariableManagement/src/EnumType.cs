using System.Collections.Generic;

namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// An enumeration type. The <see cref="ValueType"/> specifies the signedness (integers) or Boolean-ness.
    /// The <see cref="VariableManagement.EnumType.Length">length</see> is one of BYTE, WORD, DWORD or LWORD etc.
    /// <c>NameValuePairs</c> are the strings representing the values.
    /// <c>ValueType</c> and <c>Length</c> define the valid range of the values.
    /// </summary>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.DataType" />
    public class EnumType : DataType
    {    
        public new EnumTypeId Id
        {
            // The getter returns null when the stored id is not an EnumTypeId.
            get { return base.Id as EnumTypeId; }
            set { base.Id = value; }
        }
        /* ValueType only allowed: SINT, USINT INT, UINT, DINT, UDINT, LINT, ULINT, BOOL, WORD */
        public DataTypeId ValueType { get; set; }

        /* Length only allowed: BYTE, WORD, DWORD, LWORD, default BYTE */
        public int Length { get; set; }

        /// <summary>
        /// Starts as an empty list. Each pair maps a symbol to its value as text.
        /// </summary>
        public List<EnumValuePair> NameValuePairs { get; set; } = new List<EnumValuePair>();
    }
}
