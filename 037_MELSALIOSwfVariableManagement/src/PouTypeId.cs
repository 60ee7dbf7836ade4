/*
 * Identifier for POU types. It extends BaseTypeId directly rather than DataTypeId, and carries its
 * own type-info string.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class PouTypeId : BaseTypeId
    {
        private const string TypeInfoValue = "Ids-PouTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal PouTypeId(string value)
            : base(value)
        {
        }

        internal PouTypeId()
        {
        }
    }
}
