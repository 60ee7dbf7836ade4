/*
 * Builds a ValidationRepository for a given StoreInfo and passes along the environment service it
 * received. That service is checked for null once, in the constructor, so every repository it
 * creates gets a non-null one.
 */
using Domain.Core.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace Domain.Core.ValidationSystem
{
    internal class ValidationRepositoryFactory : IValidationRepositoryFactory
    {
        private readonly IAppEnvService _appEnvService;

        public ValidationRepositoryFactory(IAppEnvService appEnvService)
        {
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
        }

        public IValidationRepository CreateValidationRepository(StoreInfo storeInfo) => new ValidationRepository(_appEnvService, storeInfo);
    }
}
