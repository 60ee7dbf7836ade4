// Stand-in for the native transfer core's TargetList: the target model ids, and the targets that answer on the
// network. No device stands behind it: a target answers at its address only once the host has added it here.
using System.Collections.Generic;

public static class TargetList
{
    /// <summary>
    /// The high byte names the family, the low byte the variant (see Module1.NormalizeTargetId). Bit 0x8000 marks
    /// the families whose projects run on one another (see Module1.IsFlagSet).
    /// </summary>
    public enum TargetID : uint
    {
        Unknown = 0x0000,
        GP3000 = 0x0300,
        GP4000 = 0x0400,
        ST5000 = 0x8500,
        ST6000 = 0x8600,
    }

    private static readonly Dictionary<string, TargetInfo> _answering = new Dictionary<string, TargetInfo>();

    /// <summary>
    /// The target answers at its Ip from now on, in place of any target answering there before.
    /// </summary>
    public static void Add(TargetInfo target)
    {
        lock (_answering)
            _answering[target.Ip] = target;
    }

    public static bool Remove(string ip)
    {
        lock (_answering)
            return _answering.Remove(ip);
    }

    /// <summary>
    /// The target answering at ip, or null when none does.
    /// </summary>
    public static TargetInfo Find(string ip)
    {
        TargetInfo target;
        lock (_answering)
            return ip != null && _answering.TryGetValue(ip, out target) ? target : null;
    }
}
