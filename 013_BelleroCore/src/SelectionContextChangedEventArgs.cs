/*
 * Payload published on each selection change; ForceRefresh is true only when RefreshSelection
 * republishes an unchanged selection.
 */
using Domain.Core.Common;

namespace Bellero.Core
{
    public class SelectionContextChangedEventArgs : IEventPayload
    {
        public SelectionContextChangedEventArgs(bool forceRefresh)
        {
            ForceRefresh = forceRefresh;
        }

        public bool ForceRefresh { get; set; }
    }
}
