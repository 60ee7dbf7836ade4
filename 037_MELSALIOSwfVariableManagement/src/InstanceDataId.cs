/*
 * Identifier for instance data records. It carries its own fixed type-info string, and only this
 * assembly can construct it.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class InstanceDataId : IdentifiedObjectId
    {
        private const string TypeInfoValue = "Ids-InstanceDataId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal InstanceDataId(string id) : base(id)
        {
        }

        internal InstanceDataId()
        {
        }
    }
}
