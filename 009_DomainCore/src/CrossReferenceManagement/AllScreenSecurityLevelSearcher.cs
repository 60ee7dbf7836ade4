/*
 * Gathers property objects for every navigation object under the screen root, plus the master
 * screen of each screen folder, and streams the security-level matches that
 * NonBindingSearchHelper.SearchSecurityLevelProperty finds among them. A folder therefore adds two
 * entries to the list: its own property object first, then its master screen's. All loading
 * finishes before the first result is yielded, and the base class is set up for ObjectType.Screen.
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
    class AllScreenSecurityLevelSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;

        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            // The ids are materialized once by ToList and cast to int for
            // GetNavigationObjectByIds.
            var folders = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Screen).ToList().ConvertAll(x => (int)x);
            var navigationObjects = screenDesignService.GetNavigationObjectByIds(folders, NavigationRootFolderType.Screen);

            var list = new List<PropertyObject>();
            foreach (var kv in navigationObjects)
            {
                // Added for every navigation object, folder or not, before any folder-specific
                // loading.
                list.Add(await screenDesignService.GetPropertyObjectAsync(kv.Value.UniqueId, kv.Value.ObjectType, cancellationToken).ConfigureAwait(false));

                if (kv.Value is ScreenFolderInfo screenFolder)
                {
                    // A screen folder's master screen is not returned as its own navigation
                    // object, so it is loaded here by MasterScreenId with
                    // ObjectType.MasterScreen.
                    list.Add(await screenDesignService.GetPropertyObjectAsync(screenFolder.MasterScreenId, ObjectType.MasterScreen, cancellationToken).ConfigureAwait(false));
                }
            }

            foreach (var item in NonBindingSearchHelper.SearchSecurityLevelProperty(searchInfo, list, cancellationToken))
            {
                // Checked before each yield so that a cancellation raised while results are
                // consumed ends the stream quietly.
                if (cancellationToken.IsCancellationRequested)
                    break;

                yield return item;
            }
        }

        /// <summary>
        /// The factory itself is kept because the screen design service is resolved on each search,
        /// not at construction.
        /// </summary>
        public AllScreenSecurityLevelSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker) : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Screen)
        {
            _serviceFactory = serviceFactory;
        }
    }
}
