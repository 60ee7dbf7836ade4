/*
 * Angle editor for linear gradient brushes that refreshes its parent before refreshing itself.
 */
namespace Bellero.Core.PropertyInspector
{
    public class LinearGradientBrushAnglePropertyEditorItem : NumericSingleValuePropertyEditorItem
    {
        public LinearGradientBrushAnglePropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext, false)
        {}

        public override void RefreshValue()
        {
            Parent?.RefreshValue();
            base.RefreshValue();
        }
    }
}
