/*
 * One completion entry for text scripts; Documentation defaults to an empty string rather than
 * null.
 */
namespace Domain.Core.TextScripting;

public class TextScriptIntellisenseItem
{
    public string Label { get; set; }
    public string Documentation { get; set; } = string.Empty; 
    public Domain.Core.Intellisense.Kind Kind { get; set; }
    public string InsertText { get; set; }
}
