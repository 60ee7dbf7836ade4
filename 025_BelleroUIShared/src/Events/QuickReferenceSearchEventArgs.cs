/*
 * Event payload for a quick reference search, with settable members: the search text, its source
 * type, an optional screen unique id, a numeric id and the IsContent flag.
 */
namespace Bellero.UI.Shared.Events
{
    using System;

    using Domain.Core.Common;

    public class QuickReferenceSearchEventArgs : IEventPayload
    {
        public string SearchText { get; set; }

        public QuickReferenceSearchSourceType QuickReferenceSearchSourceType { get; set; }

        public Guid? ScreenUniqueId { get; set; }

        public int ScreenOrContentId { get; set; }

        public bool IsContent { get; set; }
    }
}
