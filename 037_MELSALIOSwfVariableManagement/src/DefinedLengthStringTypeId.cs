/*
 * Identifier for defined-length string types. It is tagged with a fixed type-info string, and only
 * this assembly can construct it.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class DefinedLengthStringTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-DefinedLengthStringTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal DefinedLengthStringTypeId(string value)
            : base(value)
        {
        }

        internal DefinedLengthStringTypeId()
        {
        }
    }
}
