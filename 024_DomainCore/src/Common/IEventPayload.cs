namespace Domain.Core.Common
{
    /// <summary>
    /// Marks a class as a payload that IEventManager can publish and deliver to subscribers.
    /// </summary>
    public interface IEventPayload
    {
    }
}
