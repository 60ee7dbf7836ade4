namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Creates the editor item for a property from its context.
    /// </summary>
    public interface IPropertyEditorItemFactory
    {
        PropertyEditorInfo CreateEditor(PropertyEditorItemContext propertyEditorItemContext);
    }
}
