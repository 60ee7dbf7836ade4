/*
 * An enum editor for the brush type. Each refresh first refreshes its parent, so a parent brush
 * item rebuilds its value for the newly chosen type.
 */
using BRASANO.Core.Contracts;

namespace Bellero.Core.PropertyInspector
{
    public class BrushTypePropertyEditorItem : EnumPropertyEditorItem
    {
        public BrushTypePropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext, true)
        {
        }

        public override void RefreshValue()
        {
            // Refresh parent brush value.
            this.Parent?.RefreshValue();
            base.RefreshValue();
        }
    }
}
