/*
 * Publish-subscribe keyed by payload type. A subscription ends either by disposing what Subscribe
 * returns or by calling Unsubscribe with the same delegate.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.Common
{
    public interface IEventManager
    {
        IDisposable Subscribe<TPayload>(Action<TPayload> subscriber) where TPayload : class, IEventPayload;

        void Publish<TPayload>(TPayload payload) where TPayload : class, IEventPayload;

        void Unsubscribe<TPayload>(Action<TPayload> subscriber) where TPayload : class, IEventPayload;
    }
}
