using System.Threading.Tasks;
using Domain.Core.Common;

namespace Bellero.Core.Events
{
    /// <summary>
    /// Event which carry the ShellView OnClosing award UIEvent
    /// </summary>
    public class ShellClosingEventArgs : IEventPayload
    {
        /// <summary>
        /// Defaults to allowing close; a subscriber swaps in its own task to delay or veto closing.
        /// </summary>
        public Task<bool> CanCloseAsync { get; set; } = Task.FromResult(true);
    }
}
