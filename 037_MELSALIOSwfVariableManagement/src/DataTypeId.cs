/*
 * Identifier for data types. The alias, array, enum, struct and elementary ids extend it and
 * override its type-info string.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class DataTypeId : BaseTypeId
    {
        private const string TypeInfoValue = "Ids-DataTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal DataTypeId(string value)
            : base(value)
        {
        }

        internal DataTypeId()
        {
        }
    }
}
