/*
 * Identifier for struct types. Its only constructor takes a string and is internal.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class StructTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-StructTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal StructTypeId(string value)
            : base(value)
        {
        }
    }
}
