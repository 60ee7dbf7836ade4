/*
 * Maps a block's ScriptTypeName to a newly created IScriptGenerator and hands each generator only
 * the dependencies its constructor takes: the script service, the code generation context, the
 * service factory, the screen id, and in many cases this factory itself. Passing the factory lets
 * a generator resolve generators for blocks it refers to, as AlarmStatusChangeTriggerGenerator
 * does for its Variable block. Several keys share one generator class and differ only in the name
 * string passed to its constructor. Unknown keys return null, which ScriptGenerator and
 * AlarmStatusChangeTriggerGenerator turn into code generation exceptions.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Holds no per-call state; every lookup builds a new generator, so instances are never shared
    /// between blocks.
    /// </summary>
    internal class ScriptGeneratorFactory
    {
        /// <summary>
        /// The same service instance the caller uses; generators built here read connected blocks
        /// through it.
        /// </summary>
        private readonly IScriptService _scriptService;

        /// <summary>
        /// Passed to the generators that need cached property values or store data; for
        /// AlarmOccurrence a context without a PropertyValueCache makes creation throw.
        /// </summary>
        private readonly CodeGenerationContext _codeGenerationContext;
        /// <summary>
        /// Forwarded only to VariableValueGenerator and LocalVariableValueGenerator.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Screen id forwarded to generators that query per-screen data.
        /// </summary>
        private readonly System.Guid _screenUniqueId;

        /// <summary>
        /// Rejects null service factory, script service and context up front, so generators created
        /// later can rely on them.
        /// </summary>
        public ScriptGeneratorFactory(IServiceFactory serviceFactory, IScriptService scriptService, CodeGenerationContext codeGenerationContext, System.Guid screenUniqueId)
        {
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            _scriptService = scriptService ?? throw Exceptions.ArgumentNull(nameof(scriptService));
            _codeGenerationContext = codeGenerationContext ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            _screenUniqueId = screenUniqueId;
        }

        /// <summary>
        /// The switch compares strings exactly and case-sensitively: "Math" matches but "math"
        /// returns null, and lowercase keys such as "cast" only match in lowercase. A null key also
        /// falls through to the default and returns null.
        /// </summary>
        internal IScriptGenerator GetScriptGenerator(string generatorBlockType)
        {
            switch (generatorBlockType)
            {
                // PeriodicTriggerGenerator takes no dependencies and works from the block alone.
                case "Periodic":
                    return new PeriodicTriggerGenerator();
                // The three gesture keys share GestureTriggerGenerator; the last argument names
                // the block property it reads ("TouchType", "ClickType" or "MouseOverType").
                case "Touch":
                    return new GestureTriggerGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "TouchType");
                case "MouseRightClick":
                    return new GestureTriggerGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ClickType");
                case "MouseOver":
                    return new GestureTriggerGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "MouseOverType");
                case "PhysicalKey":
                    return new PhysicalKeyTriggerGenerator();
                // Each schedule frequency builds the same class, told its frequency through the
                // key string repeated as an argument.
                case "ScheduleYearly":
                    return new ScheduleTriggerGenerator("ScheduleYearly");
                case "ScheduleMonthly":
                    return new ScheduleTriggerGenerator("ScheduleMonthly");
                case "ScheduleWeekly":
                    return new ScheduleTriggerGenerator("ScheduleWeekly");
                case "ScheduleDaily":
                    return new ScheduleTriggerGenerator("ScheduleDaily");
                case "ScheduleHourly":
                    return new ScheduleTriggerGenerator("ScheduleHourly");
                // ValueChange and Condition receive the full dependency set, including the screen
                // id, unlike most other trigger keys.
                case "ValueChange":
                    return new ValueChangeTriggerGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId);
                case "Condition":
                    return new ConditionTriggerGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId);
                // This constructor throws right away if the context lacks a PropertyValueCache.
                case "AlarmOccurrence":
                    return new AlarmOccurrenceTriggerGenerator(_codeGenerationContext, _screenUniqueId);
                // Receives this factory so it can resolve the generator for its connected Variable
                // block.
                case "AlarmStatusChange":
                    return new AlarmStatusChangeTriggerGenerator(_scriptService, this);
                case "InputVariableValue":
                    return new InputVariableValueTriggerGenerator(_scriptService, this);
                // These trigger generators are built without arguments, so they depend only on
                // what GetScriptInfoAsync and GetActionInfoAsync are given.
                case "ScreenContentStatus":
                    return new ScreenStatusTriggerGenerator();
                case "Keypad":
                    return new KeypadTriggerGenerator();
                case "UserInput":
                    return new UserInputTriggerGenerator();
                case "RuntimeApplication":
                    return new RuntimeApplicationTriggerGenerator();
                case "Inactivity":
                    return new InactivityTriggerGenerator();
                case "LowSpace":
                    return new LowSpaceTriggerGenerator();
                // Three value-change keys share ValueChangeOperationGenerator and are told apart
                // by the name passed in.
                case "ChangeValue":
                    return new ValueChangeOperationGenerator(_scriptService, this, "ChangeValue");
                case "ChangeBoolValue":
                    return new ValueChangeOperationGenerator(_scriptService, this, "ChangeBoolValue");
                case "ChangeStringValue":
                    return new ValueChangeOperationGenerator(_scriptService, this, "ChangeStringValue");
                case "InitializeVariable":
                    return new InitializeVariableOperationGenerator();
                // ChangeArray is the only operation key here that also receives the context and
                // screen id besides the service and factory.
                case "ChangeArray":
                    return new ArrayOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId);
                // All seven string keys share StringManipulationGenerator, with the key passed
                // through unchanged as the operation name.
                case "ConvertIntegerToStringAndSetTo":
                    return new StringManipulationGenerator(_scriptService, this, "ConvertIntegerToStringAndSetTo");
                case "ConvertFloatToStringAndSetTo":
                    return new StringManipulationGenerator(_scriptService, this, "ConvertFloatToStringAndSetTo");
                case "ParseNumberAndSetTo":
                    return new StringManipulationGenerator(_scriptService, this, "ParseNumberAndSetTo");
                case "SetStringLengthTo":
                    return new StringManipulationGenerator(_scriptService, this, "SetStringLengthTo");
                case "SubStringFromSideAndSetTo":
                    return new StringManipulationGenerator(_scriptService, this, "SubStringFromSideAndSetTo");
                case "SubStringAndSetTo":
                    return new StringManipulationGenerator(_scriptService, this, "SubStringAndSetTo");
                case "FindStringAndSetIndexTo":
                    return new StringManipulationGenerator(_scriptService, this, "FindStringAndSetIndexTo");
                // ChangeScreen and ChangeContent share ScreenChangeOperationGenerator.
                case "ChangeScreen":
                    return new ScreenChangeOperationGenerator(_scriptService, this, "ChangeScreen");
                case "ChangeContent":
                    return new ScreenChangeOperationGenerator(_scriptService, this, "ChangeContent");
                // GraphicObjectOperationGenerator takes only the operation name, not the script
                // service or the factory.
                case "ChangePictureDisplay":
                    return new GraphicObjectOperationGenerator("ChangePictureDisplay");
                case "ChangeSlideContentDisplay":
                    return new GraphicObjectOperationGenerator("ChangeSlideContentDisplay");
                case "ToggleDataDisplayKeypadVisibility":
                    return new GraphicObjectOperationGenerator("ToggleDataDisplayKeypadVisibility");
                case "ChangeTrendGraph":
                    return new GraphicObjectOperationGenerator("ChangeTrendGraph");
                case "RefreshBlockTrend":
                    return new GraphicObjectOperationGenerator("RefreshBlockTrend");
                case "PerformBrowserOperation":
                    return new GraphicObjectOperationGenerator("PerformBrowserOperation");

                // Both blink keys share BlinkOperationGenerator.
                case "SetColorBlink":
                    return new BlinkOperationGenerator(_scriptService, this, "SetColorBlink");
                case "CancelBlink":
                    return new BlinkOperationGenerator(_scriptService, this, "CancelBlink");
                // All twelve HMI function keys build HmiFunctionsOperationGenerator with the full
                // dependency set plus the key as the operation name.
                case "AcknowledgeAlarmsInAlarmSummary":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "AcknowledgeAlarmsInAlarmSummary");
                case "AcknowledgeAlarmsInAlarmGroup":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "AcknowledgeAlarmsInAlarmGroup");
                case "ExportOperationLog":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ExportOperationLog");
                case "LogCustomMessage":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "LogCustomMessage");
                case "ClearOperationLog":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ClearOperationLog");
                case "ExportLogData":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ExportLogData");
                case "RecordLoggingGroup":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "RecordLoggingGroup");
                case "PerformRecipeOperation":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "PerformRecipeOperation");
                case "PerformSecurityOperation":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "PerformSecurityOperation");
                case "ChangeLanguage":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ChangeLanguage");
                case "ExportAlarmData":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "ExportAlarmData");
                case "SaveEquipment":
                    return new HmiFunctionsOperationGenerator(_scriptService, this, _codeGenerationContext, _screenUniqueId, "SaveEquipment");
                // All nine target keys share TargetOperationGenerator, each passing its key as the
                // operation name.
                case "PerformRuntimeOperation":
                    return new TargetOperationGenerator(_scriptService, this, "PerformRuntimeOperation");
                case "PerformExternalDeviceOperation":
                    return new TargetOperationGenerator(_scriptService, this, "PerformExternalDeviceOperation");
                case "Beep":
                    return new TargetOperationGenerator(_scriptService, this, "Beep");
                case "LaunchControlPanel":
                    return new TargetOperationGenerator(_scriptService, this, "LaunchControlPanel");
                case "LaunchApplication":
                    return new TargetOperationGenerator(_scriptService, this, "LaunchApplication");
                case "SelfDownload":
                    return new TargetOperationGenerator(_scriptService, this, "SelfDownload");
                case "PhysicalLED":
                    return new TargetOperationGenerator(_scriptService, this, "PhysicalLED");
                case "PerformLocalStorageOperation":
                    return new TargetOperationGenerator(_scriptService, this, "PerformLocalStorageOperation");
                case "PerformFileOperation":
                    return new TargetOperationGenerator(_scriptService, this, "PerformFileOperation");
                // Built without arguments.
                case "Talviza":
                    return new DriverOperationGenerator();
                // Delay, DebugPrint and SetOperationResult share ScriptFunctionGenerator.
                case "Delay":
                    return new ScriptFunctionGenerator(_scriptService, this, "Delay");
                case "DebugPrint":
                    return new ScriptFunctionGenerator(_scriptService, this, "DebugPrint");
                case "SetOperationResult":
                    return new ScriptFunctionGenerator(_scriptService, this, "SetOperationResult");

                // The keys from here to "LanguageTextId" name value sources, the blocks that
                // operations and conditions refer to, such as the Variable block that
                // AlarmStatusChangeTriggerGenerator resolves.
                case "Variable":
                    // The "Variable" key yields the generator whose action info
                    // AlarmStatusChangeTriggerGenerator casts to ValueBlockActionItem.
                    return new VariableValueGenerator(_codeGenerationContext, _serviceFactory, _screenUniqueId);
                case "ScreenObject":
                    return new ScreenObjectValueGenerator();
                case "Constant":
                    return new ConstantValueGenerator();
                case "Recipe":
                    return new RecipeValueGenerator("Recipe");
                case "RecipeControl":
                    return new RecipeValueGenerator("RecipeControl");
                case "Target":
                    return new TargetValueGenerator();
                // AlarmGroup, Alarm and OperationLog all map to AlarmValueGenerator with the
                // context and the key.
                case "AlarmGroup":
                    return new AlarmValueGenerator(_codeGenerationContext, "AlarmGroup");
                case "Alarm":
                    return new AlarmValueGenerator(_codeGenerationContext, "Alarm");
                case "OperationLog":
                    return new AlarmValueGenerator(_codeGenerationContext, "OperationLog");
                case "DataLogging":
                    return new LoggingValueGenerator();
                // Like Variable, LocalVariable receives the service factory and screen id.
                case "LocalVariable":
                    return new LocalVariableValueGenerator(_serviceFactory, _codeGenerationContext, _screenUniqueId);
                case "Equipment":
                    return new EquipmentValueGenerator();
                // Listed with the value sources but built as an ExpressionLibraryGenerator, the
                // same class as the function keys further down.
                case "LanguageTextId":
                    return new ExpressionLibraryGenerator(_scriptService, this, "LanguageTextId");

                // If and IfElse share IfBlockGenerator and receive this factory.
                case "If":
                    return new IfBlockGenerator(_scriptService, this, "If");
                case "IfElse":
                    return new IfBlockGenerator(_scriptService, this, "IfElse");
                // The four logic keys share LogicBlockGenerator, which also receives the context
                // but not the screen id.
                case "Math":
                    return new LogicBlockGenerator(_scriptService, this, _codeGenerationContext, "Math");
                case "ComparisonCondition":
                    return new LogicBlockGenerator(_scriptService, this, _codeGenerationContext, "ComparisonCondition");
                case "LogicalCondition":
                    return new LogicBlockGenerator(_scriptService, this, _codeGenerationContext, "LogicalCondition");
                case "Not":
                    return new LogicBlockGenerator(_scriptService, this, _codeGenerationContext, "Not");
                // Every key from "cast" to "tan" maps to ExpressionLibraryGenerator, with the key
                // passed through unchanged as the function name.
                case "cast":
                    return new ExpressionLibraryGenerator(_scriptService, this, "cast");
                case "abs":
                    return new ExpressionLibraryGenerator(_scriptService, this, "abs");
                case "acos":
                    return new ExpressionLibraryGenerator(_scriptService, this, "acos");
                case "asin":
                    return new ExpressionLibraryGenerator(_scriptService, this, "asin");
                case "atan":
                    return new ExpressionLibraryGenerator(_scriptService, this, "atan");
                case "atan2":
                    return new ExpressionLibraryGenerator(_scriptService, this, "atan2");
                case "ceil":
                    return new ExpressionLibraryGenerator(_scriptService, this, "ceil");
                case "cos":
                    return new ExpressionLibraryGenerator(_scriptService, this, "cos");
                // "E" and "PI" are uppercase keys and match only in that exact case.
                case "E":
                    return new ExpressionLibraryGenerator(_scriptService, this, "E");
                case "exp":
                    return new ExpressionLibraryGenerator(_scriptService, this, "exp");
                case "floor":
                    return new ExpressionLibraryGenerator(_scriptService, this, "floor");
                case "IEEEremainder":
                    return new ExpressionLibraryGenerator(_scriptService, this, "IEEEremainder");
                case "log":
                    return new ExpressionLibraryGenerator(_scriptService, this, "log");
                case "max":
                    return new ExpressionLibraryGenerator(_scriptService, this, "max");
                case "min":
                    return new ExpressionLibraryGenerator(_scriptService, this, "min");
                case "PI":
                    return new ExpressionLibraryGenerator(_scriptService, this, "PI");
                case "pow":
                    return new ExpressionLibraryGenerator(_scriptService, this, "pow");
                case "random":
                    return new ExpressionLibraryGenerator(_scriptService, this, "random");
                case "rint":
                    return new ExpressionLibraryGenerator(_scriptService, this, "rint");
                case "round":
                    return new ExpressionLibraryGenerator(_scriptService, this, "round");
                case "sin":
                    return new ExpressionLibraryGenerator(_scriptService, this, "sin");
                case "sqrt":
                    return new ExpressionLibraryGenerator(_scriptService, this, "sqrt");
                case "tan":
                    return new ExpressionLibraryGenerator(_scriptService, this, "tan");

                // Any key not listed returns null rather than throwing, so callers must check the
                // result; ScriptGenerator and AlarmStatusChangeTriggerGenerator do.
                default:
                    return null;
            }
        }
    }
}
