namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// <see cref="AliasType" /> is a new type defined as an alias for another type.
    /// See also <see cref="MELSALIO.Swf.VariableManagement.DataType" />.
    /// </summary>
    public class AliasType : DataType
    {
        public new AliasTypeId Id
        {
            // The getter returns null when the stored id is not an AliasTypeId.
            get { return base.Id as AliasTypeId; }
            protected set { base.Id = value; }
        }

        /// <summary>
        /// The aliased type. It may itself be any data type, including another alias.
        /// </summary>
        public DataTypeId ReferencedType { get; set; }
    }
}
