namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Base class for all types that relate to program <see cref="VarType"/>s.
    /// <para>For an explanation of the type hierarchy refer to section 3.2 of the document VMS.pd_design.Types.</para>
    /// </summary>
    /// <seealso cref="MELSALIO.Swf.VariableManagement.IdentifiedObject" />
    public abstract class BaseType : IdentifiedObject
    {
        public new BaseTypeId Id
        {
            // The getter returns null when the stored id is not a BaseTypeId.
            get { return base.Id as BaseTypeId; }
            protected set { base.Id = value; }
        }
    }
}
