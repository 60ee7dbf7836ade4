/*
 * Single-value editor item that reports itself as not editable and otherwise behaves like its base
 * class.
 */
namespace Bellero.Core.PropertyInspector;

public class DisabledSingleValuePropertyEditorItem : SingleValuePropertyEditorItem
{
    public DisabledSingleValuePropertyEditorItem(PropertyEditorItemContext editorContext)
        : base(editorContext)
    {
    }

    public override bool IsEditable => false;
}
