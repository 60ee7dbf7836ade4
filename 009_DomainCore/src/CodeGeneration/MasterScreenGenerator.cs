/*
 * Feeds an already built MasterScreen into ScreenGeneratorBase. The screen's UniqueId becomes the
 * generator id, and the screen itself is returned as the screen to generate. Its system
 * operations, system expressions and conditional expressions, such as those the navigation helpers
 * add when merging child screens, are copied into the screen output.
 */
using System;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class MasterScreenGenerator : ScreenGeneratorBase
    {
        private readonly MasterScreen _masterScreen;

        public MasterScreenGenerator(MasterScreen masterScreen, int screenId, string outputPath, IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(GetMasterScreenUniqueId(masterScreen), screenId, outputPath, serviceFactory, context)
        {
            _masterScreen = masterScreen;
        }

        /// <summary>
        /// This is static so that the null check runs while the base constructor's arguments are
        /// evaluated, before any base code receives the id.
        /// </summary>
        private static Guid GetMasterScreenUniqueId(MasterScreen masterScreen)
        {
            if (masterScreen == null)
            {
                throw new ArgumentNullException(nameof(masterScreen));
            }

            return masterScreen.UniqueId;
        }

        protected override Task<PropertyObject> GetScreenAsync()
        {
            // The screen is already in memory, so a completed task is returned.
            return Task.FromResult((PropertyObject)_masterScreen);
        }

        protected override void AddSystemDataInScreenOutput(ScreenOutput screenOutput)
        {
            // Each list is optional, and a null list is skipped.
            if (_masterScreen.SystemOperation != null)
            {
                screenOutput.Actions.AddRange(_masterScreen.SystemOperation, 0);
            }

            if (_masterScreen.SystemExpression != null)
            {
                screenOutput.Scripts.AddRange(_masterScreen.SystemExpression, 0);
            }

            _masterScreen.ConditionalExpressions?.ForEach(screenOutput.AddExpression);
        }
    }
}
