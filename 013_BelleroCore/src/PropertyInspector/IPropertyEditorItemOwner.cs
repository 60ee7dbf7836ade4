using System.Threading.Tasks;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Owns property editor items that edit a nested object (a grid row, the device address popup):
    /// a value set on such an item is handed to its owner instead of being patched into the model.
    /// </summary>
    public interface IPropertyEditorItemOwner
    {
        /// <summary>
        /// Writes the value the user gave the owned item.
        /// </summary>
        Task SetValueAsync(PropertyEditorItem propertyItem, object value);
    }
}
