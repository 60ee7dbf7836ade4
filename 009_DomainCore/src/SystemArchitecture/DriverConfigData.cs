using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture;

/// <summary>
/// Helper Class to management the configs from core
/// </summary>
internal sealed class DriverConfigData
{
    /// <summary>
    /// This is static, so the first file read is cached for every instance and later paths are
    /// ignored.
    /// </summary>
    private static IDictionary<string, object>? _configData;
    private readonly string _filePath;

    public DriverConfigData(IAppEnvService appEnvService)
    {
        _filePath = System.IO.Path.Combine(appEnvService.BelleRoDataPath, "Configs", "TargetAndDriver", "Config.dat");
    }

    private IDictionary<string, object>? GetConfigData()
    {
        return GetConfigData(_filePath);
    }

    private static IDictionary<string, object>? GetConfigData(string filePath)
    {
        // Deserialization happens on first use only. A file whose root is not a string-keyed
        // dictionary throws InvalidCastException here.
        _configData ??= (IDictionary<string, object>)Serializer.DeserializeFromFile(filePath);
        return _configData;
    }
    
    /// <summary>
    /// This will decide whether driver is supported on the current target or not as per the config from core.
    /// </summary>
    /// <param name="driverType">DriverType(Internal name)</param>
    /// <param name="targetIdentifier">Current targetIdentifier</param>
    /// <returns>True if driver is supported by the current target or no config data is provided, false otherwise</returns>
    public bool IsDriverSupportedByTarget(string driverType, string targetIdentifier)
    {
        // With no TargetDriverDetails list, every driver counts as supported.
        if (!this.GetConfigData()!.TryGetValue("TargetDriverDetails", out var targetDriverDetailsObj)
            || targetDriverDetailsObj is not IList targetDriverDetails)
        {
            return true;
        }

        foreach (var targetDetails in targetDriverDetails.OfType<IDictionary<string, object>>())
        {
            var targetType = targetDetails.GetValueOrDefault("TargetType") as string;
            // Target and driver names match case-insensitively. Only the first matching target
            // entry is used.
            if (targetType == null || !string.Equals(targetIdentifier, targetType, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A matching target with no DriverNotSupported list supports every driver.
            if (targetDetails.GetValueOrDefault("DriverNotSupported") is not IList driverNotSupported)
            {
                return true;
            }

            return !driverNotSupported.OfType<IDictionary<string, object>>().Any(
                d => driverType.Equals(d.GetValueOrDefault("InternalName") as string, System.StringComparison.OrdinalIgnoreCase));
        }

        return true;
    }
}
