namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// A <see cref="MELSALIO.Swf.VariableManagement.DataType">data type</see> that is a limited version of another type.
    /// There may be only one valid combination of base type and limits. <c>LowerLimit</c> and <c>UpperLimit</c>
    /// are integers as defined by IEC 61131-3 (e.g. DINT, LINT, UINT etc.).
    /// </summary>
    /// <remarks>The IEC 61131 syntax for this is <c>TYPE MySubRange : BaseDataType(LowerLimit .. UpperLimit);</c>
    /// for example <c>TYPE MySubRange : INT(99 ... 10000);</c></remarks>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.DataType" />
    public class SubRangeType : DataType
    {
        /// <summary>
        /// The bounds are plain ints here, so values outside the int range such as large LINT
        /// limits cannot be held.
        /// </summary>
        public int LowerLimit { get; set; }

        public int UpperLimit { get; set; }

        /// <summary>
        /// The type the range restricts.
        /// </summary>
        public DataTypeId BaseDataTypeId { get; set; }

        public new SubRangeTypeId Id
        {
            // The getter returns null when the stored id is not a SubRangeTypeId.
            get { return base.Id as SubRangeTypeId; }
            internal set { base.Id = value; }
        }
    }
}
