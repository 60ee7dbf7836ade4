namespace Domain.Core.BindingSystem
{
    #region ExpressionString.cs
    /// <summary>
    /// ExpressionStrings.
    /// </summary>
    public static class ExpressionString
    {
        /// <summary>
        /// Each value is the full function name with an "AlarmGroup." prefix, which keeps it apart
        /// from the AlarmSummary functions of the same verb.
        /// </summary>
        public static class AlarmGroupOperator
        {
            /// <summary>
            /// The func name of AlarmGroupOperator Acknowledge.
            /// | Ack |  yes |  | 
            /// 
            /// {group:name}.Ack(All)
            /// </summary>
            public const string Acknowledge = "AlarmGroup.Ack";
            /// <summary>
            /// The func name of AlarmGroupOperator Delete.
            /// | Delete |  yes |  | 
            /// 
            /// {group:name}.Delete(All)
            /// </summary>
            public const string Delete = "AlarmGroup.Delete";
            /// <summary>
            /// The func name of AlarmGroupOperator DeleteHiddenLog.
            /// n/a
            /// </summary>
            public const string DeleteHiddenLog = "AlarmGroup.DeleteHiddenLog";
            /// <summary>
            /// The func name of AlarmGroupOperator ResetCounter.
            /// | ResetCounter |  yes |  | 
            /// n/a
            /// </summary>
            public const string ResetCounter = "AlarmGroup.ResetCounter";
            /// <summary>
            /// The func name of AlarmGroupOperator ResetHideFlag.
            /// | ResetHideFlag |  yes |  | 
            /// 
            /// {group:name}.ResetHideFlag(Emergency, TC-100 Alarm, All)
            /// </summary>
            public const string ResetHideFlag = "AlarmGroup.ResetHideFlag";
            /// <summary>
            /// The func name of AlarmGroupOperator SetHideFlag.
            /// | SetHideFlag |  yes |  | 
            /// 
            /// {group:name}.SetHideFlag(Emergency, TC-100 Alarm, All)
            /// </summary>
            public const string SetHideFlag = "AlarmGroup.SetHideFlag";
        }

        /// <summary>
        /// Ack, Delete and SetHideFlag use the "AlarmSummary." prefix; there is no ResetHideFlag
        /// here, unlike in AlarmGroupOperator.
        /// </summary>
        public static class AlarmSummaryOperator
        {
            /// <summary>
            /// The func name of AlarmSummaryOperator Acknowledge.
            /// | Ack |  yes |  | 
            /// 
            /// AlarmSummary.Ack(All)
            /// </summary>
            public const string Acknowledge = "AlarmSummary.Ack";
            /// <summary>
            /// The func name of AlarmSummaryOperator Delete.
            /// | Delete |  yes |  | 
            /// 
            /// {group:name}.Delete(All)
            /// </summary>
            public const string Delete = "AlarmSummary.Delete";
            /// <summary>
            /// The func name of AlarmSummaryOperator SetHideFlag.
            /// | SetHideFlag |  yes |  | 
            /// 
            /// {group:name}.SetHideFlag(Emergency, TC-100 Alarm, All)
            /// </summary>
            public const string SetHideFlag = "AlarmSummary.SetHideFlag";
        }

        /// <summary>
        /// In the Set example, index 0 is the first argument and the value to store is the second.
        /// </summary>
        public static class ArrayOperator
        {
            /// <summary>
            /// The func name of ArrayOperator Copy.
            /// | Copy |  yes | Ex. {printer_array.Copy({usernames})} | 
            /// 
            /// </summary>
            public const string Copy = "Array.Copy";
            /// <summary>
            /// The func name of ArrayOperator Set.
            /// | Set |  yes | ex. printer_array.Set(0, {Time.Value}) | 
            /// 
            /// </summary>
            public const string Set = "Array.Set";
        }

        /// <summary>
        /// These names have no group prefix, so they can match a member name such as "Set" from
        /// other classes; compare them in context.
        /// </summary>
        public static class AssignmentOperator
        {
            /// <summary>
            /// The func name of AssignmentOperator AddTo.
            /// n/a |  |  {Value1} += {Value2} | 
            /// 
            /// </summary>
            public const string AddTo = "AddTo";
            /// <summary>
            /// The func name of AssignmentOperator AndTo.
            /// n/a |  |  {Value1} &c= {Value2} | 
            /// 
            /// </summary>
            public const string AndTo = "AndTo";
            /// <summary>
            /// The func name of AssignmentOperator BoolSet.
            /// n/a |  |  {Value1}.BoolSet({Value2}) | 
            /// 
            /// </summary>
            public const string BoolSet = "BoolSet";
            /// <summary>
            /// The func name of AssignmentOperator DivTo.
            /// n/a |  |  {Value1} /= {Value2} | 
            /// 
            /// </summary>
            public const string DivTo = "DivTo";
            /// <summary>
            /// The func name of AssignmentOperator MulTo.
            /// n/a |  |  {Value1} %= {Value2} | 
            /// 
            /// </summary>
            public const string MulTo = "MulTo";
            /// <summary>
            /// The func name of AssignmentOperator NandTo.
            /// n/a |  |  {Value1} N&c= {Value2} | 
            /// 
            /// </summary>
            public const string NandTo = "NandTo";
            /// <summary>
            /// The func name of AssignmentOperator NorTo.
            /// n/a |  |  {Value1} N&h= {Value2} | 
            /// 
            /// </summary>
            public const string NorTo = "NorTo";
            /// <summary>
            /// The func name of AssignmentOperator OrTo.
            /// n/a |  |  {Value1} &h= {Value2} | 
            /// 
            /// </summary>
            public const string OrTo = "OrTo";
            /// <summary>
            /// The func name of AssignmentOperator Reset.
            /// n/a |  |  {Value1}.Reset() | 
            /// 
            /// </summary>
            public const string Reset = "Reset";
            /// <summary>
            /// The func name of AssignmentOperator Set.
            /// n/a |  |  {Value1}.Set({Value2}) | 
            /// 
            /// </summary>
            public const string Set = "Set";
            /// <summary>
            /// The func name of AssignmentOperator StringAdd.
            /// n/a |  |  {Value1} concat= {Value2} | a = ab
            /// </summary>
            public const string StringAdd = "StringAdd";
            /// <summary>
            /// The func name of AssignmentOperator StringSet.
            /// n/a |  |  {Value1}.StringSet({Value2}) or Value1.StringSet("ABC") | 
            /// 
            /// </summary>
            public const string StringSet = "StringSet";
            /// <summary>
            /// The func name of AssignmentOperator SubTo.
            /// n/a |  |  {Value1} -= {Value2} | 
            /// 
            /// </summary>
            public const string SubTo = "SubTo";
            /// <summary>
            /// The func name of AssignmentOperator Toggle.
            /// n/a |  |  {Value1}.Toggle() | 
            /// n/a
            /// </summary>
            public const string Toggle = "Toggle";
            /// <summary>
            /// The func name of AssignmentOperator XorTo.
            /// n/a |  |  {Value1} ^= {Value2} | 
            /// 
            /// </summary>
            public const string XorTo = "XorTo";
        }

        /// <summary>
        /// Each beep function takes no arguments, per the examples.
        /// </summary>
        public static class BeepOperator
        {
            /// <summary>
            /// The func name of BeepOperator BeepOff.
            /// | BeepOff | yes | BeepOff() | 
            /// n/a
            /// </summary>
            public const string BeepOff = "BeepOff";
            /// <summary>
            /// The func name of BeepOperator BeepOn.
            /// | BeepOn | yes | BeepOn() | 
            /// n/a
            /// </summary>
            public const string BeepOn = "BeepOn";
            /// <summary>
            /// The func name of BeepOperator BeepOneShot.
            /// | BeepOneShot | yes | BeepOneShot() | 
            /// n/a
            /// </summary>
            public const string BeepOneShot = "BeepOneShot";
        }

        /// <summary>
        /// URightShift is the stored name, so UnsignedRightShift must not be compared against its
        /// own field name.
        /// </summary>
        public static class BinaryOperator
        {
            /// <summary>
            /// The func name of BinaryOperator Concat.
            /// n/a |  |  {Value1} concat {Value2} | a concat b = ab
            /// </summary>
            public const string Concat = "Concat";

            /// <summary>
            /// The func name of BinaryOperator UnsignedRightShift.
            /// n/a |  |  {Value1} Unsigned Right Shift {Value2} | 
            /// </summary>
            public const string UnsignedRightShift = "URightShift";
        }

        /// <summary>
        /// Start and Stop have the same bare text as ExportAlarmDataOperator.Start, so a plain
        /// string compare cannot tell the owners apart.
        /// </summary>
        public static class BlinkOperator
        {
            /// <summary>
            /// The func name of BlinkOperator CancelFunc.
            /// s/a | s/a | s/a | 
            /// 
            /// </summary>
            public const string CancelFunc = "CancelBlink";
            /// <summary>
            /// The func name of BlinkOperator Func.
            /// s/a | s/a | s/a | 
            /// 
            /// </summary>
            public const string Func = "Blink";
            /// <summary>
            /// The func name of BlinkOperator Start.
            /// s/a | s/a | s/a | 
            /// 
            /// </summary>
            public const string Start = "Start";
            /// <summary>
            /// The func name of BlinkOperator Stop.
            /// s/a | s/a | s/a | 
            /// 
            /// </summary>
            public const string Stop = "Stop";
        }

        /// <summary>
        /// These values are not function names: "-1" stands for all channels, and the brackets wrap
        /// a list of channels.
        /// </summary>
        public static class BlockTrendOperator
        {
            /// <summary>
            /// The func name of BlockTrendOperator AllChannels.
            /// 
            /// AllBlockTrend()
            /// | AllBlockTrend |  yes | {BT_1.AllBlockTrend()} | 
            /// 
            /// </summary>
            public const string AllChannels = "-1";
            /// <summary>
            /// The func name of BlockTrendOperator ChannelsBeginBrackets.
            /// ChannelBlockTrend(ch number) or PointBlockTrend(dot number)
            /// | ChannelBlockTrend |  yes | {BT_1.ChannelBlockTrend(1)} | 
            /// 
            /// </summary>
            public const string ChannelsBeginBrackets = "[";
            /// <summary>
            /// The func name of BlockTrendOperator ChannelsEndBrackets.
            /// 
            /// PointBlockTrend(dot number)
            /// | PointBlockTrend |  yes | {BT_1.PointBlockTrend(1)} | 
            /// 
            /// </summary>
            public const string ChannelsEndBrackets = "]";
            /// <summary>
            /// The func name of BlockTrendOperator Func.
            /// No Exist
            /// </summary>
            public const string Func = "BlockTrend";
        }

        /// <summary>
        /// Cancel takes no arguments, per the example.
        /// </summary>
        public static class CancelOperator
        {
            /// <summary>
            /// The func name of CancelOperator Func.
            /// | Cancel |  yes | Cancel() | 
            /// n/a
            /// </summary>
            public const string Func = "Cancel";
        }

        /// <summary>
        /// ClearOperationLog takes the log element as its argument.
        /// </summary>
        public static class ClearOperationLogOperator
        {
            /// <summary>
            /// The func name of ClearOperationLogOperator Func.
            /// | OperationLog |  yes | ClearOperationLog({L1}) | 
            /// n/a
            /// </summary>
            public const string Func = "ClearOperationLog";
        }

        /// <summary>
        /// These are type names for literal constants in scripts; "Float" is the only name that
        /// differs from its field name.
        /// </summary>
        public static class Constant
        {
            public const string Date = "Date";
            public const string DateAndTime = "DateAndTime";
            public const string FloatType = "Float";
            public const string Time = "Time";
            public const string TimeOfDay = "TimeOfDay";

        }

        /// <summary>
        /// ContentChange is listed as not callable from scripts.
        /// </summary>
        public static class ContentChangeOperator
        {
            /// <summary>
            /// The func name of ContentChangeOperator Func.
            /// | Action |  no
            /// </summary>
            public const string Func = "ContentChange";
        }

        /// <summary>
        /// DataDisplayInputModeChange is listed as not callable from scripts.
        /// </summary>
        public static class DataDisplayInputModeChangeOperator
        {
            /// <summary>
            /// The func name of DataDisplayInputModeChangeOperator Func.
            /// | DataDisplayInputModeChange |  no
            /// </summary>
            public const string Func = "DataDisplayInputModeChange";
        }

        /// <summary>
        /// DataLogging is listed as not callable from scripts.
        /// </summary>
        public static class DataLoggingOperator
        {
            /// <summary>
            /// The func name of DataLoggingOperator Func.
            /// n/a | DataLogging |  no
            ///</summary>
            public const string Func = "DataLogging";
        }

        /// <summary>
        /// DebugPrint is listed as not callable from scripts.
        /// </summary>
        public static class DebugPrintOperator
        {
            /// <summary>
            ///  The func name of DebugPrintOperator Func.
            /// | DebugPrint |  no |  DebugPrint(test)
            /// </summary>
            public const string Func = "DebugPrint";
        }

        /// <summary>
        /// Delay is listed as not callable from scripts.
        /// </summary>
        public static class DelayOperator
        {
            /// <summary>
            /// The func name of DelayOperator Func.
            /// | Action |  no |  
            /// </summary>
            public const string Func = "Delay";
        }

        /// <summary>
        /// This driver call is the only member of DriverOperator.
        /// </summary>
        public static class DriverOperator
        {
            /// <summary>
            /// The func name of DriverOperator Talviza.
            /// n/a | ExternalDevice | yes | Driver.Talviza()
            /// </summary>
            public const string Talviza = "Driver.Talviza";
        }

        /// <summary>
        /// Alarm, Export, Export1 and Start are argument forms of one KE.Export call, not separate
        /// functions.
        /// </summary>
        public static class ExportAlarmDataOperator
        {
            /// <summary>
            /// The func name of ExportAlarmDataOperator Alarm.
            /// n/a | n/a | n/a  | KE.Export(AlarmData, 1, true, true)
            /// </summary>
            public const string Alarm = "Alarm";
            /// <summary>
            /// The func name of ExportAlarmDataOperator Export.
            /// n/a | n/a | n/a  | KE.Export(AlarmData, True)
            /// </summary>
            public const string Export = "Export";
            /// <summary>
            /// The func name of ExportAlarmDataOperator Export1.
            /// n/a | n/a | n/a  | KE.Export(AlarmData)
            /// </summary>
            public const string Export1 = "Export1";
            /// <summary>
            /// The func name of ExportAlarmDataOperator ExportAlarmData.
            /// n/a | ExportAlarmData |  no |  ExportAlarmData.Export(1)
            /// </summary>
            public const string ExportAlarmData = "ExportAlarmData";
            /// <summary>
            /// The func name of ExportAlarmDataOperator Start.
            /// n/a | n/a | n/a  | KE.Export(AlarmData, True, True)
            /// </summary>
            public const string Start = "Start";
        }

        /// <summary>
        /// ExportLogData is called as ExportLogData.Export() per the example.
        /// </summary>
        public static class ExportLogDataOperator
        {
            /// <summary>
            /// The func name of ExportLogDataOperator Func.
            /// n/a | ExportLogData |  no | ExportLogData.Export()
            /// </summary>
            public const string Func = "ExportLogData";
        }

        /// <summary>
        /// Append and New differ only in the order of the 1 and 0 flags in the KE.Export call.
        /// </summary>
        public static class ExportOperationLogOperator
        {
            /// <summary>
            /// The func name of ExportOperationLogOperator Append.
            /// n/a | n/a | n/a  | KE.Export(OperationLog, 1, 0)
            /// </summary>
            public const string Append = "ExportOperationLog.Append";
            /// <summary>
            /// The func name of ExportOperationLogOperator New.
            /// n/a | n/a | n/a  | KE.Export(OperationLog, 0, 1)
            /// </summary>
            public const string New = "ExportOperationLog.New";
        }

        /// <summary>
        /// All three members use the "ExternalDevice." prefix.
        /// </summary>
        public static class ExternalDeviceOperator
        {
            /// <summary>
            /// The func name of ExternalDeviceOperator Download.
            /// | Download |  yes | ExternalDevice.Download | 
            /// n/a
            /// </summary>
            public const string Download = "ExternalDevice.Download";
            /// <summary>
            /// The func name of ExternalDeviceOperator Eject.
            /// | Eject |  yes | ExternalDevice.Eject | 
            /// n/a
            /// </summary>
            public const string Eject = "ExternalDevice.Eject";
            /// <summary>
            /// The func name of ExternalDeviceOperator Upload.
            /// | Upload |  yes | ExternalDevice.Upload | 
            /// n/a
            /// </summary>
            public const string Upload = "ExternalDevice.Upload";
        }

        /// <summary>
        /// Per the example, the arguments are an operation name, two file names, a number and a
        /// string.
        /// </summary>
        public static class FileManagementOperator
        {
            /// <summary>
            /// The func name of FileManagementOperator FileManagement.
            /// | FileManagement |  yes | ex. File.Management("Copy", "File1", "TestFile.cs", 0, "") | 
            /// n/a
            /// </summary>
            public const string FileManagement = "File.Management";
        }

        /// <summary>
        /// InitializeVariable is listed as not callable from scripts.
        /// </summary>
        public static class InitializeVariableOperator
        {
            /// <summary>
            /// The func name of InitializeVariableOperator Func.
            /// | n/a |  no
            /// </summary>
            public const string Func = "InitializeVariable";
        }

        /// <summary>
        /// These share the Download and Upload verbs with ExternalDeviceOperator; only the prefix
        /// tells them apart.
        /// </summary>
        public static class InternalStorageOperator
        {
            /// <summary>
            /// The func name of InternalStorageOperator Download.
            /// | Download |  yes | InternalStorage.Download | 
            /// n/a
            /// </summary>
            public const string Download = "InternalStorage.Download";
            /// <summary>
            /// The func name of InternalStorageOperator Upload.
            /// | Upload |  yes | InternalStorage.Upload | 
            /// n/a
            /// </summary>
            public const string Upload = "InternalStorage.Upload";
        }

        /// <summary>
        /// The func name of KEApiOperator.
        /// | ChangeFileAttribute |  yes | KEApi.ChangeFileAttribute() | 
        /// n/a
        /// </summary>
        public static class KEApiOperator
        {
            /// <summary>
            /// Every member here uses the "KEApi." prefix.
            /// </summary>
            public const string ChangeFileAttribute = "KEApi.ChangeFileAttribute";
            /// <summary>
            /// The func name of KEApiOperator CopyItem.
            /// | CopyItem |  yes | KEApi.CopyItem() | 
            /// n/a
            /// </summary>
            public const string CopyItem = "KEApi.CopyItem";
            /// <summary>
            /// The func name of KEApiOperator CopyStep.
            /// | CopyStep |  yes | KEApi.CopyStep() | 
            /// n/a
            /// </summary>
            public const string CopyStep = "KEApi.CopyStep";
            /// <summary>
            /// The func name of KEApiOperator CreateEditBuffer.
            /// | CreateEditBuffer |  yes | KEApi.CreateEditBuffer() | 
            /// n/a
            /// </summary>
            public const string CreateEditBuffer = "KEApi.CreateEditBuffer";
            /// <summary>
            /// The func name of KEApiOperator CreateEditBufferFromSystemLog.
            /// | CreateEditBufferFromSystemLog |  yes | KEApi.CreateEditBufferFromSystemLog() | 
            /// n/a
            /// </summary>
            public const string CreateEditBufferFromSystemLog = "KEApi.CreateEditBufferFromSystemLog";
            /// <summary>
            /// The func name of KEApiOperator DeleteEditBuffer.
            /// | DeleteEditBuffer |  yes | KEApi.DeleteEditBuffer() | 
            /// n/a
            /// </summary>
            public const string DeleteEditBuffer = "KEApi.DeleteEditBuffer";
            /// <summary>
            /// The func name of KEApiOperator DeleteStep.
            /// | DeleteStep |  yes | KEApi.DeleteStep() | 
            /// n/a
            /// </summary>
            public const string DeleteStep = "KEApi.DeleteStep";
            /// <summary>
            /// The func name of KEApiOperator GetEditPaneParts.
            /// | GetEditPaneParts |  yes | KEApi.GetEditPaneParts() | 
            /// n/a
            /// </summary>
            public const string GetEditPaneParts = "KEApi.GetEditPaneParts";
            /// <summary>
            /// The func name of KEApiOperator GetEditPanePartsList.
            /// | GetEditPanePartsList |  yes | KEApi.GetEditPanePartsList() | 
            /// n/a
            /// </summary>
            public const string GetEditPanePartsList = "KEApi.GetEditPanePartsList";
            /// <summary>
            /// The func name of KEApiOperator GetPresentValue.
            /// | GetPresentValue |  yes | KEApi.GetPresentValue() | 
            /// n/a
            /// </summary>
            public const string GetPresentValue = "KEApi.GetPresentValue";
            /// <summary>
            /// The func name of KEApiOperator GetRecipeTime.
            /// | GetRecipeTime |  yes | KEApi.GetRecipeTime() | 
            /// n/a
            /// </summary>
            public const string GetRecipeTime = "KEApi.GetRecipeTime";
            /// <summary>
            /// The func name of KEApiOperator InsertStep.
            /// | InsertStep |  yes | KEApi.InsertStep() | 
            /// n/a
            /// </summary>
            public const string InsertStep = "KEApi.InsertStep";
            /// <summary>
            /// The func name of KEApiOperator MakeClass.
            /// n/a
            /// </summary>
            public const string MakeClass = "KEApi.MakeClass";
            /// <summary>
            /// The func name of KEApiOperator NoticeUserLanguage.
            /// | NoticeUserLanguage |  yes | KEApi.NoticeUserLanguage() | 
            /// n/a
            /// </summary>
            public const string NoticeUserLanguage = "KEApi.NoticeUserLanguage";
            /// <summary>
            /// The func name of KEApiOperator PasteFile.
            /// | PasteFile |  yes | KEApi.PasteFile() | 
            /// n/a
            /// </summary>
            public const string PasteFile = "KEApi.PasteFile";
            /// <summary>
            /// The func name of KEApiOperator PasteItem.
            /// | PasteItem |  yes | KEApi.PasteItem() | 
            /// n/a
            /// </summary>
            public const string PasteItem = "KEApi.PasteItem";
            /// <summary>
            /// The func name of KEApiOperator PasteStep.
            /// | PasteStep |  yes | KEApi.PasteStep() | 
            /// n/a
            /// </summary>
            public const string PasteStep = "KEApi.PasteStep";
            /// <summary>
            /// The func name of KEApiOperator Redo.
            /// | Redo |  yes | KEApi.Redo() | 
            /// n/a
            /// </summary>
            public const string Redo = "KEApi.Redo";
            /// <summary>
            /// The func name of KEApiOperator RemoveFile.
            /// | RemoveFile |  yes | KEApi.RemoveFile() | 
            /// n/a
            /// </summary>
            public const string RemoveFile = "KEApi.RemoveFile";
            /// <summary>
            /// The func name of KEApiOperator RenameFile.
            /// | RenameFile |  yes | KEApi.RenameFile() | 
            /// n/a
            /// </summary>
            public const string RenameFile = "KEApi.RenameFile";
            /// <summary>
            /// The func name of KEApiOperator SaveRecipe.
            /// | SaveRecipe |  yes | KEApi.SaveRecipe() | 
            /// n/a
            /// </summary>
            public const string SaveRecipe = "KEApi.SaveRecipe";
            /// <summary>
            /// The func name of KEApiOperator SubscribeBool.
            /// | SubscribeBool |  yes | variable name: "TC-300"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeBool = "KEApi.SubscribeBool";
            /// <summary>
            /// The func name of KEApiOperator SubscribeDouble.
            /// | SubscribeDouble |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeDouble = "KEApi.SubscribeDouble";
            /// <summary>
            /// The func name of KEApiOperator SubscribeFloat.
            /// | SubscribeFloat |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeFloat = "KEApi.SubscribeFloat";
            /// <summary>
            /// The func name of KEApiOperator SubscribeInt16.
            /// | SubscribeInt16 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeInt16 = "KEApi.SubscribeInt16";
            /// <summary>
            /// The func name of KEApiOperator SubscribeInt32.
            /// | SubscribeInt32 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeInt32 = "KEApi.SubscribeInt32";
            /// <summary>
            /// The func name of KEApiOperator SubscribeInt64.
            /// | SubscribeInt64 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeInt64 = "KEApi.SubscribeInt64";
            /// <summary>
            /// The func name of KEApiOperator SubscribeInt8.
            /// | SubscribeInt8 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeInt8 = "KEApi.SubscribeInt8";
            /// <summary>
            /// The func name of KEApiOperator SubscribeString.
            /// | SubscribeString |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeString = "KEApi.SubscribeString";
            /// <summary>
            /// The func name of KEApiOperator SubscribeUInt16.
            /// | SubscribeUInt16 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeUInt16 = "KEApi.SubscribeUInt16";
            /// <summary>
            /// The func name of KEApiOperator SubscribeUInt32.
            /// | SubscribeUInt32 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeUInt32 = "KEApi.SubscribeUInt32";
            /// <summary>
            /// The func name of KEApiOperator SubscribeUInt64.
            /// | SubscribeUInt64 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeUInt64 = "KEApi.SubscribeUInt64";
            /// <summary>
            /// The func name of KEApiOperator SubscribeUInt8.
            /// | SubscribeUInt8 |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeUInt8 = "KEApi.SubscribeUInt8";
            /// <summary>
            /// The func name of KEApiOperator SubscribeWString.
            /// | SubscribeWString |  yes | variable name: "ABC_0"
            /// guard script: "!(Math.abs({GuardTarget} - {NumData.Value}) > Math.abs({DataTarget} - {NumData.Value}) || Math.abs({GuardTarget} - {NumData.Value}) == Math.abs({DataTarget} - {NumData.Value}))"
            /// function: _alias_0(NumData) | 
            /// n/a
            /// </summary>
            public const string SubscribeWString = "KEApi.SubscribeWString";
            /// <summary>
            /// The func name of KEApiOperator TemplateFunc.
            /// | TemplateFunc |  yes | KEApi.TemplateFunc() | 
            /// n/a
            /// </summary>
            public const string TemplateFunc = "KEApi.TemplateFunc";
            /// <summary>
            /// The func name of KEApiOperator Undo.
            /// | Undo |  yes | KEApi.Undo() | 
            /// n/a
            /// </summary>
            public const string Undo = "KEApi.Undo";
            /// <summary>
            /// The func name of KEApiOperator Unsubscribe.
            /// n/a   | Unsubscribe |  yes | KEApi.Unsubscribe() | 
            /// n/a
            /// </summary>
            public const string Unsubscribe = "KEApi.Unsubscribe";
            /// <summary>
            /// The func name of KEApiOperator UpdateEditPane.
            /// | UpdateEditPane |  yes | KEApi.UpdateEditPane() | 
            /// n/a
            /// </summary>
            public const string UpdateEditPane = "KEApi.UpdateEditPane";
        }

        /// <summary>
        /// The func name of KEObjectOperator FileManagerOpen and TracelogGraphFitManager.
        /// | FileManager.Open | yes | KEFileManager.Open(1) | 
        /// | TracelogGraph.FitOrigin | yes | KETracelogGraph.FitOrigin | 
        /// n/a
        /// </summary>
        public static class KEObjectOperator
        {
            /// <summary>
            /// These two have no own summary; the class summary above covers them.
            /// </summary>
            public const string FileManagerOpen = "KEFileManager.Open";
            public const string TracelogGraphFitManager = "KETracelogGraph.FitOrigin";
            /// <summary>
            /// The func name of KEObjectOperator TracelogLegendAllClear.
            /// | TracelogLegend.AllClear | yes | KETracelogLegend.AllClear | 
            /// n/a
            /// </summary>
            public const string TracelogLegendAllClear = "KETracelogLegend.AllClear";
            /// <summary>
            /// The func name of KEObjectOperator TracelogLegendCollapse.
            /// | TracelogLegend.Collapse | yes | KETracelogLegend.Collapse | 
            /// n/a
            /// </summary>
            public const string TracelogLegendCollapse = "KETracelogLegend.Collapse";
            /// <summary>
            /// The func name of KEObjectOperator TracelogLegendExpand.
            /// | TracelogLegend.Expand | yes | KETracelogLegend.Expand | 
            /// n/a
            /// </summary>
            public const string TracelogLegendExpand = "KETracelogLegend.Expand";
            /// <summary>
            /// The func name of KEObjectOperator TracelogLegendFilter.
            /// | TracelogLegend.Filter | yes | KETracelogLegend.Filter | 
            /// n/a
            /// </summary>
            public const string TracelogLegendFilter = "KETracelogLegend.Filter";
        }

        /// <summary>
        /// LanguageChange takes no listed arguments.
        /// </summary>
        public static class LanguageChangeOperator
        {
            /// <summary>
            /// The func name of LanguageChangeOperator Func
            /// </summary>
            public const string Func = "LanguageChange";
        }

        /// <summary>
        /// LogCustomMessage is listed as not callable from scripts.
        /// </summary>
        public static class LogCustomMessageOperator
        {
            /// <summary>
            ///  The func name of LogCustomMessageOperator Func.
            /// | CustomMessage |  no
            /// </summary>
            public const string Func = "LogCustomMessage";
        }

        /// <summary>
        /// Names are lowercase after "Math.", except IEEEremainder, so matching them is
        /// case-sensitive.
        /// </summary>
        public static class MathExpression
        {
            /// <summary>
            /// The func name of MathExpression Abs
            /// f(x) = |x|
            /// </summary>
            public const string Abs = "Math.abs";

            /// <summary>
            /// The func name of MathExpression Acos
            /// Returns the arc cosine of the argument
            /// </summary>
            public const string Acos = "Math.acos";

            /// <summary>
            /// The func name of MathExpression Asin
            /// Returns the arc sine of the argument
            /// </summary>
            public const string Asin = "Math.asin";

            /// <summary>
            /// The func name of MathExpression Atan
            /// Returns the arc tangent of the argument
            /// </summary>
            public const string Atan = "Math.atan";

            /// <summary>
            /// The func name of MathExpression Atan2
            /// Returns the angle (rad) whose tangent is the ratio of the first argument to the second argument determined by the signs of the arguments
            /// </summary>
            public const string Atan2 = "Math.atan2";

            /// <summary>
            /// The func name of MathExpression Ceil
            /// Returns the smallest integer value that is not smaller than the argument.
            /// </summary>
            public const string Ceil = "Math.ceil";

            /// <summary>
            /// The func name of MathExpression Cos
            /// Returns the cosine of the argument
            /// </summary>
            public const string Cos = "Math.cos";

            /// <summary>
            /// The func name of MathExpression Exp
            /// Returns the base natural number e raised to the power of the argument.
            /// </summary>
            public const string Exp = "Math.exp";

            /// <summary>
            /// The func name of MathExpression Floor
            /// Returns the maximum integer value that is not larger than the argument
            /// </summary>
            public const string Floor = "Math.floor";

            /// <summary>
            /// The func name of MathExpression IEEEremainder
            /// IEEE remainder operator, Calculates the remainder based on the IEEE 754
            /// </summary>
            public const string IEEEremainder = "Math.IEEEremainder";

            /// <summary>
            /// The func name of MathExpression Log
            /// Returns the natural logarithm of the argument.
            /// </summary>
            public const string Log = "Math.log";

            /// <summary>
            /// The func name of MathExpression Max
            /// Returns a larger one of two arguments
            /// </summary>
            public const string Max = "Math.max";

            /// <summary>
            /// The func name of MathExpression Min
            /// Returns a small one of two arguments
            /// </summary>
            public const string Min = "Math.min";

            /// <summary>
            /// The func name of MathExpression Pow
            /// Returns the second argument raised to the power of the first argument
            /// </summary>
            public const string Pow = "Math.pow";

            /// <summary>
            /// The func name of MathExpression Rint
            /// Returns the value of the argument after converted to integer value.
            /// </summary>
            public const string Rint = "Math.rint";

            /// <summary>
            /// The func name of MathExpression Round
            /// Returns the value of the argument rounded off to the nearest integer.
            /// </summary>
            public const string Round = "Math.round";

            /// <summary>
            /// The func name of MathExpression Sin
            /// Returns the sine of the argument
            /// </summary>
            public const string Sin = "Math.sin";

            /// <summary>
            ///  The func name of MathExpression Sqrt
            ///  Returns the square root of the argument
            /// </summary>
            public const string Sqrt = "Math.sqrt";

            /// <summary>
            /// The func name of MathExpression Tan
            /// Returns the tangent of the argument
            /// </summary>
            public const string Tan = "Math.tan";
        }

        /// <summary>
        /// OperationResult is listed as not callable from scripts.
        /// </summary>
        public static class OperationResult
        {
            /// <summary>
            /// The func name of OperationResult Func.
            /// n/a |  no |  OperationResult()
            /// </summary>
            public const string Func = "OperationResult";
        }

        /// <summary>
        /// On takes an LED number per the example; Off shows no example.
        /// </summary>
        public static class PhysicalLedOperator
        {
            /// <summary>
            /// The func name of PhysicalLedOperator On.
            /// | PhysicalLED.On |  no | PhysicalLED.On(1) | 
            /// n/a
            /// </summary>
            public const string On = "PhysicalLED.On";
            /// <summary>
            /// The func name of PhysicalLedOperator Off.
            /// | PhysicalLED.Off |  no | | 
            /// n/a
            /// </summary>
            public const string Off = "PhysicalLED.Off";
        }

        /// <summary>
        /// The stored name is "PictureDisplay", not the "ChangePictureDisplay" that the table
        /// shows.
        /// </summary>
        public static class PictureDisplayChangeOperator
        {
            /// <summary>
            /// The func name of PictureDisplayChangeOperator Func.
            /// | ChangePictureDisplay |  no | PictureDisplay() | 
            /// </summary>
            public const string Func = "PictureDisplay";
        }

        /// <summary>
        /// Each example calls the function on a recipe element, as recipe.Elements[name].Op(...).
        /// </summary>
        public static class RecipeOperator
        {
            /// <summary>
            /// The func name of RecipeOperator Compare.
            /// | Compare |  yes | recipe.Elements[“Recipe”].Compare(arr5, 1, 1, False) | 
            /// n/a
            /// </summary>
            public const string Compare = "Recipe.Compare";
            /// <summary>
            /// The func name of RecipeOperator Create.
            /// | Create |  yes | recipe.Elements[“Recipe”].Create(RecipeNo_0, 1, 1, False) | 
            /// n/a
            /// </summary>
            public const string Create = "Recipe.Create";
            /// <summary>
            /// The func name of RecipeOperator Delete.
            /// | Delete |  yes | Recipe.Delete(All) | 
            /// n/a
            /// </summary>
            public const string Delete = "Recipe.Delete";
            /// <summary>
            /// The func name of RecipeOperator Export.
            /// | Export |  yes | ex. recipe.Elements[“Recipe”].Export(1, "Recipe_no", 1) | 
            /// n/a
            /// </summary>
            public const string Export = "Recipe.Export";
            /// <summary>
            /// The func name of RecipeOperator Import.
            /// | Import |  yes | ex. recipe.Elements[“Recipe”].Import(10) | 
            /// n/a
            /// </summary>
            public const string Import = "Recipe.Import";
            /// <summary>
            /// The func name of RecipeOperator Load.
            /// | Load |  yes | recipe.Elements["Recipe1"].Load(1, "Recipe_no", True, True) | 
            /// n/a
            /// </summary>
            public const string Load = "Recipe.Load";
            /// <summary>
            /// The func name of RecipeOperator Save.
            /// | Save |  yes | recipe.Elements[“Recipe”].Save(“recipe_no”, 1, True, True) | 
            /// n/a
            /// </summary>
            public const string Save = "Recipe.Save";
            /// <summary>
            /// The func name of RecipeOperator Send.
            /// | Send |  yes | recipe.Elements[“Recipe”].Send(1, "Operation data name", 1) | 
            /// n/a
            /// </summary>
            public const string Send = "Recipe.Send";
            /// <summary>
            /// The func name of RecipeOperator Snapshot.
            /// | Snapshot |  yes | recipe.Elements[“Recipe”].Snapshot(0) | 
            /// n/a
            /// </summary>
            public const string Snapshot = "Recipe.Snapshot";
        }

        /// <summary>
        /// ScreenChange is called on a target, as target.ScreenChange(2).
        /// </summary>
        public static class ScreenChangeOperator
        {
            /// <summary>
            /// The func name of ScreenChangeOperator Func.
            /// target.ScreenChange(2)
            /// | Action |  no
            /// </summary>
            public const string Func = "ScreenChange";
        }

        /// <summary>
        /// All members use the "Security." prefix, including the popup dialogs.
        /// </summary>
        public static class SecurityOperator
        {
            /// <summary>
            /// The func name of SecurityOperator Export.
            /// n/a | n/a | n/a  | KE.Export(UserData, "UserGroupData.csv", True, 1, True)
            /// </summary>
            public const string Export = "Security.Export";
            /// <summary>
            /// The func name of SecurityOperator Import.
            /// n/a | XXX Import |  no | Import.Test() | Just for KE-tool actual production devices no way touch it. Too simple to describe.
            /// </summary>
            public const string Import = "Security.Import";
            /// <summary>
            /// The func name of SecurityOperator Login.
            /// n/a | Action |  no | 
            /// </summary>
            public const string Login = "Security.Login";
            /// <summary>
            /// The func name of SecurityOperator Logout.
            /// n/a | Security |  no | Logout.Action() | n/a
            /// </summary>
            public const string Logout = "Security.Logout";
            /// <summary>
            /// The func name of SecurityOperator PopupSystemLoginDialog.
            /// n/a | n/a | n/a  | KE.PopupSystemLoginDialog
            /// </summary>
            public const string PopupSystemLoginDialog =  "Security.PopupSystemLoginDialog";
            /// <summary>
            /// The func name of SecurityOperator PopupAddUserDialog.
            /// n/a | n/a | n/a  | KE.PopupAddUserDialog
            /// </summary>
            public const string PopupAddUserDialog = "Security.PopupAddUserDialog";
            /// <summary>
            /// The func name of SecurityOperator PopupDeleteUserDialog.
            /// n/a | n/a | n/a  | KE.PopupDeleteUserDialog
            /// </summary>
            public const string PopupDeleteUserDialog = "Security.PopupDeleteUserDialog";
        }

        /// <summary>
        /// The first argument is a type word and the second a name, per the example.
        /// </summary>
        public static class SelfDownloadOperator
        {
            /// <summary>
            /// The func name of SelfDownloadOperator Func.
            /// n/a | n/a | n/a  | 
            ///  ex. SelfDownload("var", "v1")
            /// </summary>
            public const string Func = "SelfDownload";
        }

        /// <summary>
        /// The stored name is "SlideFrame", while the table lists ChangeSlider.
        /// </summary>
        public static class SlideFrameChangeOperator
        {

            /// <summary>
            /// The func name of SlideFrameChangeOperator Func.
            /// n/a | ChangeSlider |  no | 
            /// </summary>
            public const string Func = "SlideFrame";
        }

        /// <summary>
        /// TrendGraph takes an action word such as Open.
        /// </summary>
        public static class TrendGraphOperator
        {
            /// <summary>
            /// The func name of TrendGraphOperator Func.
            /// n/a | TrendGraph(Open)
            /// </summary>
            public const string Func = "TrendGraph";
        }

        /// <summary>
        /// All members use the "WebBrowser." prefix.
        /// </summary>
        public static class WebBrowserOperator
        {
            /// <summary>
            /// The func name of WebBrowserOperator Back.
            /// | WebBrowser.Back |  yes | Back(-) | 
            /// n/a
            /// </summary>
            public const string Back = "WebBrowser.Back";
            /// <summary>
            /// The func name of WebBrowserOperator Forward.
            /// | WebBrowser.Forward |  yes | Forward(-) | 
            /// n/a
            /// </summary>
            public const string Forward = "WebBrowser.Forward";
            /// <summary>
            /// The func name of WebBrowserOperator Home.
            /// | WebBrowser.Home |  yes | Home(-) | 
            /// n/a
            /// </summary>
            public const string Home = "WebBrowser.Home";
            /// <summary>
            /// The func name of WebBrowserOperator Refresh.
            /// | WebBrowser.Refresh |  yes | 
            /// n/a
            /// </summary>
            public const string Refresh = "WebBrowser.Refresh";
        }
    }
    #endregion // ExpressionString.cs
}
