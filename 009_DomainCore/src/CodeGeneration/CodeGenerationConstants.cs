/*
 * Defines the fixed strings, characters and numbers used by code generation, grouped by feature
 * into nested static classes. The groups hold property key paths, Lua and database file names,
 * table and column names, and text templates. Nothing here runs or holds state. Every member is a
 * compile-time constant, reached through its full nested path, such as
 * CodeGenerationConstants.DataLoggingConstants.FileName. A few values are built from other
 * constants when the code compiles, and several templates carry {0} or {1} placeholders in
 * composite-format style.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// The outer class is internal, so its public nested classes and public members are no more
    /// visible than this class itself.
    /// </summary>
    internal static class CodeGenerationConstants
    {
        /// <summary>
        /// Id here holds "Id" with a capital I, unlike the lowercase "id" in
        /// VariableConstants.IdColumn, so the two do not match in a case-sensitive lookup.
        /// </summary>
        internal static class AccessoryConstants
        {
            internal const string SaveDataIn = "SaveDataIn";
            internal const string ScannedStrings = "ScannedStrings";
            internal const string NumberOfBytes = "NumberOfBytes";
            internal const string KeyCode = "KeyCode";
            internal const string Id = "Id";
            internal const string Linux = "Linux";
        }

        internal static class AlarmConstants
        {
            /// <summary>
            /// This is current default state for threshold.
            /// </summary>
            internal const int DefaultStateId = 3;

            internal const string PrefixLolo = "Lolo";
            internal const string ThresholdState = "ThresholdState";
            internal const string ThresholdAlarmGroup = "ThresholdAlarmGroup";

            /// <summary>
            /// The value is just "Enabled", the same text as CommonConstants.Enabled at namespace
            /// level, so a search by value finds both.
            /// </summary>
            internal const string AlarmEnabled = "Enabled";
        }

        /// <summary>
        /// This is not the namespace-level CommonConstants in GraphicObjects.cs but a separate
        /// nested type. Inside CodeGenerationConstants the simple name CommonConstants binds to
        /// this one, and elsewhere in the namespace it binds to the other.
        /// </summary>
        internal static class CommonConstants
        {
            internal const string ApplicationFolder = "application";
        }

        /// <summary>
        /// The dotted ExportData.* and ExportStatus.* values are full key paths, while the short
        /// names further down hold only the last segment. For example, ExportDataFolderName equals
        /// "ExportData." followed by FolderName.
        /// </summary>
        public static class DataLoggingConstants
        {
            #region LUA file

            public const string DataLoggingExportLua = "DataLoggingExport.lua";
            public const string ExportDataFolderName = "ExportData.FolderName";
            public const string ExportDataFileName = "ExportData.FileName";
            public const string ExportStatusSaveStatus = "ExportStatus.SaveStatus";
            public const string ExportStatusErrorStatus = "ExportStatus.ErrorStatus";
            /// <summary>
            /// The value ends in Enabled while the short Enable constant below does not, so the
            /// dotted and short forms differ by more than the ExportData. prefix.
            /// </summary>
            public const string ExportDataEnable = "ExportData.Enabled" ;
            public const string ExportDataAppendDateTime = "ExportData.AppendDateTime";
            public const string ExportDataWriteDataTo = "ExportData.WriteDataTo";
            public const string ExportDataDetectModification = "ExportData.DetectModification" ;

            public const string FolderName = "FolderName";
            public const string FileName = "FileName";
            public const string SaveStatus = "SaveStatus";
            public const string ErrorStatus = "ErrorStatus";
            public const string Enable = "Enable";
            public const string Location = "Location";
            public const string AppendDateTime = "AppendDateTime";
            public const string DetectModification = "DetectModification";

            public const int LoggingStatusDefaultValue = 0;
            /// <summary>
            /// The C# literal holds a single backslash, so the value is \LoggingGroup1 with a
            /// leading separator. The file-name default below has no separator.
            /// </summary>
            public const string ExportDataFolderNameDefaultValue = "\\LoggingGroup1";
            public const string ExportDataFileNameDefaultValue = "LoggingGroup1";


            public const string VariableName = "VariableName";

            public const string DataLoggingDbLua = "DataLoggingDB.lua";
            public const string SourceKey = "source";
            public const string ModelType = "ModelType";
            public const string TableName = "TableName";
            public const string PermanentModelType = "permanent";
            public const string LoggingStateTableName = "logging_state";

            public const string Fields = "Fields";
            public const string StateId = "state_id";
            public const string StateName = "state_name";
            /// <summary>
            /// This is Lua source text in the call-with-table form f{...}, with the column flags
            /// inside the braces. Spacing and capitalization are part of the text and must stay as
            /// written.
            /// </summary>
            public const string DbTypeIntegerPrimaryNotNull = "DBModel.DBTypeInteger{Primary = true, NotNull = true}";
            public const string DbTypeString = "DBModel.DBTypeString{}";
            public const string LogId = "log_id";
            public const string Time = "time";
            public const string Hidden = "hidden";
            public const string Exported = "exported";

            public const string DbTypeReal = "DBModel.DBTypeReal{}";

            public const string IdPrefix = "ID";

            public const string DbTypeInteger = "DBModel.DBTypeInteger{}";
            /// <summary>
            /// The escaped quotes make the actual text DBModel.DBTypeUnknown{DataType="DINT"},
            /// which holds a Lua string literal inside the table.
            /// </summary>
            public const string DbTypeUnknownDint = "DBModel.DBTypeUnknown{DataType=\"DINT\"}";
            /// <summary>
            /// These are composite-format templates. With "Temp" as {0}, VarQuality gives
            /// "Temp_quality" and VarValueWithComma gives "Temp_value,", the same text with a
            /// trailing comma.
            /// </summary>
            public const string VarQuality = "{0}_quality";
            public const string VarValue = "{0}_value";
            public const string VarQualityWithComma = "{0}_quality,";
            public const string VarValueWithComma = "{0}_value,";

            public const string VariableId = "Id";
            public const string MaxRecord = "MaxRecord";
            public const string Overwrite = "Overwrite";

            /// <summary>
            /// With "LoggingGroup1" as {0}, this gives "LoggingGroup1_View". LoggingGroupStartLog
            /// gives "LoggingGroup1_Startlog" with a lowercase l, unlike the StartLog constant.
            /// </summary>
            public const string LoggingGroupView = "{0}_View";
            public const string View = "View";

            public const string LoggingGroupStartLog = "{0}_Startlog";
            public const string StartLogDbSchema = "startlog";
            public const string DataLoggingLua = "DataLogging.lua";

            /// <summary>
            /// ConditionalTriggerPrefix and ConditionTrigger hold the same text,
            /// "ConditionTrigger", so either matches the same names.
            /// </summary>
            public const string PeriodicTriggerPrefix = "PeriodicTrigger";
            public const string ConditionalTriggerPrefix = "ConditionTrigger";

            public const string Interlock = "Interlock";
            public const string Logging = "Logging";
            public const string Start = "Start";
            public const string StartLog = "StartLog";
            public const string TwoWayBindingMode = "TwoWay";
            public const string ValueChangedEvent = "ValueChanged";
            public const string Record = "Record";

            public const string ConditionTrigger = "ConditionTrigger";

            #endregion
        }

        internal static class Defaults
        {
            public const string DbVersion = "1.0.3";
        }

        /// <summary>
        /// ID is all upper case here, as is DataLoggingConstants.IdPrefix. AccessoryConstants.Id
        /// and DataLoggingConstants.VariableId hold "Id" instead.
        /// </summary>
        internal static class DriverConstants
        {
            public const string ID = "ID";
            public const string Name = "Name";
            public const string EquipmentInternalName = "EquipmentInternalName";
            public const string DriverName = "DriverName";
            public const string Equipments = "Equipments";
        }
        
        internal static class LanguageConstants
        {
            internal const string LanguageSettingsFileName = "Settings.lua";
            internal const string LanguageTextsFileName = "Texts.lua";
            internal const string LanguagesFolder = "Languages";
        }

        /// <summary>
        /// LogExportProperty reuses five of the DataLoggingConstants ExportData.* paths and both
        /// ExportStatus.* paths verbatim. Its FileName, however, is "ExportData.OutputFileName"
        /// rather than "ExportData.FileName".
        /// </summary>
        internal static class OperationLogConstants
        {
            internal static class LogExportProperty
            {
                internal const string Enable = "ExportData.Enabled";
                internal const string Location = "ExportData.WriteDataTo";
                internal const string AddDateTime = "ExportData.AppendDateTime";
                internal const string AddCheckCode = "ExportData.DetectModification";
                internal const string FolderName = "ExportData.FolderName";
                internal const string FileName = "ExportData.OutputFileName";
                internal const string WhenMemoryFull = "ExportData.InternalMemoryFull";
                internal const string WhenNotEnoughSpace = "ExportData.ExternalStorageFull";
                internal const string SaveStatusVariable = "ExportStatus.SaveStatus";
                internal const string ErrorStatusVariable = "ExportStatus.ErrorStatus";
            }

            /// <summary>
            /// Most values carry the OperationLog. prefix. TableName ("Name") and Overwrite
            /// ("WhenExceedLimit") are bare names without it.
            /// </summary>
            internal static class OperationLogProperty
            {
                internal const string Enable = "OperationLog.Enabled";
                internal const string TableName = "Name";
                internal const string MaxRecord = "OperationLog.SRAMRecords";
                internal const string Overwrite = "WhenExceedLimit";
                internal const string TouchFunction = "OperationLog.GraphicalObjectsWithTouchFunction";
                internal const string NavigationGesture = "OperationLog.ScreenChange";
                internal const string ChangeSecurityStatus = "OperationLog.UserLoginStatus";
                internal const string ChangeTargetDateTime = "OperationLog.TargetDateTimeChange";
                internal const string ChangeLanguage = "OperationLog.RuntimeLanguageChange";
                internal const string BootShutdownReboot = "OperationLog.HMIBootShutdownReboot";
                internal const string ConfigrationScreen = "OperationLog.HardwareConfigurationChange";
                internal const string TransferProject = "OperationLog.TransferProject";
                internal const string RemoteAccess = "OperationLog.RemoteAccess";
                internal const string MonopolizeOperation = "OperationLog.MonopolizeOperation";
                internal const string EquipmentPropertyChanges = "OperationLog.EquipmentPropertyChanges";
            }
        }

        internal static class RecipesControlConstants
        {
            internal const string ExportImportDataLocation = "ExportImportDataLocation";
            internal const string RecipeDataDirection = "RecipeDataDirection";
        }

        /// <summary>
        /// DotSeparator is a string, not a char like VariableConstants.Period, so it fits string
        /// concatenation and string overloads rather than char overloads.
        /// </summary>
        internal static class ScreenDesignConstants
        {
            internal const string Name = "Name";
            internal const string Type = "Type";
            internal const string Objects = "Objects";
            internal const string SlideContentDisplay = "SlideContentDisplay";
            internal const string ContentDisplay = "ContentDisplay";
            internal const string Slider = "Slider";
            internal const string Frame = "Frame";
            internal const string Width = "Width";
            internal const string Height = "Height";
            internal const string GroupObject = "GroupObject";
            internal const string IsBlockTrend = "IsBlockTrend";
            internal const string ArrayVarId = "ArrayVarId";
            internal const string TopVarId = "TopVarId";
            internal const string DotSeparator = ".";

            /// <summary>
            /// BlockTrend
            /// </summary>
            internal const string DataScalesDivide = "DataScalesDivide";

            internal const string DataSource = "DataSource";
            internal const string Variable = "Variable";
            internal const string Source = "Source";
            internal const string StartElement = "StartElement";

            internal const string ScrollAreaWidth = "ScrollAreaWidth";
            internal const string ScrollAreaHeight = "ScrollAreaHeight";
        }

        internal static class TargetConstants
        {
            #region Common
            public const string TargetLuaFileName = "TargetConfigData.lua";
            public const string Ethernet1 = "Ethernet1";
            public const string Ethernet2 = "Ethernet2";
            public const string Preferences = "Preferences";
            public const string ThemeName = "ThemeName";
            public const string ColorSetId = "ColorSetID";
            public const int MaskValue = 0x100;

            #endregion

            #region TargetIp

            public const string Ipv4Address = "IPv4Address";
            public const string Ipv4SubnetMask = "IPv4SubnetMask";
            public const string Ipv4DefaultGateway = "IPv4DefaultGateway";
            public const string DnsIPv4Address = "DNSIPv4Address";


            #endregion
            
            #region Target
            /// <summary>
            /// Most of these entries pair an all-uppercase identifier with a shorter mixed-case
            /// name. ZenzaiWindow and Ipc stand alone without a partner.
            /// </summary>
            public const string KanpaiLinux = "KANPAILINUX";
            public const string Kanpai = "Kanpai";
            public const string PuppyLinux = "PUPPYLINUX";
            public const string NewPuppy = "NewPuppy";
            public const string ZenzaiLinux = "ZENZAILINUX";
            public const string Zenzai = "Zenzai";
            public const string ZenzaiWindow = "ZENZAIWINDOW";
            public const string KabutoLinux = "KABUTOLINUX";
            public const string Kabuto = "Kabuto";
            public const string Ipc = "IPC";
            public const string AuroraLinux = "AURORALINUX";
            public const string Aurora = "Aurora";
            public const string Aurora22Linux = "AURORA22LINUX";
            public const string Aurora22 = "Aurora22";
            #endregion
            #region Preferences
            public const string LocalVariableUpperLimit = "LocalVariableUpperLimit";
            public const string DebugMessageFontType = "DebugMessageFontType";
            public const string CheckNumberOfGraphicObjects = "CheckNumberOfGraphicObjects";
            /// <summary>
            /// This value is built at compile time from Preferences and gives
            /// "Preferences.LanguageID". Changing Preferences therefore changes this key as well.
            /// </summary>
            public const string LanguageIdPropertyFullName = Preferences + "." + "LanguageID";
            #endregion
            #region OPC
            public const string EnableOPCSetting = "EnableOPCSetting";
            public const string CertificatePath = "CertificatePath";
            public const string TransportProtocol = "TransportProtocol";
            public const string PortNumber = "PortNumber";
            public const string DataFormat = "DataFormat";
            public const string SecuritySetting = "SecuritySetting";
            public const string SecurityLevelForBrowse = "SecurityLevelForBrowse";
            public const string SecurityLevelForRead = "SecurityLevelForRead";
            public const string SecurityLevelForReadWrite = "SecurityLevelForReadWrite";
            public const string NodeIdNamingBehavior = "NodeIdNamingBehavior";
            public const string SecurityPolicy = "SecurityPolicy";
            public const string NoSecurity = "NoSecurity";
            public const string Basic128Rsa15Sign = "Basic128Rsa15Sign";
            public const string Basic128Rsa15SignAndEncrypt = "Basic128Rsa15SignAndEncrypt";
            public const string Basic256Sign = "Basic256Sign";
            public const string Basic256SignAndEncrypt = "Basic256SignAndEncrypt";
            public const string Basic256Sha256Sign = "Basic256Sha256Sign";
            public const string Basic256Sha256SignAndEncrypt = "Basic256Sha256SignAndEncrypt";
            public const string Aes128Sha256RsaOaepSign = "Aes128Sha256RsaOaepSign";
            public const string Aes128Sha256RsaOaepSignAndEncrypt = "Aes128Sha256RsaOaepSignAndEncrypt";
            public const string Aes256Sha256RsaPssSign = "Aes256Sha256RsaPssSign";
            public const string Aes256Sha256RsaPssSignAndEncrypt = "Aes256Sha256RsaPssSignAndEncrypt";
            #endregion
        }

        /// <summary>
        /// A database file name plus three table names written in lowercase with underscores.
        /// </summary>
        public static class UserManagementConstants
        {
            public const string DbFileName = "Security.db";
            
            public const string UsersTableName = "users";
            public const string UserGroupTableName = "user_group";
            public const string DbInformationTableName = "db_information";
        }

        internal static class VariableConstants
        {
            public const string VariableDb = "Variables.db";
            public const int MaxVariablesCount = 65535;
            public const int MaxFolderLimit = 262140;
            /// <summary>
            /// These are char constants, not strings, so they fit char overloads such as
            /// string.Split(char).
            /// </summary>
            public const char Period = '.';
            public const char Comma = ',';
            public const char Underscore = '_';
            public const char WhiteSpace = ' ';

            #region Tables

            public const string TablePrefix = "variable_";
            /// <summary>
            /// Concatenated at compile time, this gives "variable_root". Any table name built from
            /// TablePrefix shares the "variable_" start.
            /// </summary>
            public const string VariableRootTable = TablePrefix + "root";
            #endregion

            #region Default Values

            /// <summary>
            /// These match the text that bool.ToString() returns in .NET, "True" and "False", each
            /// starting with a capital letter.
            /// </summary>
            public const string FalseString = "False";
            public const string TrueString = "True";
            #endregion

            #region Sql Query

            /// <summary>
            /// Lowercase "id", unlike the "Id" and "ID" keys in other groups.
            /// </summary>
            public const string IdColumn = "id";

            #endregion

            #region Lua BelleRo parameters
            /// <summary>
            /// With 9 and "INT", the template gives "ARRAY[0..9] OF INT". DimensionFormat with 9
            /// yields the same "0..9" range text on its own.
            /// </summary>
            public const string ArrayDimensionType = "ARRAY[0..{0}] OF {1}";
            /// <summary>
            /// With "variable_root" and "id INTEGER", this becomes "CREATE TABLE IF NOT EXISTS
            /// variable_root (id INTEGER);". Because of IF NOT EXISTS, a repeated run leaves an
            /// existing table in place instead of raising an error.
            /// </summary>
            public const string CreateTableQuery = "CREATE TABLE IF NOT EXISTS {0} ({1});";
            public const string DimensionFormat = "0..{0}";
            // DIRECTORIES
            /// <summary>
            /// Data directory
            /// </summary>
            public const string DataDirectory = "data";

            /// <summary>
            /// "SharedBT" is also the value of SharedBelleRo in both DbCodeGeneratorConstants and
            /// DbGenerationConstants, and "data" above matches their Data.
            /// </summary>
            public const string SharedBelleRoDirectory = "SharedBT";
            public const string CommDirectory = "Comm";
            public const string SiemensTiaDirectory = "SiemensTIA";
            public const string SlExternalFileName = "SL_EXTERNALFILENAME";
            /// <summary>
            /// These type names are upper case with underscores. Structure is the one mixed-case
            /// entry among them.
            /// </summary>
            public const string TimeDataType = "TIME";
            public const string DateTimeDataType = "DATE_AND_TIME";
            public const string TimeOfDayDataType = "TIME_OF_DAY";
            public const string DateDataType = "DATE";
            public const string Structure = "Structure";
            public const string BoolDataType = "BOOL";
            #endregion
        }
    }
}
