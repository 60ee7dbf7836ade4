using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Represents a factory to create <see cref="IValidationService"/> to perform various validation on the model.
    /// </summary>
    internal class ValidationServiceFactory : IValidationServiceFactory
    {
        /// <summary>
        /// These are shared by every service this factory creates; each service gets its own
        /// validation context.
        /// </summary>
        private readonly IValidatorFactory _validatorFactory;
        private readonly IValidationRepositoryFactory _validationRepositoryFactory;
        private readonly IValidationContextFactory _validationContextFactory;
        private readonly IValidationDataChangeTracker _validationDataChangeTracker;
        /// <summary>
        /// Initializes the service with factories that create validators, validation repository and the validation context.
        /// </summary>
        /// 
        /// <param name="validatorFactory">
        /// Factory that will create validators for validation. <see cref="IValidatorFactory"/>.
        /// </param>
        /// 
        /// <param name="validationRepositoryFactory">
        /// Factory that will create validation repository to save the validation results. <see cref="IValidationRepositoryFactory"/>.
        /// </param>
        /// 
        /// <param name="validationContextFactory">
        /// Factory that will create a context to get the data being validated. <see cref="IValidationContextFactory"/>.
        /// </param>
        public ValidationServiceFactory(IValidatorFactory validatorFactory, 
            IValidationRepositoryFactory validationRepositoryFactory, 
            IValidationContextFactory validationContextFactory,
            IValidationDataChangeTracker validationDataChangeTracker)
        {
            _validatorFactory = validatorFactory ?? throw Exceptions.ArgumentNull(nameof(validatorFactory));
            _validationRepositoryFactory = validationRepositoryFactory ?? throw Exceptions.ArgumentNull(nameof(validationRepositoryFactory));
            _validationContextFactory = validationContextFactory ?? throw Exceptions.ArgumentNull(nameof(validationContextFactory));
            _validationDataChangeTracker = validationDataChangeTracker ?? throw Exceptions.ArgumentNull(nameof(validationDataChangeTracker));
        }

        /// <summary>
        /// Creates a <see cref="IValidationService"/> to perform validations.
        /// </summary>
        /// 
        /// <param name="storeInfo">
        ///  Specifies the store id, store version number, store title etc.
        /// </param>
        /// 
        /// <returns>
        /// <see cref="IValidationService"/>.
        /// </returns>
        public IValidationService CreateValidationService(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }
            // A context is built from the store info each time, so each call returns a new service
            // with a new context.
            return CreateValidationService(_validationContextFactory.CreateDefault(storeInfo));
        }

        /// <summary>
        /// Explicit implementation so that callers through the interface can pass a ready context,
        /// while the public API on the class takes only store info.
        /// </summary>
        IValidationService IValidationServiceFactory.CreateValidationService(IValidationContext validationContext)
        {
            return CreateValidationService(validationContext);
        }

        private IValidationService CreateValidationService(IValidationContext validationContext)
        {
            // Both entry points end up here, so a null context always throws before any service is
            // built.
            if (validationContext == null)
            {
                throw Exceptions.ArgumentNull(nameof(validationContext));
            }
            return new ValidationService(_validatorFactory, _validationRepositoryFactory, validationContext, _validationDataChangeTracker);
        }
    }
}
