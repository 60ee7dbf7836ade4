/*
 * Names of mapped device properties, such as the IP address, unit id and security. DeviceType is
 * the only one that is a dotted path into EquipmentConfig.
 */
namespace Domain.Core.PropertySystem
{
    public static class PropertyMappingConstants
    {
        public const string IpAddress = "IpAddress";
        public const string UnitId = "UnitId";
        public const string SioType = "SioType";
        public const string Flow = "Flow";
        /// <summary>
        /// The value is Deadband, with a lower-case b, unlike the field name DeadBand.
        /// </summary>
        public const string DeadBand = "Deadband";
        public const string Vcc = "VCC";
        public const string ServerIp = "ServerIP";
        public const string Security = "Security";

        //internal used
        public const string DeviceType = "EquipmentConfig.DeviceType";
    }
}
