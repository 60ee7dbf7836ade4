/*
 * String labels naming the type of an operation log entry, grouped by kind of operation; many are
 * display texts that differ from the matching script function names in ExpressionString, such as
 * "Color Blink" for Blink.
 */
namespace Domain.Core.BindingSystem
{
    public static class OperationLogType
    {
        #region Constants

        public const string AlarmGroup = "Alarm Group";

        public const string AlarmSummary = "Alarm Summary";

        public const string Array = "Array";

        /// <summary>
        /// Talviza logs under the same "ExternalDevice" text as ExternalDevice, so the two cannot be
        /// told apart by type.
        /// </summary>
        public const string Talviza = "ExternalDevice";

        public const string Beep = "Beep";

        public const string Blink = "Color Blink";

        public const string BlockTrend = "BlockTrend";

        public const string CancelBlink = "Cancel Blink";

        public const string ChangePictureDisplay = "ChangePictureDisplay";

        /// <summary>
        /// The label "ChangeSlideContentDisplay" is longer than the constant name, while the script
        /// function is "SlideFrame".
        /// </summary>
        public const string ChangeSlider = "ChangeSlideContentDisplay";

        public const string ContentChange = "ContentChange";

        /// <summary>
        /// The text differs from the script function name "DataDisplayInputModeChange"; only the
        /// part after "Data" matches.
        /// </summary>
        public const string DataDisplay = "DisplayInputModeChange";

        public const string DataLogging = "DataLogging";

        public const string Delay = "Delay";

        public const string ExportAlarmData = "ExportAlarmData";

        /// <summary>
        /// "Logdata" is spelled with a lowercase "d", unlike ExportAlarmData, so exact-text
        /// comparisons must use it as written.
        /// </summary>
        public const string ExportLogData = "ExportLogdata";

        /// <summary>
        /// This equals Talviza, so a switch cannot use both constants as case labels.
        /// </summary>
        public const string ExternalDevice = "ExternalDevice";

        public const string FileManagement = "FileManagement";

        public const string InitializeVariable = "Initialize Variable";

        public const string InternalStorage = "InternalStorage";

        public const string KEApi = "KEApi";

        public const string KEObject = "KEObject";

        /// <summary>
        /// The text is "LanguageIDChange", not the "LanguageChange" function name.
        /// </summary>
        public const string LanguageChange = "LanguageIDChange";

        public const string LedStatus = "LED Status";

        public const string NoType = "";

        public const string OperationLogData = "OperationLogData";

        public const string PCApp = "PCApplication";

        public const string Recipe = "Recipe";

        public const string RuntimeApp = "Runtime Application";

        public const string ScreenChange = "ScreenChange";

        public const string Security = "Security";

        public const string TrendGraph = "TrendGraph";

        public const string ValueChange = "ValueChange";

        public const string WebBrowser = "WebBrowser";

        #endregion // Constants
    }
}
