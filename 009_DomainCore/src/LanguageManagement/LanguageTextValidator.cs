using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Domain.Core.LanguageManagement
{
    /// <summary>
    /// Validator responsible for validation on language text
    /// </summary>
    internal class LanguageTextValidator : ObjectCountValidatorBase, IValidator
    {
        #region Private Fields

        /// <summary>
        /// Represents a reference to the application limits.
        /// </summary>
        private readonly IApplicationLimits _applicationLimits;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageTextValidator"/> class.
        /// </summary>
        /// <param name="validationContext">An instance of the validation context containing information for <see cref="LanguageTextValidator"/>.</param>
        /// <param name="targetLimits">The object which provides access to the target limits for the validator instantiated.
        /// Target limits are definied based on the type <see cref="StoreObject"/> to be processed by the current validator instance.
        /// Object target limits will be used for validation if they are available; otherwise, <see cref="IApplicationLimits.DefaultLimits"/> will be applicable.</param>
        public LanguageTextValidator(IValidationContext validationContext, ITargetLimits targetLimits) : base(ObjectType.LanguageText, validationContext, targetLimits)
        {
            // The limits service is fetched once at construction and kept for every later call of
            // GetMaxLimit.
            _applicationLimits = ValidationContext.ServiceFactory.GetService<IApplicationLimits>();
        }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public Task<ICollection<ErrorInfo>> ValidateAsync(ICollection<string> propertiesToValidate, PropertyInfoCollection allPropertyValues)
        {
            ICollection<ErrorInfo> results = new List<ErrorInfo>();

            // Only keys that convert to a Guid are treated as language texts; every other property
            // in the collection is skipped without error.
            foreach (var property in allPropertyValues.Items.Keys)
            {
                if (!property.TryConvert(out Guid _)) continue;

                // TryGetValue is checked again because the key list and the lookup may disagree; a
                // missing entry produces no error.
                if (allPropertyValues.TryGetValue(property, out Domain.Core.Common.PropertyInfo propertyInfo))
                {
                    // A null value becomes a null string, which ValidateText reports as an empty
                    // text.
                    results.AddRange(ValidateText(propertyInfo.Value?.ToString(), property));
                }
            }

            // The work is synchronous, so a completed task is returned instead of an async state
            // machine.
            return Task.FromResult(results);
        }

        /// <inheritdoc />
        protected override int GetMaxLimit() => _applicationLimits.UserDefinedLimits?.LanguageItems ?? _applicationLimits.DefaultLimits.LanguageItems;

        /// <inheritdoc />
        protected override string ErrorMessageKey => "ERROR_MAX_LANGUAGE_TEXT_COUNT";

        #endregion

        #region Private methods

        /// <summary>
        /// Validates the language items before persisting it.
        /// </summary>
        /// <param name="text">The text to evaluate.</param>
        /// <param name="propertyName">the name of the language property item to evaluate for performing the validation.</param>
        /// <returns>A list of error  <see cref="ErrorInfo"/> for the validations failured.</returns>
        private static IEnumerable<ErrorInfo> ValidateText(string text, string propertyName)
        {
            var errors = new List<ErrorInfo>();
            // Null and empty texts are both rejected as mandatory errors; at most one error is
            // produced per text.
            if (string.IsNullOrEmpty(text))
            {
                errors.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Mandatory,
                    ErrorMessageKey = "ERROR_INVALIDCHARACTERS",
                    PropertyFullName = propertyName
                });
            }
            else if (Encoding.UTF8.GetByteCount(text) > MaxLength)
            {
                errors.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Mandatory,
                    ErrorMessageKey = "ERROR_STRINGLENGTHOVER",
                    PropertyFullName = propertyName
                });
            }

            return errors;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Max length allowed.
        /// </summary>
        public const int MaxLength = 512;

        #endregion
    }
}
