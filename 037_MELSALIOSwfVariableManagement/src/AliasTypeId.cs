/*
 * Identifier for alias types. It carries a fixed type-info string, exposed both by the overridden
 * property and by its attribute.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class AliasTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-AliasTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal AliasTypeId(string value)
            : base(value)
        {
        }

        /// <summary>
        /// Unlike most id classes here, the parameterless constructor is public.
        /// </summary>
        public AliasTypeId()
            : base()
        {
        }
    }
}
