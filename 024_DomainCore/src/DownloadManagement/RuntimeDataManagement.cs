/*
 * Choices for runtime data, with values from Keep at 0 to Delete at 4.
 */
namespace Domain.Core.DownloadManagement;

public enum RuntimeDataManagement
{
    Keep,

    Overwrite,

    Cancel,

    Ok,

    Delete
}
