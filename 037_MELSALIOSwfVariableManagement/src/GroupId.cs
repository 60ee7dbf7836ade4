/*
 * Identifier for groups. It derives directly from IdentifiedObjectId rather than from any type id,
 * and carries its own type-info string.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class GroupId : IdentifiedObjectId
    {
        private const string TypeInfoValue = "Ids-GroupId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal GroupId(string value)
            : base(value)
        {
        }

        internal GroupId()
        {
        }
    }
}
