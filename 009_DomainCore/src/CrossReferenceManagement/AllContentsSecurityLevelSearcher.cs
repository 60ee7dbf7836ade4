/*
 * Collects the property objects of every navigation object under the content root and hands them
 * to NonBindingSearchHelper.SearchSecurityLevelProperty, which yields the security-level matches
 * streamed back here. All property objects are loaded and awaited one at a time before the first
 * result is yielded. The base class is set up for ObjectType.Content, and the screen design
 * service is reached only through the injected service factory.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    class AllContentsSecurityLevelSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;

        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            // The ids are materialized once by ToList and cast to int for
            // GetNavigationObjectByIds.
            var folders = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Content).ToList().ConvertAll(x => (int)x);
            var navigationObjects = screenDesignService.GetNavigationObjectByIds(folders, NavigationRootFolderType.Content);

            var list = new List<PropertyObject>();
            // One property object is added per navigation object, in the order the returned
            // collection enumerates.
            foreach (var kv in navigationObjects)
            {
                // A screen folder is fetched once, by its own UniqueId and ObjectType.
                if (kv.Value is ScreenFolderInfo screenFolder)
                    list.Add(await screenDesignService.GetPropertyObjectAsync(((UniqueObjectInfoBase)screenFolder).UniqueId, ((UniqueObjectInfoBase)screenFolder).ObjectType, cancellationToken).ConfigureAwait(false));
                else
                    list.Add(await screenDesignService.GetPropertyObjectAsync(kv.Value.UniqueId, kv.Value.ObjectType, cancellationToken).ConfigureAwait(false));
            }

            foreach (var item in NonBindingSearchHelper.SearchSecurityLevelProperty(searchInfo, list, cancellationToken))
            {
                // Checked before each yield so that a cancellation raised while the caller
                // consumes results ends the stream without throwing.
                if (cancellationToken.IsCancellationRequested)
                    break;

                yield return item;
            }
        }

        public AllContentsSecurityLevelSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker) : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Content)
        {
            _serviceFactory = serviceFactory;
        }
    }
}
