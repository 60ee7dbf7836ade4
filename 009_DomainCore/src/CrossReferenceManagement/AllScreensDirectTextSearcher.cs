/*
 * Gathers property objects for the navigation objects under the Screen root and streams the
 * references that a direct text search finds in them. The flow matches the Content searcher:
 * resolve the service, read the ids, map them to navigation objects, await the property objects
 * one by one, then hand the list to NonBindingSearchHelper. Here a screen folder adds two property
 * objects, first its own and then its master screen's. Non-folder entries add one. Cancellation
 * reaches each fetch, and it is checked again between results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;
using Domain.Core.PropertySystem;
using System.Linq;

namespace Domain.Core.CrossReferenceManagement
{
    internal class AllScreensDirectTextSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;
        public AllScreensDirectTextSearcher(StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory,
            IAppEnvService appEnvService,
            IServiceFactory serviceFactory,
            IConditionChecker conditionChecker)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Screen)
        {
            // The factory is checked once here, so SearchAsync can resolve services from it
            // without its own null check.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }
        protected int TargetId { get; set; }

        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            // Only ids under the Screen root are read, cast to int and materialized before the
            // lookup.
            var screenFolderIds = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Screen).Select(x => (int)x).ToList();

            var navigationObjectDic = screenDesignService.GetNavigationObjectByIds(screenFolderIds, NavigationRootFolderType.Screen);
            var properties = new List<PropertyObject>();
            // List length is twice the folder count plus the other entries; for example, 3 folders
            // and 5 screens give 11 property objects.
            foreach (var navigationObject in navigationObjectDic)
            {
                var value = navigationObject.Value;
                // The folder is read with the fixed Folder type rather than its own
                // ObjectType, and its MasterScreenId is read as a MasterScreen.
                if (value is ScreenFolderInfo screenFolderInfo)
                {
                    properties.Add(await screenDesignService.GetPropertyObjectAsync(screenFolderInfo.UniqueId, ObjectType.Folder, cancellationToken).ConfigureAwait(false));
                    // This fetch comes after the folder's own, so each folder's entry sits
                    // directly before its master screen's entry in the list.
                    properties.Add(await screenDesignService.GetPropertyObjectAsync(screenFolderInfo.MasterScreenId, ObjectType.MasterScreen, cancellationToken).ConfigureAwait(false));
                }
                else
                {
                    // Non-folder entries are read with the ObjectType they carry.
                    properties.Add(await screenDesignService.GetPropertyObjectAsync(navigationObject.Value.UniqueId, navigationObject.Value.ObjectType, cancellationToken).ConfigureAwait(false));
                }
            }

            foreach (var reference in NonBindingSearchHelper.GetDirectTextSearchResult(BelleRoDataPath, properties,
                searchInfo.SearchText, searchInfo.IsCaseSensitive))
            {
                // Cancellation here ends the stream quietly instead of throwing, and results
                // already yielded stay with the caller.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                yield return reference;
            }
        }
    }
}
