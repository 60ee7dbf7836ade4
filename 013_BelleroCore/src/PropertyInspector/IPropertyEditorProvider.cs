using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Supplies custom property contexts and editors for the properties of one kind of document or
    /// object; the builder asks it before its default rules.
    /// </summary>
    public interface IPropertyEditorProvider
    {
        /// <summary>
        /// A context of the provider's own for the property, or null to let the builder create the
        /// default one.
        /// </summary>
        PropertyEditorItemContext CreateCustomContext(IProperty property, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context);

        /// <summary>
        /// The editor for the property the context describes, or null to let the builder pick the
        /// default editor.
        /// </summary>
        PropertyEditorInfo GetPropertyEditorInfo(PropertyEditorItemContext editorItemContext);
    }
}
