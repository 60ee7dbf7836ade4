namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Declares a string (context sensitive ANSI or Unicode) of <c>Length</c> characters.
    /// <para><see cref="BasedOnDataType"/> determines the STRING flavor by pointing either
    /// to <c>STRING</c> or <c>WSTRING</c>.
    /// </para>
    /// <para>See also <see cref="MELSALIO.Swf.VariableManagement.DataType" />.</para>
    /// </summary>
    public class DefinedLengthStringType : DataType
    {
        /// <summary>
        /// The getter returns null when the stored id is not a DefinedLengthStringTypeId.
        /// </summary>
        public new DefinedLengthStringTypeId Id
        {
            get { return base.Id as DefinedLengthStringTypeId; }
            internal set { base.Id = value; }
        }

        public DataTypeId BasedOnDataType { get; set; }

        /// <summary>
        /// The number of characters, not bytes.
        /// </summary>
        public int Length { get; set; }
    }
}
