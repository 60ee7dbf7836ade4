using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.LanguageManagement
{
    /// <summary>
    /// Validator responsible for validation on language tables
    /// </summary>
    internal class LanguageTableValidator : ObjectCountValidatorBase
    {
        #region Private Fields

        /// <summary>
        /// Represents a reference to the application limits.
        /// </summary>
        private readonly IApplicationLimits _applicationLimits;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageTableValidator"/> class.
        /// </summary>
        /// <param name="validationContext">An instance of the validation context containing information for <see cref="LanguageTableValidator"/>.</param>
        /// <param name="targetLimits">The object which provides access to the target limits for the validator instantiated.
        /// Target limits are definied based on the type <see cref="StoreObject"/> to be processed by the current validator instance.
        /// Object target limits will be used for validation if they are available; otherwise, <see cref="IApplicationLimits.DefaultLimits"/> will be applicable.</param>
        public LanguageTableValidator(IValidationContext validationContext, ITargetLimits targetLimits) : base(ObjectType.LanguageTable, validationContext, targetLimits)
        {
            // The service is resolved once here, so later changes to the registered limits object
            // are only seen if the same instance is mutated.
            _applicationLimits = ValidationContext.ServiceFactory.GetService<IApplicationLimits>();
        }

        #endregion

        #region Protected methods

        /// <inheritdoc />
        protected override int GetMaxLimit() => _applicationLimits.UserDefinedLimits?.LanguageTables ?? _applicationLimits.DefaultLimits.LanguageTables;

        /// <inheritdoc />
        protected override string ErrorMessageKey => "ERROR_MAX_LANGUAGE_REGION_COUNT";

        #endregion
    }
}
