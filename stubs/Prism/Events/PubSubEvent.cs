// Stand-in for Prism's PubSubEvent<TPayload>: an event with a payload. Publish calls every subscriber, on the
// publishing thread, in the order they subscribed. Subscribers are held by strong references until they are
// unsubscribed or their token is disposed.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class PubSubEvent<TPayload>
    {
        private readonly List<(SubscriptionToken Token, Action<TPayload> Action)> _subscriptions =
            new List<(SubscriptionToken Token, Action<TPayload> Action)>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var token = new SubscriptionToken(RemoveToken);
            lock (_subscriptions)
            {
                _subscriptions.Add((token, action));
            }

            return token;
        }

        /// <summary>
        /// Removes the first subscription made with a delegate equal to the given one (same target and method); an
        /// action that was never subscribed is ignored.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
            {
                int index = _subscriptions.FindIndex(s => s.Action == subscriber);
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The subscribers are read before the first call, so one that subscribes or unsubscribes during a publish
        /// takes effect from the next publish on.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] actions;
            lock (_subscriptions)
            {
                actions = _subscriptions.ConvertAll(s => s.Action).ToArray();
            }

            foreach (var action in actions)
            {
                action(payload);
            }
        }

        private void RemoveToken(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => ReferenceEquals(s.Token, token));
            }
        }
    }
}
