namespace Domain.Core.DownloadManagement;

/// <summary>
///     The ethernet duplex.
/// </summary>
public enum EthernetDuplex
{
    /// <summary>
    ///     The half.
    /// </summary>
    Half = 0,

    /// <summary>
    ///     The full.
    /// </summary>
    Full = 1
}
