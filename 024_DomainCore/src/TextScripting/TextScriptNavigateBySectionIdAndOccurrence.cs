/*
 * Plain request data for locating text inside a script section, by section id, source path and
 * occurrence counts.
 */
namespace Domain.Core.TextScripting;

public class TextScriptNavigateBySectionIdAndOccurrence
{
    public int SectionId { get; set; }

    public string SelectedSourcePath { get; set; }

    public int OccurrenceInSectionBySearchedText { get; set; }

    public int OccurrenceInSectionBySourcePath { get; set; }

    public string SourceType { get; set; }
}
