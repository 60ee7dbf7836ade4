/*
 * Identifier for base types. The data type, POU type and type field ids all derive from it, each
 * overriding TypeInfo.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class BaseTypeId : IdentifiedObjectId
    {
        private const string TypeInfoValue = "Ids-BaseTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal BaseTypeId(string id)
            : base(id)
        {
        }

        internal BaseTypeId()
        {
        }
    }
}
