namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// <see cref="CustomDataType"/>s are data types that are neither elementary
    /// nor derived in the metamodel. <c>WORD_BIT3</c> is an example for a custom data type. 
    /// See also <see cref="MELSALIO.Swf.VariableManagement.DataType" />.
    /// </summary>
    public class CustomDataType : DataType
    {
        /// <summary>
        /// New setter necessitated by the need to create a 
        /// type initializer for the elementary data types. 
        /// </summary>
        public new CustomDataTypeId Id
        {
            // The getter returns null when the stored id is not a CustomDataTypeId.
            get { return base.Id as CustomDataTypeId; }
            internal set { base.Id = value; }
        }
    }
}
