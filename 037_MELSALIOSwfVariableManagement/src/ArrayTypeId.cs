/*
 * Identifier for array types, tagged with its own fixed type-info string through the TypeInfo
 * property and attribute.
 */
namespace MELSALIO.Swf.VariableManagement
{
    public class ArrayTypeId : DataTypeId
    {
        private const string TypeInfoValue = "Ids-ArrayTypeId-V1";

        [TypeInfo(TypeInfoValue)] public override string TypeInfo { get; } = TypeInfoValue;

        internal ArrayTypeId(string value)
            : base(value)
        {
        }

        /// <summary>
        /// The parameterless constructor is private, so callers in this assembly build ids from a
        /// string.
        /// </summary>
        private ArrayTypeId()
        {
        }
    }
}
