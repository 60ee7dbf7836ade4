// Stand-in for the native transfer core's module functions: event processing, model ids and version comparison.
using System;
using System.Globalization;

public static unsafe class Module1
{
    private const uint FamilyMask = 0xFF00;
    private const uint SeriesFlag = 0x8000;

    /// <summary>
    /// Delivers the pending events of every dispatcher of the process's core application.
    /// </summary>
    public static void ProcessEvents()
    {
        QCoreApplication.Instance()->ProcessEvents();
    }

    /// <summary>
    /// Maps a variant to its family by clearing the low byte, e.g. 0x0401 to GP4000.
    /// </summary>
    public static TargetList.TargetID NormalizeTargetId(TargetList.TargetID id)
    {
        return (TargetList.TargetID)((uint)id & FamilyMask);
    }

    /// <summary>
    /// True for a family whose projects run on the other flagged families (bit 0x8000).
    /// </summary>
    public static bool IsFlagSet(uint id)
    {
        return (id & SeriesFlag) != 0;
    }

    /// <summary>
    /// A model the core knows by name.
    /// </summary>
    public static bool IsTargetSupported(TargetList.TargetID id)
    {
        return id != TargetList.TargetID.Unknown && Enum.IsDefined(id);
    }

    /// <summary>
    /// Any model id other than Unknown, named or not.
    /// </summary>
    public static bool IsTargetEnabled(TargetList.TargetID id)
    {
        return id != TargetList.TargetID.Unknown;
    }

    /// <summary>
    /// Compares dotted versions part by part as numbers ("00.00.0000.0026" is before "00.00.0000.0030"), a missing
    /// part counting as 0: -1 when first is older, 0 when equal, 1 when first is newer. Throws on a part that is
    /// not a number.
    /// </summary>
    public static int CompareVersions(string first, string second)
    {
        string[] firstParts = first.Split('.');
        string[] secondParts = second.Split('.');
        for (int i = 0; i < Math.Max(firstParts.Length, secondParts.Length); i++)
        {
            int a = i < firstParts.Length ? int.Parse(firstParts[i], CultureInfo.InvariantCulture) : 0;
            int b = i < secondParts.Length ? int.Parse(secondParts[i], CultureInfo.InvariantCulture) : 0;
            if (a != b)
                return a < b ? -1 : 1;
        }
        return 0;
    }
}
