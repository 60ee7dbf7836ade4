namespace Domain.Core.ValidationSystem
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Base class which is used to providing common field and behaviour for specific objects validation.
    /// </summary>
    internal abstract class BaseServiceValidator : IBelleRoValidator
    {
        /// <summary>
        /// Application validation context.
        /// </summary>
        protected IValidationContext ValidationContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseServiceValidator"/> class.
        /// </summary>
        /// <param name="validationContext">Application validation context.</param>
        protected BaseServiceValidator(IValidationContext validationContext)
        {
            // A null context is rejected here, so derived validators can use ValidationContext
            // without checking it again.
            this.ValidationContext = validationContext ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(validationContext));
        }

        /// <summary>
        /// Validate.
        /// </summary>
        /// <param name="cancellationToken">cancellationToken.</param>
        /// <returns>A Task.</returns>
        public virtual Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default)
        {
            // By default there is nothing to report. Validators that only supply object or count
            // information can leave this unoverridden and still return an empty, non-null
            // collection.
            return Task.FromResult<ICollection<ValidationModel>>(Array.Empty<ValidationModel>());
        }

        /// <summary>
        /// Get information about objects which should be validated.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Change information of the objects to validate.</returns>
        public abstract Task<ICollection<Common.ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Get information necessary for validate count. When we validate the number of child objects on parent,
        /// and we don't know the UniqueId from parent location have to be use this method. By this, we now the
        /// UniqueId from collections location with required infomration.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Model with data necessary for validate count.</returns>
        public abstract Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default);
    }
}
