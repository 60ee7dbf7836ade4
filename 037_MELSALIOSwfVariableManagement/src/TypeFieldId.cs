/*
 * Identifier for type fields. Its only constructor takes a string value and is internal.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class TypeFieldId : BaseTypeId
    {
        private const string TypeInfoValue = "Ids-TypeFieldId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal TypeFieldId(string value)
            : base(value)
        {
        }
    }
}
