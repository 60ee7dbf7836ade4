using System.Windows;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Finds the screen canvas a routed editor command applies to.
  /// </summary>
  public interface ICommandTargetProvider
  {
    /// <summary>
    /// Gets the canvas for the command's event, or null when there is none.
    /// </summary>
    ScreenCanvas GetScreenCanvas(RoutedEventArgs e);
  }
}
