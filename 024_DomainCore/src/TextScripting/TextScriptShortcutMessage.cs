/*
 * Plain message holding a single shortcut string.
 */
namespace Domain.Core.TextScripting;

public class TextScriptShortcutMessage
{
    public string Shortcut { get; set; }
}
