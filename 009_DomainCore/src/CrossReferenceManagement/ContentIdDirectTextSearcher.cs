/*
 * Finds text typed directly into the screen objects under one folder and streams each match as a
 * reference item. SearchAsync takes the folder id from the search scope, looks up that folder's
 * navigation objects through the screen design service, and loads each object's properties. It
 * then passes the whole list, with the search text and case setting, to NonBindingSearchHelper.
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

namespace Domain.Core.CrossReferenceManagement
{
    internal class ContentIdDirectTextSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;

        public ContentIdDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IServiceFactory serviceFactory, ValidationSystem.IConditionChecker conditionChecker)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Structure)
        {
            // A null factory fails here at construction rather than later, when SearchAsync
            // requests the screen design service.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        protected int TargetId { get; set; }

        /// <summary>
        /// Get all objects' content id and search.
        /// </summary>
        /// <param name="searchInfo">SearchInfo</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>Reference Item</returns>
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Only the first Folder-scoped parameter is used. If there is none, or its id is null,
            // the search yields nothing.
            var folderId = searchInfo.ScopeParameters.FirstOrDefault(x => x.TargetScope == TargetScope.Folder)?.TargetId;
            if (folderId == null)
                yield break;

            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            // The lookup covers just this one folder id and is limited to the Screen root folder
            // type.
            var infoList = screenDesignService.GetNavigationObjectByIds(new List<int> { Convert.ToInt32(folderId) }, NavigationRootFolderType.Screen);
            var propertyObjectList = new List<PropertyObject>();
            
            foreach (var item in infoList)
            {
                // Each load is awaited in turn with the caller's token, so the list keeps the
                // lookup order.
                propertyObjectList.Add(await screenDesignService.GetPropertyObjectAsync(item.Value.UniqueId, item.Value.ObjectType, cancellationToken).ConfigureAwait(false));
            }

            // Matching starts only after every property object has loaded.
            var result = NonBindingSearchHelper.GetDirectTextSearchResult(BelleRoDataPath, propertyObjectList, searchInfo.SearchText, searchInfo.IsCaseSensitive);
            foreach (var item in result)
            {
                // Cancellation ends the stream quietly between results instead of throwing.
                if (cancellationToken.IsCancellationRequested)
                    yield break;

                yield return item;
            }
        }
    }
}
