/*
 * Typed identifier for communication strategies, built on Id and tagged with a constant type label
 * exposed as both property and attribute.
 */
namespace MELSALIO.Swf.TopologyManagement
{
    public class CommunicationStrategyId : Id, IHasTypeInfo
    {
        private const string TypeInfoValue = "Ids-CommunicationStrategy-V1";

        [TypeInfo(TypeInfoValue)]
        public string TypeInfo { get; } = TypeInfoValue;

        public CommunicationStrategyId(string id) : base(id)
        {
        }

        /// <summary>
        /// Internal, so only code inside this assembly can create an empty instance.
        /// </summary>
        internal CommunicationStrategyId()
        {
        }
    }
}
