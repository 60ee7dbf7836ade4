/*
 * Identifier for enumeration types. It carries a fixed type-info string, and its parameterless
 * constructor is private.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class EnumTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-EnumTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal EnumTypeId(string value)
            : base(value)
        {
        }

        private EnumTypeId()
        {
        }
    }
}
