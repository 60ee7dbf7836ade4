/*
 * String identifiers for script blocks, grouped into the Expression, Logic, Operation, Trigger and
 * Value nested classes. Most constants use nameof, so the value equals the member name and
 * renaming the member changes the string. The others are literals whose text may differ from the
 * name.
 */
namespace Domain.Core.Scripting
{
	public static class BlockNames
	{
		/// <summary>
		/// Math function names, mostly lowercase literals; only E, PI and IEEEremainder use other
		/// casing.
		/// </summary>
		public static class Expression
		{
			//Expression
			public const string Cast = "cast";
			public const string Abs = "abs";
			public const string Acos = "acos";
			public const string Asin = "asin";
			public const string Atan = "atan";
			public const string Atan2 = "atan2";
			public const string Ceil = "ceil";
			public const string Cos = "cos";
			/// <summary>
			/// nameof(E) evaluates to "E", the only nameof in this class.
			/// </summary>
			public const string E = nameof(E);
			public const string Exp = "exp";
			public const string Floor = "floor";
			/// <summary>
			/// The literal mixes case and does not follow the member name IeeeRemainder.
			/// </summary>
			public const string IeeeRemainder = "IEEEremainder";
			public const string Log = "log";
			public const string Max = "max";
			public const string Min = "min";
			/// <summary>
			/// Member Pi holds the uppercase text "PI", not its own name.
			/// </summary>
			public const string Pi = "PI";
			public const string Pow = "pow";
			/// <summary>
			/// Inside this class the simple name Random means this constant, hiding System.Random,
			/// so qualify the type if code here needs it.
			/// </summary>
			public const string Random = "random";
			public const string RInt = "rint";
			public const string Round = "round";
			public const string Sin = "sin";
			public const string Sqrt = "sqrt";
			public const string Tan = "tan";
		}

		/// <summary>
		/// Control-flow and condition block names; every value equals its member name through
		/// nameof.
		/// </summary>
		public static class Logic
		{
			//Logic
			public const string If = nameof(If);
			public const string IfElse = nameof(IfElse);
			/// <summary>
			/// Within Logic the simple name Math binds to this string, not to System.Math.
			/// </summary>
			public const string Math = nameof(Math);
			public const string ComparisonCondition = nameof(ComparisonCondition);
			public const string LogicalCondition = nameof(LogicalCondition);
			public const string Not = nameof(Not);
		}

		/// <summary>
		/// Action block names, grouped by blank lines into value and string conversions, screen and
		/// display changes, then logging, alarm, recipe, security, device and runtime operations.
		/// </summary>
		public static class Operation
		{
			//Operation
			public const string ChangeValue = nameof(ChangeValue);
			public const string ChangeBoolValue = nameof(ChangeBoolValue);
			public const string ChangeStringValue = nameof(ChangeStringValue);
			public const string ChangeArray = nameof(ChangeArray);
			public const string InitializeVariable = nameof(InitializeVariable);
			/// <summary>
			/// Several conversions exist both with and without the AndSetTo suffix, such as
			/// ConvertFloatToString and ConvertFloatToStringAndSetTo; each is its own name.
			/// </summary>
			public const string ConvertIntegerToStringAndSetTo = nameof(ConvertIntegerToStringAndSetTo);
			public const string ConvertNumberToString = nameof(ConvertNumberToString);
			public const string IntegerToString = nameof(IntegerToString);
			public const string ConvertFloatToString = nameof(ConvertFloatToString);
			public const string ConvertFloatToStringAndSetTo = nameof(ConvertFloatToStringAndSetTo);
			/// <summary>
			/// Holds "ToString", not the member name, so this value cannot be found by searching
			/// for the member name.
			/// </summary>
			public const string ConvertToString = "ToString";
			public const string ConvertStringToNumber = nameof(ConvertStringToNumber);
			public const string ParseNumber = nameof(ParseNumber);
			public const string ParseNumberAndSetTo = nameof(ParseNumberAndSetTo);
			/// <summary>
			/// String slicing and search names; similar pairs such as FindStringAndSetIndexTo and
			/// SearchStringAndSetIndexTo are separate values.
			/// </summary>
			public const string SetStringLengthTo = nameof(SetStringLengthTo);
			public const string ExtractStringAndSetTo = nameof(ExtractStringAndSetTo);
			public const string SubStringFromSideAndSetTo = nameof(SubStringFromSideAndSetTo);
			public const string ExtractStringFromMiddleAndSetTo = nameof(ExtractStringFromMiddleAndSetTo);
			public const string SubStringAndSetTo = nameof(SubStringAndSetTo);
			public const string FindStringAndSetIndexTo = nameof(FindStringAndSetIndexTo);
			public const string SearchStringAndSetIndexTo = nameof(SearchStringAndSetIndexTo);

			public const string ChangeScreen = nameof(ChangeScreen);
			public const string ChangeContent = nameof(ChangeContent);
			public const string ChangePictureDisplay = nameof(ChangePictureDisplay);
			public const string ChangeSlideContentDisplay = nameof(ChangeSlideContentDisplay);
			public const string ToggleDataDisplayKeypadVisibility = nameof(ToggleDataDisplayKeypadVisibility);
			public const string ChangeTrendGraph = nameof(ChangeTrendGraph);
			public const string RefreshBlockTrend = nameof(RefreshBlockTrend);
			public const string PerformBrowserOperation = nameof(PerformBrowserOperation);
			public const string SetColorBlink = nameof(SetColorBlink);
			public const string CancelBlink = nameof(CancelBlink);

			/// <summary>
			/// Alarm, logging, recipe, security and system operations, all using nameof except the
			/// three literals below.
			/// </summary>
			public const string AcknowledgeAlarmsInAlarmSummary = nameof(AcknowledgeAlarmsInAlarmSummary);
			public const string AcknowledgeAlarmsInAlarmGroup = nameof(AcknowledgeAlarmsInAlarmGroup);
			public const string ExportOperationLog = nameof(ExportOperationLog);
			public const string LogCustomMessage = nameof(LogCustomMessage);
			public const string ClearOperationLog = nameof(ClearOperationLog);
			public const string ExportLogData = nameof(ExportLogData);
			public const string RecordLoggingGroup = nameof(RecordLoggingGroup);
			public const string PerformRecipeOperation = nameof(PerformRecipeOperation);
			public const string PerformSecurityOperation = nameof(PerformSecurityOperation);
			public const string ChangeLanguage = nameof(ChangeLanguage);
			public const string ExportAlarmData = nameof(ExportAlarmData);
			public const string SaveEquipment = nameof(SaveEquipment);
			public const string PerformRuntimeOperation = nameof(PerformRuntimeOperation);
			public const string PerformExternalDeviceOperation = nameof(PerformExternalDeviceOperation);
			public const string Beep  = nameof(Beep);
			public const string LaunchControlPanel= nameof(LaunchControlPanel);
			public const string LaunchApplication = nameof(LaunchApplication);
			public const string SelfDownload = "SelfDownload";
			/// <summary>
			/// The only literal in this group that differs from its member name: PhysicalLed holds
			/// "PhysicalLED".
			/// </summary>
			public const string PhysicalLed = "PhysicalLED";
			public const string PerformLocalStorageOperation = "PerformLocalStorageOperation";
			public const string PerformFileOperation = nameof(PerformFileOperation);
			public const string Talviza = nameof(Talviza);
			public const string Delay = nameof(Delay);
			public const string DebugPrint = nameof(DebugPrint);
			public const string SetOperationResult = nameof(SetOperationResult);
		}

		/// <summary>
		/// Event block names, all via nameof; the Schedule entries run from yearly down to hourly.
		/// </summary>
		public static class Trigger
		{
			//Trigger
			public const string Touch = nameof(Touch);
			public const string MouseRightClick = nameof(MouseRightClick);
			public const string MouseOver = nameof(MouseOver);
			public const string PhysicalKey = nameof(PhysicalKey);
			public const string Periodic = nameof(Periodic);
			public const string ScheduleYearly = nameof(ScheduleYearly);
			public const string ScheduleMonthly = nameof(ScheduleMonthly);
			public const string ScheduleWeekly = nameof(ScheduleWeekly);
			public const string ScheduleDaily = nameof(ScheduleDaily);
			public const string ScheduleHourly = nameof(ScheduleHourly);
			public const string ValueChange = nameof(ValueChange);
			public const string Condition = nameof(Condition);
			public const string ScreenContentStatus = nameof(ScreenContentStatus);
			public const string AlarmOccurrence = nameof(AlarmOccurrence);
			public const string AlarmStatusChange = nameof(AlarmStatusChange);
			public const string InputVariableValue = nameof(InputVariableValue);
			public const string UserInput = nameof(UserInput);
			public const string Keypad = nameof(Keypad);
			public const string RuntimeApplication = nameof(RuntimeApplication);
			public const string Inactivity = nameof(Inactivity);
			public const string LowSpace = nameof(LowSpace);
			
		}

		/// <summary>
		/// Value source block names, all via nameof, from constants and variables to project
		/// objects such as alarms, recipes and equipment.
		/// </summary>
		public static class Value
		{
			//Value
			public const string Constant = nameof(Constant);
			public const string Variable = nameof(Variable);
			public const string ScreenObject = nameof(ScreenObject);
			public const string Target = nameof(Target);
			public const string AlarmGroup = nameof(AlarmGroup);
			public const string SystemErrorGroup = nameof(SystemErrorGroup);
			public const string Alarm = nameof(Alarm);
			public const string DataLogging = nameof(DataLogging);
			public const string Recipe = nameof(Recipe);
			public const string RecipeControl = nameof(RecipeControl);
			public const string OperationLog = nameof(OperationLog);
			public const string LocalVariable = nameof(LocalVariable);
			public const string Equipment = nameof(Equipment);
			public const string LanguageTextId = nameof(LanguageTextId);
		}
	}
}
