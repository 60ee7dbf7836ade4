/*
 * Row statuses. Empty through Skipped continue implicitly as 4 to 7.
 */
namespace Domain.Core.ImportExport;

public enum RowItemStatus
{
    Good = 0,
    Ignore = 1,
    Error = 2,
    Critical = 3,
    Empty,
    Failed,
    Ignored,
    Skipped
}
