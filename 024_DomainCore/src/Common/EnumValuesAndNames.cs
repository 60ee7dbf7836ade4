/*
 * Holds EmitDefaultOptions and EnumNames. EnumNames keeps string constants for enum type names and
 * member names, laid out as a type name followed by its members, such as Interval followed by
 * OneHundredMSecs, Seconds, Minutes and Hours.
 */
namespace Domain.Core.Common
{
    public enum EmitDefaultOptions
    {
        Inherit = 0,
        IgnoreDefault = 2,
        Always = 1,
        /// <summary>
        /// Implicit values follow declaration order, not value. Always is 1, so Ignore becomes 2
        /// and equals IgnoreDefault; Never is then 3 and Output 4.
        /// </summary>
        Ignore,
        Never,
        Output
    }

    /// <summary>
    /// These are const, so each value is copied into every compiled caller, and a changed value
    /// takes effect only after those callers rebuild.
    /// </summary>
    public static class EnumNames
    {
        public const string Interval = "Interval";
        public const string OneHundredMSecs = "OneHundredMSecs";
        public const string Seconds = "Seconds";
        public const string Minutes = "Minutes";
        public const string Hours = "Hours";

        public const string TrendGraphTimeUnit = "TrendGraphTimeUnit";

        /// <summary>
        /// The singular Second and Hour are different strings from the plural Seconds and Hours
        /// above, so neither matches the other.
        /// </summary>
        public const string Second = "Second";
        public const string Hour = "Hour";
        public const string Day = "Day";
        public const string AlarmStatus = "AlarmStatus";
        public const string Any = "Any";


        public const string TrendGraphAction = "TrendGraphAction";
        public const string ModeChange = "ModeChange";
        public const string MoveToNewDataPoint = "MoveToNewDataPoint";
        public const string MoveToPastDataPoint = "MoveToPastDataPoint";
        public const string MovePlotToNewTime = "MovePlotToNewTime";
        public const string MovePlotToPastTime = "MovePlotToPastTime";

        public const string DrawMode = "DrawMode";
        public const string ClearAndDraw = "ClearAndDraw";
        public const string ShowAlarmMode = "ShowAlarmMode";
        public const string AcknowledgementType = "AcknowledgementType";
        public const string Manual = "Manual";
        public const string NextAlarm = "NextAlarm";
        public const string Storage = "Storage";
        /// <summary>
        /// SDCard and USBStorage match DataLocation member names, so
        /// Enum.Parse&lt;DataLocation&gt;(EnumNames.SDCard) gives DataLocation.SDCard, value 1.
        /// LocalStorage has no DataLocation member of that name.
        /// </summary>
        public const string SDCard = "SDCard";
        public const string USBStorage = "USBStorage";
        public const string LocalStorage = "LocalStorage";
        public const string ComparisonOperator = "ComparisonOperator";
        public const string None = "None";
        public const string EqualTo = "EqualTo";
        public const string NotEqualTo = "NotEqualTo";
        public const string LessThan = "LessThan";
        public const string LessThanOrEqualTo = "LessThanOrEqualTo";
        public const string GreaterThan = "GreaterThan";
        public const string GreaterThanOrEqualTo = "GreaterThanOrEqualTo";
        public const string LogicalOperator = "LogicalOperator";
        /// <summary>
        /// AND and OR hold the operator symbols &amp;&amp; and ||, not words, so comparing against
        /// the text AND finds no match.
        /// </summary>
        public const string AND = "&&";
        public const string OR = "||";
        public const string NegationOperator = "NegationOperator";
        /// <summary>
        /// The negation values are likewise the symbols ! and ~ themselves.
        /// </summary>
        public const string LogicalNot = "!";
        public const string BitwiseNot = "~";
        public const string DriverTalviza = "DriverTalviza";
        public const string PortType = "PortType";
        public const string Backup = "Backup";
        public const string Restore = "Restore";
        public const string Ethernet1 = "Ethernet1";
        public const string Ethernet2 = "Ethernet2";
        public const string BlinkSpeed = "BlinkSpeed";
        public const string High = "High";
        public const string HighMedium = "HighMedium";
        public const string Medium = "Medium";
        public const string MediumLow = "MediumLow";
        public const string Low = "Low";
        public const string SelfDownloadMode = "SelfDownloadMode";
        public const string BeepType = "BeepType";
        /// <summary>
        /// RuntimeOperation is followed by its member names Shutdown and Reboot.
        /// </summary>
        public const string RuntimeOperation = "RuntimeOperation";
        public const string Shutdown = "Shutdown";
        public const string Reboot = "Reboot";
        public const string Active = "Active";
        public const string Log = "Log";
        public const string Pasv = "PASV";
        public const string InputFormat = "InputFormat";
        /// <summary>
        /// The names end in String but the values do not: Decimal, Hex and Float.
        /// </summary>
        public const string DecimalString = "Decimal";
        public const string HexString = "Hex";
        public const string FloatString = "Float";
        public const string On = "On";
        public const string Off = "Off";
        public const string OneShot = "OneShot";
        public const string Acknowledge = "Acknowledge";
        public const string Delete = "Delete";
        public const string SetHideFlag = "SetHideFlag";
        public const string ResetHideFlag = "ResetHideFlag";
        public const string DeleteHiddenLog = "DeleteHiddenLog";
        public const string ResetCounter = "ResetCounter";
        /// <summary>
        /// The name ends in Type, but the value is SecurityOperation.
        /// </summary>
        public const string SecurityOperationType = "SecurityOperation";
        public const string Login = "Login";
        public const string Logout = "Logout";
        public const string PopupSystemLoginDialog = "PopupSystemLoginDialog";
        public const string PopupAddUserDialog = "PopupAddUserDialog";
        public const string PopupDeleteUserDialog = "PopupDeleteUserDialog";
        public const string Export = "Export";
        public const string Import = "Import";
        public const string SelectedOperation = "SelectedOperation";
        public const string ExportOption = "ExportOption";
        public const string New = "New";
        public const string Append = "Append";
        public const string ExternalDeviceOperation = "ExternalDeviceOperation";
        public const string Eject = "Eject";
        public const string Upload = "Upload";
        public const string Download = "Download";
        /// <summary>
        /// Joins ExternalDevice, a dot and a member name. For example, ExternalDevice plus . plus
        /// Eject gives ExternalDevice.Eject. The prefix is not the ExternalDeviceOperation type
        /// name.
        /// </summary>
        public const string ExternalDeviceEject = "ExternalDevice.Eject";
        public const string ExternalDeviceUpload = "ExternalDevice.Upload";
        public const string ExternalDeviceDownload = "ExternalDevice.Download";
    }
}
