/*
 * Translates retired driver and equipment internal names to their current ones through a fixed
 * table filled once by the static constructor. RetrieveMappedName does a single case-sensitive
 * lookup and returns null when the name has no entry.
 */
using System.Collections.Generic;

namespace Domain.Core.SystemArchitecture;

/// <summary>
/// this class will provide a mapper for old to new Driver internal name and Equipment Internal name for given driver.
/// </summary>
internal static class EquipmentInternalNameMapper
{
    private static readonly Dictionary<string, string> EquipmentInternalNameMapperValue;

    static EquipmentInternalNameMapper()
    {
        EquipmentInternalNameMapperValue = new Dictionary<string, string>();
        EquipmentInternalNameMapperValue.Add("Vijeo360Service", "EcoStruxureAugmentedOperatorAdvisor");
        EquipmentInternalNameMapperValue.Add("Vijeo360ServiceEquipment", "EcoStruxureAugmentedOperatorAdvisorEquipment");
        EquipmentInternalNameMapperValue.Add("HitachiKokusaiHikeAPIDriver", "KEAPIDriver");
        EquipmentInternalNameMapperValue.Add("HiKEAPIEquipment", "KEAPIEquipment");
        EquipmentInternalNameMapperValue.Add("ToshibaTCSeriesSIODriver", "ShibauraTCSeriesSIODriver");
        EquipmentInternalNameMapperValue.Add("SoMachineNetwork", "MachineExpertNetwork");
        EquipmentInternalNameMapperValue.Add("SoMachinNetworkEquipment", "MachineExpertEquipment");
    }
    
    /// <summary>
    /// A current name also returns null, since the table only maps old to new and one lookup is
    /// done, never a chain. A null key makes TryGetValue throw ArgumentNullException.
    /// </summary>
    public static string? RetrieveMappedName(string key)
    {
        return EquipmentInternalNameMapperValue.TryGetValue(key, out string? mappedValue)
            ? mappedValue
            : null;
    }
}
