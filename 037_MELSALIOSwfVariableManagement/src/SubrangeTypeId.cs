/*
 * Identifier for subrange types. It extends DataTypeId and carries a fixed type-info string, and
 * both constructors are internal.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class SubRangeTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-SubRangeTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal SubRangeTypeId(string value)
            : base(value)
        {
        }

        internal SubRangeTypeId()
        {
        }
    }
}
