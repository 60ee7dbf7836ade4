/*
 * Front door for cross-reference search and replace: each call picks a searcher or replacer from
 * the domain service provider by the runtime type of the info object and forwards the call to it.
 * Binding and binding-converter searches share the binding searcher, and every other search goes
 * to the non-binding searcher. Replace-side calls go to the non-binding replacer only for
 * NonBindingReplaceInfo and otherwise to the binding replacer. The file also holds
 * DirectTextPropertyMap, a serializable map from a type name to a list of property names.
 */
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.DataLoggingManagement;
using Domain.Core.LanguageManagement;
using Domain.Core.RecipeManagement;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal sealed class CrossReferenceService : ICrossReferenceService
    {
        private readonly IDomainServiceProvider _domainServiceProvider;

        public CrossReferenceService(IDomainServiceProvider domainServiceProvider)
        {
            _domainServiceProvider = domainServiceProvider;
        }

        /// <summary>
        /// Any info that is neither binding kind falls through to the non-binding searcher, and so
        /// does a null argument, because "is" is false for null.
        /// </summary>
        private ICrossReferenceSearcher GetSearcher(SearchInfoBase searchInfo)
        {
            if (searchInfo is BindingSearchInfo || searchInfo is BindingConverterSearchInfo)
                return _domainServiceProvider.GetService<ICrossReferenceSearcher<BindingSearchInfo>>();

            return _domainServiceProvider.GetService<ICrossReferenceSearcher<NonBindingSearchInfo>>();
        }

        /// <summary>
        /// A null argument also fails the "is" test and so goes to the binding replacer.
        /// </summary>
        private ICrossReferenceReplacer GetReplacer(ReplaceInfoBase replaceInfo)
        {
            if (replaceInfo is NonBindingReplaceInfo)
                return _domainServiceProvider.GetService<ICrossReferenceReplacer<NonBindingReplaceInfo>>();

            return _domainServiceProvider.GetService<ICrossReferenceReplacer<BindingReplaceInfo>>();
        }

        public IAsyncEnumerable<IReferenceItem> SearchAsync(SearchInfoBase searchInfo, CancellationToken token)
        {
            return GetSearcher(searchInfo).SearchAsync(searchInfo, token);
        }

        public IAsyncEnumerable<IReferenceItem> GetInconsistentItems(ReplaceInfoBase replaceInfoBase)
        {
            return GetReplacer(replaceInfoBase).GetInconsistentItems(replaceInfoBase);
        }

        public Task<int> ReplaceAsync(ReplaceInfoBase replaceInfo, ReplaceAdditionalOption replaceAdditionalOption)
        {
            // A null option is swapped for a default one, so the chosen replacer always receives
            // an option object.
            replaceAdditionalOption ??= new ReplaceAdditionalOption();
            return GetReplacer(replaceInfo).ReplaceAsync(replaceInfo, replaceAdditionalOption);
        }

        /// <summary>
        /// Forwarded like the other replace-side calls, so the non-binding replacer answers for
        /// NonBindingReplaceInfo and the binding replacer for every other info.
        /// </summary>
        public Task<bool> DoesBindingSourceExist(ReplaceInfoBase replaceInfo, BindingType sourceBindingType)
        {
            return GetReplacer(replaceInfo).DoesBindingSourceExist(replaceInfo, sourceBindingType);
        }
    }

    /// <summary>
    /// Keys are type names. The protected SerializationInfo constructor lets formatter-based
    /// serialization rebuild the dictionary.
    /// </summary>
    [Serializable]
    public class DirectTextPropertyMap : Dictionary<string, List<string>>
    {
        public DirectTextPropertyMap() : base()
        { }

        protected DirectTextPropertyMap(SerializationInfo info, StreamingContext streamingContext) : base(info,
            streamingContext)
        { }

        /// <summary>
        /// Returns the stored list itself, so changes through the result show up in the map.
        /// Returns null when the type has no entry.
        /// </summary>
        public IList<string>? GetPropertyNames(string type)
        {
            return TryGetValue(type, out List<string>? names) ? names : null;
        }
    }
}
