/*
 * Collects string keys for the system architecture code: upper-case message and resource keys,
 * element and property names, dotted property paths and a configuration file path. Because these
 * are const, each value is compiled into the code that uses it, so a changed value only takes
 * effect in callers that are rebuilt.
 */
namespace Domain.Core.SystemArchitecture
{
	public static class SystemArchitectureConstants
    {
        public const string Name = "Name";
        /// <summary>
        /// The APPLICATION_LIMIT_ and ERRORS_MAX_ entries come in driver and equipment pairs. Each
        /// holds a lookup key, not a limit number.
        /// </summary>
        public const string DriverSystemMaxLimitKey = "APPLICATION_LIMIT_DRIVER";
        public const string EquipmentSystemMaxLimitKey = "APPLICATION_LIMIT_EQUIPMENT";
        public const string EquipmentCountKey = "ERRORS_MAX_EQUIPMENTS";
        public const string DriverCountKey = "ERRORS_MAX_DRIVERS";
        public const string AddressFormat = "PI_MB_FC_ADDRESS_FORMAT";
        public const string TargetDoNotSupport = "TARGET_DONOT_SUPPORT";
        public const string Information = "INFORMATION";
        public const string TargetType = "TargetType";
        public const string DriverNotSupported = "DriverNotSupported";
        public const string InternalName = "InternalName";
        public const string AdditionalPort = "ADDITIONALPORT";
        public const string Ethernet1 = "Ethernet1";
        public const string Ethernet2 = "Ethernet2";
        /// <summary>
        /// The two INFORMATION_MAX_SERIALDRIVERS_ keys differ only in their suffix, so any lookup
        /// must choose the matching one.
        /// </summary>
        public const string InformationMaxSerialDriversBLUE = "INFORMATION_MAX_SERIALDRIVERS_BLUE";
        public const string InformationMaxSerialDriversEOTE = "INFORMATION_MAX_SERIALDRIVERS_EOTE";
        public const string MaxAllowedDriver = "MaxAllowedDriver";
        public const string MaxAllowedEquipment = "MaxAllowedEquipment";
        /// <summary>
        /// This is a verbatim string, so its backslashes stay literal. Because it starts with a
        /// separator, Path.Combine on Windows treats it as rooted and returns it alone, dropping
        /// any base folder. Plain concatenation keeps the base folder.
        /// </summary>
        public const string DriverTargetConfigPath = @"\Configs\TargetAndDriver\Config.dat";
        public const string TargetDriverDetails = "TargetDriverDetails";
        public const string SpecificUnitAdditionInformation = "SPECIFIC_UNIT_ADDITION_INFORMATION";
        public const string ConnectToTarget = "CONNECT_TO_TARGET";
        public const string Ethernet = "Ethernet";
        /// <summary>
        /// Unlike DriverTargetConfigPath, this path uses forward slashes.
        /// </summary>
        public const string StringResourcePath = "/StringResource/String";
        public const string Id = "ID";
        public const string Speed = "Speed";
        public const string TargetInfoSpeedTypes = "@Target.TargetInfo.SpeedTypes";
        public const string TargetInfoSpeedTypesProperty = "TargetInfo.SpeedTypes";
        public const string PortName = "PortName";
        public const string SioType = "SioType";
        public const string TargetSioTypes = "@Target.TargetInfo.SioTypes";
        public const string TargetInfoSioTypes = "TargetInfo.SioTypes";
        public const string ManufacturerName = "ManufacturerName";
        public const string HideDriverDetails = "HideDriverDetails";
        public const string Plcs = "PLCs";
        public const string StringKey = "String";
        /// <summary>
        /// StringId and StringID both hold "StringID", and StringKey and String both hold "String".
        /// Either constant of a pair matches the same key.
        /// </summary>
        public const string DisplayName = "DisplayName";
        public const string Property = "Property";
        public const string PropertyInfo = "PropertyInfo";
        public const string CPUs = "CPUs";
        public const string LinkInterfaces = "LinkInterfaces";
        public const string Driver = "Driver";
        public const string Equipment1 = "Equipment1";
        public const string Version = "Version";
        public const string StringId = "StringID";
        public const string Ports = "Ports";
        public const string IpAddress = "IpAddress";
        public const string ModuleName = "ModuleName";
        /// <summary>
        /// This is the IPv4 loopback address, used as the default IP value.
        /// </summary>
        public const string DefaultIpAddress = "127.0.0.1";
        public const string MsgEnableEthernet = "MSGENABLEETHERNET";
        /// <summary>
        /// InformationElement ("Information") differs from Information ("INFORMATION") only in
        /// letter case. A case-sensitive comparison treats them as different keys, while an
        /// ordinal-ignore-case comparison does not.
        /// </summary>
        public const string InformationElement = "Information";
        public const string CPU = "CPU";
        public const string LinkInterface = "LinkInterface";
        public const string IPAddressString = "IPAddressString";
        public const string UnitIdNumeric = "UnitIdNumeric";
        public const string UnitId = "UnitId";
        public const string InformationMaxDrivers = "INFORMATION_MAX_DRIVERS";
        public const string SRAMSize = "SRAMSize";
        /// <summary>
        /// Dotted values join a prefix and a property name. For example, AddressBaseProperty is
        /// "Addressing.AddressBase", so matching must use the whole dotted text.
        /// </summary>
        public const string TargetInfoFlowTypesProperty = "TargetInfo.FlowTypes";
        public const string Flow = "Flow";
        public const string FramesProperty = "CommOpt.Frames";
        public const string IecAddressProperty = "Addressing.IecAddress";
        public const string AddressBaseProperty = "Addressing.AddressBase";
        public const string StartAddressProperty = "StartAddress";
        public const string RangeProperty = "Range";
        public const string ReadFunctionCodeProperty = "ReadFunctionCode";
        public const string ReadBoundaryProperty = "ReadBoundary";
        public const string WriteFunctionCodeProperty = "WriteFunctionCode";
        public const string WriteBoundaryProperty = "WriteBoundary";
        public const string CustomSettingProperty = "CustomSetting";
        /// <summary>
        /// MaxEquipmentCount ("MAX_EQUIPMENTSCOUNT") is a separate key from EquipmentCountKey
        /// ("ERRORS_MAX_EQUIPMENTS").
        /// </summary>
        public const string MaxEquipmentCount = "MAX_EQUIPMENTSCOUNT";
        public const string SearchWaterMark = "SEARCHWATERMARK";
        public const string Equipment = "Equipment";
        /// <summary>
        /// Plural and singular names such as Groups and Group, Fields and Field, and Items and Item
        /// sit side by side as distinct strings.
        /// </summary>
        public const string UILayout = "UILayout";
        public const string Groups = "Groups";
        public const string Group = "Group";
        public const string TCPIPConfig = "TCPIPConfig";
        public const string Fields = "Fields";
        public const string Field = "Field";
        public const string Type = "Type";
        public const string Items = "Items";
        public const string Item = "Item";
        public const string Identity = "Identity";
        public const string String = "String";
        public const string StringID = "StringID";
        public const string Value = "Value";
    }
}
