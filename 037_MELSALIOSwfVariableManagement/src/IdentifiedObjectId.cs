namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Root type for all type identifiers in the Variable Management services.
    /// </summary>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.Id" />
    public abstract class IdentifiedObjectId : Id, IHasTypeInfo
    {
        /// <summary>
        /// Each concrete id reports a fixed tag so deserialization can restore the right subclass.
        /// </summary>
        public abstract string TypeInfo { get; }

        internal IdentifiedObjectId(string id)
            : base(id)
        {
        }

        internal IdentifiedObjectId()
        {
        }
    }
}
