/*
 * Disposable object tied to a read-only long session id.
 */
namespace Domain.Core.Internals
{
    public interface ISessionFunction : IDisposable
    {
        long SessionId { get; }
    }
}
