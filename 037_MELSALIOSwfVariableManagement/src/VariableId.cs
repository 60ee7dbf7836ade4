/*
 * Internal id that derives from Id directly, outside the IdentifiedObjectId hierarchy. It
 * therefore declares TypeInfo itself instead of overriding it.
 */
namespace MELSALIO.Swf.VariableManagement
{
    internal class VariableId : Id, IHasTypeInfo
    {
        private const string TypeInfoValue = "Ids-VariableId-V1";

        [TypeInfo(TypeInfoValue)] public string TypeInfo { get; } = TypeInfoValue;

        internal VariableId(string value)
            : base(value)
        {
        }

        internal VariableId()
        {
        }
    }
}
