/*
 * Limits how many converters may exist by supplying the converter object type, its maximum and its
 * error message key to the shared count validator.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterCountValidator : ObjectCountValidatorBase
    {
        public ConverterCountValidator(IValidationContext validationContext, ITargetLimits targetLimits)
            : base(ObjectType.Converter, validationContext, targetLimits)
        {
        }

        protected override int GetMaxLimit()
        {
            // The maximum is read from the target limits on each call rather than stored.
            return TargetLimits.Converters;
        }

        protected override string ErrorMessageKey => "ERROR_MESSAGE_VALIDATE_MAXCOUNT_CONVERTERS";
    }
}
