/*
 * Writes default data into the range items of a range converter when its FromType or ToType is
 * patched, before the type value itself is applied. The patch value is read as an int naming the
 * data kind, and the path decides whether the From or the To data is reset. Every written path is
 * added to one ChangeInfo, which is recorded as a Replaced change even when the type number
 * matches none of the cases.
 */
using System;
using System.Globalization;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.ConverterManagement
{
    internal static class RangeConverterTypeChangePatcher
    {
        /// <summary>
        /// A boolean from type trims the list to this many items, and boolean defaults are written
        /// to indexes 0 and 1 only.
        /// </summary>
        private const int RangeListDefaultCount = 2;
        private const int BooleanType = 0;
        private const int NumericType = 1;
        private const int StringType = 2;
        private const int DateTimeType = 3;
        private const int ColorIdType = 4;
        private const int ColorCodeType = 5;
        private const string DateAndTimeCustomFormat = "MM/dd/yyyy hh:mm:ss";
        
        public static void ApplyPatch(PatchOperation patchOperation, Converter converter, ChangeResult<Converter> patchResult)
        {
            if (patchOperation == null)
                throw ArgumentNull(nameof(patchOperation));
            if (converter == null)
                throw ArgumentNull(nameof(converter));

            var value = PrimitiveValueConverter.ConvertToString(patchOperation.Value);
            // A value that is null or does not parse as an int is rejected; an int outside 0 to 5
            // passes and writes nothing.
            if (value == null || !value.TryParseToInt32(out var typeValue))
                throw NotSupported(ServiceErrorMessages.InvalidType(nameof(typeValue)));

            var rangeListCount = converter.GetListItemCount(Constants.RangeProperty);
            var changeInfo = new ChangeInfo(ObjectType.Converter, converter.SubType, converter.UniqueId, converter.Name);

            switch (typeValue)
            {
                case BooleanType:
                    string booleanTypeFromToProperty;
                    if (patchOperation.Path.Equals(Constants.FromTypeProperty, StringComparison.Ordinal))
                    {
                        // Trimming happens before the defaults are written, so the condition and
                        // value loops cover the two items left.
                        UpdateRangeList(converter, rangeListCount, changeInfo);
                        SetDefaultPropertyValue(converter, RangeListDefaultCount, Constants.RangeCondition, changeInfo, Constants.RangeConditionDefault);
                        booleanTypeFromToProperty = Constants.FromDataBoolean;
                    }
                    else
                    {
                        booleanTypeFromToProperty = Constants.ToDataBoolean;
                    }
                    SetDefaultPropertyValue(converter, RangeListDefaultCount, booleanTypeFromToProperty, changeInfo, Constants.BooleanDefaultValue);
                    break;
                case NumericType:
                    var numericTypeFromToProperty = patchOperation.Path.Equals(Constants.FromTypeProperty, StringComparison.Ordinal) ? Constants.FromDataNumeric : Constants.ToDataNumeric;
                    SetDefaultPropertyValue(converter, rangeListCount, numericTypeFromToProperty, changeInfo, Constants.NumericDefaultValue);
                    break;
                case StringType:
                    string stringTypeFromToProperty;
                    if (patchOperation.Path.Equals(Constants.FromTypeProperty, StringComparison.Ordinal))
                    {
                        SetDefaultPropertyValue(converter, rangeListCount, Constants.RangeCondition, changeInfo, Constants.RangeConditionDefault);
                        stringTypeFromToProperty = Constants.FromDataString;
                    }
                    else
                    {
                        stringTypeFromToProperty = Constants.ToDataString;
                    }
                    // String data defaults to null in every item; a string from type also resets
                    // each item's condition to IsEqual.
                    SetDefaultPropertyValue(converter, rangeListCount, stringTypeFromToProperty, changeInfo, null);
                    break;
                case DateTimeType:
                    var dateTimeTypeFromToProperty = patchOperation.Path.Equals(Constants.FromTypeProperty, StringComparison.Ordinal) ? Constants.FromDataDateTime : Constants.ToDataDateTime;
                    // Each item gets the current local time, formatted with the invariant culture
                    // using the pattern above.
                    SetDefaultPropertyValue(converter, rangeListCount, dateTimeTypeFromToProperty, changeInfo, DateTime.Now.ToString(DateAndTimeCustomFormat, CultureInfo.InvariantCulture));
                    break;
                case ColorIdType:
                    // Colour types ignore the path, so From and To patches write the same colour
                    // value property.
                    SetDefaultPropertyValue(converter, rangeListCount, Constants.ColorIdValue, changeInfo, Constants.ColorIdDefaultValue);
                    break;
                case ColorCodeType:
                    SetDefaultPropertyValue(converter, rangeListCount, Constants.ColorCodeValue, changeInfo, Constants.ColorCodeDefaultValue);
                    break;
            }
            patchResult.Changes.Add(ChangeType.Replaced, changeInfo);
        }

        private static void UpdateRangeList(PropertyObject converter, int rangeListCount, ChangeInfo changeInfo)
        {
            if (rangeListCount <= RangeListDefaultCount)
                return;

            // With 5 items, count is 3: RemoveListElement is called with start 1 and count 3, and
            // the change is recorded under Range.1-3.
            var count = rangeListCount - RangeListDefaultCount;
            converter.RemoveListElement(Constants.RangeProperty, 1, count);

            var fullName = $"{Constants.RangeProperty}.1-{count}";
            changeInfo.PropertyFullNames.Add(fullName);
        }

        private static void SetDefaultPropertyValue(PropertyObject converter, int rangeListCount, string propertyToUpdate, ChangeInfo changeInfo, object defaultValue)
        {
            for (var index = 0; index < rangeListCount; index++)
            {
                // Builds the path from Range, the index and the property name, for example index 2
                // with FromData_Numeric; each path for indexes 0 to rangeListCount - 1 is set and
                // recorded.
                var objectProperty = PropertyExtensions.JoinPropertyNames(Constants.RangeProperty, index.ToString(CultureInfo.InvariantCulture), propertyToUpdate);
                converter.SetValue(objectProperty, defaultValue);
                changeInfo.PropertyFullNames.Add(objectProperty);
            }
        }
    }
}
