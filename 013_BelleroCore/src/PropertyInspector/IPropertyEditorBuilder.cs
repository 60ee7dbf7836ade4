using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Builds the property editor items of the property inspector and of the grid cell editors.
    /// </summary>
    public interface IPropertyEditorBuilder
    {
        /// <summary>
        /// Builds the rows for the objects of the context, with their validation data and condition
        /// actions loaded.
        /// </summary>
        Task<PropertyEditorItemBuildResult> BuildAsync(PropertyEditorContext propertyEditorContext);

        /// <summary>
        /// Builds an editor for each property of the object that gets one.
        /// </summary>
        IEnumerable<PropertyEditorItem> BuildEditors(PropertyObject propertyObject, PropertyItemBuildOptions options);

        /// <summary>
        /// Builds the editor for one property of the object; null when the property gets none.
        /// </summary>
        PropertyEditorItem BuildEditor(PropertyObject propertyObject, IProperty property, PropertyItemBuildOptions options);
    }
}
