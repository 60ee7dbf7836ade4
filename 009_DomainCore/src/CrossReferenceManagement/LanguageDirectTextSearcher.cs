/*
 * Matches language text values against the search text and streams one reference item for each
 * matching value. It walks every entry the language service returns for a query with both filter
 * arguments null and tests each text with Like. For each match it resolves the key's source
 * metadata to build the item's target path. Cancellation is checked in both loops and stops the
 * enumeration without throwing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement;

internal class LanguageDirectTextSearcher : NonBindingSearcherBase
{
    private readonly IServiceFactory _serviceFactory;
    public LanguageDirectTextSearcher(StoreInfo storeInfo, IServiceFactory serviceFactory, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker) : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.LanguageTextProperty)
    {
        _serviceFactory = serviceFactory;
    }
    public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
    {
        // The provider is fetched once and reused for every match. It uses
        // ObjectType.LanguageText, while the base class is given LanguageTextProperty.
        var sourceInfoProvider = SourceInfoProviderFactory.GetSourceInfoProvider(ObjectType.LanguageText, StoreInfo);
        await foreach (var filter in _serviceFactory.GetService<ILanguageService>(StoreInfo).GetByFilterAsync<LanguageText>(null, null, cancellationToken).ConfigureAwait(false))
        {
            if (cancellationToken.IsCancellationRequested) break;
            foreach (var languageText in filter.Texts)
            {
                // Here yield break leaves both loops at once.
                if (cancellationToken.IsCancellationRequested) yield break;
                if (languageText.Value.Like(searchInfo.SearchText, searchInfo.IsCaseSensitive))
                {
                    // Each match costs one metadata call with a single-key array. The result is
                    // indexed by that same key, so the lookup relies on the provider returning an
                    // entry for it.
                    var sourceInfo = (await sourceInfoProvider.GetSourceMetadataAsync(new[] { languageText.Key }).ConfigureAwait(false))[languageText.Key];
                    // The owning entry's UniqueId becomes TargetId, the text key becomes
                    // TargetPropertyName, and the matched text itself becomes SourcePath.
                    yield return new NonBindingReferenceItem { TargetPath = sourceInfo.ObjectFullName, TargetType = "LanguageText", SourcePath = languageText.Value, TargetId = filter.UniqueId, TargetPropertyName = languageText.Key.ToString() };
                }
            }
        }
    }
}
