/*
 * Immutable descriptor that pairs a strategy identifier with a display name and a description, all
 * set once in the constructor since each property is get-only.
 */
namespace MELSALIO.Swf.TopologyManagement
{
    public class CommunicationStrategy
    {
        public CommunicationStrategy(CommunicationStrategyId strategyId, string strategyName, string strategyDescription)
        {
            StrategyId = strategyId;
            StrategyName = strategyName;
            StrategyDescription = strategyDescription;
        }

        public CommunicationStrategyId StrategyId { get; }
        public string StrategyName { get; }
        public string StrategyDescription { get; }
    }
}
