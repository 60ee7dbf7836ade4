/*
 * Binding search extended with language text ids; the constructor takes the type, screen, case
 * flag, store info and scope parameters from an existing search.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

internal class LanguageTextSearchInfo : BindingSearchInfo
{
    public LanguageTextSearchInfo(BindingSearchInfo searchInfo, IList<string> textIds)
    {
        if (searchInfo is null)
        {
            throw new ArgumentNullException(nameof(searchInfo));
        }

        BindingType = searchInfo.BindingType;
        ScreenId = searchInfo.ScreenId;
        IsCaseSensitive = searchInfo.IsCaseSensitive;
        StoreInfo = searchInfo.StoreInfo;
        ScopeParameters = searchInfo.ScopeParameters;

        // Null text ids throw; an empty list is accepted.
        TextIds = textIds ?? throw new ArgumentNullException(nameof(textIds));
    }

    public IList<string> TextIds { get; }
}
