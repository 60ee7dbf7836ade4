/*
 * Records what a hit test found: the element, the handle id, an optional handle and handle path,
 * and a settable click point.
 */
using System.Windows;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class HitTestInfo
    {
        public HitTestInfo(IElement element, HandleId handleId, Handle? handle, HandlePath handlePath = null)
        {
            Element = element;
            HandleId = handleId;
            Handle = handle;
            HandlePath = handlePath;
            // The parent container is resolved once, here; a null element gives a null parent.
            ParentContainer = element != null ? element.GetParent() : null;
        }

        public IContainerElement ParentContainer { get; }
        public IElement Element { get; set; }
        public HandleId HandleId { get; }
        public Handle? Handle { get; }
        public HandlePath HandlePath { get; }
        public Point ClickPoint { get; set; }
    }
}
