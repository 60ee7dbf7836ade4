/*
 * Outcome of a download step, with explicit values from zero to three.
 */
namespace Domain.Core.DownloadManagement;

public enum DownloadProgressStatus
{
    Success = 0,
    Error = 1,
    Canceled = 2,
    Complete = 3
}
