/*
 * Completes references to the project's current target and its properties. A lone segment offers
 * the $Target keyword. A second segment after $Target always yields the current target's name.
 * Further segments after an exact target name list properties filtered by the remaining text.
 * Parse classifies the normalized identifier, the target service supplies the current target, and
 * the condition checker supplies property statuses for filtering.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Intellisense
{
    internal class TargetAutoCompletionProvider : AutoCompletionProviderBase
    {
        #region Constructor

        private const int Two = 2;
        private readonly IServiceFactory _serviceFactory;
        #endregion

        #region AutoCompletionProviderBase

        /// <summary>
        /// The only keyword; Parse requires the first segment to equal it exactly.
        /// </summary>
        private static readonly string[] Keywords = { $"${nameof(Target)}" };

        public override string ProviderName
        {
            get { return nameof(Target); }
        }

        public TargetAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return storeType == StoreType.Project;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        /// <summary>
        /// Accepts Target and Expression bindings, plus None through the final check.
        /// </summary>
        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            switch (bindingType)
            {
                case BindingType.Target:
                case BindingType.Expression:
                    return true;
            }

            //Allow for binding type is None. This is the case when user defines expression in a property editor.
            return bindingType == BindingType.None;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            return new TargetAutoCompletionCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed class SearchParseResult : ParseResult
        {
            public string ObjectName { get; set; }
        }

        private sealed class TargetAutoCompletionCore : AutoCompletionProviderCore
        {
            private readonly IConditionChecker _conditionChecker;
            private readonly ITargetService _targetService;

            public TargetAutoCompletionCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest,
                AutoCompletionInfo autoCompletionInfo) :
                base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                // The condition checker is resolved without store info, while the target service
                // is bound to the request's store.
                _conditionChecker = serviceFactory.GetService<IConditionChecker>();
                _targetService = serviceFactory.GetService<ITargetService>(autoCompletionRequest.StoreInfo);
            }

            public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    // Empty input offers the keyword unfiltered, limited by IdentifiersToInclude.
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, null,
                        AutoCompletionRequest.IdentifiersToInclude);
                }

                return await AutoCompletionItemsInternalAsync().ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> AutoCompletionItemsInternalAsync()
            {
                var result = Parse(AutoCompletionInfo.NormalizedIdentifier);
                if (result == null)
                {
                    return null;
                }

                if (result.ShowKeyword)
                {
                    // The full normalized identifier, not a split segment, filters the keyword
                    // list.
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords,
                        AutoCompletionInfo.NormalizedIdentifier,
                        AutoCompletionRequest.IdentifiersToInclude);
                }

                // The target is loaded only after keyword handling, so keyword completions need no
                // service call.
                var target = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);

                // The second segment's text does not filter this item, so "$Target.x" still offers
                // the target's name whatever x is.
                if (!result.ShowProperties)
                {
                    //Always target itself.
                    return new[]
                    {
                        new AutoCompletionItem(target.Name, nameof(Target),Kind.Information)
                    };
                }

                //Not a target with desired name.
                if (result.ObjectName != target.Name)
                {
                    // Reached when the typed name differs from the current target's name by exact,
                    // case-sensitive comparison, so no properties are offered.
                    return null;
                }

                // The condition checker's statuses are passed with the property search text, so
                // the helper can filter and build items for the Target type and the target's
                // SubType.
                var availableProperties = await GetAvailablePropertiesAsync(target, AutoCompletionRequest.StoreInfo).ConfigureAwait(false);

                return AutoCompletionHelper.FilterAndCreatePropertyItems(
                    PropertyDefinitionStore, ObjectType.Target, target.SubType, result.SearchText, availableProperties);
            }

            private SearchParseResult Parse(string searchText)
            {
                // Example: segments ["$Target","Line1","Sp"] give ObjectName "Line1",
                // ShowProperties true and SearchText "Sp". Segments ["$Target","Li"] give
                // SearchText "Li" without properties, and ["$Tar"] returns a keyword result.
                var splitResult = AutoCompletionInfo.NormalizedIdentifier.SplitPropertyNames();

                //Still in first step
                //$*
                if (splitResult.Length == 1)
                {
                    //full item with $ sign.
                    return new SearchParseResult { ShowKeyword = true, SearchText = searchText };
                }

                if (splitResult[0] != Keywords[0])
                {
                    // Any other first segment yields null, so the caller offers nothing.
                    return null;
                }

                var result = new SearchParseResult
                    { ObjectType = ObjectType.Target };

                if (splitResult.Length > 2)
                {
                    result.ObjectName = splitResult[1];
                    result.ShowProperties = true;
                    // Segments from index 2 onward are joined back into one property search text.
                    result.SearchText = splitResult.CombinePropertyNames(2);
                }
                else
                {
                    result.SearchText = splitResult[1];
                }

                return result;
            }

            private Task<IDictionary<string, PropertyStatusInfo>> GetAvailablePropertiesAsync(PropertyObject target,
                StoreInfo storeInfo)
            {
                // The object info has no screen id; it carries only the Target type, the subtype
                // and the unique id.
                var objectInfo = new ObjectInfo(ObjectType.Target, target.SubType, target.UniqueId);
                return _conditionChecker.GetPropertiesWithStatusAsync(objectInfo, storeInfo);
            }

            #endregion
        }
    }
}
