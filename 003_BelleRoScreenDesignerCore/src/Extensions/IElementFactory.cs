using System.Collections.Generic;
using System.Windows;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Creates elements for the screen editor: copies for a clone drag and new elements for the
  /// active tool.
  /// </summary>
  public interface IElementFactory : IEditorExtension
  {
    /// <summary>
    /// Gets whether elements of the given types may be added to the screen.
    /// </summary>
    bool CanAdd(EditorContext context, IEnumerable<string> typeNames);

    /// <summary>
    /// Creates copies of the elements, in the same order, or null when they cannot be copied.
    /// </summary>
    IList<IElement> CreateCopy(EditorContext context, IList<IElement> elements);

    /// <summary>
    /// Creates the element of the tool at the position in the container's coordinates.
    /// </summary>
    IElement CreateElementFromTool(EditorContext context, string toolName, Point position, IContainerElement parentContainer);
  }
}
