/*
 * Looks up the screen named in the search scope, loads property objects for its navigation
 * entries, and streams the security-level references that NonBindingSearchHelper finds in them.
 * SearchAsync resolves the screen design service, fetches the entries under the Screen root folder
 * and passes them to GetAllScreens. GetAllScreens loads each entry and, for a screen folder, first
 * loads that folder's master screen. The helper runs only after the whole list is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;
using JetBrains.Annotations;

namespace Domain.Core.CrossReferenceManagement
{
    internal class ScreenIdSecurityLevelSearcher : NonBindingSearcherBase
    {
        [NotNull] private readonly IServiceFactory _serviceFactory;

        [ItemNotNull]
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Only the first parameter with SpecifiedS_CMD scope counts; without one, or with a
            // null target id, nothing is yielded.
            var selectedScreenId = searchInfo.ScopeParameters
                .FirstOrDefault(x => x.TargetScope == TargetScope.SpecifiedS_CMD)?.TargetId;
            if (selectedScreenId == null)
                yield break;

            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            var navigationObjectsDictionary = screenDesignService.GetNavigationObjectByIds(
                new[] {Convert.ToInt32(selectedScreenId)},
                NavigationRootFolderType.Screen);
            var screenList = await GetAllScreens(navigationObjectsDictionary, screenDesignService, cancellationToken)
                .ConfigureAwait(false);
            foreach (var referenceItem in NonBindingSearchHelper
                .SearchSecurityLevelProperty(searchInfo, screenList, cancellationToken))
            {
                // A cancellation request stops the stream before the next item, even while the
                // helper still has results.
                if (cancellationToken.IsCancellationRequested)
                    yield break;
                yield return referenceItem;
            }
        }

        /// <summary>
        /// Loads entries sequentially in dictionary order. A cancellation request seen at the top
        /// of an iteration ends the loop without throwing, and the screens loaded so far are
        /// returned.
        /// </summary>
        private static async Task<List<PropertyObject>> GetAllScreens(
            IDictionary<int, UniqueObjectInfoBase> navigationObjectsDictionary,
            IScreenDesignService screenDesignService, CancellationToken cancellationToken)
        {
            var screenList = new List<PropertyObject>();
            foreach (var navigationObject in navigationObjectsDictionary)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                // The master screen is loaded with the fixed object type MasterScreen, not with the folder's
                // own type.
                if (navigationObject.Value is ScreenFolderInfo navigateToScreenFolderInfo)
                    screenList.Add(await screenDesignService
                        .GetPropertyObjectAsync(navigateToScreenFolderInfo.MasterScreenId,
                            ObjectType.MasterScreen, cancellationToken)
                        .ConfigureAwait(false));
                // Every entry adds its own object, folder or not. For entries {folder, plain
                // screen}, the list becomes [master screen, folder, plain screen].
                screenList.Add(await screenDesignService
                    .GetPropertyObjectAsync(navigationObject.Value.UniqueId, navigationObject.Value.ObjectType,
                        cancellationToken)
                    .ConfigureAwait(false));
            }

            return screenList;
        }

        /// <summary>
        /// Passes object type SEC to the base and keeps the factory for resolving the screen design
        /// service during a search.
        /// </summary>
        public ScreenIdSecurityLevelSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker) :
            base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.SEC)
        {
            _serviceFactory = serviceFactory;
        }
    }
}
