/*
 * Identifier for instances. It derives directly from IdentifiedObjectId and carries a fixed
 * type-info string.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class InstanceId : IdentifiedObjectId
    {
        private const string TypeInfoValue = "Ids-InstanceId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal InstanceId(string id)
            : base(id)
        {
        }

        internal InstanceId()
        {
        }
    }
}
