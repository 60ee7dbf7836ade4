/*
 * Builds the TargetConfigData.lua output from the current target. GenerateAsync reports progress,
 * resolves the output path and hands off to GenerateAsyncInternal. GenerateLuaDataAsync prepares
 * the data: it flattens the target's properties into a dictionary through a filter built from two
 * sources, the ignore list from the target configuration and the available property names from the
 * property value cache. It then rewrites Ethernet IP strings as integers, fills Preferences from
 * the theme, color set and application limit services, and replaces or drops the OPC settings
 * block. Every service is resolved once in the constructor and reused by these steps.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Serialization;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;

namespace Domain.Core.CodeGeneration;

#region

using static Bellero.Shared.Exceptions;

#endregion

internal class TargetLuaCodeGenerator : LuaCodeGenerator
{
    private readonly ITargetService _targetService;

    private readonly ITargetConfigurationProvider _targetConfigurationProvider;
    private readonly IThemeService _themeService;
    private readonly IColorSetService _colorService;
    private readonly IApplicationLimits _applicationLimit;

    /// <summary>
    /// Keys inside each Ethernet entry whose dotted-string values ConvertIpAddress turns into
    /// integers; a key that an entry lacks is simply skipped.
    /// </summary>
    private static readonly IReadOnlyCollection<string> IpAddressList =
        new HashSet<string>
        {
            "IPv4Address",
            "IPv4SubnetMask",
            "IPv4DefaultGateway",
            "DNSIPv4Address",
        };

    public TargetLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory,
        context)
    {
        // Every dependency is required: if the factory returns null for any of them, construction
        // fails with the exception built by InvalidOperation, so a generator never exists with one
        // of these services missing.
        _targetService = serviceFactory.GetService<ITargetService>() ??
                         /* assert: target service must be always available */
                         throw InvalidOperation("TargetService is not initialized");

        _targetConfigurationProvider = serviceFactory.GetService<ITargetConfigurationProvider>() ??
                                       /* assert: target configuration service must be always available */
                                       throw InvalidOperation("TargetConfigurationProvider is not initialized");

        _themeService = serviceFactory.GetService<IThemeService>() ??
                        /* assert: Theme service must be always available */
                        throw InvalidOperation("ThemeService is not initialized");

        _colorService = serviceFactory.GetService<IColorSetService>() ??
                        /* assert: Color service must be always available */
                        throw InvalidOperation("ColorService is not initialized");

        _applicationLimit = serviceFactory.GetService<IApplicationLimits>() ??
                            /* assert: Application limit service must be always available */
                            throw InvalidOperation("ApplicationLimits is not initialized");
    }

    /// <summary>
    ///     Lua code 파일 생성
    /// </summary>
    /// <returns>생성 결과</returns>
    public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
    {
        // Cancellation is checked only here, before any output is produced; the token is not
        // passed on to GenerateAsyncInternal.
        cancellationToken.ThrowIfCancellationRequested();

        CodeGenerationContext.ProgressReporter.ReportProgress(
            ProgressEventArgs.Create("MSG_GENERATE_TARGETS"));

        var outputFilePath = CreateDirectoryAndGetOutputFilePath("TargetConfigData.lua");

        await GenerateAsyncInternal(outputFilePath).ConfigureAwait(false);
        return GenerationOutput.Success;
    }

    /// <summary>
    ///     Lua code 생성을 위한 데이터 준비
    /// </summary>
    /// <returns>Lua 데이터</returns>
    protected override async Task<LuaData> GenerateLuaDataAsync()
    {
#pragma warning disable CA1849
        var target = await _targetService.GetCurrentTargetAsync().ConfigureAwait(continueOnCapturedContext: false);
#pragma warning restore CA1849
        // The ignore list depends on the device series code and baseboard id, so two targets of
        // the same type can export different property sets.
        var ignoredList = _targetConfigurationProvider.GetIgnoreProperties(target.TargetDeviceInfo.SeriesCode,
            target.TargetDeviceInfo.BaseboardId);

        var availableProperties = await CodeGenerationContext.PropertyValueCache
            .GetAvailablePropertyNamesAsync(target.Type, target.SubType, target.UniqueId).ConfigureAwait(false);

        // The filter keeps a property only when it is not ignored and does appear in the available
        // names; see PropertyFilter for the exact order of the checks.
        var result = PropertyObjectToDictionaryConverter.Convert(target, new()
        {
            FilterProperty = prop => PropertyFilter(ignoredList, availableProperties, prop)
        });

        // Runs on the flattened result, so only Ethernet1 and Ethernet2 entries that survived the
        // filter and came out as dictionaries are rewritten.
        EthernetIpAddressConversion(result);
        // Preferences is always written, even when filtering removed it, because GetPreferences
        // falls back to a fresh dictionary.
        result["Preferences"] =
            GetPreferences(result, target.Properties);

        // OPC settings are emitted only when the filter kept the OPCSettings key. The flattened
        // value is then replaced by an explicit key list, or removed when OPC is disabled or the
        // property is not a collection.
        if (result.TryGetValue("OPCSettings", out _))
        {
            var opcSettings = await GetOpcSettingsAsync().ConfigureAwait(false);
            if (opcSettings is not null)
            {
                result["OPCSettings"] = opcSettings;
            }
            else
            {
                result.Remove("OPCSettings");
            }
        }

        return LuaData.Create(result);
    }

    private async Task<object?> GetOpcSettingsAsync()
    {
#pragma warning disable CA1849
        // Reads the current target again rather than reusing the one fetched in
        // GenerateLuaDataAsync.
        var currentTarget =
            await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);
#pragma warning restore CA1849
        // A missing EnableOPCSetting value defaults to false, so absent settings count as disabled
        // and yield null.
        if (currentTarget.GetValueOrDefault("OPCSettings.EnableOPCSetting", false) == false)
        {
            return null;
        }

        var opcSettings = currentTarget.GetProperty("OPCSettings") as IPropertyCollection;

        if (opcSettings is null)
        {
            return null;
        }

        // CertificatePath is a fixed value, not read from the target. SecurityPolicy is expanded
        // by GetSecurityPolicy, which throws if the nested collection is missing.
        return new Dictionary<string, object>()
        {
            { "EnableOPCSetting", opcSettings.GetValue("EnableOPCSetting") },
            { "TransportProtocol", opcSettings.GetValue("TransportProtocol") },
            { "PortNumber", opcSettings.GetValue("PortNumber") },
            { "DataFormat", opcSettings.GetValue("DataFormat") },
            { "SecuritySetting", opcSettings.GetValue("SecuritySetting") },
            { "SecurityLevelForBrowse", opcSettings.GetValue("SecurityLevelForBrowse") },
            { "SecurityLevelForRead", opcSettings.GetValue("SecurityLevelForRead") },
            { "SecurityLevelForReadWrite", opcSettings.GetValue("SecurityLevelForReadWrite") },
            { "CertificatePath", "application/" },
            { "NodeIdNamingBehavior", opcSettings.GetValue("NodeIdNamingBehavior") },
            {
                "SecurityPolicy",
                GetSecurityPolicy(currentTarget, opcSettings)
            }
        };
    }

    /// <summary>
    /// Works on the already flattened Preferences. When it is a Dictionary&lt;string, object&gt;,
    /// the five generated values are written into it in place and the same instance is returned, so
    /// the exported preference values are kept. Any other shape (absent, null or another dictionary
    /// type) gets a new dictionary holding only these five entries.
    /// </summary>
    private IDictionary<string, object?> GetPreferences(IDictionary<string, object?> result,
        PropertyCollection properties)
    {
        var localVariableLimit = GetLocalVariableLimit();
        var debugMessageFontType = DebugMessageFontTypeValue(properties);
        // True unless user-defined limits exist and explicitly turn the check off; null limits
        // leave the check on.
        var checkNumberOfGraphicObjects = _applicationLimit.UserDefinedLimits?.CheckNumberOfGraphicObjects != false;

        if (result.TryGetValue("Preferences", out var preferencesValue) &&
            preferencesValue is Dictionary<string, object> preferenceValues)
        {
            // 테마 및 색상도 생성해줌
            preferenceValues["ThemeName"] = _themeService.CurrentTheme;
            preferenceValues["ColorSetID"] = _colorService.SelectedColorSetNumber;
            // 국부변수 개수 생성
            preferenceValues["LocalVariableUpperLimit"] = localVariableLimit;
            preferenceValues["DebugMessageFontType"] = debugMessageFontType;
            preferenceValues["CheckNumberOfGraphicObjects"] = checkNumberOfGraphicObjects;
            return preferenceValues;
        }

        return new Dictionary<string, object?>
        {
            { "ThemeName", _themeService.CurrentTheme },
            { "ColorSetID", _colorService.SelectedColorSetNumber },
            { "LocalVariableUpperLimit", localVariableLimit },
            { "DebugMessageFontType", debugMessageFontType },
            { "CheckNumberOfGraphicObjects", checkNumberOfGraphicObjects }
        };
    }

    /// <summary>
    /// Resource values are exported by their display text; any other value, including null, passes
    /// through unchanged.
    /// </summary>
    private static object? DebugMessageFontTypeValue(PropertyCollection properties)
    {
        var debugMessageFontTypeValue = properties.GetValue("Preferences.DebugMessageFontType");
        if (debugMessageFontTypeValue is not ResourceValue debugMessageFontType)
        {
            return debugMessageFontTypeValue;
        }

        return debugMessageFontType.DisplayValue;
    }

    private int GetLocalVariableLimit()
    {
        // User-defined limits, when present, replace the defaults as a whole rather than field by
        // field.
        return (_applicationLimit.UserDefinedLimits ?? _applicationLimit.DefaultLimits).LocalVariablesLoading;
    }

    private static void EthernetIpAddressConversion(IDictionary<string, object?> result)
    {
        if (result.TryGetValue("Ethernet1", out var value))
        {
            ConvertIpAddress(value);
        }

        if (result.TryGetValue("Ethernet2", out var value2))
        {
            ConvertIpAddress(value2);
        }
    }

    /// <summary>
    /// Mutates the Ethernet dictionary in place; non-dictionary values and null or empty address
    /// strings are left as they are.
    /// </summary>
    private static void ConvertIpAddress(object? ethernet)
    {
        if (ethernet is not IDictionary<string, object?> ethernetDictionary)
        {
            return;
        }

        foreach (var ipAddress in IpAddressList)
        {
            if (!ethernetDictionary.ContainsKey(ipAddress))
            {
                continue;
            }

            var ipAddressValue = PrimitiveValueConverter.ConvertToString(ethernetDictionary[ipAddress]);

            if (string.IsNullOrEmpty(ipAddressValue))
            {
                continue;
            }

            ethernetDictionary[ipAddress] = IpAddressConversion(ipAddressValue);
        }
    }

    /// <summary>
    /// Applies three rules in order. A Preferences.LanguageID bound to a BindingValue is dropped,
    /// then ignored names are dropped, and any other property is kept only if its name is in the
    /// available names.
    /// </summary>
    private static bool PropertyFilter(IEnumerable<string> ignoredList, IEnumerable<string> availableProperties,
        IProperty property)
    {
        var name = property.FullName;

        // 언어 속성 값이 바인딩이 설정된 경우 특례로 제외
        if (name == "Preferences.LanguageID" && property.GetValue() is BindingValue)
        {
            return false;
        }

        if (ignoredList.Contains(name))
        {
            return false;
        }

        return availableProperties.Contains(name);
    }

    private static Dictionary<string, object?> GetSecurityPolicy(PropertyObject currentTarget,
        IPropertyCollection opcSettings)
    {
        // A missing or non-collection SecurityPolicy throws PropertyNotFoundException, naming the
        // target, instead of exporting an empty policy.
        if (opcSettings.GetProperty("SecurityPolicy") is not IPropertyCollection securityPolicy)
        {
            throw new PropertyNotFoundException(currentTarget.Name, "SecurityPolicy");
        }

        return new Dictionary<string, object?>
        {
            { "NoSecurity", securityPolicy.GetValue("NoSecurity") },
            { "Basic128Rsa15Sign", securityPolicy.GetValue("Basic128Rsa15Sign") },
            {
                "Basic128Rsa15SignAndEncrypt",
                securityPolicy.GetValue("Basic128Rsa15SignAndEncrypt")
            },
            { "Basic256Sign", securityPolicy.GetValue("Basic256Sign") },
            { "Basic256SignAndEncrypt", securityPolicy.GetValue("Basic256SignAndEncrypt") },
            { "Basic256Sha256Sign", securityPolicy.GetValue("Basic256Sha256Sign") },
            {
                "Basic256Sha256SignAndEncrypt",
                securityPolicy.GetValue("Basic256Sha256SignAndEncrypt")
            },
            { "Aes128Sha256RsaOaepSign", securityPolicy.GetValue("Aes128Sha256RsaOaepSign") },
            {
                "Aes128Sha256RsaOaepSignAndEncrypt",
                securityPolicy.GetValue("Aes128Sha256RsaOaepSignAndEncrypt")
            },
            { "Aes256Sha256RsaPssSign", securityPolicy.GetValue("Aes256Sha256RsaPssSign") },
            {
                "Aes256Sha256RsaPssSignAndEncrypt",
                securityPolicy.GetValue("Aes256Sha256RsaPssSignAndEncrypt")
            }
        };
    }

    private static int IpAddressConversion(string ipAddress)
    {
        var ipParts = ipAddress.Replace("'", "").Split('.');

        // 입력받은 ip주소 int(10진수)로 변환 
        var ipNumber = GetParsedValue(ipParts[2]) + (GetParsedValue(ipParts[3]) * 256);
        ipNumber = GetParsedValue(ipParts[1]) + (ipNumber * 256);
        ipNumber = GetParsedValue(ipParts[0]) + (ipNumber * 256);
        return ipNumber;
    }

    /// <summary>
    /// Trims before parsing; a part that does not parse, such as text or an empty string,
    /// contributes 0 rather than failing the whole conversion.
    /// </summary>
    private static int GetParsedValue(string value)
    {
        if (!value.Trim().TryParseToInt32(out var parsedValue))
        {
            return 0;
        }

        return parsedValue;
    }
}
