namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// The extensions the host gives a screen editor (commands, undo/redo stack, element factory).
  /// </summary>
  public interface IEditorExtensions
  {
    /// <summary>
    /// Gets the extension of the given type, or null when there is none.
    /// </summary>
    T GetExtension<T>()
      where T : class, IEditorExtension;
  }
}
