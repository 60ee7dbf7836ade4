/*
 * Property-name literals for property definitions, grouped by the inline comments into encryptor,
 * serial protocol, GP protocol and Java driver properties. Two general keys follow at the end.
 */
namespace Domain.Core.PropertySystem
{
    public static class PropertyDefinitionReaderConstant
    {
        // encryptor property
        public const string StringMode = "StringMode";
        public const string StringEncode = "StringEncode";

        // serial protocol property
        public const string CustomSetting = "CustomSetting";

        // gp protocol property
        public const string Frames = "Frames";
        public const string ScanOffControl = "ScanOffControl";

        // java driver property
        public const string GatewayIpAddress = "GatewayIpAddress";
        public const string IpAddress = "IpAddress";
        public const string Username = "Username";
        public const string Password = "Password";

        public const string Type = "Type";
        /// <summary>
        /// The field is ComPortSerialType, but the value uses the upper-case COMPortSerialType, so
        /// string matches must use the value's casing.
        /// </summary>
        public const string ComPortSerialType = "COMPortSerialType";
    }
}
