/*
 * Looks up the content picked in the search scope, loads a property object for each navigation
 * entry found for it, and streams the security-level references that NonBindingSearchHelper finds
 * in those objects. SearchAsync resolves the screen design service from the service factory at
 * search time. It fetches the entries under the Content root folder, has GetAllContents load them,
 * and only then starts yielding results.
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
    internal class ContentIdSecurityLevelSearcher : NonBindingSearcherBase
    {
        [NotNull] private readonly IServiceFactory _serviceFactory;

        [ItemNotNull]
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Only the first scope parameter with SelectedCT scope is used; if there is none, or
            // its target id is null, the search yields nothing.
            var selectedTemplateId = searchInfo.ScopeParameters.FirstOrDefault(x => x.TargetScope == TargetScope.SelectedCT)
                ?.TargetId;
            if (selectedTemplateId == null)
                yield break;

            var screenDesignService = _serviceFactory.GetService<IScreenDesignService>();
            var contentsDictionary =
                screenDesignService.GetNavigationObjectByIds(new[] {Convert.ToInt32(selectedTemplateId)},
                    NavigationRootFolderType.Content);
            // Every content is loaded before any result is yielded, so the helper always searches
            // the complete list.
            var allContents = await GetAllContents(cancellationToken, contentsDictionary, screenDesignService)
                .ConfigureAwait(false);
            foreach (var referenceItem in NonBindingSearchHelper
                .SearchSecurityLevelProperty(searchInfo, allContents, cancellationToken))
            {
                // Streaming stops between items as soon as cancellation is requested, rather than
                // at the end of the helper's sequence.
                if (cancellationToken.IsCancellationRequested)
                    yield break;
                yield return referenceItem;
            }
        }

        /// <summary>
        /// Awaits the entries one at a time in dictionary order and adds one property object per
        /// entry; an empty dictionary gives an empty list. There is no cancellation check in the
        /// loop, so the token only reaches each GetPropertyObjectAsync call.
        /// </summary>
        private static async Task<List<PropertyObject>> GetAllContents(CancellationToken cancellationToken,
            IDictionary<int, UniqueObjectInfoBase> contentsDictionary, IScreenDesignService screenDesignService)
        {
            var allContents = new List<PropertyObject>();
            foreach (var contentObjectInfo in contentsDictionary)
            {
                allContents.Add(await screenDesignService.GetPropertyObjectAsync(contentObjectInfo.Value.UniqueId,
                        contentObjectInfo.Value.ObjectType, cancellationToken)
                    .ConfigureAwait(false));
            }

            return allContents;
        }

        /// <summary>
        /// Passes object type CS to the base. The factory is kept so the screen design service is
        /// resolved only when a search runs.
        /// </summary>
        public ContentIdSecurityLevelSearcher(StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker) :
            base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.CS)
        {
            _serviceFactory = serviceFactory;
        }
    }
}
