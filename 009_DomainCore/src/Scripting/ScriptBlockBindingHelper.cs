/*
 * Maps script object-type names to three things: a binding text made by prefixing the given text
 * with a BindingConstants key, the script block the type belongs to, and its BindingType. Each
 * type name is a constant whose value equals its own identifier through nameof.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;

namespace Domain.Core.Scripting
{
    internal static class ScriptBlockBindingHelper
    {
        private const string AlarmGroup = nameof(AlarmGroup);
        internal const string Alarm = nameof(Alarm);
        private const string AllAlarm = nameof(AllAlarm);
        private const string SystemErrorGroup = nameof(SystemErrorGroup);
        private const string LoggingGroup = nameof(LoggingGroup);
        internal const string DataLogging = nameof(DataLogging);
        internal const string Equipment = nameof(Equipment);
        internal const string GraphicObject = nameof(GraphicObject);
        private const string Screen = nameof(Screen);
        private const string ScreenObject = nameof(ScreenObject);
        private const string Ingredient = nameof(Ingredient);
        internal const string Recipe = nameof(Recipe);
        private const string LocalVariable = nameof(LocalVariable);
        private const string OperationLog = nameof(OperationLog);
        private const string RecipeControl = nameof(RecipeControl);
        internal const string Variable = nameof(Variable);
        internal const string Target = nameof(Target);
        internal const string Value = nameof(Value);

        /// <summary>
        /// Prefixes text with the BindingConstants key for the type, so Alarm with X gives AlarmKey
        /// followed by X. Variable, names without a case such as AllAlarm or OperationLog, and
        /// unknown names return text unchanged. Matching is exact and case-sensitive.
        /// </summary>
        internal static string GetBindingTextByObjectTypeAndText(string objectType, string text)
        {
            return objectType switch
            {
                AlarmGroup => $"{BindingConstants.AlarmGroupKey}{text}",
                Alarm => $"{BindingConstants.AlarmKey}{text}",
                LoggingGroup => $"{BindingConstants.DataLoggingKey}{text}",
                Equipment =>
                    $"{BindingConstants.DeviceKey}{text}", //because user can add a wholeEquipment, but no variable
                GraphicObject => $"{BindingConstants.GraphicObjectKey}{text}",
                Screen => $"{BindingConstants.ScreenKey}{text}",
                Ingredient => $"{BindingConstants.IngredientKey}{text}",
                LocalVariable => $"{BindingConstants.LocalVariableKey}{text}",
                RecipeControl => $"{BindingConstants.RecipeControlKey}{text}",
                Target => $"{BindingConstants.TargetKey}{text}",
                Variable => text,
                _ => text
            };
        }

        /// <summary>
        /// A null value means the type has no script block. Several types share one block: Alarm
        /// goes to AlarmGroup, LoggingGroup to DataLogging, Ingredient to Recipe, and GraphicObject
        /// and Screen to ScreenObject. The indexer throws KeyNotFoundException for an unknown name.
        /// </summary>
        internal static readonly IDictionary<string, string> ObjectTypeAndScriptBlockMapper = new Dictionary<string, string>
        {
            {AlarmGroup, AlarmGroup},
            {Alarm, AlarmGroup},
            {AllAlarm, null},
            {SystemErrorGroup, null},
            {LoggingGroup, DataLogging},
            {Equipment, Equipment},
            {GraphicObject, ScreenObject},
            {Screen, ScreenObject},
            {Ingredient, Recipe},
            {LocalVariable, LocalVariable},
            {OperationLog, null},
            {RecipeControl, RecipeControl},
            {Variable, Variable},
            {Target, Target}
        };

        /// <summary>
        /// Ingredient and RecipeControl both map to Recipe, GraphicObject and Screen to
        /// GraphicObject. SystemErrorGroup maps to Alarm.
        /// </summary>
        internal static readonly IDictionary<string, BindingType> ObjectTypeAndBindingTypeMapper = new Dictionary<string, BindingType>
        {
            {AlarmGroup, BindingType.Alarm},
            {Alarm, BindingType.Alarm},
            {AllAlarm, BindingType.Alarm},
            {SystemErrorGroup, BindingType.Alarm},
            {LoggingGroup, BindingType.Datalog},
            //because user can add a wholeEquipment, but no variable
            {Equipment, BindingType.Equipment},
            {GraphicObject, BindingType.GraphicObject},
            {Screen, BindingType.GraphicObject},
            {Ingredient, BindingType.Recipe},
            {LocalVariable, BindingType.LocalVariable},
            {OperationLog, BindingType.Alarm},
            {RecipeControl, BindingType.Recipe},
            {Variable, BindingType.System},
            {Target, BindingType.Target}
        };
    }
}
