/*
 * Streams script text matches for one content whose id comes from the search scope. The id is
 * resolved under the Content navigation root. Each matching content's script sections are loaded
 * through a script service bound to the store and that content's unique id. NonBindingSearchHelper
 * then matches the search text, honouring case sensitivity, and results are yielded lazily, ending
 * early once cancellation is requested.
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
    internal class ScriptContentIdDirectTextSearcher : NonBindingSearcherBase
    {
        /// <summary>
        /// Used on every search to get the screen design service and a script service for each
        /// object, so the constructor rejects null.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ScriptContentIdDirectTextSearcher(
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
            // Only the first scope parameter with this scope counts; if there is none, or its
            // TargetId is null, the search yields nothing.
            var id = searchInfo.ScopeParameters.FirstOrDefault(x => x.TargetScope == TargetScope.ScriptContentIdDirect)?.TargetId;
            if (id == null)
            {
                yield break;
            }

            var objects = _serviceFactory.GetService<IScreenDesignService>().GetNavigationObjectByIds(new List<int> { id.Value }, NavigationRootFolderType.Content);
            // The lookup can return items of other types; only contents
            // have their script sections searched here.
            foreach (var obj in objects.Values.Where(x => x.ObjectType == ObjectType.Content))
            {
                // Each content gets its own script service, so sections come from that content's
                // scripts; the token lets section loading be cancelled.
                var sections = await _serviceFactory.GetService<IScriptService>(StoreInfo, obj.UniqueId).GetSectionsAsync(cancellationToken).ConfigureAwait(false);
                foreach (var reference in NonBindingSearchHelper.SearchScriptProperty(sections, obj.UniqueId, searchInfo.SearchText, searchInfo.IsCaseSensitive, obj.Name))
                {
                    // Checked before each yield, so cancellation ends the stream quietly here
                    // rather than by throwing.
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
