namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Gives the display name of an undo/redo entry.
  /// </summary>
  public interface ICommandNameLocalizationProvider
  {
    /// <summary>
    /// Gets the display name for the command name (an <see cref="Editor.EditorAction"/> name
    /// or another command key) and the description of the changed element, which may be null.
    /// </summary>
    string Localize(string commandName, string elementName);
  }
}
