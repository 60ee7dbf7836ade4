/*
 * Adapts domain drivers, equipment and variable types to calls on a native accessor for driver
 * registration and address handling. The public constructor builds that accessor from a library
 * folder under the application data path and checks it with the signature validator; the internal
 * constructor takes one directly. Each call passes the driver's module name and the driver and
 * equipment ids cast to ushort. It turns a VariableTypes value into a type code through
 * VariableDataTypeMapper by name and, for address calls, adds a per-type value from the static
 * AddressInfo table. Registration and property updates send flat string maps built from the driver
 * or equipment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;

namespace Domain.Core.SystemArchitecture;

/// <summary>
/// For internal use only. For usage you can use <see cref="IDriverManagerInterface"/> that is the similar facade for this class
/// </summary>
internal sealed class DriverManagerInterface : IDriverManagerInterface
{
    /// <summary>
    /// Keyed by the numeric VariableTypes value: types 16 and 17 map to StringAddressInfo and every
    /// other listed type to 0. A type absent from this table makes the indexer throw
    /// KeyNotFoundException in the address methods that read it.
    /// </summary>
    private static readonly Dictionary<uint, ushort> AddressInfo;
    private const ushort StringAddressInfo = 4;
    private readonly ISignatureValidator _signatureValidator;
    private ICppAccessor cpp;
    private readonly IAppEnvService _appEnvService;

    static DriverManagerInterface()
    {
        AddressInfo = new Dictionary<uint, ushort>()
        {
            { 1, 0 },
            { 2, 0 },
            { 3, 0 },
            { 5, 0 },
            { 7, 0 },
            { 8, 0 },
            { 10, 0 },
            { 11, 0 },
            { 13, 0 },
            { 14, 0 },
            { 15, 0 },
            { 16, StringAddressInfo },
            { 17, StringAddressInfo },
            { 18, 0 },
            { 19, 0 },
            { 20, 0 },
            { 21, 0 },
            { 4, 0 },
            { 12, 0 },
            { 9, 0 },
            { 6, 0 },
        };
    }

    public DriverManagerInterface(IAppEnvService appEnvService, ISignatureValidator signatureValidator)
    {
        _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
        _signatureValidator = signatureValidator ?? throw new ArgumentNullException(nameof(signatureValidator));
        // The accessor is created before the constructor returns, so the public methods can call
        // it at once.
        InitializeDriverManagerInterface();
    }

    /// <summary>
    /// Takes an accessor already created, for code that begins behind the library's signature
    /// check (tests over the IOManager stand-in); the program goes through the constructor above.
    /// </summary>
    internal DriverManagerInterface(IAppEnvService appEnvService, ICppAccessor accessor)
    {
        // Skips InitializeDriverManagerInterface, so the signature validator stays unset and the
        // given accessor is used as is.
        _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
        cpp = accessor ?? throw new ArgumentNullException(nameof(accessor));
    }

    private void InitializeDriverManagerInterface()
    {
        // The native library folder is the IOManager folder below the application data path.
        string dllDirectory = Path.Combine(_appEnvService.BelleRoDataPath, DeviceDefines.IoManagerFolder);

        cpp = CppAccessorFactory.Create(dllDirectory, _signatureValidator);
    }

    public string CreateAddress(Equipment equipment, string[] properties, VariableTypes type, Driver driver)
    {
        // A type missing from AddressInfo or VariableDataTypeMapper throws here, before the native
        // call.
        ushort addressInfo = GetAddressInformation(type, out var typeInfo);
        return cpp.CreateAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, properties, typeInfo,
            addressInfo, IntPtr.Zero);
    }

    public void Dispose()
    {
        // Releases the native accessor held by this instance.
        cpp.Dispose();
    }

    public string GetAddressConfig(
        string driverModuleName,
        ushort driverId,
        ushort equipId,
        nint ptr,
        string currentLanguage)
    {
        return cpp.GetAddressConfig(driverModuleName, driverId, equipId, ptr);
    }

    public string GetAddressConfigLang(string driverModuleName, ushort driverId, ushort equipId, nint ptr,
        string currentLanguage)
    {
        // Forwards currentLanguage to the native call, ahead of the pointer argument.
        return cpp.GetAddressConfigLang(driverModuleName, driverId, equipId, currentLanguage, ptr);
    }

    public string[] GetAllMemberAddress(Equipment equipment, string baseAddress, VariableTypes baseType,
        VariableTypes[] paramTypes, uint[] addressBytes, Driver driver)
    {
        uint[] typeInfoArray = new uint[paramTypes.Length];

        for (int index = 0; index < paramTypes.Length; index++)
        {
            typeInfoArray[index] = VariableDataTypeMapper.Mapper[paramTypes[index].ToString()!];

            // Each zero in the caller's addressBytes is replaced in place with the type's value
            // from AddressInfo; types 16 and 1 with addressBytes [0, 8] become [4, 8], and the
            // caller sees that change.
            addressBytes[index] = addressBytes[index] == 0
                ? AddressInfo[(uint)paramTypes[index]]
                : addressBytes[index];
        }

        // The native call takes the type codes and address values as two rows of one jagged array,
        // one column per member, with the member count passed separately.
        uint[][] data = new[] { typeInfoArray, addressBytes };
        return cpp.GetAllMemberAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id,
            baseAddress, VariableDataTypeMapper.Mapper[baseType.ToString()!],
            (ushort)paramTypes.Length, data,
            0, IntPtr.Zero);
    }

    public string RebuildAddressString(Equipment equipment, string address, VariableTypes type, Driver driver)
    {
        ushort addressInfo = GetAddressInformation(type, out uint typeInfo);
        return cpp.RebuildAddressString(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id,
            address, typeInfo, addressInfo, IntPtr.Zero);
    }

    public void RegisterDriver(Driver driver)
    {
        var properties = GetDriverProperties(driver);

        // The driver is added first and then given the same property map through SetAllProperties.
        cpp.AddDriver(driver.ModuleName, (ushort)driver.Id, properties, IntPtr.Zero);
        cpp.SetAllProperties(driver.ModuleName, (ushort)driver.Id, properties, IntPtr.Zero);
    }

    public void RegisterEquipment(Driver driver, Equipment equipment)
    {
        var properties = GetEquipmentProperties(equipment);

        // As for drivers, the equipment is added and then sent the same property map.
        cpp.AddEquipment(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, properties, IntPtr.Zero);
        cpp.SetEquipmentAllProperties(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, properties,
            IntPtr.Zero);
    }

    public string[] SplitAddress(Driver driver, Equipment equipment, string address, VariableTypes type)
    {
        // Performs the same two lookups as GetAddressInformation inline.
        ushort addressInfo = AddressInfo[(uint)type];
        uint typeInfo = VariableDataTypeMapper.Mapper[type.ToString()];

        return cpp.SplitAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id,
            address, typeInfo, addressInfo, IntPtr.Zero);
    }

    public void UnregisterDriver(Driver driver)
    {
        cpp.RemoveDriver(driver.ModuleName, (ushort)driver.Id, IntPtr.Zero);
    }

    public void UnregisterEquipment(Equipment equipment, Driver driver)
    {
        cpp.RemoveEquipment(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, IntPtr.Zero);
    }

    public void UpdateDriverProperties(Driver driver)
    {
        var properties = GetDriverProperties(driver);
        cpp.SetAllProperties(driver.ModuleName, (ushort)driver.Id, properties, IntPtr.Zero);
    }

    public int UpdateEquipmentProperties(Driver driver, Equipment equipment)
    {
        var properties = GetEquipmentProperties(equipment);
        // Returns the native call's int result unchanged.
        return cpp.SetEquipmentAllProperties(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, properties,
            IntPtr.Zero);
    }

    public ResultCode ValidateAddress(Driver driver, Equipment equipment, VariableTypes type, string address)
    {
        // Starts as InvalidAddress, so a type with no VariableDataTypeMapper entry returns that
        // without a native call; otherwise the native out value replaces it.
        ResultCode resultCode = ResultCode.InvalidAddress;
        // Convert.ToString on the enum gives its name, the key format VariableDataTypeMapper uses.
        var typeAsString = Convert.ToString(type, CultureInfo.InvariantCulture);
        if (VariableDataTypeMapper.Mapper.ContainsKey(typeAsString ?? string.Empty))
        {
            cpp.ValidateAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id,
                address, VariableDataTypeMapper.Mapper[typeAsString ?? string.Empty],
                AddressInfo[(uint)type], out resultCode, IntPtr.Zero);
        }

        return resultCode;
    }

    public string GetValidAddress(Driver driver, Equipment equipment, VariableTypes type, string addressToStart)
    {
        var returnedAddress = string.Empty;
        var typeAsString = Convert.ToString(type, CultureInfo.InvariantCulture);
        if (VariableDataTypeMapper.Mapper.ContainsKey(typeAsString ?? string.Empty))
        {
            // Calls the same native ValidateAddress but keeps its returned address and drops the
            // result code; an unmapped type returns the empty string.
            returnedAddress = cpp.ValidateAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id,
                addressToStart, VariableDataTypeMapper.Mapper[typeAsString ?? string.Empty],
                AddressInfo[(uint)type], out _, IntPtr.Zero);
        }

        return returnedAddress;
    }

    private static ushort GetAddressInformation(VariableTypes type, out uint typeInfo)
    {
        // Throws KeyNotFoundException if the type is absent from AddressInfo or its name from
        // VariableDataTypeMapper.
        ushort addressInfo = AddressInfo[(uint)type];
        typeInfo = VariableDataTypeMapper.Mapper[type.ToString()];
        return addressInfo;
    }

    public string CalculateAddress(Equipment equipment, string startAddress, uint bitOffset, VariableTypes type, Driver driver)
    {
        // No AddressInfo value is used here, so a type only needs a VariableDataTypeMapper entry.
        uint typeInfo = VariableDataTypeMapper.Mapper[type.ToString()];
        return cpp.CalculateAddress(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, startAddress,
            typeInfo, bitOffset, IntPtr.Zero);
    }

    public bool CalculateAddressOffset(Equipment equipment, string startAddress, string nextAddress, ref int bitOffset, 
        VariableTypes type, Driver driver)
    {
        uint typeInfo = VariableDataTypeMapper.Mapper[type.ToString()];
        // bitOffset is passed by reference so the native call can update it; the bool comes
        // straight from that call.
        return cpp.CalculateAddressOffset(driver.ModuleName, (ushort)driver.Id, (ushort)equipment.Id, startAddress,
            typeInfo, nextAddress, ref bitOffset, IntPtr.Zero);
    }

    private static IDictionary<string, string> GetDriverProperties(Driver driver)
    {
        // The fixed keys Name, InternalName, ModuleName and Id go in first, with Id formatted in
        // the invariant culture.
        var properties = new Dictionary<string, string>();
        properties.Add("Name", driver.Name);
        properties.Add("InternalName", driver.InternalName);
        properties.Add("ModuleName", driver.ModuleName);
        properties.Add("Id", driver.Id.ToString(CultureInfo.InvariantCulture));

        foreach (var property in driver.Properties)
        {
            // A property whose name is already a key is skipped, so it never overrides a fixed
            // entry and Dictionary.Add never throws on a duplicate name.
            if (!properties.ContainsKey(property.Name))
            {
                var propValue = driver.GetProperty(property.Name)?.GetValue();
                properties.Add(property.Name, PrimitiveValueConverter.ConvertToString(propValue));
            }
        }

        return properties;
    }

    private static IDictionary<string, string> GetEquipmentProperties(Equipment equipment)
    {
        var properties = new Dictionary<string, string>();
        properties.Add("Name", equipment.Name);
        properties.Add("InternalName", equipment.InternalName);
        // The equipment map uses the key ID, not Id as in the driver map.
        properties.Add("ID", equipment.Id.ToString(CultureInfo.InvariantCulture));

        // Only leaf properties are sent, one entry per distinct name; later duplicates are skipped
        // as in the driver map.
        foreach (var property in equipment.EnumerateLeafProperties())
        {
            if (!properties.ContainsKey(property.Name))
            {
                var propValue = property.GetValue();
                if (propValue != null)
                {
                    // Non-null values go through ResolveBooleanPropertyValues, which also stores
                    // non-boolean values as their text.
                    ResolveBooleanPropertyValues(propValue, properties, property);
                }
                // Unfortunately this is work arround as of now for ETC 
                else if (property.Name == "IPAddressString" && property.GetValue() == null)
                {
                    properties.Add(property.Name, "127.0.0.1");
                }
                else
                {
                    // Every other null value goes through PrimitiveValueConverter.ConvertToString.
                    properties.Add(property.Name, PrimitiveValueConverter.ConvertToString(property.GetValue()));
                }
            }
        }

        return properties;
    }

    private static void ResolveBooleanPropertyValues(object propValue, IDictionary<string, string> properties,
        IProperty property)
    {
        // Matching is on ToString text, so a bool true becomes "1" and false becomes "0", and a
        // string value "True" is also turned into "1".
        if (propValue.ToString() == bool.TrueString)
        {
            properties.Add(property.Name, "1");
        }
        else if (propValue.ToString() == bool.FalseString)
        {
            properties.Add(property.Name, "0");
        }
        else
        {
            // Any other value is stored as its ToString text.
            properties.Add(property.Name, propValue.ToString()!);
        }
    }
    internal class DriverDllInfo
    {
        internal string DllName;
        internal string TimeStamp;
    }

    internal static class DeviceDefines
    {
        public const string CommInterfaceDllNameW32 = "CommunicationInterface.dll";
        public const string CommInterfaceDllNameX64 = "CommunicationInterface.x64.dll";
        public const string DeviceInfoFolder = "DeviceInfo";
        /// <summary>
        /// Used by InitializeDriverManagerInterface to locate the native library folder.
        /// </summary>
        public const string IoManagerFolder = "IOManager";
        public const string DriversFolder = "Drivers";
        internal const string DriverName = "DriverName";
        internal const string Id = "Id";
        internal const string InternalName = "InternalName";
        internal const string ModuleName = "ModuleName";
        internal const string Name = "Name";
        internal const string Type = "Type";
        internal const string Value = "Value";
    }
}
