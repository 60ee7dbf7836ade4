/*
 * Gathers string constants into one static class and its nested static classes, which group keys,
 * method names, event names, short codes and dotted function names by area. Nothing here runs or
 * holds state: every field is a const string, so the compiler copies each value into any code that
 * uses it, and a changed value takes effect only where that code is rebuilt. Several nested
 * classes reuse a member name with other text, such as Max, Mode, On or Type, so the qualifying
 * class decides which string a caller gets.
 */
namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Being static, the class cannot be instantiated; members are read as PanelLua.Value or
    /// through a nested class, as in PanelLua.ExpLib.Sin.
    /// </summary>
    public static class PanelLua
    {
        /// <summary>
        /// represent a field
        /// </summary>
        public const string Value = "Value";
        /// <summary>
        /// Max and Min hold the same text as Variable.Keys.Max and Variable.Keys.Min, but not the
        /// same text as ExpLib.Max and ExpLib.Min, which carry the ExpLib prefix.
        /// </summary>
        public const string Max = "Max";
        public const string Min = "Min";
        public const string Collapse = "Collapse";
        public const string Return = "Return";
        public const string Operations = "Operations";
        public const string OperationType = "OperationType";
        public const string Type = "Type";
        public const string Duration = "Duration";

        /// <summary>
        /// Represents alarm handle
        /// </summary>
        public const string Handle = "Handle";
        public const string Name = "Name";
        public const string Expand = "Expand";

        public const string Unit = "Unit";

        public const string Target = "Target";

        public const string Conflict = "Conflict";

        /// <summary>
        /// The constant name and its value differ: ObjectType holds Object, so any text compared
        /// with it must read Object, not ObjectType.
        /// </summary>
        public const string ObjectType = "Object";
        public const string Count = "Count";

        public const string Millisecond = "Millisecond";
        public const string Wrap = "Wrap";

        public const string ItemID = "ItemID";

        public const string StartTime = "StartTime";
        public const string Time = "Time";
        public const string EndTime = "EndTime";
        /// <summary>
        /// StartItemId holds StartItemID with an uppercase ID, which matches the ItemID value above
        /// rather than the casing of its own constant name.
        /// </summary>
        public const string StartItemId = "StartItemID";
        public const string SourceStorage = "SourceStorage";
        public const string Mode = "Mode";

        public const string Method = "Method";
        /// <summary>
        /// Both values contain a space and an uppercase ON or OFF, so they differ from Momentary,
        /// On and Off below. Splitting or trimming on whitespace would stop them from matching.
        /// </summary>
        public const string MomentaryOn = "Momentary ON";
        public const string MomentaryOff = "Momentary OFF";

        /// <summary>
        /// ParentFrame holds only Parent, the same text as ParentFrameProperties.Parent.
        /// </summary>
        public const string ParentFrame = "Parent";
        public const string Attribute = "Attribute";
        public const string Direction = "Direction";

        public const string Pattern = "Pattern";

        public const string Contents = "Contents";

        public const string Key = "Key";

        // Represents alarm group
        public const string Group = "Group";
        public const string TableNo = "TableNo";

        /// <summary>
        /// SlideNext and SlidePrevious hold nextContent and previousContent in lower camel case,
        /// and PositionY holds the single letter Y, so none of them matches its constant name.
        /// </summary>
        public const string SlideNext = "nextContent";
        public const string SlidePrevious = "previousContent";
        public const string PositionY = "Y";
        public const string Momentary = "Momentary";
        public const string MdlNo = "MdlNo";
        public const string MdlType = "MdlType";
        public const string Source = "Source";
        public const string On = "On";
        public const string Off = "Off";
        public const string Open = "Open";
        public const string Arg = "Arg";
        public const string Level = "Level";
        public const string Property = "Property";
        public const string SelectCount = "SelectCount";
        public const string Trigger = "Trigger";

        public const string VariableId = "VariableId";
        public const string StartEvent = "StartEvent";
        public const string Event = "Event";
        public const string ResultValue = "ResultValue";
        public const string OperationLogTarget = "OperationLogTarget";
        public const string KeepTime = "KeepTime";
        public const string Interval = "Interval";
        public const string DelayTrigger = "DelayTrigger";
        public const string Deadband = "Deadband";

        public const string DestinationFolder = "DestinationFolder";
        public const string DestinationStorage = "DestinationStorage";
        
        public const string FilePath = "FilePath";
        public const string DstPath = "DstPath";
        public const string AllElements = "AllElements";
        public const string ModeChange = "ModeChange";

        /// <summary>
        /// Constant for a database type
        /// </summary>
        public const string Database = "Database";

        public const string Statements = "Statements";
        public const string List = "List";
        public const string Values = "Values";

        /// <summary>
        /// Represent a single condition
        /// </summary>
        public const string Criteria = "Criterias";
        public const string Condition = "Condition";

        public const string Conditions = "Conditions";

        /// <summary>
        /// This group represents System Error objects
        /// </summary>
        public const string SystemErrorGroup = "SystemError";
        public const string Management = "Management";
        public const string Ethernet = "Ethernet";
        public const string Filter = "Filter";
        public const string PaneID = "PaneID";

        public static class EventNames
        {
            public const string Timeout = "Timeout";
            public const string TimeArrived = "TimeArrived";
            public const string ValueChanged = "ValueChanged";
            public const string LowSpace = "LowSpace";
            public const string DatabaseUpdated = "DatabaseUpdated";
            /// <summary>
            /// InputVariable holds InputVariableValue, which is longer than the constant name.
            /// </summary>
            public const string InputVariable = "InputVariableValue";
        }

        /// <summary>
        /// FunctionName holds downloadFromFtp in lower camel case, while the other members are
        /// Pascal case key names. Mode repeats the text of PanelLua.Mode, so both resolve to the
        /// same string.
        /// </summary>
        public static class SelfDownload
        {
            public const string FunctionName = "downloadFromFtp";
            public const string FTPServer = "FTPServer";
            public const string UserName = "UserName";
            public const string Password = "Password";
            public const string PortNumber = "PortNumber";
            public const string Mode = "Mode";
            public const string Directory = "Directory";
        }
        public static class TypeValues
        {
            public const string Channels = "Channels";
            public const string Preferences = "Preferences";
            public const string Formula = "Formula";
            public const string FormulaType = "FormulaType";
        }
        /// <summary>
        /// Nesting Keys inside Variable gives qualified names such as Variable.Keys.VarId. That
        /// VarId text differs from the top-level VariableId and from ColumnType.Values.VariableID,
        /// which ends in an uppercase ID.
        /// </summary>
        public static class Variable
        {
            public static class Keys
            {
                public const string VarId = "VarId";
                public const string Min = "Min";
                public const string Max = "Max";
                public const string Offset = "Offset";
                public const string Range = "Range";
                public const string Boundary = "Boundary";
            }
        }
        /// <summary>
        /// Name and Type repeat the top-level Name and Type values exactly, so only TableName is
        /// new text here.
        /// </summary>
        public static class DatabaseType
        {
            public static class Keys
            {
                public const string Name = "Name";
                public const string Type = "Type";
                public const string TableName = "TableName";
            }
        }
        public static class ColumnType
        {
            public static class Keys
            {
                public const string Data = "Data";
                public const string Condition = "Condition";
                public const string Column = "Column";
            }
            /// <summary>
            /// GroupName, AlarmStatus and AlarmSeverity contain spaces, unlike the other values.
            /// LT, LTE, EQ, NEQ, GTE and GT are short uppercase codes, so they match only in that
            /// exact case. Type repeats the top-level Type text.
            /// </summary>
            public static class Values
            {
                public const string VariableID = "VariableID";
                public const string GroupName = "Group Name";
                public const string Status = "Status";
                public const string AlarmStatus = "Alarm Status";
                public const string Type = "Type";
                public const string AlarmSeverity = "Alarm Severity";
                public const string TargetVariable = "TargetVariable";
                public const string LT = "LT";
                public const string LTE = "LTE";
                public const string EQ = "EQ";
                public const string NEQ = "NEQ";
                public const string GTE = "GTE";
                public const string GT = "GT";
                public const string Any = "Any";
            }
        }
        /// <summary>
        /// Each public prefixed value is joined to the EXP_LIB prefix at compile time, so Sin is
        /// the text ExpLib.sin and PI is ExpLib.PI. Changing EXP_LIB renames all of these at once.
        /// </summary>
        public static class ExpLib
        {
            /// <summary>
            /// Private, so only members of ExpLib can build on it; other nested classes must write
            /// the prefix out themselves.
            /// </summary>
            private const string EXP_LIB = "ExpLib";
            public const string PI = EXP_LIB + ".PI";
            public const string E = EXP_LIB + ".E";
            public const string Sin = EXP_LIB + ".sin";
            public const string Cos = EXP_LIB + ".cos";
            public const string Tan = EXP_LIB + ".tan";
            public const string Asin = EXP_LIB + ".asin";
            public const string Acos = EXP_LIB + ".acos";
            public const string Atan = EXP_LIB + ".atan";
            public const string Atan2 = EXP_LIB + ".atan2";
            public const string Sqrt = EXP_LIB + ".sqrt";
            public const string Pow = EXP_LIB + ".pow";
            public const string Exp = EXP_LIB + ".exp";
            public const string Log = EXP_LIB + ".log";
            public const string Ceil = EXP_LIB + ".ceil";
            public const string Floor = EXP_LIB + ".floor";
            public const string BitwiseAnd = EXP_LIB + ".band";
            public const string BitwiseOr = EXP_LIB + ".bor";
            public const string BitwiseXor = EXP_LIB + ".bxor";
            public const string BitwiseNot = EXP_LIB + ".bnot";
            public const string LeftShift = EXP_LIB + ".blshift";
            public const string RightShift = EXP_LIB + ".brshift";
            /// <summary>
            /// UnsignedRightShift holds blrshift, which differs from LeftShift's blshift by one
            /// letter, so the two are easy to swap when edited.
            /// </summary>
            public const string UnsignedRightShift = EXP_LIB + ".blrshift";
            /// <summary>
            /// Only Random ends with parentheses, so it is already a complete call,
            /// ExpLib.random(), while the other prefixed members end at the name.
            /// </summary>
            public const string Random = EXP_LIB + ".random()";
            public const string Abs = EXP_LIB + ".abs";
            public const string Max = EXP_LIB + ".max";
            public const string Min = EXP_LIB + ".min";
            public const string Round = EXP_LIB + ".round";
            public const string Rint = EXP_LIB + ".rint";
            public const string IEEEremainder = EXP_LIB + ".IEEEremainder";
            /// <summary>
            /// FromData and ToData do not use the prefix; their values are the bracketed tokens
            /// [FromData] and [ToData].
            /// </summary>
            public const string FromData = "[FromData]";
            public const string ToData = "[ToData]";
        }
        public static class Export
        {
            public const string AppendFile = "AppendFile";
            public const string LatestData = "LatestData";
        }
        public static class Inactivity
        {
            public static class Keys
            {
                public const string Minutes = "Minutes";
            }
        }
        public static class Schedule
        {
            public static class Keys
            {
                public const string Frequency = "Frequency";
                public const string Month = "Month";
                public const string Day = "Day";
                /// <summary>
                /// Weekday holds WeekDay with a capital D.
                /// </summary>
                public const string Weekday = "WeekDay";
                public const string Hour = "Hour";
                public const string Minute = "Minute";
                public const string Second = "Second";
            }
            public static class Values
            {
                /// <summary>
                /// The frequency values run from Yearly down to Hourly; there is no value for
                /// minutes or seconds, although Minute and Second exist as keys above.
                /// </summary>
                public const string Yearly = "Yearly";
                public const string Monthly = "Monthly";
                public const string Weekly = "Weekly";
                public const string Daily = "Daily";
                public const string Hourly = "Hourly";
            }
        }
        public static class LowSpace
        {
            public static class Keys
            {
                public const string FreeSpace = "FreeSpace";
                public const string StorageDrive = "StorageDrive";
            }
        }
        public static class ExternalDevice
        {
            public static class Keys
            {
                public const string Storage = "Storage";
            }
        }

        /// <summary>
        /// The prefix is spelled out because EXP_LIB is private to ExpLib, so a change to that
        /// prefix must be repeated here. WORD and UnsignedInt both hold ExpLib.toUint16, and Byte
        /// and USINT both hold ExpLib.toUint8. Code that reads these strings back cannot tell which
        /// of the paired names produced them.
        /// </summary>
        public static class CastType
        {
            public const string WORD = "ExpLib.toUint16";
            public const string UnsignedInt = "ExpLib.toUint16";
            public const string INT = "ExpLib.toInt16";
            public const string DINT = "ExpLib.toInt32";
            public const string SINT = "ExpLib.toInt8";
            public const string Byte = "ExpLib.toUint8";
            public const string USINT = "ExpLib.toUint8";
        }
        
        /// <summary>
        /// Casing varies: setValue, bitToggle, setScreenId, beepAction and the arithmetic and logic
        /// names use lower camel case. SetHideFlag, Set, Reset, Delete and ResetCounter start with
        /// a capital, so callers must use each text exactly as written.
        /// </summary>
        public static class MethodNames
        {
            public const string SetValue = "setValue";
            public const string SetHideFlag = "SetHideFlag";
            public const string ResetHideFlag = "ResetHideFlag";
            public const string Set = "Set";
            public const string Reset = "Reset";
            public const string Delete = "Delete";
            /// <summary>
            /// Acknowledge holds the short form Ack.
            /// </summary>
            public const string Acknowledge = "Ack";
            public const string ResetCounter = "ResetCounter";
            public const string DeleteHiddenLog = "DeleteHiddenLog";
            public const string BitToggle = "bitToggle";
            /// <summary>
            /// ScreenIdValue and ContentIdValue end in Value, but their strings, setScreenId and
            /// setContentId, do not.
            /// </summary>
            public const string ScreenIdValue = "setScreenId";
            public const string ContentIdValue = "setContentId";
            public const string BeepAction = "beepAction";
            public const string AddValue = "addValue";
            public const string SubValue = "subValue";
            public const string MultiplyValue = "mulValue";
            public const string DivideValue = "divValue";
            public const string ModValue = "modValue";
            public const string AndValue = "andValue";
            public const string OrValue = "orValue";
            public const string NandValue = "nandValue";
            public const string NorValue = "norValue";
            public const string XorValue = "xorValue";
        }

        public static class ObjectTypes
        {
            public const string Alarm = "Alarm";
            public const string Container = "Container";
            public const string Variables = "Variables";
            public const string TargetConfigurations = "TargetConfigurations";
            public const string NamedConstant = "NamedConstant";
            /// <summary>
            /// DataLogging holds Logging, not the constant name.
            /// </summary>
            public const string DataLogging = "Logging";
            public const string Expressions = "Expressions";
            public const string Scripts = "Scripts";
            public const string Recipes = "Recipes";
            public const string OperationLog = "OperationLog";
            public const string LocalVariables = "LocalVariables";
        }

        public static class ParentFrameProperties
        {
            public const string ScreenId = "ScreenId";
            /// <summary>
            /// ContentID holds ScreenID, which differs from ScreenId above only in the case of the
            /// final letter. A case-insensitive comparison would treat the two as one key.
            /// </summary>
            public const string ContentID = "ScreenID";
            public const string Parameter = "Parameter";
            public const string Parent = "Parent";
        }

        public static class GenerateSourceKeys
        {
            public const string TargetProperty = "TargetProperty";
            public const string ObjectName = "ObjectName";
            public const string ObjectType = "ObjectType";
            public const string ElementAccess = "ElementAccess";
            public const string BracketedArgs = "BracketedArgs";
            public const string ConstantValue = "ConstantValue";
            public const string UnaryOperation = "UnaryOperation";
            public const string BitwiseOrNode = "BitwiseOrNode";
            public const string BitwiseAndNode = "BitwiseAndNode";
            public const string LeftShiftNode = "LeftShiftNode";
            public const string RightShiftNode = "RightShiftNode";
        }
        /// <summary>
        /// LogicalNot and BitwiseNot are plain words here, unlike ExpLib.BitwiseNot, which holds
        /// ExpLib.bnot.
        /// </summary>
        public static class GenerateSourceValues
        {
            public const string LogicalNot = "LogicalNot";
            public const string BitwiseNot = "BitwiseNot";
        }
        /// <summary>
        /// MethodNameStart and MethodNameStop hold Start and Stop, the same text as
        /// PhysicalKey.Start and PhysicalKey.Stop. Only the class used tells them apart.
        /// </summary>
        public static class BlinkOperator
        {
            public const string ScriptName = "Blink";
            public const string Value1 = "Value1";
            public const string Value2 = "Value2";
            public const string Speed = "Speed";
            public const string MethodNameStart = "Start";
            public const string MethodNameStop = "Stop";
        }
        /// <summary>
        /// Key names mix casing: Start, Step, Jog, HandGuide and Stop are Pascal case, while PWR,
        /// SLOW, PLAY, PAUSE, GOTOPOINT, SMARTFRAME, JOGMODE, SERVO and FAST are all uppercase, so
        /// each value must be matched as written.
        /// </summary>
        public static class PhysicalKey
        {
            public const string ObjectName = "PhysicalKey";
            public const string Press = "Press";
            public const string Release = "Release";
            public const string Pwr = "PWR";
            public const string F1 = "F1";
            public const string F2 = "F2";
            /// <summary>
            /// The six Minus keys and six Plus keys use ordinal words instead of digits, so Minus1
            /// holds MinusFirst and Plus6 holds PlusSixth.
            /// </summary>
            public const string Minus1 = "MinusFirst";
            public const string Minus2 = "MinusSecond";
            public const string Minus3 = "MinusThird";
            public const string Minus4 = "MinusFourth";
            public const string Minus5 = "MinusFifth";
            public const string Minus6 = "MinusSixth";
            public const string Plus1 = "PlusFirst";
            public const string Plus2 = "PlusSecond";
            public const string Plus3 = "PlusThird";
            public const string Plus4 = "PlusFourth";
            public const string Plus5 = "PlusFifth";
            public const string Plus6 = "PlusSixth";
            public const string Start = "Start";
            public const string HandGuide = "HandGuide";
            public const string Step = "Step";
            public const string Slow = "SLOW";
            public const string Play = "PLAY";
            public const string Pause = "PAUSE";
            public const string Stop = "Stop";
            public const string GoToPoint = "GOTOPOINT";
            public const string SmartFrame = "SMARTFRAME";
            public const string Jog = "Jog";
            public const string JogMode = "JOGMODE";
            public const string Servo = "SERVO";
            public const string Fast = "FAST";
        }
        /// <summary>
        /// On and Off hold ON and OFF, unlike the top-level On and Off. Pwr and Power, and Err and
        /// Error, are separate strings despite their close names. Servo shares the text SERVO with
        /// PhysicalKey.Servo, and Pwr shares PWR with PhysicalKey.Pwr.
        /// </summary>
        public static class PhysicalLed
        {
            public const string ObjectName = "PhysicalLED";
            public const string On = "ON";
            public const string Off = "OFF";
            public const string Pwr = "PWR";
            public const string Run = "RUN";
            public const string Err = "ERR";
            public const string Servo = "SERVO";
            public const string Pro = "PRO";
            public const string Error = "ERROR";
            public const string Power = "POWER";
        }

    }
}
