/*
 * Defines more namespace-level constants and enums for code generation. The constants cover
 * ingredient viewers, N-state lamps, navigation, operation-log group properties and picture
 * displays. The enums cover lamp variable type, bit priority and screen-change trigger operations.
 * Several short values here equal the last segment of dotted paths in
 * CodeGenerationConstants.OperationLogConstants; for example, SRamRecord "SRAMRecords" matches
 * "OperationLog.SRAMRecords". Nothing holds state, and the enums number their members from zero.
 */
using System;

namespace Domain.Core.CodeGeneration
{
    internal static class IngredientViewerConstants
    {
        internal const string Columns = "Columns";
        /// <summary>
        /// Name and value differ here: ComparedResult holds "Different", and Map2Value holds the
        /// single letter "X".
        /// </summary>
        internal const string ComparedResult = "Different";
        internal const string ShowComparedResult = "ShowComparedResult";
        internal const string Map2Value = "X";
    }

    /// <summary>
    /// Inside this class the simple name Priority refers to the string constant below, not the
    /// Priority enum. Reaching the enum from here needs Domain.Core.CodeGeneration.Priority.
    /// </summary>
    internal static class NStateLampConstants
    {
        internal const string Name = "Name";
        internal const string Type = "Type";
        internal const string Values = "Values";
        internal const string Source = "Source";
        internal const string CurrentValue = "CurrentValue";
        internal const string Expressions = "Expressions";
        internal const string Variable = "Variable";
        internal const string VariableType = "VariableType";
        internal const string BitStateType = "BitStateType";
        internal const string WordStateType = "WordStateType";
        internal const string Priority = "Priority";
        internal const string ExtraBit = "ExtraBit";
        internal const string Object = "Object";
        internal const string Property = "Property";
        internal const string Variables = "Variables";
        internal const string ResultValue = "ResultValue";

        /// <summary>
        /// Two-letter codes: Lo and Hi for priority, Ig and Us for the extra bit. The Priority enum
        /// has a third member, Lower, with no code here.
        /// </summary>
        internal const string PriorityLowBit = "Lo";
        internal const string PriorityHighBit = "Hi";

        internal const string ExtraBitIgnore = "Ig";
        internal const string ExtraBitUse = "Us";

        internal const string ExpressionWordBit = "@EXP_WordBit";
        internal const string ExpressionWordRange = "@EXP_WordRange";
        internal const string ExpressionBitState = "@EXP_BitState";
        internal const string ExpressionBitBit = "@EXP_BitBit";
        internal const string BitGroupConverter = "BitGroupConverter";
        internal const string LowBitPositionConverter = "LowBitPositionConverter";
        internal const string HighBitPositionConverter = "HighBitPositionConverter";
        internal const string ExpressionBitBitGroup = "@EXP_BitBitGroup";
        internal const string BitLength = "BitLength";
        internal const string UseExtraBit = "UseExtraBit";
        internal const string NumberOfStates = "NumberOfStates";

        internal const string StateConditions = "StateConditions";
        internal const string Condition = "Condition";
        internal const string Conditions = "Conditions";
        /// <summary>
        /// Lowercase "otherwise", unlike the other values in this class.
        /// </summary>
        internal const string OtherWise = "otherwise";
        internal const string LeftValue = "LeftValue";
        internal const string RightValue = "RightValue";
        internal const string LeftOperator = "LeftOperator";
        internal const string RightOperator = "RightOperator";

        /// <summary>
        /// Literal expression text: the [1] indexes are fixed rather than format placeholders.
        /// ValueString is the single-term form of the same index.
        /// </summary>
        internal const string XValueString = "Values[1] and Values[1]";
        internal const string ValueString = "Values[1]";
    }

    /// <summary>
    /// Bit is 0 and Word is 1 by default numbering.
    /// </summary>
    internal enum NStateVariableType
    {
        Bit,
        Word,
    }

    /// <summary>
    /// LowBit is 0, HighBit is 1 and Lower is 2. Only the first two have string codes in
    /// NStateLampConstants.
    /// </summary>
    internal enum Priority
    {
        LowBit,
        HighBit,
        Lower
    }

    /// <summary>
    /// Values that start with an underscore read as suffixes; for example, "Screen1" followed by
    /// BackSwitch gives "Screen1_BackSwitch". UniformGrid holds "Body1", and IconString equals
    /// CommonConstants.Icon. The public members are no more visible than this internal class.
    /// </summary>
    internal static class NavigationConst
        {
            public const string LeftString = "Left";
            internal const string BackSwitch = "_BackSwitch";
            internal const string ChangeScreen1 = "ChangeScreen1";
            internal const string ScreenChange = "ScreenChange";
            internal const string Checked = "Checked";
            internal const string UnChecked = "UnChecked";
            internal const string Click = "Click";
            internal const string NavigationSwitchWithUnderscore = "_NavigationSwitch";
            internal const string NavigationSwitch = "NavigationSwitch";
            internal const string SNext = "S_Next";
            internal const string SPrev = "S_Prev";
            internal const string SHome = "S_Home";
            internal const string Blank1 = "Blank1";
            internal const string ScrollViewer1 = "ScrollViewer1";
            internal const string IconString = "Icon";
            internal const string UniformGrid = "Body1";
            internal const string StackPanel = "_StackPanel";
            internal const string ToggleSwitch = "_ToggleSwitch";
            public const string Visibility = "Visibility";
        }
        
        /// <summary>
        /// Many values equal the last segment of an OperationLogConstants path; for example,
        /// GraphicalObjectsWithTouchFunction matches
        /// "OperationLog.GraphicalObjectsWithTouchFunction". Both Enable and Enabled are present as
        /// separate keys.
        /// </summary>
        public static class OperationLogGroupPropertyNames
        {
            public const string AddCheckCode = "AddCheckCode";
            public const string AddDateTime = "AddDateTime";
            public const string AppendDateTime = "AppendDateTime";
            public const string BootShutdownReboot = "BootShutdownReboot";
            public const string ChangeLanguage = "ChangeLanguage";
            public const string ChangeSecurityStatus = "ChangeSecurityStatus";
            public const string ChangeTargetDateTime = "ChangeTargetDateTime";
            /// <summary>
            /// The value is spelled ConfigrationScreen, the same as the member name in
            /// OperationLogConstants.OperationLogProperty, and differs from this constant's own
            /// name. String matches must use the value as it is.
            /// </summary>
            public const string ConfigurationScreen = "ConfigrationScreen";
            public const string DataLocation = "DataLocation";
            public const string DestinationFolder = "DestinationFolder";
            public const string DetectModification = "DetectModification";
            public const string Enable = "Enable";
            public const string Enabled = "Enabled";
            public const string EncryptDatabase = "EncryptDatabase";
            public const string ErrorStatus = "ErrorStatus";
            public const string ErrorStatusVariable = "ErrorStatusVariable";
            public const string ExportData = "ExportData";
            public const string ExportStatus = "ExportStatus";
            public const string ExternalStorageFull = "ExternalStorageFull";
            public const string FileName = "FileName";
            public const string FolderName = "FolderName";
            public const string GraphicalObjectsWithTouchFunction = "GraphicalObjectsWithTouchFunction";
            public const string HardwareConfigurationChange = "HardwareConfigurationChange";
            public const string HMIBootShutdownReboot = "HMIBootShutdownReboot";
            public const string InternalMemoryFull = "InternalMemoryFull";
            public const string Location = "Location";
            public const string LogExport = "LogExport";
            public const string MaxRecord = "MaxRecord";
            public const string Name = "Name";
            public const string NavigationGesture = "NavigationGesture";
            /// <summary>
            /// This value contains a space, and OperationLogEnabled is this text followed by
            /// ".Enabled". The OperationLogConstants paths write OperationLog without a space.
            /// </summary>
            public const string OperationLog = "Operation Log";
            public const string OperationLogEnabled = "Operation Log.Enabled";
            public const string OutputFileName = "OutputFileName";
            public const string OutputFolderName = "OutputFolderName";
            public const string Overwrite = "Overwrite";
            public const string RuntimeLanguageChange = "RuntimeLanguageChange";
            public const string SaveStatus = "SaveStatus";
            public const string SaveStatusVariable = "SaveStatusVariable";
            public const string ScreenChange = "ScreenChange";
            public const string SRamRecord = "SRAMRecords";
            public const string TableName = "TableName";
            public const string TargetDateTimeChange = "TargetDateTimeChange";
            public const string TouchFunction = "TouchFunction";
            public const string TransferProject = "TransferProject";
            public const string UserLoginStatus = "UserLoginStatus";
            public const string WhenExceedLimit = "WhenExceedLimit";
            public const string WhenMemoryFull = "WhenMemoryFull";
            public const string WhenNotEnoughSpace = "WhenNotEnoughSpace";
            public const string WriteDataTo = "WriteDataTo";
            public const string RemoteAccess = "RemoteAccess";
            public const string MonopolizeOperation = "MonopolizeOperation";
            public const string EquipmentPropertyChanges = "EquipmentPropertyChanges";
        }

        /// <summary>
        /// DataFolderInPc holds "DataFolderInPC", ending in a capital PC.
        /// </summary>
        internal static class PictureDisplayConstants
    {
        internal const string DataDriveInRuntime = "DataDriveInRuntime";
        internal const string DataFolderInPc = "DataFolderInPC";
        internal const string DataFolderInRuntime = "DataFolderInRuntime";
    }

    /// <summary>
    /// Same members in the same order as ContentChangeClickTriggerOperation: Previous is 0 and
    /// SpecificID is 1.
    /// </summary>
    public enum ScreenChangeClickTriggerOperation
    {
        Previous,
        SpecificID
    }
}
