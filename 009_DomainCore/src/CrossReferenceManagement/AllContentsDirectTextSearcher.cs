/*
 * Gathers the property objects of every navigation object under the Content root and streams the
 * references that a direct text search finds in them. The screen design service is taken from the
 * factory, the existing ids are read and resolved to navigation objects, and one property object
 * is awaited for each entry in turn. The finished list then goes to NonBindingSearchHelper with
 * the search text and case-sensitivity flag. The token is passed to every property fetch, and it
 * is checked again between results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;
using System.Linq;
using Domain.Core.PropertySystem;

namespace Domain.Core.CrossReferenceManagement
{
    internal class AllContentsDirectTextSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;
        public AllContentsDirectTextSearcher(StoreInfo storeInfo,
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
            // The ids are cast to int and materialized into a list before the lookup, so the id
            // query is enumerated only once.
            var screenFolderIds = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Content).Select(x => (int)x).ToList();

            var navigationObjectDic = screenDesignService.GetNavigationObjectByIds(screenFolderIds, NavigationRootFolderType.Content);
            var properties = new List<PropertyObject>();
            // Fetches run one at a time in dictionary order, and each entry adds one property
            // object; an empty dictionary leaves the list empty.
            foreach (var navigationObject in navigationObjectDic)
            {
                // A screen folder gets its property set added here with its own object type,
                // so it appears once in the searched list.
                if (navigationObject.Value is ScreenFolderInfo screenFolderInfo)
                {
                    properties.Add(await screenDesignService.GetPropertyObjectAsync(screenFolderInfo.UniqueId, screenFolderInfo.ObjectType, cancellationToken).ConfigureAwait(false));
                    continue;
                }

                properties.Add(await screenDesignService.GetPropertyObjectAsync(navigationObject.Value.UniqueId, navigationObject.Value.ObjectType, cancellationToken).ConfigureAwait(false));
            }

            // The search starts only after every fetch has finished, so a slow fetch delays the
            // first result.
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
