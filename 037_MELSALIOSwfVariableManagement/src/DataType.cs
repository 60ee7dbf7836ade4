namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Base class for all data types.
    /// </summary>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.BaseType" />
    public abstract class DataType : BaseType
    {
        /// <summary>
        /// Gets the size of an element in [bytes]
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Gets the default value for this type (as a string). Is <c>null</c> if no default value has been assigned.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// The getter returns null for ids that are not DataTypeId.
        /// </summary>
        public new DataTypeId Id
        {
            get { return base.Id as DataTypeId; }
            protected set { base.Id = value; }
        }
    }
}
