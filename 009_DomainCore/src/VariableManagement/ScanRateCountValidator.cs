/*
 * Supplies the scan-rate limit and message key to ObjectCountValidatorBase, which is built with
 * ObjectType.ScanRate, the validation context and the injected target limits.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement
{
    class ScanRateCountValidator : ObjectCountValidatorBase
    {
        public ScanRateCountValidator(IValidationContext validationContext, ITargetLimits targetLimits)
            : base(ObjectType.ScanRate, validationContext, targetLimits)
        {
        }

        protected override int GetMaxLimit()
        {
            // Taken from the injected target limits, with no user-defined override in this class.
            return TargetLimits.ScanRate;
        }

        protected override string ErrorMessageKey => "ERROR_MAX_SCANRATECOUNT";
    }
}
