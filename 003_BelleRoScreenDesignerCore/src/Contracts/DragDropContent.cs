/*
 * Wraps drag-and-drop data in a holder whose content can never be null.
 */
using System;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public sealed class DragDropContent
    {
        public IDragDropData Content { get; }

        public DragDropContent(IDragDropData content)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }
    }
}
