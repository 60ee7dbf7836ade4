/*
 * Keys that describe the target device and its security, connection, OPC and web settings. Two key
 * styles occur: underscore names such as Product_Name, and dotted Section.Property paths such as
 * Transfer.SecuritySetting.
 */
namespace Domain.Core.CodeGeneration
{
    public static class TargetInfoConstants
    {
        public const string Target = "Target";
        public const string ProductName = "Product_Name";
        public const string ModelName = "Model_Name";
        public const string TargetVendorName = "Vendor_Name";
        public const string TargetVendorUrl = "Vendor_Url";
        public const string Pc = "PC";
        public const string EntryPoint = "Entry_Point";
        /// <summary>
        /// A Lua file name, unlike the EntryPoint key above.
        /// </summary>
        public const string EntryPointLua = "entrypoint.lua";
        public const string Zallanex = "Zallanex";
        public const string Raoi = "RAOI";
        public const string Cdsrt = "CDSRT";
        /// <summary>
        /// Has the same value as ProjectInfoConstants.LanguageName.
        /// </summary>
        public const string LanguageName = "Language_Name";
        public const string TransferSecuritySetting = "Transfer.SecuritySetting";
        public const string SecuritySettingsEnable = "SecuritySettings.Enable";
        
        public const string TransferSecurityLevel = "Transfer.SecurityLevel";
        public const string TransferConnect = "Transfer.Connect";
        public const string SecureConnect = "SecureConnect.Enable";
        public const string OpcEnableOpcSetting = "OPCSettings.EnableOPCSetting";
        public const string OpcSecurityPolicy = "OPCSettings.SecurityPolicy";
        public const string EnableWebServer = "WebFunction.WebServerEnable";
        /// <summary>
        /// Three segments deep, sharing the WebFunction.WebViewer prefix with the keys in
        /// WebFunctionConstants.
        /// </summary>
        public const string WebViewerSecuritySetting = "WebFunction.WebViewer.SecuritySetting";
        /// <summary>
        /// The only key here under the TargetInfo section.
        /// </summary>
        public const string RuntimeModel = "TargetInfo.RuntimeModel";
        public const string WebViewerEnable = "WebFunction.WebViewerEnable";
    }
}
