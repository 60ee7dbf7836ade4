/*
 * Plain position data: a section id with start and end lines and columns.
 */
namespace Domain.Core.TextScripting;

public class TextScriptNavigationInfo
{
    public int SectionId { get; set; }

    public int StartLineNumber { get; set; }

    public int EndLineNumber { get; set; }

    public int StartColumn { get; set; }

    public int EndColumn { get; set; }
}
