/*
 * Event payload carrying one settable flag, CanCancelSearch.
 */
namespace Bellero.UI.Shared.Events
{
    using Domain.Core.Common;

    public class CancelSearchEventArgs : IEventPayload
    {
        public bool CanCancelSearch { get; set; }
    }
}
