// Stand-in for the native transfer core's TargetInfo: what a target reports about itself once connected.
using System.Collections.Generic;
using TransferManagerInterface;

public class TargetInfo
{
    public string Ip { get; set; }

    /// <summary>
    /// A TargetList.TargetID value, or a variant of one (same high byte).
    /// </summary>
    public uint ModelId { get; set; }

    public TargetOS OS { get; set; }

    /// <summary>
    /// Version of the system (TML) on the target, e.g. "00.00.0000.0026"; "-1" when it has none.
    /// </summary>
    public string TmlVersion { get; set; }

    /// <summary>
    /// Version of the run time on the target; "00.00.0000.0001" when the target gives none.
    /// </summary>
    public string RuntimeVersion { get; set; }

    public string MachineId { get; set; }

    public bool IsProtected { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// Names of the run-time data files the target holds, e.g. "Alarm.db".
    /// </summary>
    public List<string> RuntimeFiles { get; } = new List<string>();

    /// <summary>
    /// One dictionary per network entry of the target.
    /// </summary>
    public List<Dictionary<string, object>> NetworkSettings { get; } = new List<Dictionary<string, object>>();

    /// <summary>
    /// Set by ConnectionManager: Connected, Updated, Cancelled or Disconnected.
    /// </summary>
    public string State { get; set; }
}
