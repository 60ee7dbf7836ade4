/*
 * Searches the store's global script sections for the requested text and streams each match as a
 * reference item labelled "Global Scripts". It gets the script service for the global script id,
 * loads its sections once, and passes them to a shared search helper. It yields the helper's hits
 * until cancellation is requested, and yields nothing when no service is found.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement;

internal class GlobalScriptsDirectTextSearcher : NonBindingSearcherBase
{
    private readonly IServiceFactory _serviceFactory;
    public GlobalScriptsDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IServiceFactory serviceFactory, IConditionChecker conditionChecker) : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.GlobalScripts)
    {
        // Fails at construction, so a missing factory shows up here rather than on the first
        // search.
        _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
    }


    public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
    {
        var service = _serviceFactory.GetService<IScriptService>(StoreInfo, ScriptBlockHelper.GlobalScriptId);
        // A missing script service gives an empty result, not an error.
        if (service == null)
            yield break;
        var sections = await service.GetSectionsAsync(cancellationToken).ConfigureAwait(false);

        foreach (var item in NonBindingSearchHelper.SearchScriptProperty(sections, ScriptBlockHelper.GlobalScriptId, searchInfo.SearchText, searchInfo.IsCaseSensitive, "Global Scripts"))
        {
            // Cancellation ends the enumeration quietly with break instead of throwing, and items
            // already yielded stay with the caller.
            if (cancellationToken.IsCancellationRequested)
                break;
            yield return item;
        }
    }
}
