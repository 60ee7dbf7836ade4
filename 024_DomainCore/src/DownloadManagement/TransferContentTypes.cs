/*
 * The members are lower-case, so ToString yields exactly system, app or multi.
 */
namespace Domain.Core.DownloadManagement;

public enum TransferContentTypes
{
    system,

    app,

    multi,
}
