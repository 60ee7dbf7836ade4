/*
 * Streams script text matches for a screen id taken from the search scope and resolved under the
 * Screen navigation root. Results come in two passes over the same lookup result. The first covers
 * the scripts of screen objects. The second covers, for any screen folder entries, the scripts of
 * each folder's master screen. A script service is obtained for each searched id, and results are
 * yielded lazily with an early exit on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// 耦合性検索。
    /// </summary>
    internal class ScriptScreenIdDirectTextSearcher : NonBindingSearcherBase
    {
        private readonly IServiceFactory _serviceFactory;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ScriptScreenIdDirectTextSearcher(
            StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory,
            IAppEnvService appEnvService,
            IServiceFactory serviceFactory,
            IConditionChecker conditionChecker)
            : base(
                  storeInfo,
                  sourceInfoProviderFactory,
                  appEnvService,
                  conditionChecker,
                  ObjectType.ProcessStudio_SupportedBasic_SupportedAdvance)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        /// <summary>
        /// 検索を行う。
        /// </summary>
        /// <returns>検索結果。</returns>
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Only the first parameter with this scope is used; if it is absent or its TargetId is
            // null, the search ends with no results.
            var id = searchInfo.ScopeParameters.FirstOrDefault(x => x.TargetScope == TargetScope.ScriptScreenIdDirect)?.TargetId;
            if (id == null)
            {
                yield break;
            }

            var screenService = _serviceFactory.GetService<IScreenDesignService>();
            var objects = screenService.GetNavigationObjectByIds(new List<int> { id.Value }, NavigationRootFolderType.Screen);
            // This pass searches the scripts of the screens found under the Screen root.
            foreach (var obj in objects.Values.Where(x => x.ObjectType == ObjectType.Screen))
            {
                // The script service is keyed by the screen's unique id; the token lets section
                // loading be cancelled.
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, obj.UniqueId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);
                foreach (var reference in NonBindingSearchHelper.SearchScriptProperty(sections, obj.UniqueId, searchInfo.SearchText, searchInfo.IsCaseSensitive, obj.Name))
                {
                    // Ends the stream quietly before the next yield once cancellation is
                    // requested.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    yield return reference;
                }
            }

            // Second pass, so every screen match is yielded before any folder match.
            foreach (var kvp in objects)
            {
                var obj = kvp.Value;
                // Entries that are not ScreenFolderInfo are skipped in this pass.
                var folder = obj as ScreenFolderInfo;
                if (folder == null)
                {
                    continue;
                }

                // A folder's scripts are read from its master screen, so the service and the
                // helper get MasterScreenId, while the folder's own name is passed to the helper.
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, folder.MasterScreenId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);
                foreach (var reference in NonBindingSearchHelper.SearchScriptProperty(sections, folder.MasterScreenId, searchInfo.SearchText, searchInfo.IsCaseSensitive, folder.Name))
                {
                    // Same quiet early exit as in the first pass.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    yield return reference;
                }
            }
        }
    }
}
