/*
 * Describes one binding source that could not be resolved, with its index and how many times the
 * same path has appeared so far. UndefinedPath is recomputed on every read from the wrapped
 * source: a type-specific prefix from GetBindingPrefix, followed by the object name, the property
 * name or both.
 */
using System;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public class UndefinedSourceInfo
    {
        public BindingSource UndefinedBindingSource { get; }
        public string UndefinedPath => GetUndefinedPath();
        /// <summary>
        /// Starts at 1. UndefinedSourceInfoConverter sets it to the count of earlier entries with
        /// the same path plus one.
        /// </summary>
        public int Occurrence { get; set; } = 1;
        public int BindingSourceIndex { get; }
        public UndefinedSourceInfo(BindingSource undefinedBindingSource, int bindingSourceIndex)
        {
            // A null source is rejected here, so UndefinedPath can read the source without a null
            // check.
            UndefinedBindingSource = undefinedBindingSource ?? throw new ArgumentNullException(nameof(undefinedBindingSource));
            BindingSourceIndex = bindingSourceIndex;
        }
        private string GetUndefinedPath()
        {
            if (!string.IsNullOrEmpty(UndefinedBindingSource.ObjectFullName))
            {
                return GetObjectFullName(UndefinedBindingSource);
            }
            // Null when the source has no object name, as with entries built with null names.
            return null;
        }
        private string GetObjectFullName(BindingSource undefinedSourceInfo)
        {
            // Names starting with $ are returned unchanged, with no prefix.
            if (undefinedSourceInfo.ObjectFullName.StartsWith("$"))
            {
                return undefinedSourceInfo.ObjectFullName;
            }
            var bindingPrefix = GetBindingPrefix(UndefinedBindingSource.ObjectType);
            var bindingSourceType = UndefinedBindingSource.ObjectType;
            var objectName = undefinedSourceInfo.ObjectFullName;
            if (bindingSourceType is ObjectType.Variable or ObjectType.GraphicObject)
            {
                // Drops everything up to and including the first dot, so Screen1.Lamp becomes
                // Lamp. A name with no dot is kept whole, because IndexOf returns -1.
                objectName = undefinedSourceInfo.ObjectFullName[(undefinedSourceInfo.ObjectFullName.IndexOf('.') + 1)..];
            }

            // For AllAlarm and OperationLog sources, the path is the prefix plus the property
            // name, and the object name is not used.
            if (bindingSourceType == ObjectType.AllAlarm)
            {
                return bindingPrefix + undefinedSourceInfo.PropertyFullName;
            }
            if (bindingSourceType == ObjectType.OperationLog)
            {
                return bindingPrefix + undefinedSourceInfo.PropertyFullName;
            }
            // Otherwise the property name is appended only when the property itself is undefined;
            // when only the object is missing, the prefix plus the object name is used.
            return bindingPrefix + (undefinedSourceInfo.IsPropertyUndefined ? PropertyExtensions.JoinPropertyNames(objectName, undefinedSourceInfo.PropertyFullName) : objectName);
        }

        public static string GetBindingPrefix(ObjectType objectType)
        {
            return objectType switch
            {
                ObjectType.Target => BindingConstants.TargetKey,
                ObjectType.AlarmGroup => BindingConstants.AlarmGroupKey,
                ObjectType.Alarm => BindingConstants.AlarmKey,
                ObjectType.OperationLog => BindingConstants.OperationLogKey,
                ObjectType.SystemErrorGroup => BindingConstants.SystemErrorGroupKey,
                ObjectType.RecipeControl => BindingConstants.RecipeControlKey,
                ObjectType.Ingredient => BindingConstants.IngredientKey,
                ObjectType.Variable => BindingConstants.LocalVariableKey,
                ObjectType.GraphicObject => BindingConstants.GraphicObjectKey,
                ObjectType.Device => BindingConstants.DeviceKey,
                ObjectType.AllAlarm => BindingConstants.AllAlarmKey,
                ObjectType.Screen => BindingConstants.ScreenKey,
                _ => string.Empty
            };
        }
    }
}
