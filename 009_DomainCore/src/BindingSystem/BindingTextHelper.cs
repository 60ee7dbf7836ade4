/*
 * Works out which kind of object a binding refers to, using either its declared BindingType or the
 * start of its binding text. GetPrimaryObjectType maps most binding types directly to an
 * ObjectType. For the remaining types it parses the first dot-separated segment of the text.
 * GetBindingTypeFromBindingText goes the other way: it classifies raw binding text by testing it
 * against the key prefixes in BindingConstants in a fixed order.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;

namespace Domain.Core.BindingSystem
{
    public static class BindingTextHelper
    {
        /// <summary>
        /// Returns null when a binding has no single primary object. That covers alarm-group
        /// bindings, constant bindings, and text whose first segment is not recognised.
        /// Language-table id bindings resolve to Variable and LocalVariable rather than to a
        /// language-table object type.
        /// </summary>
        public static ObjectType? GetPrimaryObjectType(this BindingValue bindingValue)
        {
            if (bindingValue is null)
            {
                throw new ArgumentNullException(nameof(bindingValue));
            }
            switch (bindingValue.BindingType)
            {
                case BindingType.Variable:
                    return ObjectType.Variable;
                case BindingType.LocalVariable:
                    return ObjectType.LocalVariable;
                case BindingType.Target:
                    return ObjectType.Target;
                case BindingType.LanguageTableId:
                    return ObjectType.Variable;
                case BindingType.LanguageTableLocalId:
                    return ObjectType.LocalVariable;
                case BindingType.LanguageTableText:
                    return ObjectType.LanguageText;
                case BindingType.Equipment:
                    return ObjectType.Equipment;
                case BindingType.ScanRate:
                    return ObjectType.ScanRate;
                case BindingType.AlarmGroups:
                    return null;
                case BindingType.Constant:
                    return null;
                default:
                    // Binding types not listed above, such as Expression, Alarm or Recipe, are
                    // resolved from their text instead.
                    return GetPrimarySourceFromBindingText(bindingValue.BindingText);
            }
        }

        /// <summary>
        /// Compares the whole segment before the first dot, not a prefix. For example,
        /// "$Alarm.Active" gives "$Alarm" and so ObjectType.Alarm. Text with no dot is compared as
        /// a whole. "$AlarmGroups.x" yields "$AlarmGroups", which matches no case and returns null.
        /// </summary>
        private static ObjectType? GetPrimarySourceFromBindingText(string bindingText)
        {
            var index = bindingText.IndexOf('.');
            var firstPart = index == -1 ? bindingText : bindingText.Substring(0, index);
            switch (firstPart)
            {
                case "$AlarmGroup":
                    return ObjectType.AlarmGroup;
                case "$Alarm":
                    return ObjectType.Alarm;
                case "$AllAlarm":
                    return ObjectType.AllAlarm;
                case "$DataLogging":
                    return ObjectType.LoggingRecord;
                case "$GraphicObject":
                    return ObjectType.GraphicObject;
                case "$Screen":
                    return ObjectType.Screen;
                case "$SystemErrorGroup":
                    return ObjectType.SystemErrorGroup;
                case "$OperationLog":
                    return ObjectType.OperationLog;
                case "$RecipeControl":
                    return ObjectType.RecipeControl;
                case "$Ingredient":
                    return ObjectType.Ingredient;
            }
            return null;
        }

        /// <summary>
        /// Only the start of the text is tested, using ordinal and therefore case-sensitive
        /// comparison. Several keys share a result: both recipe keys give Recipe, the five
        /// alarm-related keys give Alarm, and the screen and graphic-object keys give
        /// GraphicObject.
        /// </summary>
        public static BindingType GetBindingTypeFromBindingText(string bindingText)
        {
            if (bindingText is null)
            {
                throw new ArgumentNullException(nameof(bindingText));
            }
            if(bindingText != null)
            {
                // The first key that prefixes the text decides the result. If one key begins with
                // another, reordering these checks changes the outcome, so a longer key must stay
                // ahead of any shorter key it extends.
                if(bindingText.StartsWith(BindingConstants.RecipeControlKey, StringComparison.Ordinal))
                {
                    return BindingType.Recipe;
                }
                if(bindingText.StartsWith(BindingConstants.IngredientKey, StringComparison.Ordinal))
                {
                    return BindingType.Recipe;
                }
                if(bindingText.StartsWith(BindingConstants.AlarmGroupKey, StringComparison.Ordinal))
                {
                    return BindingType.Alarm;
                }
                if(bindingText.StartsWith(BindingConstants.AlarmKey, StringComparison.Ordinal))
                {
                    return BindingType.Alarm;
                }
                if(bindingText.StartsWith(BindingConstants.AllAlarmKey, StringComparison.Ordinal))
                {
                    return BindingType.Alarm;
                }
                if (bindingText.StartsWith(BindingConstants.SystemErrorGroupKey, StringComparison.Ordinal))
                {
                    return BindingType.Alarm;
                }
                if(bindingText.StartsWith(BindingConstants.OperationLogKey, StringComparison.Ordinal))
                {
                    return BindingType.Alarm;
                }
                if(bindingText.StartsWith(BindingConstants.ScreenKey, StringComparison.Ordinal))
                {
                    return BindingType.GraphicObject;
                }
                if(bindingText.StartsWith(BindingConstants.GraphicObjectKey, StringComparison.Ordinal))
                {
                    return BindingType.GraphicObject;
                }
                if(bindingText.StartsWith(BindingConstants.DataLoggingKey, StringComparison.Ordinal))
                {
                    return BindingType.Logging;
                }
                if(bindingText.StartsWith(BindingConstants.LocalVariableKey, StringComparison.Ordinal))
                {
                    return BindingType.LocalVariable;
                }
                if(bindingText.StartsWith(BindingConstants.TargetKey, StringComparison.Ordinal))
                {
                    return BindingType.Target;
                }
                if(bindingText.StartsWith(BindingConstants.DeviceKey, StringComparison.Ordinal))
                {
                    return BindingType.Equipment;
                }
            }
            // Any other text starting with "$" is taken as an expression and everything else,
            // including the empty string, counts as a variable binding.
            return (bindingText.StartsWith("$", StringComparison.Ordinal)) ?
                        BindingType.Expression :
                        BindingType.Variable;
        }
    }
}
