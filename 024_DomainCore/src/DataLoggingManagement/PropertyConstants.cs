namespace Domain.Core.DataLoggingManagement;

/// <summary>
/// Text keys of the data logging property values (the storage a logging group writes to).
/// </summary>
internal static class PropertyConstants
{
    public const string PI_SAVEIN_SDCARD = nameof(PI_SAVEIN_SDCARD);
    public const string PI_SAVEIN_USB = nameof(PI_SAVEIN_USB);
    public const string PI_DATALOCATION_LOCALSTORAGE = nameof(PI_DATALOCATION_LOCALSTORAGE);
}
