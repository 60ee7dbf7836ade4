/*
 * Empty event payload; the type itself is the signal.
 */
namespace Bellero.Core.Events
{
    using Domain.Core.Common;

    public class ProjectClosedEventArgs : IEventPayload
    {
        public ProjectClosedEventArgs()
        {

        }
    }
}
