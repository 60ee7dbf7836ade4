namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Marks a service that the host hands to the editor through <see cref="IEditorExtensions"/>.
  /// </summary>
  public interface IEditorExtension
  {
  }
}
