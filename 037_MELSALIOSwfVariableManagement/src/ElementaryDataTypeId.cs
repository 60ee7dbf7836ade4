/*
 * Identifier for elementary data types. The shared instances in ElementaryDataTypeIds are created
 * through the internal string constructor.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class ElementaryDataTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-ElementaryDataTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal ElementaryDataTypeId(string id)
            : base(id)
        {
        }

        internal ElementaryDataTypeId()
        {
        }
    }
}
