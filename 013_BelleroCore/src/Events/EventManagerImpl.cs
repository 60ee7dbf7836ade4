namespace Bellero.Core.Events
{
    using System;
    using Domain.Core.Common;
    using Prism.Events;

    /// <summary>
    /// Default implementation of IEventManager for publish/subscribe
    /// 
    /// Uses PRISM IEventAggregator under the hood
    /// </summary>
    public class EventManagerImpl : IEventManager
    {
        /// <summary>
        /// Stores PRISM implementation of IEventAggregator
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Fails early on a null aggregator, so later calls need no null checks.
        /// </summary>
        public EventManagerImpl(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        /// <summary>
        /// Subscribe to a PRISM event with a specific payload type
        /// </summary>
        /// <typeparam name="TPayload">Type of the payload expected</typeparam>
        /// <param name="subscriber">Action to perform when the event is published</param>
        /// <returns>Subscription token</returns>
        public IDisposable Subscribe<TPayload>(Action<TPayload> subscriber)
             where TPayload : class, IEventPayload
        {
            // Each payload type maps to its own PubSubEvent, so subscribers get only payloads of
            // exactly that type. The returned token is IDisposable, so disposing it ends the
            // subscription.
            return this._eventAggregator.GetEvent<PubSubEvent<TPayload>>().Subscribe(subscriber);
        }

        /// <summary>
        /// Publish a PRISM event with a specific payload type
        /// </summary>
        /// <typeparam name="TPayload">Type of the payload</typeparam>
        /// <param name="payload">Payload that's passed to the subscribers</param>
        public void Publish<TPayload>(TPayload payload)
            where TPayload : class, IEventPayload
        {
            // Publishing a payload type with no subscribers does nothing.
            this._eventAggregator.GetEvent<PubSubEvent<TPayload>>().Publish(payload);
        }

        /// <summary>
        /// Unsubscribe to a PRISM event
        /// </summary>
        /// <typeparam name="TPayload">Type of payload to expect</typeparam>
        /// <param name="subscriber">Action that was subscribed</param>
        public void Unsubscribe<TPayload>(Action<TPayload> subscriber)
            where TPayload : class, IEventPayload
        {
            // Takes the same delegate instance that was subscribed; a different delegate with
            // equal code is not matched.
            this._eventAggregator.GetEvent<PubSubEvent<TPayload>>().Unsubscribe(subscriber);
        }
    }
}
