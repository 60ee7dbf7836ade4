/*
 * Builds ErrorInfo records for failed property validations, each holding an error level, the
 * property's full name, a message key and a metadata dictionary. The validator-based overloads
 * call GetMessageAndParameters, which picks a message key and its format arguments from the
 * validator's runtime type. It always stores the property value under PropertyValueKey, and stores
 * the arguments under ParameterKey only when there are some. A key-based overload skips the
 * validator and takes the key and arguments directly. The public constants are the message keys
 * and metadata keys; ObjectCountValidatorBase also uses ParameterKey for its own metadata.
 */
namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections.Generic;
    using Bellero.Shared;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.ValidationSystem.GenericValidators;

    /// <inheritdoc />
    internal class ErrorInfoFactory : IErrorInfoFactory
    {
        /// <summary>
        /// Metadata key for the object array of message format arguments. It is set only when a
        /// helper produced arguments or a caller passed some, so consumers must handle its absence.
        /// </summary>
        public const string ParameterKey = "Parameters";

        /// <summary>
        /// Metadata key under which the validated property's value is always stored, even when that
        /// value is null.
        /// </summary>
        public const string PropertyValueKey = "PropertyValue";

        /// <summary>
        /// Holds the same key string as GridNumericSizeNotValid, so both constants resolve to one
        /// message.
        /// </summary>
        public const string OutOfRangeMinOrMax = "ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT";

        public const string MinGreaterOrEqualToMax = "ERROR_MESSAGE_RANGE_MIN_GREATEROREQUALTO_MAX";

        public const string MaxSmallerOrEqualToMin = "ERROR_MESSAGE_RANGE_MAX_SMALLEROREQUALTO_MIN";

        public const string OutOfRangeMin = "ERROR_INVALID_RANGE_MIN";

        public const string OutOfRangeMax = "ERROR_INVALID_RANGE_MAX";

        public const string OutOfLengthMinOrMax = "ERROR_INVALID_STRING_LENGTH";

        public const string OutOfLengthMin = "ERROR_INVALID_STRING_LENGTH_MIN";

        public const string OutOfLengthMax = "ERROR_INVALID_STRING_LENGTH_MAX";

        public const string Empty = "ERROR_REQUIRED";

        public const string DataTypeMismatch = "DATATYPE_MISMATCH";

        public const string FilePathNotValid = "ERROR_MESSAGE_VALIDATE_FILENAME_EMPTY";

        public const string FilePathOrExtensionNotValid = "ERROR_INVALID_FILEPATH_AND_EXTENSION";

        public const string DirectoryPathNotValid = "ERROR_MESSAGE_VALIDATE_FOLDERNAME_EMPTY";

        public const string PatternMismatch = "ERROR_PATTERN_MISMATCH";

        public const string IpAddressFormatNotValid = "ERROR_INVALID_IPADDRESS";

        public const string ValueNotInAllowedValues = "ERROR_VALUE_NOT_MATCHING";

        public const string GridNumericSizeNotValid = "ERROR_MESSAGE_RANGE_GRAPHICAL_OBJECT";

        public const string EqualsErrorMessage = "ERROR_EQUALS_MESSAGE";

        public const string NotEqualsErrorMessage = "ERROR_NOT_EQUALS_MESSAGE";

        public const string InvalidInputFormat = "ERROR_MESSAGE_INVALID_FORMAT";

        /// <inheritdoc />
        public ErrorInfo CreateError(
            IGenericValidator validator,
            ValidationInfo validationInfo,
            PropertyInfo propertyInfo)
        {
            if (validationInfo == null)
            {
                throw new ArgumentNullException(nameof(validationInfo));
            }

            // Delegates with the key and level taken from the validation info. An empty key there
            // falls back to the key derived from the validator.
            return this.CreateError(validator, validationInfo.ErrorLevel, validationInfo.ErrorMessageKey, propertyInfo);
        }

        /// <inheritdoc />
        public ErrorInfo CreateError(
            IGenericValidator validator,
            ErrorLevel errorLevel,
            string errorMessageKey,
            PropertyInfo propertyInfo)
        {
            if (validator == null)
            {
                throw Exceptions.ArgumentNull(nameof(validator));
            }

            if (propertyInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyInfo));
            }

            // The metadata always comes from the validator, even when the caller supplies its own
            // message key.
            var (message, parameters) = GetMessageAndParameters(validator, propertyInfo);

            return new ErrorInfo
            {
                ErrorLevel = errorLevel,
                PropertyFullName = propertyInfo.PropertyFullName,
                ErrorMessageKey = string.IsNullOrEmpty(errorMessageKey) ? message : errorMessageKey,
                Metadata = parameters
            };
        }

        /// <inheritdoc />
        public ErrorInfo CreateError(
            string messageKey,
            ErrorLevel errorLevel,
            PropertyInfo propertyInfo,
            object[] parameters = null)
        {
            // Only null is rejected; an empty key is stored as given.
            if (messageKey == null)
            {
                throw Exceptions.ArgumentNull(nameof(messageKey));
            }

            if (propertyInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyInfo));
            }

            // Gives the same metadata shape as the validator path: the property value always, and
            // ParameterKey only for non-null parameters.
            var keyValues = new Dictionary<string, object>
            {
                { PropertyValueKey, propertyInfo.Value }
            };
            if (parameters != null)
            {
                keyValues[ParameterKey] = parameters;
            }

            return new ErrorInfo
            {
                ErrorLevel = errorLevel,
                PropertyFullName = propertyInfo.PropertyFullName,
                ErrorMessageKey = messageKey,
                Metadata = keyValues
            };
        }

        private static (string message, Dictionary<string, object> parameters) GetMessageAndParameters(IGenericValidator validator, PropertyInfo propertyInfo)
        {
            var keyValues = new Dictionary<string, object>
            {
                { PropertyValueKey, propertyInfo.Value }
            };

            object[] args = null;

            // The first matching arm wins, so the order of type patterns matters wherever
            // validator types derive from one another. A NotEqualsValidator is passed to a helper
            // typed for EqualsValidator, so its arm must stay above the EqualsValidator arm to
            // keep the "not equals" key. Any validator type not listed throws NotSupported, so a
            // new validator type needs its own arm here.
            string message = validator switch
            {
                RangeValidator rangeValidator => RangeError(rangeValidator, out args),
                StringLengthValidator stringLengthValidator => StringLengthError(stringLengthValidator, out args),
                RequiredValidator _ => Empty,
                FilePathValidator filePathValidator => FilePathError(filePathValidator, out args),
                DirectoryPathValidator _ => DirectoryPathNotValid,
                InValidator inValidator => InError(inValidator, out args),
                RegularExpressionValidator regularExpressionValidator => PatternError(regularExpressionValidator, out args),
                GridLengthValidator gridLengthValidator => GridLengthError(gridLengthValidator, propertyInfo.Value, out args),
                IpAddressValidator _ => IpAddressFormatNotValid,
                NotEqualsValidator notEqualsValidator => NotEqualsError(notEqualsValidator, out args),
                EqualsValidator equalsValidator => EqualsError(equalsValidator, out args),
                MultiRangeValidator multiRangeValidator => MultiRangeError(multiRangeValidator, out args),
                _ => throw Exceptions.NotSupported($"The validator type '{validator.GetType()}' is not supported by the ErrorFactory.", null)
            };

            // Helpers that report no arguments, or arms that return a bare key, leave ParameterKey
            // out of the metadata.
            if (args != null)
            {
                keyValues[ParameterKey] = args;
            }

            return (message, keyValues);
        }

        /// <summary>
        /// Picks the range message from which bounds exist and how inclusive they are. Traced: both
        /// inclusive or both exclusive give OutOfRangeMinOrMax with [min, max]; exclusive min with
        /// inclusive max gives MinGreaterOrEqualToMax with [min, max]; inclusive min with exclusive
        /// max falls through to MaxSmallerOrEqualToMin with [max, min].
        /// </summary>
        private static string RangeError(RangeValidator validator, out object[] args)
        {
            // An empty bound is checked before inclusiveness, so a missing Min reports
            // OutOfRangeMin with no arguments, whatever the flags say.
            if (PrimitiveValueConverter.IsEmpty(validator.Min))
            {
                args = null;
                return OutOfRangeMin;
            }

            if (PrimitiveValueConverter.IsEmpty(validator.Max))
            {
                args = null;
                return OutOfRangeMax;
            }

            if (validator.MinInclusive)
            {
                if (validator.MaxInclusive)
                {
                    args = new object[] { validator.FormattedMin, validator.FormattedMax };
                    return OutOfRangeMinOrMax;
                }
            }
            else if (!validator.MaxInclusive)
            {
                args = new object[] { validator.FormattedMin, validator.FormattedMax };
                return OutOfRangeMinOrMax;
            }
            else
            {
                args = new object[] { validator.FormattedMin, validator.FormattedMax };
                return MinGreaterOrEqualToMax;
            }

            // Reached only when MinInclusive is true and MaxInclusive is false. Note the reversed
            // argument order, max first.
            args = new object[] { validator.FormattedMax, validator.FormattedMin };
            return MaxSmallerOrEqualToMin;
        }

        private static string MultiRangeError(MultiRangeValidator validator, out object[] args)
        {
            args = new object[] { validator.MultiRange };
            return ValueNotInAllowedValues;
        }

        /// <summary>
        /// Treats a bound of zero or less as absent. For example, Min 0 and Max 10 give
        /// OutOfLengthMax with [10]; Min 3 and Max 0 give OutOfLengthMin with [3]. When both are
        /// zero or less, the Min check wins and the max-only message is used.
        /// </summary>
        private static string StringLengthError(StringLengthValidator validator, out object[] args)
        {
            if (validator.Min <= 0)
            {
                args = new object[] { validator.Max };
                return OutOfLengthMax;
            }

            if (validator.Max <= 0)
            {
                args = new object[] { validator.Min };
                return OutOfLengthMin;
            }

            args = new object[] { validator.Min, validator.Max };
            return OutOfLengthMinOrMax;
        }

        private static string FilePathError(FilePathValidator validator, out object[] args)
        {
            // With no required extension, only a plain path error is reported, without arguments;
            // otherwise the extension becomes the single argument.
            if (PrimitiveValueConverter.IsEmpty(validator.Extension))
            {
                args = null;
                return FilePathNotValid;
            }

            args = new object[] { validator.Extension };
            return FilePathOrExtensionNotValid;
        }

        private static string InError(InValidator validator, out object[] args)
        {
            // A string of allowed values is passed through as one argument. A collection is joined
            // with ", ", so {1, 2, 3} becomes "1, 2, 3", and OfType drops null elements before
            // ToString. Any other shape gives no arguments, so ParameterKey is left out.
            args = validator.AllowedValues switch
            {
                string allowedStrings => new object[] { allowedStrings },
                System.Collections.ICollection coll => new object[] { string.Join(", ", System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<object>(coll), o => o.ToString())) },
                _ => null
            };

            return ValueNotInAllowedValues;
        }

        private static string PatternError(RegularExpressionValidator validator, out object[] args)
        {
            args = new object[] { validator.Pattern };
            return PatternMismatch;
        }

        private static string GridLengthError(GridLengthValidator validator, object value, out object[] args)
        {
            // Star sizes are detected by a trailing "*" on the property value, as in "2*", and use
            // the star limits; a null value or any other text uses Min and Max.
            var isStarSize = value?.ToString().EndsWith("*", StringComparison.OrdinalIgnoreCase) ?? false;
            args = isStarSize ? new object[] { validator.StarSizeMin, validator.StarSizeMax } : new object[] { validator.Min, validator.Max };
            return OutOfRangeMinOrMax;
        }

        private static string EqualsError(EqualsValidator validator, out object[] args)
        {
            args = new object[] { validator.Operand };
            return EqualsErrorMessage;
        }

        /// <summary>
        /// Also serves NotEqualsValidator instances, which reach it through the EqualsValidator
        /// parameter type.
        /// </summary>
        private static string NotEqualsError(EqualsValidator validator, out object[] args)
        {
            args = new object[] { validator.Operand };
            return NotEqualsErrorMessage;
        }
    }
}
