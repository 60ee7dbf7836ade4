/*
 * A single-value property editor item whose constructor sets DataBoundBehavior to None once the
 * base setup has run.
 */
namespace Bellero.Core.PropertyInspector
{
    public class BindingPropertyEditorItem : SingleValuePropertyEditorItem
    {
        public BindingPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {
            // Binding properties shouldn't be linked. 
            DataBoundBehavior = DataBoundBehavior.None;
        }
    }
}
