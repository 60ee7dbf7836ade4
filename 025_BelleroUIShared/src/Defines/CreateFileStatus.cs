/*
 * Outcome of a file-creation check, with two exception kinds named separately.
 */
namespace Bellero.UI.Shared.Defines
{
    public enum CreateFileStatus
    {
        CanCreate,
        UnauthorizedAccessException,
        IOException,
        OtherIssue
    }
}
