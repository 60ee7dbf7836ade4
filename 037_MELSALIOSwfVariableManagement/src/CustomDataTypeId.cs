/*
 * Identifier for custom data types. It carries a fixed type-info string, and both constructors are
 * internal to this assembly.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class CustomDataTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-CustomDataTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal CustomDataTypeId(string value)
            : base(value)
        {
        }

        internal CustomDataTypeId()
        {
        }
    }
}
