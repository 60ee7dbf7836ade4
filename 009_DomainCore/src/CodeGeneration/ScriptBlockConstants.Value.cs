/*
 * Groups the string keys, operator symbols, script-side snippets and numeric codes used when
 * building script blocks, with one nested static class per trigger, operation or value kind. Every
 * member is const, so other assemblies take in its value when they are built and see a change only
 * after they are rebuilt. Many texts repeat across classes, such as "Target", "Value", "Status"
 * and "Operator", so a text alone does not say which class it came from. Several classes pair a
 * string label with an int code listed in the same order.
 */
namespace Domain.Core.CodeGeneration;

public static class ScriptBlockConstants
{
    /// <summary>
    /// Keys for an alarm-driven database trigger. The column names contain spaces, and Status and
    /// AlarmStatus hold the same text, so either one matches the other. Comparisons come both as
    /// codes and as symbols: Eq, Gte and Lte give "EQ", "GTE" and "LTE", and EqualsOperator and the
    /// two ThanEqualTo members give "==", "&gt;=" and "&lt;=" in the same order. This class has no
    /// strict greater-than or less-than members.
    /// </summary>
    public static class AlarmTrigger
    {
        /// <summary>
        /// nameof returns the identifier as text, so this holds "DatabaseTrigger"; a member written
        /// this way keeps its value equal to its name after a rename.
        /// </summary>
        public const string DatabaseTrigger = nameof(DatabaseTrigger);
        public const string DatabaseUpdatedEvent = "DatabaseUpdated";
        public const string AlarmName = "Alarm";
        public const string AlarmTableName = "AlarmView";
        public const string View = "View";
        public const string GroupNameColumn = "Group Name";
        public const string SeverityColumn = "Alarm Severity";
        public const string Status = "Status";
        public const string EqualsOperator = "==";
        public const string GreaterThanEqualTo = ">=";
        public const string LesserThanEqualTo = "<=";
        public const string Eq = "EQ";
        public const string Gte = "GTE";
        public const string Lte = "LTE";
        public const string ActiveAlarm = "Active";
        public const string AlarmSourceType = "AlarmSourceType";
        public const string All = "All";
        public const string Any = "Any";
        public const string AlarmOperator = "Operator";
        public const string Severity = "Severity";
        public const string Variable = "Variable";
        public const string VariableId = "VariableID";
        public const string AlarmStatus = "Status";
        public const string AlarmType = "AlarmType";
        public const string HiHiType = "HiHi";
    }

    /// <summary>
    /// Keys for array variable actions. ArrayOperator holds "Operator", the same text as
    /// AlarmTrigger.AlarmOperator, LogicBlock.Operator and ValueChangeOperation.ValueChangeType.
    /// All matches AlarmTrigger.All and HmiFunctionOperation.All.
    /// </summary>
    public static class ArrayOperation
    {
        public const string ArrayVariableAction = nameof(ArrayVariableAction);
        public const string ArrayOperator = "Operator";
        public const string SetTo = "SetTo";
        public const string CopyTo = "CopyTo";
        public const string TargetObject = "Target";
        public const string InputObject = "Input";
        public const string Count = "Count";
        public const string All = "All";

        /// <summary>
        /// Mixed case "Array", unlike ValueBlock.Array, which is "ARRAY"; an ordinal comparison
        /// treats the two as different.
        /// </summary>
        public const string Array = "Array";
    }

    /// <summary>
    /// Most values are lower camel case and end in Value, such as addValue and xorValue. Delete,
    /// Set and Copy start with a capital, and bitToggle follows neither pattern. SetValue equals
    /// HmiFunctionOperation.SetValue, and Set equals AssignmentOperation.Set.
    /// </summary>
    public static class AssignmentLuaOperation
    {
        public const string AddValue = "addValue";
        public const string AndValue = "andValue";
        public const string BitToggle = "bitToggle";
        public const string Delete = "Delete";
        public const string DivideValue = "divValue";
        public const string MultiplyValue = "mulValue";
        public const string NandValue = "nandValue";
        public const string NorValue = "norValue";
        public const string OrValue = "orValue";
        public const string SetValue = "setValue";
        public const string SubValue = "subValue";
        public const string XorValue = "xorValue";
        public const string Set = "Set";
        public const string Copy = "Copy";
    }

    /// <summary>
    /// ToString on WordClickTriggerOperation's Set, AddTo, SubTo, MulTo or DivTo returns these same
    /// texts. Its And, Nand, Or, Nor and Xor members lack the To suffix that AndTo, NandTo, OrTo,
    /// NorTo and XorTo carry, so looking those five up by name finds no match here.
    /// StringClickTriggerOperation.Concatenate likewise has no counterpart.
    /// </summary>
    public static class AssignmentOperation
    {
        public const string AddTo = "AddTo";
        public const string AndTo = "AndTo";
        public const string BoolSet = "BoolSet";
        public const string DivTo = "DivTo";
        public const string MulTo = "MulTo";
        public const string NandTo = "NandTo";
        public const string NorTo = "NorTo";
        public const string OrTo = "OrTo";
        public const string Reset = "Reset";
        public const string Set = "Set";
        public const string StringAdd = "StringAdd";
        public const string StringSet = "StringSet";
        public const string SubTo = "SubTo";
        public const string Toggle = "Toggle";
        public const string XorTo = "XorTo";
    }

    /// <summary>
    /// Keys for blink actions. The five levels appear twice: as text from High to Low, and as
    /// IntHigh to IntLow numbered 0 to 4 in the same order. For example, IntMedium (2) corresponds
    /// to "Medium".
    /// </summary>
    public static class BlinkOperation
    {
        public const string Blink = nameof(Blink);
        public const string ColorBlinkType = "Color Blink";
        public const string CancelBlinkType = "Cancel Blink";
        public const string ColorProperty = "Color";
        public const string ValueProperty = "Value";
        public const string StartBlink = "Start";
        public const string StopBlink = "Stop";
        public const string TargetObject = "Target";
        public const string Color1 = "Color1";
        public const string Color2 = "Color2";
        public const string Speed = "Speed";
        public const string ColorIndexEnabled = "ColorIndexEnabled";
        /// <summary>
        /// Each is a dotted path made of a color key, a period and ColorIndexEnabled: "Color1" +
        /// "." + "ColorIndexEnabled" gives this value.
        /// </summary>
        public const string Color1ColorIndexEnabled = "Color1.ColorIndexEnabled";
        public const string Color2ColorIndexEnabled = "Color2.ColorIndexEnabled";
        /// <summary>
        /// Holds "Type", the same text as Common.Type.
        /// </summary>
        public const string BrushType = "Type";
        public const string High = "High";
        public const string HighMedium = "HighMedium";
        public const string Medium = "Medium";
        public const string MediumLow = "MediumLow";
        public const string Low = "Low";
        
        public const int IntHigh = 0;
        public const int IntHighMedium = 1;
        public const int IntMedium = 2;
        public const int IntMediumLow = 3;
        public const int IntLow = 4;
    }

    public static class Common
    {
        public const string Scripts = "Scripts";
        public const string Actions = "Actions";
        public const string Name = "Name";
        public const string Type = "Type";
        /// <summary>
        /// The stored text leaves out the word Block that appears in the constant's name, so a text
        /// search for the key must look for IsConnectedToTriggerWithOperation.
        /// </summary>
        public const string IsBlockConnectedToTriggerWithOperation = "IsConnectedToTriggerWithOperation";
        public const string IsRootBlock = "IsRootBlock";
        /// <summary>
        /// The case matches ValueBlock.ScreenIdLuaProperty ("ScreenId") but differs from
        /// ValueBlock.ScreenIdProperty ("ScreenID").
        /// </summary>
        public const string ScreenId = "ScreenId";
    }

    /// <summary>
    /// Keys for value-change conditions. Comparison kinds come as six codes (EQ, GT, GTE, LT, LTE,
    /// NEQ) and as symbols. EqualsOperator "==" and NotEquals "!=" serve both sides, while the
    /// ordering symbols come in a Right set and a Left set.
    /// </summary>
    public static class ConditionTrigger
    {
        public const string Condition = nameof(Condition);
        public const string ValueChangedEvent = "ValueChanged";
        public const string ConditionTriggerType = "ConditionTrigger";
        public const string Conditions = "Conditions";
        public const string RightOperator = "RightOperator";
        public const string LeftOperator = "LeftOperator";
        public const string RightObject = "RightObject";
        public const string LeftObject = "LeftObject";
        public const string Eq = "EQ";
        public const string Gt = "GT";
        public const string Gte = "GTE";
        public const string Lt = "LT";
        public const string Lte = "LTE";
        public const string Neq = "NEQ";
        public const string EqualsOperator = "==";
        public const string NotEquals = "!=";
        public const string RightConditionGreaterThan = ">";
        public const string RightConditionGreaterThanEqualTo = ">=";
        public const string RightConditionLesserThan = "<";
        public const string RightConditionLesserThanEqualTo = "<=";
        /// <summary>
        /// Each Left value mirrors the Right value of the same name, because swapping the operands
        /// reverses an ordering test: x &gt; 5 holds exactly when 5 &lt; x. So
        /// LeftConditionGreaterThan is "&lt;", and LeftConditionLesserThanEqualTo is "&gt;=".
        /// Equality and inequality read the same either way round, which is why only the four
        /// ordering tests come in pairs.
        /// </summary>
        public const string LeftConditionGreaterThan = "<";
        public const string LeftConditionGreaterThanEqualTo = "<=";
        public const string LeftConditionLesserThan = ">";
        public const string LeftConditionLesserThanEqualTo = ">=";
        /// <summary>
        /// HoldDelay equals GestureTrigger.HoldDelay. DeadBand's text is "Deadband", with a
        /// lower-case b.
        /// </summary>
        public const string HoldDelay = "HoldDelay";
        public const string DeadBand = "Deadband";
    }

    /// <summary>
    /// Data type labels for constant blocks. DateTimeType is "DateAndTime", not "DateTime". The
    /// labels are mixed case, unlike the upper-case type codes in Expression such as "INT".
    /// </summary>
    public static class ConstantBlock
    {
        public const string IntType = "Int";
        public const string LongType = "Long";
        public const string BoolType = "Bool";
        public const string StringType = "String";
        public const string FloatType = "Float";
        public const string DoubleType = "Double";
        public const string TimeType = "Time";
        public const string DateType = "Date";
        public const string TimeOfDayType = "TimeOfDay";
        public const string DateTimeType = "DateAndTime";
        public const string AddressType = "Address";
        public const int TimeOfDayFactor = 2;

        public const int ConstantBlockStringMaxLength = 1024;
    }

    /// <summary>
    /// StatusProperty shares the text "Status" with AlarmTrigger.Status and
    /// AlarmTrigger.AlarmStatus.
    /// </summary>
    public static class ContentStatusTrigger
    {
        public const string ContentStatusTriggerType = "ContentStatus";
        public const string StatusProperty = "Status";
    }

    /// <summary>
    /// Talviza and TalvizaOperationType hold different texts. The first is "Talviza". The second is
    /// "ExternalDevice", the same as TargetOperation.ExternalDevice.
    /// </summary>
    public static class DriverOperation
    {
        public const string Talviza = nameof(Talviza);
        public const string Operation = "Operation";
        public const string PortType = "PortType";
        public const string TalvizaOperationType = "ExternalDevice";
    }

    /// <summary>
    /// Expression keys, source operators and their script counterparts. The bitwise operators, the
    /// logical operators and != each come as a pair: the symbol, followed by a LuaOperator member,
    /// for example "&amp;" with ExpLib.band and "!=" with " ~= ". The arithmetic and comparison
    /// symbols from AddOperator to EqualsOperator have no partner. The function names carry the
    /// ExpLib. prefix without parentheses, except RandomFormula, which already includes "()".
    /// </summary>
    public static class Expression
    {
        public const string ExpressionType = nameof(Expression);
        public const string Formula = "Formula";
        public const string LanguageTextIdConverter = nameof(LanguageTextIdConverter);
        public const string Expressions = "Expressions";
        public const string ResultValue = "ResultValue";
        /// <summary>
        /// A composite format string: string.Format(ValueObject, 2) gives "Values[2]". The verbatim
        /// @ prefix changes nothing here, because the text contains no backslashes.
        /// </summary>
        public const string ValueObject = @"Values[{0}]";
        public const string StringType = "string";
        /// <summary>
        /// Two periods, the Lua concatenation operator. This is a string, unlike ValueBlock.Period,
        /// which is a single char.
        /// </summary>
        public const string StringConcatenateOperator = "..";
        public const string BitwiseAndOperator = "&";
        public const string BitwiseAndLuaOperator = "ExpLib.band";
        public const string BitwiseOrOperator = "|";
        public const string BitwiseOrLuaOperator = "ExpLib.bor";
        public const string ExclusiveOrOperator = "^";
        public const string ExclusiveOrLuaOperator = "ExpLib.bxor";
        public const string LeftShiftOperator = "<<";
        public const string LeftShiftLuaOperator = "ExpLib.blshift";
        public const string RightShiftOperator = ">>";
        public const string RightShiftLuaOperator = "ExpLib.brshift";
        /// <summary>
        /// "&gt;&gt;&gt;" begins with "&gt;&gt;", which begins with "&gt;". A scan that matches
        /// operators by prefix therefore has to try this one before RightShiftOperator and
        /// GreaterThanOperator.
        /// </summary>
        public const string UnsignedRightShiftOperator = ">>>";
        public const string UnsignedRightShiftLuaOperator = "ExpLib.blrshift";
        public const string LogicalAndOperator = "&&";
        /// <summary>
        /// The and/or forms and " ~= " carry a space on each side, so placing one between two
        /// operands gives "a and b" with no extra separator. LogicalNotLuaOperator "not" has no
        /// spaces, so text joined straight after it runs together, as in notx.
        /// </summary>
        public const string LogicalAndLuaOperator = " and ";
        public const string LogicalOrOperator = "||";
        public const string LogicalOrLuaOperator = " or ";
        public const string NotEqualsOperator = "!=";
        public const string NotEqualsLuaOperator = " ~= ";
        public const string BitwiseNotOperator = "~";
        public const string BitwiseNotLuaOperator = "ExpLib.bnot";
        public const string LogicalNotOperator = "!";
        public const string LogicalNotLuaOperator = "not";
        public const string AddOperator = "+";
        public const string SubOperator = "-";
        public const string MulOperator = "*";
        public const string DivOperator = "/";
        public const string ModOperator = "%";
        public const string GreaterThanOperator = ">";
        public const string GreaterThanOrEqualsOperator = ">=";
        public const string LesserThanOperator = "<";
        public const string LesserThanOrEqualsOperator = "<=";
        public const string EqualsOperator = "==";
        public const string Input = "Input";
        public const string Input1 = "Input1";
        public const string Input2 = "Input2";
        public const string CastFormula = "ExpLib.cast";
        public const string AbsFormula = "ExpLib.abs";
        public const string AcosFormula = "ExpLib.acos";
        public const string AsinFormula = "ExpLib.asin";
        public const string AtanFormula = "ExpLib.atan";
        public const string Atan2Formula = "ExpLib.atan2";
        public const string CeilFormula = "ExpLib.ceil";
        public const string CosFormula = "ExpLib.cos";
        public const string EFormula = "ExpLib.E";
        public const string ExpFormula = "ExpLib.exp";
        public const string FloorFormula = "ExpLib.floor";
        public const string IeeeFormula = "ExpLib.IEEEremainder";
        public const string LogFormula = "ExpLib.log";
        public const string MaxFormula = "ExpLib.max";
        public const string MinFormula = "ExpLib.min";
        public const string PiFormula = "ExpLib.PI";
        public const string PowFormula = "ExpLib.pow";
        public const string RandomFormula = "ExpLib.random()";
        public const string RIntFormula = "ExpLib.rint";
        public const string RoundFormula = "ExpLib.round";
        public const string SinFormula = "ExpLib.sin";
        public const string SqrtFormula = "ExpLib.sqrt";
        public const string TanFormula = "ExpLib.tan";
        public const string CastDataType = nameof(CastDataType);
        /// <summary>
        /// The cast targets are seven type codes, followed by seven conversion names in the same
        /// order. ByteLuaExpression repeats UnsignedShortIntLuaExpression (ExpLib.toUint8), and
        /// WordLuaExpression repeats UnsignedIntLuaExpression (ExpLib.toUint16), so BYTE converts
        /// like USINT and WORD converts like UINT.
        /// </summary>
        public const string ShortInt = "SINT";
        public const string UnsignedShortInt = "USINT";
        public const string Byte = "BYTE";
        public const string IntType = "INT";
        public const string UnsignedInt = "UINT";
        public const string Word = "WORD";
        public const string DInt = "DINT";
        public const string ShortIntLuaExpression = "ExpLib.toInt8";
        public const string UnsignedShortIntLuaExpression = "ExpLib.toUint8";
        public const string ByteLuaExpression = "ExpLib.toUint8";
        public const string IntTypeLuaExpression = "ExpLib.toInt16";
        public const string UnsignedIntLuaExpression = "ExpLib.toUint16";
        public const string WordLuaExpression = "ExpLib.toUint16";
        public const string DIntLuaExpression = "ExpLib.toInt32";
        /// <summary>
        /// Each of these four holds the operator together with a literal x, as in "--x" and "x++",
        /// so it marks a prefix or postfix position rather than a bare symbol.
        /// </summary>
        public const string PreDecrementExpressionOperator = "--x";
        public const string PreIncrementExpressionOperator = "++x";
        public const string PostDecrementExpressionOperator = "x--";
        public const string PostIncrementExpressionOperator = "x++";
        /// <summary>
        /// This and SubOperator are both "-", so the symbol alone does not tell subtraction from
        /// negation.
        /// </summary>
        public const string UnaryMinusOperator = "-";
        public const string MathExpressionPrefix = "$Math.";
        public const string CompareOperator = "ExpLib.compare";
    }

    /// <summary>
    /// Gesture trigger keys. Every member except SourceObject is nameof of itself, so its value is
    /// its own name. SourceObject is "Source", the same as ValueChangeTrigger.SourceProperty.
    /// DelayTrigger and Delay also match the members of the same names in ValueChangeTrigger.
    /// </summary>
    public static class GestureTrigger
    {
        public const string TouchType = nameof(TouchType);
        public const string ClickType = nameof(ClickType);
        public const string MouseOverType = nameof(MouseOverType);
        public const string Press = nameof(Press);
        public const string Release = nameof(Release);
        public const string Hold = nameof(Hold);
        public const string HoldDelay = nameof(HoldDelay);
        public const string RightPress = nameof(RightPress);
        public const string RightRelease = nameof(RightRelease);
        public const string RightHold = nameof(RightHold);
        public const string MouseEnter = nameof(MouseEnter);
        public const string MouseLeave = nameof(MouseLeave);
        public const string DelayTrigger = nameof(DelayTrigger);
        public const string HoldTrigger = nameof(HoldTrigger);
        public const string Delay = nameof(Delay);
        public const string SourceObject = "Source";
    }

    /// <summary>
    /// Keys for operations on picture, slide, data display, web browser and trend objects. Several
    /// related members differ in form: Next against SlideNext ("nextContent"), and Refresh against
    /// Reload ("reload"). WebBrowserObject and WebBrowserOperation both hold "WebBrowser".
    /// </summary>
    public static class GraphicObjectOperation
    {
        public const string PictureDisplayObject = "PictureDisplay";
        public const string NavigationType = "NavigationType";
        public const string Container = "Container";
        public const string ChangePictureDisplay = "ChangePictureDisplay";
        public const string SlideContentDisplayObject = "SlideContentDisplay";
        public const string ChangeSlideContentDisplay = "ChangeSlideContentDisplay";
        public const string SlideNext = "nextContent";
        public const string SlidePrevious = "previousContent";
        public const string Next = "Next";
        public const string Previous = "Previous";
        public const string DataDisplayObject = "DataDisplay";
        public const string ModeChange = nameof(ModeChange);
        public const string DataDisplayInputModeChange = "DisplayInputModeChange";
        public const string WebBrowserObject = "WebBrowser";
        public const string BrowserOperation = "BrowserOperation";
        public const string Operation = "Operation";
        public const string Refresh = "Refresh";
        public const string Reload = "reload";
        public const string WebBrowserOperation = "WebBrowser";
        public const string TrendGraphObject = "TrendGraph";
        public const string ModeChangeAction = "ModeChangeAction";
        public const string Point = "Point";
        public const string Time = "Time";
        public const string TimeUnit = "TimeUnit";
        public const string MoveToNewDataPoint = "MoveToNewDataPoint";
        public const string MoveToPastDataPoint = "MoveToPastDataPoint";
        public const string MovePlotToNewTime = "MovePlotToNewTime";
        public const string MovePlotToPastTime = "MovePlotToPastTime";
        /// <summary>
        /// MoveCursor and MovePlot are lower camel case, unlike the four Move... action names above
        /// them.
        /// </summary>
        public const string MoveCursor = "moveCursor";
        public const string MovePlot = "movePlot";
        /// <summary>
        /// The unit labels and codes run in the same order, from Second at 0 to Day at 3. Only
        /// Minutes is plural, so the text "Minute", which ScheduleTrigger.Minute holds, has no
        /// match here.
        /// </summary>
        public const string Second = nameof(Second);
        public const string Minutes = "Minutes";
        public const string Hour = "Hour";
        public const string Day = "Day";

        public const int IntSecond = 0;
        public const int IntMinute = 1;
        public const int IntHour = 2;
        public const int IntDay = 3;

        public const string BlockTrendObject = "BlockTrend";
        public const string Channels = "Channels";
        public const string DrawMode = "DrawMode";
        /// <summary>
        /// AllChannels is the text "0", not an int. CommaSeparator is a char; joining "1" and "2"
        /// with it gives "1,2".
        /// </summary>
        public const string AllChannels = "0";
        public const char CommaSeparator = ',';
    }

    /// <summary>
    /// Keys for alarm, export, logging, recipe, security, language and preference functions. Alarm
    /// and Container repeat texts from AlarmTrigger.AlarmName, GraphicObjectOperation.Container and
    /// ValueBlock. The OperationType labels, such as "Alarm Summary" and "Alarm Group", contain
    /// spaces, while the matching nameof members do not.
    /// </summary>
    public static class HmiFunctionOperation
    {
        public const string Alarm = "Alarm";
        public const string Container = "Container";
        public const string AlarmSummary = nameof(AlarmSummary);
        public const string AcknowledgementType = "AcknowledgementType";
        public const string Acknowledge = "Acknowledge";
        public const string Ack = "Ack";
        public const string AlarmAcknowledgementType = "AlarmAcknowledgementType";
        public const string ShowAlarmMode = "ShowAlarmMode";
        public const string AlarmSummaryOperationType = "Alarm Summary";
        public const string AlarmGroup = nameof(AlarmGroup);
        public const string AlarmGroupOperationType = "Alarm Group";
        public const string SystemErrorGroup = "SystemErrorGroup";
        public const string All = "All";
        public const string SystemError = "SystemError";
        public const string Group = "Group";
        public const string ShowAgain = nameof(ShowAgain);
        
        public const string Export = nameof(Export);
        public const string Export1 = "Export1";
        public const string StartExport = "Start";
        public const string OperationLog = "OperationLog";
        public const string OperationLogOperationType = "OperationLogData";
        public const string ExportOption = "ExportOption";
        public const string Append = "Append";
        public const string Message = "Message";

        /// <summary>
        /// AddCustomLog, ClearLog and Save are lower camel case, unlike the capitalized keys around
        /// them.
        /// </summary>
        public const string AddCustomLog = "addCustomLog";
        public const string ClearLog = "clearLog";

        public const string LoggingGroup = "LoggingGroup";
        public const string ExportLatestData = nameof(ExportLatestData);
        public const string AppendToExistingFile = "AppendToExistingFile";
        public const string Logging = "Logging";
        /// <summary>
        /// The text ends in "Logdata" with a lower-case d, so it differs in case from the
        /// constant's name.
        /// </summary>
        public const string ExportLogData = "ExportLogdata";
        public const string Record = nameof(Record);
        /// <summary>
        /// Holds "DataLogging", whereas ValueBlock.DataLogging holds "Logging", the same text as
        /// Logging here. The two constants named DataLogging are therefore not interchangeable.
        /// </summary>
        public const string DataLogging = nameof(DataLogging);

        public const string Operation = nameof(Operation);
        public const string RecipeExportImportOption = nameof(RecipeExportImportOption);
        public const string RecipeOperationType = "Recipe";
        public const string RecipeObject = "Recipes";
        /// <summary>
        /// RecipeObject holds "Recipes", the same as ValueBlock.Recipes.
        /// </summary>
        public const string RecipeControl = "RecipeControl1";

        public const string UserManagement = nameof(UserManagement);
        public const string UserManagementOperationType = "Security";
        public const string SecurityOperation = nameof(SecurityOperation);

        public const string LanguageTableId = nameof(LanguageTableId);
        public const string TargetConfigurations = nameof(TargetConfigurations);

        public const string Preferences = nameof(Preferences);
        /// <summary>
        /// SetValue has the same text as AssignmentLuaOperation.SetValue. LanguageId ends in an
        /// upper-case "ID".
        /// </summary>
        public const string SetValue = "setValue";
        public const string LanguageId = "LanguageID";
        public const string LanguageIdOperationType = "LanguageIDChange";

        public const string AlarmMode = nameof(AlarmMode);
        public const string ExportAlarmOperationType = "ExportAlarmData";
        public const string Equipment = nameof(Equipment);
        public const string Equipments = nameof(Equipments);

        public const string Save = "save";
        public const string Log = nameof(Log);
    }

    /// <summary>
    /// InactivityEvent and PeriodicTrigger.TimeoutEvent both hold "Timeout", so the event text
    /// alone cannot tell these two trigger kinds apart; their trigger type texts can.
    /// </summary>
    public static class InactivityTrigger
    {
        public const string InactivityDuration = "Duration";
        public const string InactivityTriggerType = nameof(InactivityTrigger);
        public const string InactivityEvent = "Timeout";
    }

    /// <summary>
    /// InitializeVariableType contains a space ("Initialize Variable"), while InitializeVariable,
    /// built with nameof, does not.
    /// </summary>
    public static class InitializeVariableOperation
    {
        public const string InitializeVariable = nameof(InitializeVariable);
        public const string InitializeVariableType = "Initialize Variable";
        public const string SetInitialValues = nameof(SetInitialValues);
    }

    public static class InputVariableValueTrigger
    {
        public const string Variable = "Variable";
        public const string InputVariableValueEvent = "InputVariableValue";
    }

    public static class KeypadTrigger
    {
        public const string KeypadTriggerType = nameof(KeypadTrigger);
        public const string KeypadVisibilityProperty = "KeypadVisibility";
    }

    /// <summary>
    /// Keys for if/else logic blocks. IfCondition is "Condition", the same text as
    /// ConditionTrigger.Condition. Actions equals Common.Actions, and BitwiseNotOperator matches
    /// Expression.BitwiseNotOperator.
    /// </summary>
    public static class LogicBlock
    {
        public const string IfCondition = "Condition";
        public const string IfActions = "IfActions";
        public const string Actions = "Actions";
        public const string ElseActions = "ElseActions";
        public const string LeftOperand = "LeftOperand";
        public const string Operator = "Operator";
        public const string RightOperand = "RightOperand";
        public const string Operand = "Operand";
        public const string BitwiseNotOperator = "~";
    }

    /// <summary>
    /// The trigger type text is "LowStorageTrigger", which does not match the class name.
    /// StorageType and FreeSpace are nameof values.
    /// </summary>
    public static class LowSpaceTrigger
    {
        public const string LowSpaceTriggerType = "LowStorageTrigger";
        public const string LowSpaceEvent = "LowSpace";
        public const string StorageType = nameof(StorageType);
        public const string FreeSpace = nameof(FreeSpace);
    }

    public static class PeriodicTrigger
    {
        public const string PeriodicTriggerType = nameof(PeriodicTrigger);
        public const string TimeoutEvent = "Timeout";
        public const string Interval = "Interval";
        public const string Unit = nameof(Unit);
        public const string OneHundredMillisecondsUnit = "OneHundredMSecs";
        public const string SecondsUnit = "Seconds";
        public const string MinutesUnit = "Minutes";
        public const string HoursUnit = "Hours";
        /// <summary>
        /// As millisecond multipliers, 3 OneHundredMSecs units give 3 × 100 = 300, and 5 seconds
        /// give 5 × 1000 = 5000. MinuteOrHourFactor serves both larger units because each is 60 of
        /// the unit below it. So 2 minutes is 2 × 60 × 1000 = 120000, and 1 hour applies the factor
        /// twice: 60 × 60 × 1000 = 3600000.
        /// </summary>
        public const int OneHundredMillisecondFactor = 100;
        public const int SecondFactor = 1000;
        public const int MinuteOrHourFactor = 60;
    }

    public static class PhysicalKeyTrigger
    {
        public const string PhysicalKey = nameof(PhysicalKey);
        public const string GestureType = nameof(GestureType);
        public const string PhysicalKeyType = nameof(PhysicalKeyType);
    }

    /// <summary>
    /// RuntimeApp matches TargetOperation.RuntimeApplication, whose text is also "RuntimeApp".
    /// </summary>
    public static class RuntimeApplicationTrigger
    {
        public const string RuntimeApp = nameof(RuntimeApp);
        public const string RuntimeAction = nameof(RuntimeAction);
    }

    /// <summary>
    /// Schedule keys. The day names come in three-letter form from Sun to Sat, plus a full Monday,
    /// which does not equal Mon. Date and Day are separate keys, and Day has the same text as
    /// GraphicObjectOperation.Day.
    /// </summary>
    public static class ScheduleTrigger
    {
        public const string ScheduleTriggerType = "ScheduleTrigger";
        public const string Month = nameof(Month);
        public const string Date = nameof(Date);
        public const string Day = nameof(Day);
        public const string Hour = nameof(Hour);
        public const string Minute = nameof(Minute);
        public const string Yearly = nameof(Yearly);
        public const string Monthly = nameof(Monthly);
        public const string Weekly = nameof(Weekly);
        public const string Daily = nameof(Daily);
        public const string Hourly = nameof(Hourly);
        public const string Monday = nameof(Monday);
        public const string Sun = nameof(Sun);
        public const string Mon = nameof(Mon);
        public const string Tue = nameof(Tue);
        public const string Wed = nameof(Wed);
        public const string Thu = nameof(Thu);
        public const string Fri = nameof(Fri);
        public const string Sat = nameof(Sat);
        public const string TimeArrived = "TimeArrived";
    }

    /// <summary>
    /// SetScreenId and SetContentId are lower camel case; the other keys are nameof values.
    /// </summary>
    public static class ScreenChangeOperation
    {
        public const string ScreenChange = nameof(ScreenChange);
        public const string ContentChange = nameof(ContentChange);
        public const string ScreenChangeId = nameof(ScreenChangeId);
        public const string ContentId = nameof(ContentId);
        public const string SetScreenId = "setScreenId";
        public const string SetContentId = "setContentId";
    }

    /// <summary>
    /// Sleep and AppendMessage are lower camel case. Input and Target hold the same texts as
    /// StringManipulationOperation.InputObject and TargetObject.
    /// </summary>
    public static class ScriptFunctionOperation
    {
        public const string Debug = nameof(Debug);
        public const string Thread = nameof(Thread);
        public const string Delay = nameof(Delay);
        public const string Input = "Input";
        public const string Target = "Target";
        public const string Sleep = "sleep";
        public const string AppendMessage = "appendMessage";
    }

    /// <summary>
    /// String manipulation keys. Each operation has a compact name, such as ExtractString, and a
    /// label with spaces, such as "Extract String (mid)". ExtractStringFromRight holds
    /// "ExtractStringRight".
    /// </summary>
    public static class StringManipulationOperation
    {
        public const string StringManipulation = nameof(StringManipulation);
        public const string TargetObject = "Target";
        public const string InputObject = "Input";
        public const string Format = nameof(Format);
        public const string SuppressZero = "SuppressZero";
        public const string IntegerDigits = "IntegerDigits";
        public const string DecimalPlaces = "DecimalPlaces";
        public const string InputFormat = nameof(InputFormat);
        public const string ExtractDirection = "Direction";
        public const string FromLeft = "FromLeft";
        public const string NumberOfCharacters = "NoOfChars";
        public const string StartPosition = nameof(StartPosition);
        public const string NumericToString = "ConvertNumericToString";
        public const string FloatToString = "ConvertFloatToString";
        public const string StringToNumeric = "ConvertStringToNumeric";
        public const string GetStringLength = "GetStringLength";
        public const string ExtractString = "ExtractString";
        public const string ExtractStringFromRight = "ExtractStringRight";
        public const string SearchString = "SearchString";
        public const string StringArray = nameof(StringArray);
        public const string Result = nameof(Result);
        public const string NumToStrOperationType = "Convert Num to Str";
        public const string FloatToStrOperationType = "Convert Float to Str";
        public const string StrToNumOperationType = "Convert Str to Num";
        public const string GetStringLengthOperationType = "Get String Length";
        /// <summary>
        /// The slash and the parentheses in "(L/R)" are part of the label text.
        /// </summary>
        public const string ExtractStringFromEndOperationType = "Extract String (L/R)";
        public const string ExtractStringFromMiddleOperationType = "Extract String (mid)";
        public const string SearchStringOperationType = "Search String";
        /// <summary>
        /// Number formats appear as text and as codes in the same order: Decimal 0, Hex 1, Float 2.
        /// FloatString "Float" equals ConstantBlock.FloatType.
        /// </summary>
        public const string DecimalString = "Decimal";
        public const string HexString = "Hex";
        public const string FloatString = "Float";
        public const int IntDecimal = 0;
        public const int IntHex = 1;
        public const int IntFloat = 2;
    }

    /// <summary>
    /// Keys for runtime application, storage, beep, LED, program launch, file management and
    /// self-download operations. Several texts repeat elsewhere: RuntimeApplication matches
    /// RuntimeApplicationTrigger.RuntimeApp, and ExternalDevice matches
    /// DriverOperation.TalvizaOperationType.
    /// </summary>
    public static class TargetOperation
    {
        public const string Operation = nameof(Operation);
        public const string RuntimeApplication = "RuntimeApp";
        public const string RuntimeApplicationOperationType = "Runtime Application";
        public const string ExternalDevice = nameof(ExternalDevice);
        public const string Storage = nameof(Storage);
        /// <summary>
        /// UsbStorage ("USBStorage") and Usb ("USB") are different texts. UsbStorage, SdCard and
        /// LocalStorage each equal the ToString of the WriteDataTo member of the same spelling.
        /// </summary>
        public const string UsbStorage = "USBStorage";
        public const string Usb = "USB";
        public const string BeepAction = nameof(BeepAction);
        public const string BeepType = nameof(BeepType);
        public const string BeepActionMethod = "beepAction";
        public const string BeepOperationType = "Beep";
        public const string On = nameof(On);
        public const string Off = nameof(Off);
        public const string OneShot = nameof(OneShot);
        public const string LaunchControlPanel = nameof(LaunchControlPanel);
        public const string Start = nameof(Start);
        public const string ApplicationLaunchOperationType = "PCApplication";
        public const string AlwaysOnTop = nameof(AlwaysOnTop);
        public const string CustomizeLocation = nameof(CustomizeLocation);
        public const string XCoordinate = "X";
        public const string YCoordinate = "Y";
        public const string Width = nameof(Width);
        public const string Height = nameof(Height);
        public const string LaunchApplication = nameof(LaunchApplication);
        public const string Path = nameof(Path);
        public const string Parameter = nameof(Parameter);
        public const string PreventMultipleInstance = nameof(PreventMultipleInstance);
        public const string WindowTitle = nameof(WindowTitle);
        public const string FindWholeWindow = nameof(FindWholeWindow);
        public const string ExePath = nameof(ExePath);
        public const string FindWholeWindowTitlesOnly = nameof(FindWholeWindowTitlesOnly);
        public const string LocationOnDesktop = nameof(LocationOnDesktop);
        public const string LocalStorage = nameof(LocalStorage);
        public const string LocalStorageOperationType = "InternalStorage";
        public const string FileManagement = nameof(FileManagement);
        public const string SourceStorage = nameof(SourceStorage);
        public const string SourceFullPath = nameof(SourceFullPath);
        public const string DestinationStorage = nameof(DestinationStorage);
        public const string DestinationFullPath = nameof(DestinationFullPath);
        /// <summary>
        /// nameof(Delete) names the Delete constant declared further down. nameof does not depend
        /// on declaration order, so DeleteOperation and Delete both hold "Delete".
        /// </summary>
        public const string DeleteOperation = nameof(Delete);
        public const string WhenConflict = nameof(WhenConflict);

        public const string SdCard = "SDCard";
        /// <summary>
        /// These codes put USB at 0 and SD card at 1, while WriteDataTo numbers SDCard 0 and
        /// USBStorage 1. Converting between that enum and these ints by value would swap the two;
        /// LocalStorage is 2 in both.
        /// </summary>
        public const int IntUsbStorage = 0;
        public const int IntSdCard = 1;
        public const int IntLocalStorage = 2;
        public const string PhysicalLed = "PhysicalLED";
        public const string PhysicalLedStatus = nameof(PhysicalLedStatus);
        public const string PhysicalLedType = nameof(PhysicalLedType);
        public const string PhysicalLedOperationType = "LED Status";
        public const string SelfDownload = nameof(SelfDownload);
        public const string Address = nameof(Address);
        public const string Directory = nameof(Directory);
        public const string UserName = nameof(UserName);
        public const string Password = nameof(Password);
        public const string Mode = nameof(Mode);
        public const string PortNumber = nameof(PortNumber);
        public const string SelfDownloadFunctionName = "downloadFromFtp";
        public const string CopyPaste = nameof(CopyPaste);
        public const string CutPaste = nameof(CutPaste);
        public const string Delete = nameof(Delete);
        /// <summary>
        /// File operations and conflict choices pair each text with a code in listed order:
        /// CopyPaste 0, CutPaste 1, Delete 2; and Overwrite 0, Skip 1, KeepBoth 2,
        /// ConfirmationMessage 3.
        /// </summary>
        public const int IntCopyPaste = 0;
        public const int IntCutPaste = 1;
        public const int IntDelete = 2;
        public const string Overwrite = nameof(Overwrite);
        public const string Skip = nameof(Skip);
        public const string KeepBoth = nameof(KeepBoth);
        public const string ConfirmationMessage = nameof(ConfirmationMessage);
        public const int IntOverwrite = 0;
        public const int IntSkip = 1;
        public const int IntKeepBoth = 2;
        public const int IntConfirmationMessage = 3;
        public const string Active = nameof(Active);
        /// <summary>
        /// The transfer mode codes are Active 0 and PASV 1. Pasv's text is all capitals, while
        /// Active comes from nameof and matches AlarmTrigger.ActiveAlarm.
        /// </summary>
        public const string Pasv = "PASV";
        public const int IntSelfDownloadActive = 0;
        public const int IntPasv = 1;
    }

    public static class UserInputTrigger
    {
        public const string UserInputTriggerType = "UserInputTrigger";
        public const string InputTypeProperty = "InputType";
    }

    /// <summary>
    /// Keys for value sources such as alarms, variables, recipes and screen objects. ValueProperty,
    /// ConstantValue and Value all hold "Value", so any of them matches the others.
    /// </summary>
    public static class ValueBlock
    {
        public const string AlarmObject = "Alarm";
        public const string AllAlarm = nameof(AllAlarm);
        public const string OperationLogObject = "OperationLog";
        public const string NamedConstant = nameof(NamedConstant);
        public const string ValueProperty = "Value";
        public const string Variables = nameof(Variables);
        public const string Container = "Container";
        public const string TargetConfigurations = "TargetConfigurations";
        /// <summary>
        /// Holds "Logging", unlike HmiFunctionOperation.DataLogging, which holds "DataLogging".
        /// </summary>
        public const string DataLogging = "Logging";
        public const string Recipes = "Recipes";
        public const string ScreenObject = "Object";
        /// <summary>
        /// ScreenIdProperty and ScreenIdLuaProperty differ only in the case of the final letter
        /// ("ScreenID" against "ScreenId"). An ordinal comparison tells them apart; a
        /// case-insensitive one does not.
        /// </summary>
        public const string ScreenIdProperty = "ScreenID";
        public const string ScreenIdLuaProperty = "ScreenId";
        public const string Parent = "Parent";
        public const string ConstantValue = "Value";
        public const string ConstantType = "DataType";
        public const string Ingredient = "Ingredient";
        /// <summary>
        /// Period, the part indexes 0 to 2 and PartsLength 3 fit a three-piece dotted text:
        /// splitting "a.b.c" on Period gives three pieces, at FirstPart, SecondPart and ThirdPart.
        /// </summary>
        public const char Period = '.';
        public const int FirstPart = 0;
        public const int SecondPart = 1;
        public const int ThirdPart = 2;
        public const int PartsLength = 3;
        public const int RecipeControlId = 1;
        
        public const string ExportData = nameof(ExportData);
        public const string OperationLogFolderName = "FolderName";
        public const string OperationLogOutputFolderName = "OutputFolderName";

        public const string VariableName = nameof(VariableName);
        /// <summary>
        /// VariableId is "Id", unlike AlarmTrigger.VariableId, which is "VariableID". VarName is
        /// the short "Var".
        /// </summary>
        public const string VariableId = "Id";
        public const string DataType = nameof(DataType);
        public const string VarName = "Var";
        public const string IsArray = nameof(IsArray);

        /// <summary>
        /// Structure and Array are upper case, so Array here differs from ArrayOperation.Array
        /// ("Array") under an ordinal comparison.
        /// </summary>
        public const string Structure = "STRUCTURE";
        public const string Array = "ARRAY";
        public const string Internal = "Internal";
        
        public const string LocalVariables = nameof(LocalVariables);
        public const string Dimension = nameof(Dimension);
        public const string Equipments = nameof(Equipments);

        public const string Value = "Value";
    }

    /// <summary>
    /// ValueChangeType holds "Operator" and SourceObject holds "Value", so these constant names do
    /// not match their texts.
    /// </summary>
    public static class ValueChangeOperation
    {
        public const string ValueChangeType = "Operator";
        public const string WhenOver = "WhenOver";
        public const string TargetObject = "Target";
        public const string ValueChangeOperationType = "ValueChange";
        public const string SourceObject = "Value";
        public const string Loop = nameof(Loop);
    }

    /// <summary>
    /// ValueChangedEvent equals ConditionTrigger.ValueChangedEvent. DelayTrigger and Delay equal
    /// GestureTrigger's members of the same names, and SourceProperty equals
    /// GestureTrigger.SourceObject.
    /// </summary>
    public static class ValueChangeTrigger
    {
        public const string DelayTrigger = "DelayTrigger";
        public const string ValueChangedEvent = "ValueChanged";
        public const string SourceProperty = "Source";
        public const string Delay = "Delay";
    }
}
