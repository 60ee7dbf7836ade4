/*
 * Editor item for a structured property that has no value of its own at this level: Value always
 * reads as null, writes are ignored, and RevertValue does nothing.
 */
namespace Bellero.Core.PropertyInspector;


public class StructPropertyEditorItem : PropertyEditorItemWithChildren
{
    public StructPropertyEditorItem(PropertyEditorItemContext editorContext)
        : base(editorContext)
    {
    }

    public override object Value
    {
        get => default;

        set
        {
        }
    }

    public override void RevertValue()
    {
        return;
    }
}
