/*
 * Streams every place where the search text occurs in script sections, across four groups in a
 * fixed order. The groups are navigation objects of type Screen under the Screen root folder, then
 * screen folders under that root (through their master screen id), then Content objects under the
 * Content root folder, and finally the single global script. Each group loads its script sections
 * through an IScriptService and passes them to NonBindingSearchHelper.SearchScriptProperty with
 * the search text and case-sensitivity flag. Matches are yielded as soon as they are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Passes ObjectType.SharedScriptMember to the base class as its object type, even though it
    /// searches scripts of several kinds.
    /// </summary>
    internal class AllScriptsDirectTextSearcher: NonBindingSearcherBase
    {
        /// <summary>
        /// Resolves IScreenDesignService once per search, and one IScriptService for each script
        /// owner.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;

        public AllScriptsDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory
            , IAppEnvService appEnvService
            , IServiceFactory serviceFactory, IConditionChecker conditionChecker) :
            base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.SharedScriptMember)
        {
            // A null factory fails here, at construction, instead of at the first search.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var screenDesignService= _serviceFactory.GetService<IScreenDesignService>();

            // Ids are cast to int and turned into navigation objects in one lookup per root
            // folder, before the first await, so later loops only read these dictionaries.
            var foundShareScriptIds = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Screen).Select(x=>(int)x).ToList();
            var usInfo = screenDesignService.GetNavigationObjectByIds(foundShareScriptIds, NavigationRootFolderType.Screen);

            // The same lookup for the Content root folder feeds only the third loop.
            var foundScreenIds = screenDesignService.GetExistingNavigationObjectIds(NavigationRootFolderType.Content).Select(x => (int)x).ToList();
            var scrInfo = screenDesignService.GetNavigationObjectByIds(foundScreenIds,NavigationRootFolderType.Content);

            //all global scripts

            foreach (var gverElm in usInfo.Values.Where(x => x.ObjectType == ObjectType.Screen))
            {
                // A separate script service is requested for each element, keyed by the store and
                // that element's UniqueId.
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, gverElm.UniqueId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);

                foreach (var item in NonBindingSearchHelper.SearchScriptProperty(sections, gverElm.UniqueId, searchInfo.SearchText, searchInfo.IsCaseSensitive, gverElm.Name)
                )
                {
                    // Cancellation is checked before each item is yielded and ends the stream
                    // quietly, but the same token also goes to GetSectionsAsync, which may react
                    // to it its own way.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }
                    yield return item;
                }
            }

            //all screen scripts

            foreach (var scrElm in usInfo.Values)
            {
                if (scrElm is ScreenFolderInfo scrFolderInfo)
                {
                    // A folder's script is fetched by its MasterScreenId, while results are
                    // labelled with the folder's own Name.
                    var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, scrFolderInfo.MasterScreenId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);

                    foreach (var item in NonBindingSearchHelper.SearchScriptProperty(sections, scrFolderInfo.MasterScreenId, searchInfo.SearchText, searchInfo.IsCaseSensitive, scrFolderInfo.Name))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            yield break;
                        }
                        yield return item;
                    }
                }
            }

            //all war scripts

            foreach (var warElm in scrInfo.Values.Where(x => x.ObjectType == ObjectType.Content))
            {
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, warElm.UniqueId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);

                foreach (var item in NonBindingSearchHelper.SearchScriptProperty(sections, warElm.UniqueId, searchInfo.SearchText, searchInfo.IsCaseSensitive, warElm.Name)
                )
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }
                    yield return item;
                }
            }

            {
                // Runs once per search whatever navigation objects were found, under a fixed id
                // and the display label "Global Scripts".
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, ScriptBlockHelper.GlobalScriptId)
                    .GetSectionsAsync(cancellationToken)
                    .ConfigureAwait(false);

                foreach (var item in NonBindingSearchHelper.SearchScriptProperty(sections, ScriptBlockHelper.GlobalScriptId, searchInfo.SearchText, searchInfo.IsCaseSensitive, "Global Scripts")
                )
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }
                    yield return item;
                }
            }
        }
    }
}
