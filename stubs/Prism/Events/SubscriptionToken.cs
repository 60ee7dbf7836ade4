// Stand-in for Prism's SubscriptionToken: stands for one subscription to an event; disposing it ends that
// subscription.
using System;

namespace Prism.Events
{
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        /// <summary>
        /// Ends the subscription; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            unsubscribe?.Invoke(this);
        }
    }
}
