using System;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem.GenericValidators
{
    /// <summary>
    /// Validator for WPF GridLength values.
    /// </summary>
    internal class GridLengthValidator : ValidatorBase
    {
        private const int DefaultMax = 5000;
        private const int DefaultStarSizeMax = 100;
        private const int StarSizeMaxLimit = 1000;
        private const int MaxSizeLimit = 5000;
        public double StarSizeMin { get; }
        public double StarSizeMax { get; }
        public double Min { get; }
        public double Max { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridLengthValidator" /> class.
        /// </summary>
        /// <param name="starSizeMin">The star size minimum.</param>
        /// <param name="starSizeMax">The star size maximum. 0 means default, 100</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.0 means default, 5000</param>
        /// <param name="allowEmpty">if set to <c>true</c> [allow empty].</param>
        /// <exception cref="ArgumentOutOfRangeException">Throws Argument out of range exception</exception>
        public GridLengthValidator(double starSizeMin, double starSizeMax, double min, double max, bool allowEmpty = false) : base(allowEmpty)
        {
            // StarSizeMin is not checked against StarSizeMax, nor Min against Max, so inverted
            // bounds reject every value of that kind.
            if (starSizeMin < 0 || starSizeMin > StarSizeMaxLimit)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(starSizeMin), 0.01, StarSizeMaxLimit, null);
            }

            if (starSizeMax < 0 || starSizeMax > StarSizeMaxLimit)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(starSizeMax), 1, StarSizeMaxLimit, null);
            }

            // Zero is replaced by the default after the range check, so 0 means 100 rather than a
            // zero upper bound.
            if (starSizeMax.Equals(0))
            {
                starSizeMax = DefaultStarSizeMax;
            }

            if (min < 0 || min > MaxSizeLimit)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(min), 0, MaxSizeLimit, null);
            }

            if (max < 0 || max > MaxSizeLimit)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(max), 0, MaxSizeLimit, null);
            }

            // Zero is replaced by the default 5000 after the range check, so max can never end up
            // as 0.
            if (max.Equals(0))
            {
                max = DefaultMax;
            }

            Min = min;
            StarSizeMin = starSizeMin;
            StarSizeMax = starSizeMax;
            Max = max;
        }

        /// <summary>
        /// Abstract method to be overridden by derived type validator.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Validation result. True if value is valid, otherwise False</returns>
        protected override bool ValidateOverride(object value)
        {
            // A value that converts to an int is judged only against the pixel bounds and never
            // reaches the star checks.
            var nullableInt = PrimitiveValueConverter.TryConvertToNumber<int>(value);

            if (nullableInt != null)
            {
                return nullableInt >= Min && nullableInt <= Max;
            }

            if (!(value is string stringValue))
            {
                return false;
            }

            // Only a trailing star marks a proportional value. Text that is not a whole number and
            // has no star fails.
            if (!stringValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // A bare "*" is always valid and skips the StarSizeMin and StarSizeMax checks.
            if (stringValue.Length == 1)
            {
                return true;
            }

            stringValue = stringValue.Substring(0, stringValue.Length - 1);
            var starValue = PrimitiveValueConverter.TryConvertToNumber<double>(stringValue);
            // The factor must be above zero even when StarSizeMin is 0, so "0*" fails. For
            // example, with bounds 1 to 100, "2.5*" passes and "150*" fails.
            return starValue != null
                   && starValue > 0
                   && starValue >= StarSizeMin
                   && starValue <= StarSizeMax;
        }
    }
}
