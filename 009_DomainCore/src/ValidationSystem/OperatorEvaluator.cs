/*
 * Evaluates comparison operators between a source value and a comparison value for a given
 * primitive type. Evaluate dispatches each operator to a private helper, and each negated operator
 * returns the inverse of its positive form. Relational and range checks go through
 * ToComparableValues, which converts the input and bounds to IComparable values of the target
 * type. A bound that only converts as a double forces every side to double, so CompareTo sees
 * matching types. A conversion failure generally yields false, or null from Compare, rather than
 * an exception. Unsupported operator and type pairs and malformed operands throw.
 */
namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Bellero.Shared;
    using Bellero.Shared.Extensions;
    using Domain.Core.Common;

    /// <summary>
    /// Comparing operator evaluator
    /// </summary>
    internal static class OperatorEvaluator
    {
        /// <summary>
        /// Comma separator shared by the Between limit pair and the In value list.
        /// </summary>
        private static readonly char[] ValueSeparator = new[] { ',' };

        /// <summary>
        /// Evaluates the specified operator.
        /// </summary>
        /// <param name="operator">The operator.</param>
        /// <param name="sourceValue">The left side value of the operator.</param>
        /// <param name="valueToCompare">The right side value of the operator.</param>
        /// <param name="type">The type.</param>
        /// <returns>
        /// The result of operation for the specified operator and value.
        /// </returns>
        public static bool Evaluate(Operator @operator, object sourceValue, object valueToCompare, PrimitiveType type)
        {
            // Negated cases invert the helper's result, so they return true wherever the positive
            // helper returns false for empty or unconvertible input. For example, NotContains is
            // true when either side is empty, and NotIn is true when the list is null.
            switch (@operator)
            {
                case Operator.IsEmpty:
                    return IsEmpty(sourceValue);
                case Operator.IsNotEmpty:
                    return !IsEmpty(sourceValue);
                case Operator.Equals:
                    return Equals(sourceValue, valueToCompare, type);
                case Operator.NotEquals:
                    return !Equals(sourceValue, valueToCompare, type);
                case Operator.Like:
                    return Like(sourceValue, valueToCompare, type, @operator);
                case Operator.NotLike:
                    return !Like(sourceValue, valueToCompare, type, @operator);
                case Operator.RegularExpression:
                    return RegularExpression(sourceValue, valueToCompare, type);
                case Operator.NotRegularExpression:
                    return !RegularExpression(sourceValue, valueToCompare, type);
                case Operator.Contains:
                    return Contains(sourceValue, valueToCompare, type, @operator);
                case Operator.NotContains:
                    return !Contains(sourceValue, valueToCompare, type, @operator);
                case Operator.Between:
                    return Between(sourceValue, valueToCompare, type, @operator);
                case Operator.NotBetween:
                    return !Between(sourceValue, valueToCompare, type, @operator);
                // Compare returns int?, and a lifted comparison with null is false, so all four
                // relational operators return false when the values cannot be compared.
                case Operator.GreaterThan:
                    return GreaterThan(sourceValue, valueToCompare, type, @operator);
                case Operator.GreaterThanOrEquals:
                    return GreaterThanOrEquals(sourceValue, valueToCompare, type, @operator);
                case Operator.LessThan:
                    return LessThan(sourceValue, valueToCompare, type, @operator);
                case Operator.LessThanOrEquals:
                    return LessThanOrEquals(sourceValue, valueToCompare, type, @operator);
                case Operator.In:
                    return In(sourceValue, valueToCompare, type);
                case Operator.NotIn:
                    return !In(sourceValue, valueToCompare, type);
                default:
                    throw Exceptions.ArgumentOutOfRange(nameof(@operator), @operator, "Operator not supported.");
            }
        }

        private static bool IsEmpty(object value)
        {
            return PrimitiveValueConverter.IsEmpty(value);
        }

        private static bool Equals(object sourceValue, object valueToCompare, PrimitiveType type)
        {
            // This fast path covers identical references, both-null values and equal boxed values
            // of the same type before any conversion is tried.
            if (object.Equals(sourceValue, valueToCompare))
            {
                return true;
            }

            // Strings compare ordinal-ignore-case, and null and empty count as equal, so null
            // equals "" here.
            if (type == PrimitiveType.String)
            {
                var source = PrimitiveValueConverter.ConvertToString(sourceValue);
                var target = PrimitiveValueConverter.ConvertToString(valueToCompare);
                if (string.IsNullOrEmpty(source) && string.IsNullOrEmpty(target))
                {
                    // Both are null or empty:
                    // Equals
                    return true;
                }

                return string.Equals(source, target, StringComparison.OrdinalIgnoreCase);
            }

            // The comparison value travels in the Min slot, and Max is left null.
            var c = ToComparableValues(sourceValue, valueToCompare, null, type);
            if (!c.HasValue)
            {
                return false;
            }

            var comparable = c.Value;
            if (comparable.IsValueEmpty && comparable.IsMinEmpty)
            {
                // Both are null or empty:
                // Equals
                return true;
            }

            // Reached when exactly one side is empty, which counts as not equal.
            if (comparable.Value == null || comparable.Min == null)
            {
                return false;
            }

            return object.Equals(comparable.Value, comparable.Min);
        }

        /// <summary>
        /// Only strings are allowed; the matching itself is the Like extension from the shared
        /// library, called with false as its second argument.
        /// </summary>
        private static bool Like(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            if (type != PrimitiveType.String)
            {
                throw OperatorNotSupportedException(@operator, type);
            }

            var isValueEmpty = PrimitiveValueConverter.IsEmpty(sourceValue);
            var isMaxEmpty = PrimitiveValueConverter.IsEmpty(valueToCompare);
            if (isValueEmpty && isMaxEmpty)
            {
                // Both are null or empty:
                // Equals
                return true;
            }

            if (isValueEmpty || isMaxEmpty)
            {
                // One of them is null or empty:
                // Not equals
                return false;
            }

            // Both has value:
            // Compare
            var sourceText = PrimitiveValueConverter.ConvertToString(sourceValue);
            var inputText = PrimitiveValueConverter.ConvertToString(valueToCompare);
            return sourceText.Like(inputText, false);
        }

        private static bool Contains(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            if (type != PrimitiveType.String)
            {
                throw OperatorNotSupportedException(@operator, type);
            }

            var isValueEmpty = PrimitiveValueConverter.IsEmpty(sourceValue);
            var isMaxEmpty = PrimitiveValueConverter.IsEmpty(valueToCompare);
            // An empty side never matches, so an empty search text does not count as contained in
            // every string.
            if (isValueEmpty || isMaxEmpty)
            {
                return false;
            }

            // Case-insensitive substring test on the raw ToString forms, not on converted values.
            return sourceValue.ToString().IndexOf(valueToCompare.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool Between(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            if (type == PrimitiveType.Boolean)
            {
                throw OperatorNotSupportedException(@operator, type);
            }

            // The operand is a "lower,upper" string. Empty pieces are removed, so "1,,10" still
            // gives two limits, while "5" or "1,5,9" throws.
            var values = valueToCompare?.ToString().Split(ValueSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (values == null || values.Length != 2)
            {
                throw Exceptions.ArgumentInvalid(
                    nameof(valueToCompare),
                    "'Between' Operator must have a valid Upper and Lower limit.");
            }

            // Operator form always uses inclusive limits, with ensureMinMax true.
            return Between(sourceValue, values[0], values[1], type, true, true, true);
        }

        /// <summary>
        /// Determines whether the input is between the minimum and maximum value limits or not.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="inputMin">The input min.</param>
        /// <param name="inputMax">The input max.</param>
        /// <param name="type">The type.</param>
        /// <param name="minInclusive">if set to <c>true</c> [min inclusive].</param>
        /// <param name="maxInclusive">if set to <c>true</c> [max inclusive].</param>
        /// <param name="ensureMinMax">if set to <c>false</c>, the input is not considered between when both min and max values are null.</param>
        /// <returns><c>true</c> when the input falls bewteen minimum and maximum value limits; otherwise <c>false</c></returns>
        public static bool Between(
            object input,
            object inputMin,
            object inputMax,
            PrimitiveType type,
            bool ensureMinMax,
            bool minInclusive = true,
            bool maxInclusive = true)
        {
            // Null means the input or a non-empty bound failed to convert, which counts as not
            // between.
            var c = ToComparableValues(input, inputMin, inputMax, type);
            if (!c.HasValue)
            {
                return false;
            }

            var comparable = c.Value;
            if (comparable.IsValueEmpty || comparable.Value == null)
            {
                return false;
            }

            // ToComparableValues has already rejected a non-empty bound that failed to convert, so
            // a null bound here is an empty one. With ensureMinMax true, two empty bounds let any
            // non-empty convertible input pass.
            if (!ensureMinMax && comparable.Min == null && comparable.Max == null)
            {
                return false;
            }

            // Despite the names, both flags are true when a limit is satisfied: an empty bound
            // always passes. Example: min 1, max 10, value 10 passes with maxInclusive true, but
            // with maxInclusive false Max.CompareTo(10) is 0, not greater, so it fails.
            var errorIfMinMore = comparable.IsMinEmpty ||
                                 comparable.Min != null &&
                                 (minInclusive
                                     ? comparable.Min.CompareTo(comparable.Value) <= 0
                                     : comparable.Min.CompareTo(comparable.Value) < 0);

            var errorIfMaxLess = comparable.IsMaxEmpty ||
                                 comparable.Max != null &&
                                 (maxInclusive
                                     ? comparable.Max.CompareTo(comparable.Value) >= 0
                                     : comparable.Max.CompareTo(comparable.Value) > 0);

            return errorIfMaxLess && errorIfMinMore;
        }

        private static bool GreaterThan(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            return Compare(sourceValue, valueToCompare, type, @operator) > 0;
        }

        private static bool GreaterThanOrEquals(
            object sourceValue,
            object valueToCompare,
            PrimitiveType type,
            Operator @operator)
        {
            return Compare(sourceValue, valueToCompare, type, @operator) >= 0;
        }

        private static bool LessThan(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            return Compare(sourceValue, valueToCompare, type, @operator) < 0;
        }

        private static bool LessThanOrEquals(
            object sourceValue,
            object valueToCompare,
            PrimitiveType type,
            Operator @operator)
        {
            return Compare(sourceValue, valueToCompare, type, @operator) <= 0;
        }

        private static bool In(object sourceValue, object valueToCompare, PrimitiveType type)
        {
            IEnumerable enumerable;
            // A string list is split on commas and trimmed, so "a, b ,c" gives "a", "b" and "c".
            // Any other enumerable is used as is, and a non-enumerable operand returns false.
            if (valueToCompare is string valueToCompareString)
            {
                enumerable = valueToCompareString
                    .Split(ValueSeparator, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => v.Trim());
            }
            else
            {
                enumerable = valueToCompare as IEnumerable;
            }

            if (enumerable == null)
            {
                return false;
            }

            var isValueEmpty = PrimitiveValueConverter.IsEmpty(sourceValue);
            // The source is converted once to the target type; an empty or unconvertible source
            // never matches.
            var source = isValueEmpty ? null : PrimitiveValueConverter.TryConvert(type, sourceValue);

            if (isValueEmpty || source == null)
            {
                return false;
            }

            object sourceAsDouble = null;
            foreach (var target in enumerable)
            {
                // Each target is converted on its own. When a target only converts through the
                // double fallback, the source is converted to double once, cached in
                // sourceAsDouble, and reused for later targets.
                var comparable = ConvertToComparable(type, target, out _, out var changedToDouble);
                var s = !changedToDouble ? source : sourceAsDouble ?? (sourceAsDouble = Convert.ToDouble(source));
                // String types also match case-insensitively on the text form; an empty target
                // converts to null and never matches.
                if (type == PrimitiveType.String &&
                    string.Equals(s.ToString(), comparable?.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (s.Equals(comparable))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool RegularExpression(object sourceValue, object valueToCompare, PrimitiveType type)
        {
            // These types reject pattern matching; every other type is matched on its string form.
            switch (type)
            {
                case PrimitiveType.Boolean:
                case PrimitiveType.ByteArray:
                case PrimitiveType.Guid:
                case PrimitiveType.Decimal:
                case PrimitiveType.TimeOfDay:
                    throw OperatorNotSupportedException(Operator.RegularExpression, type);
                default:
                    var pattern = PrimitiveValueConverter.ConvertToString(valueToCompare);
                    if (string.IsNullOrEmpty(pattern))
                    {
                        throw Exceptions.ArgumentInvalid(
                            nameof(valueToCompare),
                            "Pattern specified for 'RegularExpression' cannot be empty.");
                    }

                    var sourceText = PrimitiveValueConverter.ConvertToString(sourceValue);
                    // An empty source never matches, even a pattern that accepts empty text.
                    if (string.IsNullOrEmpty(sourceText))
                    {
                        return false;
                    }

                    // Matching is case-insensitive and unanchored, so a pattern matches any
                    // substring unless it carries its own anchors.
                    return Regex.IsMatch(sourceText, pattern, RegexOptions.IgnoreCase);
            }
        }

        private static Exception OperatorNotSupportedException(Operator @operator, PrimitiveType type)
        {
            return Exceptions.NotSupported($"Operator '{@operator}' does not support on '{type}' type.", null);
        }

        private static int? Compare(object sourceValue, object valueToCompare, PrimitiveType type, Operator @operator)
        {
            if (type == PrimitiveType.Boolean)
            {
                throw OperatorNotSupportedException(@operator, type);
            }

            var comparable = ToComparableValues(sourceValue, valueToCompare, null, type);
            if (!comparable.HasValue)
            {
                return null;
            }

            var v = comparable.Value;
            // Two empty sides compare as equal, so >= and <= are true while > and < are false.
            if (v.IsValueEmpty && v.IsMinEmpty)
            {
                return 0;
            }

            // An empty source against a non-empty operand cannot be ordered and yields null, which
            // makes every relational operator false.
            if (v.Value == null)
            {
                return null;
            }

            return v.Value.CompareTo(v.Min);
        }

        private static ComparableInfo? ToComparableValues(object input, object inputMin, object inputMax, PrimitiveType type)
        {
            // The initializer runs in order, so IsMinEmpty takes the empty flag before the Max
            // conversion reuses and overwrites that variable; reordering these members would mix
            // up the flags.
            var returnValue = new ComparableInfo
            {
                IsValueEmpty = PrimitiveValueConverter.IsEmpty(input),
                Min = ConvertToComparable(type, inputMin, out var empty, out var minChanged),
                IsMinEmpty = empty,
                Max = ConvertToComparable(type, inputMax, out empty, out var maxChanged),
                IsMaxEmpty = empty
            };

            // An empty input returns early with Value left null. Callers tell this apart from a
            // failed conversion, which returns null for the whole result.
            if (returnValue.IsValueEmpty)
            {
                return returnValue;
            }

            returnValue.Value = PrimitiveValueConverter.TryConvert(type, input);
            if (returnValue.Value == null)
            {
                return null;
            }

            // With no bounds there is nothing to align, so the input keeps its converted type.
            if (returnValue.IsMinEmpty && returnValue.IsMaxEmpty)
            {
                return returnValue;
            }

            // Mixed types would make CompareTo fail, because built-in numeric types throw on a
            // different type. So when either bound fell back to double, the input and the other
            // present bound become doubles too. Example: an integer type with min "2.5" turns min
            // into 2.5 and the input 5 into 5.0.
            if (minChanged || maxChanged)
            {
                returnValue.Value = Convert.ToDouble(returnValue.Value);
                if (returnValue.Min != null && !minChanged)
                {
                    returnValue.Min = Convert.ToDouble(returnValue.Min);
                }

                if (returnValue.Max != null && !maxChanged)
                {
                    returnValue.Max = Convert.ToDouble(returnValue.Max);
                }
            }

            // A bound that was given but could not be converted, even as a double, makes the whole
            // comparison unusable.
            if (!returnValue.IsMinEmpty && returnValue.Min == null)
            {
                return null;
            }

            if (!returnValue.IsMaxEmpty && returnValue.Max == null)
            {
                return null;
            }

            return returnValue;
        }

        private static IComparable ConvertToComparable(PrimitiveType type, object value, out bool isEmpty, out bool changedToDouble)
        {
            changedToDouble = false;

            isEmpty = PrimitiveValueConverter.IsEmpty(value);
            if (isEmpty)
            {
                return null;
            }

            // Treats the PrimitiveType members declared between Boolean and String as numeric, so
            // this test depends on that declaration order.
            var isNumber = type > PrimitiveType.Boolean && type < PrimitiveType.String;
            var isBoolean = type == PrimitiveType.Enum;

            var converted = PrimitiveValueConverter.TryConvert(type, value);
            // The double fallback applies only to numeric types and never to Enum. It also runs
            // only when the direct conversion failed, and changedToDouble tells the caller to
            // align the other values.
            if (converted == null && isNumber && !isBoolean)
            {
                converted = (IComparable)PrimitiveValueConverter.TryConvertToNumber<double>(value);
                changedToDouble = converted != null;
            }

            return converted;
        }

        /// <summary>
        /// Working set for one comparison: the converted input, the lower and upper operands, and
        /// whether each was given empty. Equals and Compare use Min as their single operand.
        /// </summary>
        private struct ComparableInfo
        {
            public IComparable Value;

            public IComparable Min;

            public IComparable Max;

            public bool IsValueEmpty;

            public bool IsMinEmpty;

            public bool IsMaxEmpty;
        }
    }
}
