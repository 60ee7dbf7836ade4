namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    /// <summary>
    /// Событие закрытия сплэш-скрина.
    /// </summary>
    public class CloseSplashEventArgs : IEventPayload
    {
    }
}
