namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Domain.Core.Common;

    /// <summary>
    /// Base class for validators of object count.
    /// </summary>
    internal abstract class ObjectCountValidatorBase : IObjectCountValidator
    {
        /// <inheritdoc />
        public virtual async Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds)
        {
            // Counts every object of this type across the cache; the parentIds argument is not
            // used by this base implementation.
            var count = await this.GetCountAsync().ConfigureAwait(false);
            var maxLimit = this.GetMaxLimit();
            // One result is always returned: a count equal to the limit still passes, so with
            // limit 10 a count of 10 gives Information and 11 gives Error.
            var errorLevel = count > maxLimit ? ErrorLevel.Error : ErrorLevel.Information;
            var error = this.CreateError(errorLevel);
            return new[] { error };
        }

        /// <summary>
        /// Gets the error message key.
        /// </summary>
        protected abstract string ErrorMessageKey
        {
            get;
        }

        /// <summary>
        /// Gets the maximum limit for count.
        /// </summary>
        /// <returns>The maximum limit.</returns>
        protected abstract int GetMaxLimit();

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        protected ObjectType ObjectType { get; }

        /// <summary>
        /// Gets the validation context.
        /// </summary>
        /// <value>The validation context.</value>
        protected IValidationContext ValidationContext { get; }

        /// <summary>
        /// Gets the target limits.
        /// </summary>
        /// <value>The target limits.</value>
        protected ITargetLimits TargetLimits { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectCountValidatorBase"/> class.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="targetLimits">Information about target limits.</param>
        protected ObjectCountValidatorBase(ObjectType objectType, IValidationContext validationContext, ITargetLimits targetLimits)
        {
            this.ObjectType = objectType;
            // Object type is not checked, but context and limits are required because counting and
            // the limit depend on them.
            this.ValidationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            this.TargetLimits = targetLimits ?? throw new ArgumentNullException(nameof(targetLimits));
        }

        /// <summary>
        /// Gets the object count.
        /// </summary>
        /// <returns>The count</returns>
        protected Task<int> GetCountAsync()
        {
            return this.ValidationContext.Cache.GetAllCountAsync(this.ObjectType, null);
        }

        /// <summary>
        /// Creates an error for this validator result.
        /// </summary>
        /// <param name="errorLevel">The error level.</param>
        /// <returns>Newly created error.</returns>
        protected virtual ErrorInfo CreateError(ErrorLevel errorLevel)
        {
            return new ErrorInfo
            {
                ErrorLevel = errorLevel,
                ObjectType = this.ObjectType,
                Metadata = new Dictionary<string, object>(1)
                {
                    { ErrorInfoFactory.ParameterKey, new object[] { this.GetMaxLimit() } }
                },
                ErrorMessageKey = this.ErrorMessageKey
            };
        }
    }
}
