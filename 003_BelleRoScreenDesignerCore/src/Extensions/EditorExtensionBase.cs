/*
 * Empty abstract base that marks editor extensions through IEditorExtension.
 */
namespace BelleRo.ScreenDesigner.Core.Extensions
{
  public abstract class EditorExtensionBase : IEditorExtension
  {
  }
}
