using System.Collections.Generic;
using System.Windows.Input;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Supplies the command bindings of the screen editor control.
  /// </summary>
  public interface IEditorCommands : IEditorExtension
  {
    IList<CommandBinding> GetCommandBindings();

    /// <summary>
    /// Makes the commands ask again whether they can run, after the selection or the elements
    /// changed.
    /// </summary>
    void InvalidateCanExecute(EditorContext context);
  }
}
