// Stand-in for Prism's IEventAggregator: hands out one shared event object per event type.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>
        /// The single instance of TEventType that this aggregator keeps, made on first request.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }
}
