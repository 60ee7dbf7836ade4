/*
 * Supplies the screen for the shared base logic by loading it from the screen design service by
 * its unique id.
 */
using System;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class ScreenGenerator : ScreenGeneratorBase
    {
        public ScreenGenerator(Guid screenUniqueId, Int32 screenId, String outputPath, IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(screenUniqueId, screenId, outputPath, serviceFactory, context)
        {

        }

        /// <summary>
        /// The service is resolved on every call, and a missing service throws InvalidOperation.
        /// </summary>
        protected override Task<PropertyObject> GetScreenAsync()
        {
            var screenDesignService = ServiceFactory.GetService<IScreenDesignService>()
                                   ?? throw Exceptions.InvalidOperation("ScreenService is not initialized");

            return screenDesignService.GetScreenAsync(ScreenUniqueId);
        }
    }
}
