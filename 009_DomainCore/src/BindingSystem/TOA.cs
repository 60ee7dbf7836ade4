/*
 * Defines the string vocabulary for block properties. TOAProperty holds a few keys that belong to
 * no single block kind, then one nested static class per kind. Most of those split into a Keys
 * class of property-name strings and a Values class of value strings, and many Values classes
 * include a TypeName for the kind. ValueNamespace holds "@"-prefixed tags and VariableProperties
 * holds variable attribute names. Every member is a const string, so C# copies each literal into
 * the code that uses it, and a changed value reaches another assembly only when that assembly is
 * rebuilt.
 */
using System;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// The seven constants declared directly here are not scoped to any block kind. Nested classes
    /// repeat key names such as Condition, Operation, Event and Target with identical spelling, so
    /// equal keys from different kinds compare equal as plain strings.
    /// </summary>
    public static class TOAProperty
    {
        public const string BlocklyType = "BlocklyType";
        public const string TokenId = "TokenId";
        public const string Type = "Type";
        /// <summary>
        /// ValidationID and UniqueID end in an uppercase ID while TokenId ends in Id, so a
        /// case-sensitive lookup has to use each spelling exactly as written.
        /// </summary>
        public const string ValidationID = "ValidationID";
        public const string UniqueID = "UniqueID";
        public const string X = "X";
        public const string Y = "Y";

        /// <summary>
        /// This shows the layout most operator classes follow: property-name strings go under Keys,
        /// and value strings go under Values together with TypeName. A few classes have only one of
        /// the two groups, and some Values groups have no TypeName.
        /// </summary>
        public static class AlarmGroupOperator
        {
            public static class Keys
            {
                public const string AlarmGroupId = "AlarmGroupId";
                public const string Condition = "Condition";
                /// <summary>
                /// SetHideFlag and Condition are spelled the same here and in
                /// AlarmSummaryOperator.Keys, so one string serves both kinds.
                /// </summary>
                public const string SetHideFlag = "SetHideFlag";
            }

            public static class Values
            {
                public const string TypeName = "AlarmGroup";
            }
        }

        /// <summary>
        /// This class has a Keys group and no Values group, and so no TypeName. ConditionTrigger,
        /// InactivityTrigger, PhysicalKeyTrigger, ScheduleTrigger, ValueChangeTrigger and Trigger
        /// have the same shape, so code cannot get a kind name for them from this file.
        /// </summary>
        public static class AlarmOccurrenceTrigger
        {
            public static class Keys
            {
                public const string Condition = "Condition";
                public const string Severity = "Severity";
            }
        }

        /// <summary>
        /// Its Values group lists the four level strings Hi, HiHi, Lo and LoLo but has no TypeName.
        /// </summary>
        public static class AlarmStatusChangeTrigger
        {
            public static class Keys
            {
                public const string AlarmCategory = "AlarmCategory";
                public const string Condition = "Condition";
            }

            public static class Values
            {
                public const string Hi = "Hi";
                public const string HiHi = "HiHi";
                public const string Lo = "Lo";
                public const string LoLo = "LoLo";
            }
        }

        public static class AlarmSummaryOperator
        {
            public static class Keys
            {
                /// <summary>
                /// The key AlarmSummary and Values.TypeName are the same string, "AlarmSummary", so
                /// a plain string comparison cannot tell which role a given "AlarmSummary" came
                /// from.
                /// </summary>
                public const string AlarmSummary = "AlarmSummary";
                public const string Condition = "Condition";
                public const string SetHideFlag = "SetHideFlag";
            }

            public static class Values
            {
                public const string TypeName = "AlarmSummary";
            }
        }

        public static class ArrayOperator
        {
            public static class Keys
            {
                public const string IsAll = "IsAll";
                public const string Length = "Length";
                public const string Operation = "Operation";
                public const string SourceStartIndex = "SourceStartIndex";
                public const string StartIndex = "StartIndex";
            }

            public static class Values
            {
                /// <summary>
                /// The member names differ from the values here: Copy is "ArrayCopy" and Set is
                /// "ArraySet", while CopyTo and SetTo carry no "Array" prefix. Matching must use
                /// the constants, not the member names.
                /// </summary>
                public const string Copy = "ArrayCopy";
                public const string CopyTo = "CopyTo";
                public const string Set = "ArraySet";
                public const string SetTo = "SetTo";
                public const string TypeName = "Array";
            }
        }

        public static class BeepOperator
        {
            public static class Keys
            {
                /// <summary>
                /// "OperationType" is also the key in ExportOperationLogOperator, RecipeOperator,
                /// RuntimeOperator and SecurityOperator. It equals
                /// ActionGeneratorConstants.OperationType and
                /// ClickTriggerPropertyNames.OperationType too.
                /// </summary>
                public const string OperationType = "OperationType";
            }

            public static class Values
            {
                public const string TypeName = "Beep";
            }
        }

        public static class BlinkOperator
        {
            public static class Keys
            {
                public const string Blink1 = "Blink1";
                public const string Blink2 = "Blink2";
                public const string BlinkSpeed = "BlinkSpeed";
                /// <summary>
                /// BlinkTarget has the same spelling in CancelBlinkOperator.Keys, so both kinds
                /// store their target under one property name.
                /// </summary>
                public const string BlinkTarget = "BlinkTarget";
                public const string Color = "Color";
                public const string ColorIndexEnabled = "ColorIndexEnabled";
                public const string Transparency = "Transparency";
            }

            public static class Values
            {
                public const string TypeName = "Blink";
            }
        }

        public static class BlockTrendOperator
        {
            public static class Keys
            {
                public const string BlockTrend = "BlockTrend";
                public const string Channels = "Channels";
                public const string Operation = "Operation";
            }

            public static class Values
            {
                /// <summary>
                /// "All Channels" is the only value here with a space in it. ChannelPrefix is
                /// "Channel", and the key "Channels" also starts with that text.
                /// </summary>
                public const string AllChannels = "All Channels";
                public const string ChannelPrefix = "Channel";
                public const string Clear = "Clear";
                /// <summary>
                /// ClearDraw is its own literal, but it equals Clear followed by Draw. A
                /// StartsWith("Clear") test is therefore true for "ClearDraw" as well, so an exact
                /// comparison is needed to tell the two apart.
                /// </summary>
                public const string ClearDraw = "ClearDraw";
                public const string Draw = "Draw";
                public const string TypeName = "BlockTrend";
            }
        }

        public static class CancelBlinkOperator
        {
            public static class Keys
            {
                public const string BlinkTarget = "BlinkTarget";
            }

            public static class Values
            {
                public const string TypeName = "CancelBlink";
            }
        }
        /// <summary>
        /// This class has only Values.TypeName and no Keys. ClearOperationLog, DebugPrint, Delay,
        /// InitializeVariable, LanguageChange, LaunchControlPanel, LogCustomMessage and
        /// OneLineFreehand are built the same way.
        /// </summary>
        public static class CancelOperator
        {
            public static class Values
            {
                public const string TypeName = "Cancel";
            }
        }

        public static class CastExpression
        {
            public static class Keys
            {
                public const string CastType = "CastType";
                public const string Target = "Target";
            }

            public static class Values
            {
                public const string TypeName = "CastExpression";
            }
        }

        public static class ClearOperationLogOperator
        {
            public static class Values
            {
                public const string TypeName = "ClearOperationLog";
            }
        }

        public static class CompoundStatement
        {
            public static class Keys
            {
                public const string Statements = "Statements";
            }

            public static class Values
            {
                /// <summary>
                /// The TypeName is plural, "CompoundStatements", while the class name is singular.
                /// Its key "Statements" is spelled the same as If.Keys.Statements.
                /// </summary>
                public const string TypeName = "CompoundStatements";
            }
        }

        /// <summary>
        /// The keys come in pairs, a flag with its amount: IsDeadBand with DeadBandValue and
        /// IsHoldDelay with HoldDelayValue. ValueChangeTrigger repeats the hold-delay pair with the
        /// same strings. Comparisons have a left and a right side, each with an operator key and a
        /// value key.
        /// </summary>
        public static class ConditionTrigger
        {
            public static class Keys
            {
                public const string DeadBandValue = "DeadBandValue";
                public const string HoldDelayValue = "HoldDelayValue";
                public const string IsDeadBand = "IsDeadBand";
                public const string IsHoldDelay = "IsHoldDelay";
                public const string LeftOperator = "LeftOperator";
                public const string LeftValue = "LeftValue";
                public const string RightOperator = "RightOperator";
                public const string RightValue = "RightValue";
            }
        }

        public static class Constant
        {
            public static class Keys
            {
                public const string Value = "Value";
            }

            public static class Values
            {
                public const string BoolTypeName = "Bool";
                /// <summary>
                /// Some type names are prefixes of others: "DateAndTime".StartsWith("Date") is
                /// true. The Enum member has no TypeName suffix in its name, but its value is still
                /// the single word "Enum".
                /// </summary>
                public const string DateAndTimeTypeName = "DateAndTime";
                public const string DateTypeName = "Date";
                public const string DoubleTypeName = "Double";
                public const string Enum = "Enum";
                public const string FloatTypeName = "Float";
                public const string IntTypeName = "Int";
                public const string LongTypeName = "Long";
                public const string StringTypeName = "String";
                public const string TimeOfDayTypeName = "TimeOfDay";
                public const string TimeTypeName = "Time";
            }
        }

        public static class ContentChangeOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
            }

            public static class Values
            {
                public const string Content = "Content";
                public const string Previous = "Previous";
                public const string TypeName = "ContentChange";
            }
        }

        /// <summary>
        /// ContentStatusTrigger and ScreenStatusTrigger use the same three strings Active,
        /// AfterFirstDrawing and Inactive. Only this class also has a ScreenId key and a TypeName.
        /// </summary>
        public static class ContentStatusTrigger
        {
            public static class Keys
            {
                public const string Condition = "Condition";
                public const string Event = "Event";
                public const string ScreenId = "ScreenId";
            }

            public static class Values
            {
                public const string Active = "Active";
                public const string AfterFirstDrawing = "AfterFirstDrawing";
                public const string Inactive = "Inactive";
                public const string TypeName = "ContentStatus";
            }
        }

        public static class DataDisplayInputModeChangeOperator
        {
            public static class Keys
            {
                public const string DataDisplay = "DataDisplay";
            }

            public static class Values
            {
                public const string TypeName = "DataDisplayInputModeChange";
            }
        }

        public static class DataLoggingOperator
        {
            public static class Keys
            {
                public const string LoggingGroup = "LoggingGroup";
                public const string Operation = "Operation";
            }

            public static class Values
            {
                public const string RecordLogging = "RecordLogging";
                public const string TypeName = "DataLogging";
            }
        }

        public static class DebugPrintOperator
        {
            public static class Values
            {
                public const string TypeName = "DebugPrint";
            }
        }

        public static class DelayOperator
        {
            public static class Values
            {
                public const string TypeName = "Delay";
            }
        }

        public static class DriverTalvizaOperator
        {
            public static class Keys
            {
                public const string Ethernet = "Ethernet";
                public const string Operation = "Operation";
            }

            public static class Values
            {
                public const string Backup = "Backup";
                public const string Restore = "Restore";
                public const string TypeName = "DriverTalviza";
            }
        }

        /// <summary>
        /// This class and ExportLogDataOperator both have an append flag and a latest-data flag,
        /// but under different keys: AppendToExistingFile and ExportLatestData here, EnableAppend
        /// and IsLatest there. Code for one kind cannot reuse the other kind's key names.
        /// </summary>
        public static class ExportAlarmDataOperator
        {
            public static class Keys
            {
                public const string AppendToExistingFile = "AppendToExistingFile";
                public const string ExportLatestData = "ExportLatestData";
                public const string SelectedAlarmGroup = "SelectedAlarmGroup";
                public const string SelectedOperation = "SelectedOperation";
            }

            public static class Values
            {
                public const string TypeName = "ExportAlarmData";
            }
        }

        public static class ExportLogDataOperator
        {
            public static class Keys
            {
                public const string EnableAppend = "EnableAppend";
                public const string IsLatest = "IsLatest";
                public const string LoggingGroup = "LoggingGroup";
            }

            public static class Values
            {
                public const string TypeName = "ExportLogData";
            }
        }
        public static class ExportOperationLogOperator
        {
            /// <summary>
            /// Func sits outside Keys and Values and has the same value as Values.TypeName.
            /// SecurityOperator and WebBrowserOperator repeat this pairing.
            /// </summary>
            public const string Func = "ExportOperationLog";
            public static class Keys
            {
                public const string OperationType = "OperationType";
            }

            public static class Values
            {
                public const string TypeName = "ExportOperationLog";
            }
        }

        public static class Expression
        {
            public static class Keys
            {
                /// <summary>
                /// C# does not let a member share the name of the type that directly encloses it.
                /// This constant is allowed because its enclosing type is Keys, not Expression.
                /// </summary>
                public const string Expression = "Expression";
                public const string ExpressionData = "ExpressionData";
            }
        }

        /// <summary>
        /// This class and LowSpaceInternalTrigger share the keys Space and Storage and differ only
        /// in their storage values. SDCard and USBStorage are declared again in
        /// ExternalDeviceOperator.Values with equal strings.
        /// </summary>
        public static class ExternalDeviceLowSpaceTrigger
        {
            public static class Keys
            {
                public const string Space = "Space";
                public const string Storage = "Storage";
            }

            public static class Values
            {
                public const string SDCard = "SDCard";
                public const string USBStorage = "USBStorage";
            }
        }

        public static class ExternalDeviceOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
                public const string Storage = "Storage";
            }

            public static class Values
            {
                public const string Download = "Download";
                public const string Eject = "Eject";
                public const string SDCard = "SDCard";
                public const string TypeName = "ExternalDevice";
                public const string Upload = "Upload";
                public const string USBStorage = "USBStorage";
            }
        }

        /// <summary>
        /// Source and destination each have a storage key and a path key. WhenConflict is a
        /// separate key.
        /// </summary>
        public static class FileManagementOperator
        {
            public static class Keys
            {
                public const string DestinationPath = "DestinationPath";
                public const string DestinationStorage = "DestinationStorage";
                public const string Operation = "Operation";
                public const string SourcePath = "SourcePath";
                public const string SourceStorage = "SourceStorage";
                public const string WhenConflict = "WhenConflict";
            }

            public static class Values
            {
                public const string TypeName = "FileManagement";
            }
        }

        public static class GestureTrigger
        {
            public static class Keys
            {
                public const string DelayTime = "DelayTime";
                /// <summary>
                /// GestureTrigger, KeypadTrigger and UserInputTrigger declare both Event and
                /// EventType as separate keys. PhysicalKeyTrigger and PhysicalLedOperator declare
                /// only EventType.
                /// </summary>
                public const string Event = "Event";
                public const string EventType = "EventType";
                public const string HoldTime = "HoldTime";
                public const string Source = "Source";
            }

            /// <summary>
            /// Each Right-prefixed value is "Right" plus a plain value; for example "Right" +
            /// "Click" gives "RightClick". MouseEnter and MouseLeave have no Right form. Because
            /// "RightClick".EndsWith("Click") is true, suffix tests do not separate the pairs.
            /// </summary>
            public static class Values
            {
                public const string Click = "Click";
                public const string DoubleClick = "DoubleClick";
                public const string Hold = "Hold";
                public const string MouseEnter = "MouseEnter";
                public const string MouseLeave = "MouseLeave";
                public const string Press = "Press";
                public const string Release = "Release";
                public const string RightClick = "RightClick";
                public const string RightDoubleClick = "RightDoubleClick";
                public const string RightHold = "RightHold";
                public const string RightPress = "RightPress";
                public const string RightRelease = "RightRelease";
                public const string TypeName = "Gesture";
            }
        }

        public static class GlobalAction
        {
            public static class Keys
            {
                public const string BTScript = "BTScript";
            }

            public static class Values
            {
                public const string TypeName = "GlobalAction";
            }
        }

        public static class GlobalActionContainer
        {
            public static class Keys
            {
                /// <summary>
                /// "Value" is the same string as Constant.Keys.Value and VariableProperties.Value.
                /// </summary>
                public const string Value = "Value";
            }

            public static class Values
            {
                public const string TypeName = "GlobalActionContainer";
            }
        }

        public static class If
        {
            public static class Keys
            {
                public const string Condition = "Condition";
                public const string Statements = "Statements";
            }

            public static class Values
            {
                public const string TypeName = "If";
            }
        }

        public static class IfElse
        {
            public static class Keys
            {
                public const string Condition = "Condition";
                /// <summary>
                /// If keeps one statement list under Statements. IfElse splits its lists into
                /// Statements1 and Statements2 and shares only Condition with If.
                /// </summary>
                public const string Statements1 = "Statements1";
                public const string Statements2 = "Statements2";
            }

            public static class Values
            {
                public const string TypeName = "IfElse";
            }
        }

        public static class InactivityTrigger
        {
            public static class Keys
            {
                public const string Time = "Time";
            }
        }

        public static class InitializeVariableOperator
        {
            public static class Values
            {
                public const string TypeName = "InitializeVariable";
            }
        }

        public static class InternalStorageOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
            }

            public static class Values
            {
                public const string TypeName = "InternalStorage";
            }
        }

        public static class KeypadTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string EventType = "EventType";
            }

            public static class Values
            {
                public const string Hidden = "Hidden";
                /// <summary>
                /// The member Shown maps to "Show", not "Shown", while Hidden maps to "Hidden".
                /// Matching must use the constant.
                /// </summary>
                public const string Shown = "Show";
                public const string TypeName = "Keypad";
            }
        }

        public static class LanguageChangeOperator
        {
            public static class Values
            {
                public const string TypeName = "LanguageChange";
            }
        }

        public static class LaunchApplicationOperator
        {
            public static class Keys
            {
                public const string AlwaysOnTop = "AlwaysOnTop";
                public const string ExePath = "ExePath";
                public const string FindWholeWindow = "FindWholeWindow";
                public const string LocationOnDesktop = "LocationOnDesktop";
                public const string Parameter = "Parameter";
                /// <summary>
                /// The value is "PreventMultiInstance", which is shorter than the member name, so
                /// code that builds key strings from member names would not match it.
                /// </summary>
                public const string PreventMultipleInstance = "PreventMultiInstance";
                public const string WindowHeight = "WindowHeight";
                public const string WindowTitle = "WindowTitle";
                public const string WindowWidth = "WindowWidth";
                public const string XCoordinate = "XCoordinate";
                public const string YCoordinate = "YCoordinate";
            }

            public static class Values
            {
                public const string TypeName = "LaunchApplication";
            }
        }

        public static class LaunchControlPanelOperator
        {
            public static class Values
            {
                public const string TypeName = "LaunchControlPanel";
            }
        }

        public static class LogCustomMessageOperator
        {
            public static class Values
            {
                public const string TypeName = "LogCustomMessage";
            }
        }

        public static class LowSpaceInternalTrigger
        {
            public static class Keys
            {
                public const string Space = "Space";
                public const string Storage = "Storage";
            }

            public static class Values
            {
                public const string LocalStorage = "LocalStorage";
            }
        }

        public static class MathExpression
        {
            public static class Keys
            {
                public const string ExpressionType = "ExpressionType";
                /// <summary>
                /// These are the bare keys Left and Right. ConditionTrigger uses LeftValue,
                /// RightValue, LeftOperator and RightOperator instead.
                /// </summary>
                public const string Left = "Left";
                public const string Right = "Right";
            }

            public static class Values
            {
                public const string TypeName = "MathExpression";
            }
        }

        public static class NamedConstant
        {
            public static class Keys
            {
                public const string NamedConstantType = "NamedConstantType";
            }

            public static class Values
            {
                /// <summary>
                /// None of these values repeats its member name. The three math entries share the
                /// "_Math_" prefix, and FromData and ToData are wrapped in three underscores on
                /// each side. Only the constants give the exact text.
                /// </summary>
                public const string FromData = "___FromData___";
                public const string Napier_S_Constant = "_Math_Napier";
                public const string PI = "_Math_PI";
                public const string Random = "_Math_Random";
                public const string ToData = "___ToData___";
                public const string TypeName = "NamedConstant";
            }
        }

        /// <summary>
        /// This class has Values only and no TypeName. Its Next and Previous strings equal those in
        /// PictureDisplayChangeOperator and SlideFrameChangeOperator, and Previous also equals
        /// ContentChangeOperator.Values.Previous.
        /// </summary>
        public static class NextPreviousOperator
        {
            public static class Values
            {
                public const string Next = "Next";
                public const string Previous = "Previous";
            }
        }

        /// <summary>
        /// ObjectVariableChangeTrigger, VariableUserInputChangeTrigger and
        /// VariableVariableChangeTrigger use the same three keys Event, Property and Target. They
        /// differ only in TypeName.
        /// </summary>
        public static class ObjectVariableChangeTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string Property = "Property";
                public const string Target = "Target";
            }

            public static class Values
            {
                public const string TypeName = "ObjectVariableChange";
            }
        }

        public static class OneLineFreehand
        {
            public static class Values
            {
                public const string TypeName = "OneLineFreehand";
            }
        }

        public static class OperationResult
        {
            public static class Keys
            {
                public const string Operation = "Operation";
                public const string Variable = "Variable";
            }

            public static class Values
            {
                public const string TypeName = "OperationResult";
            }
        }

        /// <summary>
        /// Operator has Keys and Values but no TypeName. Its Values mix word names, symbol strings
        /// and Lua-style connectives, so a comparison that expects words only will not match the
        /// shift entries.
        /// </summary>
        public static class Operator
        {
            public static class Keys
            {
                public const string BoolOperationType = "BoolOperationType";
                public const string Destination = "Destination";
                public const string OperatorName = "OperatorName";
                public const string Source = "Source";
                public const string WhenOver = "WhenOver";
            }

            public static class Values
            {
                public const string Add = "Add";
                /// <summary>
                /// Each compound value is its base value plus "To"; for example Add + "To" gives
                /// "AddTo". The nine bases with such a form are Add, And, Div, Mul, Nand, Nor, Or,
                /// Sub and Xor, plus StringAddTo. Mod, Exp, Not and Set have none.
                /// </summary>
                public const string AddTo = "AddTo";
                public const string And = "And";
                public const string AndTo = "AndTo";
                public const string BitToggle = "BitToggle";
                public const string BoolReset = "BoolReset";
                public const string BoolSet = "BoolSet";
                public const string BoolToggle = "BoolToggle";
                public const string Comparison = "Comparison";
                public const string Concatenation = "Concatenation";
                public const string Div = "Div";
                public const string DivTo = "DivTo";
                public const string Exp = "Exp";
                /// <summary>
                /// The shift entries are symbols, not words. "&gt;&gt;" is a prefix of
                /// "&gt;&gt;&gt;", so a scanner that tests "&gt;&gt;" first would split
                /// "&gt;&gt;&gt;" into "&gt;&gt;" and "&gt;". The three-character form has to be
                /// tested first.
                /// </summary>
                public const string LeftShift = "<<";
                public const string LogicalCondition = "LogicalCondition";
                public const string Loop = "Loop";
                public const string Mod = "Mod";
                public const string Mul = "Mul";
                public const string MulTo = "MulTo";
                public const string Nand = "Nand";
                public const string NandTo = "NandTo";
                public const string Nor = "Nor";
                public const string NorTo = "NorTo";
                public const string Not = "Not";
                public const string Or = "Or";
                public const string OrTo = "OrTo";
                public const string RightShift = ">>";
                public const string Set = "Set";
                public const string Stop = "Stop";
                public const string StringAddTo = "StringAddTo";
                public const string StringSet = "StringSet";
                public const string Sub = "Sub";
                public const string SubTo = "SubTo";
                public const string UnsignedRightShift = ">>>";
                public const string Xor = "Xor";
                public const string XorTo = "XorTo";
                /// <summary>
                /// The connectives carry one space on each side, so joining operands with them
                /// needs no extra separator: "a" + " and " + "b" gives "a and b". The LogicAnd and
                /// LogicOr type names are separate, unspaced strings.
                /// </summary>
                public const string LogicAndLuaOperator = " and ";
                public const string LogicOrLuaOperator = " or ";
                public const string LogicAndFormulaType = "LogicAnd";
                public const string LogicOrFormulaType = "LogicOr";
            }
        }

        public static class PeriodicTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string Period = "Period";
                /// <summary>
                /// The Unit key is also used by TrendGraphOperator.
                /// </summary>
                public const string Unit = "Unit";
            }

            public static class Values
            {
                public const string TypeName = "Periodic";
            }
        }

        public static class PhysicalKeyTrigger
        {
            public static class Keys
            {
                public const string EventType = "EventType";
                public const string PhysicalKey = "PhysicalKey";
            }
        }

        public static class PhysicalLedOperator
        {
            public static class Keys
            {
                public const string EventType = "EventType";
                /// <summary>
                /// The key value ends in uppercase "LED" although the member is PhysicalLed. The
                /// TypeName "PhysicalLEDOperator" is the only TypeName in this file that keeps the
                /// Operator suffix.
                /// </summary>
                public const string PhysicalLed = "PhysicalLED";
            }

            public static class Values
            {
                public const string TypeName = "PhysicalLEDOperator";
            }
        }

        public static class PictureDisplayChangeOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
                public const string PictureDisplay = "PictureDisplay";
            }

            public static class Values
            {
                public const string Next = "Next";
                public const string Previous = "Previous";
                public const string TypeName = "PictureDisplayChange";
            }
        }

        public static class PropertyObjectSelectOperator
        {
            public static class Keys
            {
                public const string SelectedObjectName = "SelectedObjectName";
            }
        }

        public static class RecipeControlVariable
        {
            public static class Keys
            {
                public const string ControlId = "ControlId";
            }
        }

        public static class RecipeOperator
        {
            public static class Keys
            {
                public const string Content = "Content";
                public const string OperationType = "OperationType";
            }

            public static class Values
            {
                public const string All = "All";
                public const string Compare = "Compare";
                public const string Create = "Create";
                public const string Delete = "Delete";
                public const string Export = "Export";
                public const string Family = "Family";
                public const string Group = "Group";
                public const string Import = "Import";
                public const string Load = "Load";
                public const string Recipe = "Recipe";
                public const string Save = "Save";
                public const string Send = "Send";
                public const string Snapshot = "Snapshot";
                /// <summary>
                /// The TypeName is "RecipeOperation", not "Recipe". "Recipe" is a separate value in
                /// the same list. Import and Export have the same spelling as in
                /// SecurityOperator.Values.
                /// </summary>
                public const string TypeName = "RecipeOperation";
            }
        }

        public static class ResultOperationTrigger
        {
            public static class Keys
            {
                public const string Result = "Result";
            }

            public static class Values
            {
                public const string Fail = "Fail";
                public const string Success = "Success";
            }
        }

        public static class RuntimeApplicationTrigger
        {
            public static class Keys
            {
                public const string Condition = "Condition";
            }

            public static class Values
            {
                /// <summary>
                /// Stop is spelled the same as Operator.Values.Stop, so the string alone does not
                /// show which class it came from.
                /// </summary>
                public const string Start = "Start";
                public const string Stop = "Stop";
            }
        }

        public static class RuntimeOperator
        {
            public static class Keys
            {
                public const string OperationType = "OperationType";
            }

            public static class Values
            {
                /// <summary>
                /// The TypeName is "RuntimeApplication", which does not follow this class's name.
                /// </summary>
                public const string TypeName = "RuntimeApplication";
            }
        }

        /// <summary>
        /// The key names mix plural and singular: Hour is singular while Dates, Minutes, Months and
        /// Weeks are plural.
        /// </summary>
        public static class ScheduleTrigger
        {
            public static class Keys
            {
                public const string Dates = "Dates";
                public const string Hour = "Hour";
                public const string Minutes = "Minutes";
                public const string Months = "Months";
                public const string Weeks = "Weeks";
            }
        }

        public static class ScreenChangeOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
            }

            public static class Values
            {
                public const string Previous = "Prevoius";
                public const string Screen = "Screen";
                public const string TypeName = "ScreenChange";
            }
        }

        public static class ScreenStatusTrigger
        {
            public static class Keys
            {
                public const string Condition = "Condition";
            }

            public static class Values
            {
                public const string Active = "Active";
                public const string AfterFirstDrawing = "AfterFirstDrawing";
                public const string Inactive = "Inactive";
            }
        }

        public static class SecurityOperator
        {
            /// <summary>
            /// Func equals Values.TypeName, "Security". The OperationType values range over
            /// import/export, login/logout and three popup dialogs.
            /// </summary>
            public const string Func = "Security";
            public static class Keys
            {
                public const string OperationType = "OperationType";
            }

            public static class Values
            {
                public const string Export = "Export";
                public const string Import = "Import";

                public const string Login = "Login";
                public const string Logout = "Logout";
                public const string PopupSystemLoginDialog = "PopupSystemLoginDialog";
                public const string PopupAddUserDialog = "PopupAddUserDialog";
                public const string PopupDeleteUserDialog = "PopupDeleteUserDialog";
                public const string TypeName = "Security";
            }
        }

        public static class SelfDownloadOperator
        {
            public static class Keys
            {
                public const string Address = "Address";
                public const string Directory = "Directory";
                public const string Mode = "Mode";
                public const string Password = "Password";
                public const string PortNumber = "PortNumber";
                /// <summary>
                /// The member is UserName but the value is "Username" with a lowercase n, so
                /// case-sensitive matching needs the constant's spelling.
                /// </summary>
                public const string UserName = "Username";
            }

            public static class Values
            {
                public const string TypeName = "SelfDownload";
            }
        }

        public static class SlideFrameChangeOperator
        {
            public static class Keys
            {
                public const string Operation = "Operation";
                /// <summary>
                /// The kind has two separate target keys, SlideFrame and SlideContentDisplay,
                /// alongside Operation.
                /// </summary>
                public const string SlideFrame = "SlideFrame";
                public const string SlideContentDisplay = "SlideContentDisplay";
            }

            public static class Values
            {
                public const string Next = "Next";
                public const string Previous = "Previous";
                public const string TypeName = "SlideFrameChange";
            }
        }

        public static class ToggleOperator
        {
            public static class Values
            {
                public const string Toggle = "Toggle";
            }
        }

        public static class TrendGraphOperator
        {
            public static class Keys
            {
                public const string DataPoint = "DataPoint";
                public const string Frequency = "Frequency";
                public const string Operation = "Operation";
                public const string TrendGraph = "TrendGraph";
                public const string Unit = "Unit";
            }

            public static class Values
            {
                /// <summary>
                /// The unit values are not consistent in number: Minutes is plural while Day, Hour
                /// and Second are singular. "Minute" would not match.
                /// </summary>
                public const string Day = "Day";
                public const string Hour = "Hour";
                public const string Minutes = "Minutes";
                public const string ModeChange = "ModeChange";
                public const string NewDataPoint = "NewDataPoint";
                public const string NewTime = "NewTime";
                public const string PastDataPoint = "PastDataPoint";
                public const string PastTime = "PastTime";
                public const string Second = "Second";
                public const string TypeName = "TrendGraph";
            }
        }

        public static class Trigger
        {
            public static class Keys
            {
                public const string ScriptName = "ScriptName";
                public const string Target = "Target";
            }
        }

        public static class UserInputTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string EventType = "EventType";
            }

            public static class Values
            {
                public const string Enter = "Enter";
                public const string TypeName = "UserInput";
            }
        }

        public static class ValueChangeTrigger
        {
            public static class Keys
            {
                public const string HoldDelayValue = "HoldDelayValue";
                public const string IsHoldDelay = "IsHoldDelay";
            }
        }

        /// <summary>
        /// Variable.Keys.Property and Variable.Variables.Values.Property are both "Property", one
        /// used as a key and one as a value. Variables.Keys.Type equals the top-level
        /// TOAProperty.Type.
        /// </summary>
        public static class Variable
        {
            public static class Keys
            {
                public const string HideObjectName = "HideObjectName";
                public const string Id = "Id";
                public const string Indirect = "Indirect";
                public const string Property = "Property";
                public const string TargetIsCurrentScreen = "TargetIsCurrentScreen";
                public const string TargetNode = "TargetNode";
                public const string TargetType = "TargetType";
            }

            /// <summary>
            /// The nested class name is allowed because Variables differs from its enclosing
            /// Variable by the final s. It carries its own Keys and Values groups, one level deeper
            /// than the other kinds.
            /// </summary>
            public static class Variables
            {
                public static class Keys
                {
                    public const string Expression = "Expression";
                    public const string ObjectType = "ObjectType";
                    public const string Type = "Type";
                }

                public static class Values
                {
                    public const string ElementAccessExpression = "ElementAccessExpression";
                    public const string IdentifierName = "IdentifierName";
                    public const string Property = "Property";
                    public const string SimpleMemberAccessExpression = "SimpleMemberAccessExpression";
                    public const string Value = "Value";
                }
            }
        }

        public static class VariableUserInputChangeTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string Property = "Property";
                public const string Target = "Target";
            }

            public static class Values
            {
                public const string TypeName = "VariableUserInputChange";
            }
        }

        public static class VariableVariableChangeTrigger
        {
            public static class Keys
            {
                public const string Event = "Event";
                public const string Property = "Property";
                public const string Target = "Target";
            }

            public static class Values
            {
                public const string TypeName = "VariableVariableChange";
            }
        }

        public static class WebBrowserOperator
        {
            public const string Func = "WebBrowser";
            public static class Keys
            {
                public const string Operation = "Operation";
                public const string WebBrowser = "WebBrowser";
            }

            public static class Values
            {
                public const string Back = "Back";
                public const string Forward = "Forward";
                public const string Home = "Home";
                public const string Refresh = "Refresh";
                public const string TypeName = "WebBrowser";
            }
        }
    }

    public static class ValueNamespace
    {
        public const string Alarm = "@Alarm";
        public const string AlarmGroup = "@AlarmGroup";
        public const string DataLogging = "@DataLogging";
        public const string OperationLog = "@OperationLog";
        public const string Property = "@Property";
        public const string Recipe = "@Recipe";
        public const string RecipeControl = "@RecipeControl";
        public const string ScreenObject = "@ScreenObject";
        public const string Target = "@Target";
        public const string Variable = "@Variable";
    }

    /// <summary>
    /// These are the attribute names of a variable: value limits, type information, array shape,
    /// and flags starting with Is. Value has the same spelling as Constant.Keys.Value.
    /// </summary>
    public static class VariableProperties
    {
        public const string Value = "Value";
        public const string Min = "Min";
        public const string Max = "Max";
        public const string InitialValue = "InitialValue";
        public const string IsPrimitiveType = "IsPrimitiveType";
        public const string DataType = "DataType";
        public const string UdtType = "UdtType";
        public const string IsArray = "IsArray";
        public const string Dimension = "Dimension";
        public const string Source = "Source";
        public const string IsUdtStructure = "IsUdtStructure";
        public const string IsUdtArray = "IsUdtArray";
        public const string IsArrayElement = "IsArrayElement";
    }
}
