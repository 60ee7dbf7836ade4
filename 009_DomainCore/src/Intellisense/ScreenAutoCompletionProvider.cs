/*
 * Completes screen and graphic object references, and their properties, inside the one screen that
 * the request names. The input is split into segments: a single segment offers the $Screen and
 * $GraphicObject keywords, the first segment picks the object kind, the second names the object,
 * and any further segments filter its properties. Parse turns the normalized identifier into a
 * SearchParseResult. The internal method then loads the current screen through the screen design
 * service, and the screen branch or the graphic object branch builds the items. Property lists
 * come from the condition checker's property statuses.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Intellisense
{
    internal class ScreenAutoCompletionProvider : AutoCompletionProviderBase
    {
        #region Constructor
        private const int Two = 2;
        private readonly IServiceFactory _serviceFactory;
        #endregion

        #region AutoCompletionProviderBase

        /// <summary>
        /// Parse matches these exactly and case-sensitively against the first segment; index 0
        /// selects screens and index 1 selects graphic objects, so the order matters.
        /// </summary>
        private static readonly string[] Keywords = { $"${nameof(Screen)}", $"${nameof(Domain.Core.ScreenDesign.GraphicObject)}" };

        public override string ProviderName
        {
            get { return nameof(Screen); }
        }

        public ScreenAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return true;
        }

        public override bool RequireScreenContext()
        {
            // Returns true, matching the core's constructor, which throws when the request carries
            // no ScreenId.
            return true;
        }

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            switch (bindingType)
            {
                case BindingType.GraphicObject:
                case BindingType.Expression:
                case BindingType.Color:
                case BindingType.None:
                    return true;
            }

            return false;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            return new ScreenAutoCompletionCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed class SearchParseResult : ParseResult
        {
            /// <summary>
            /// Name taken from the second segment, set only when property segments follow it.
            /// </summary>
            public string ObjectName { get; set; }
        }

        private sealed class ScreenAutoCompletionCore : AutoCompletionProviderCore
        {
            private readonly IConditionChecker _conditionChecker;
            private readonly IScreenDesignService _screenDesignService;
            private readonly Guid _screenId;

            public ScreenAutoCompletionCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest,
                AutoCompletionInfo autoCompletionInfo) :
                base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                _conditionChecker = serviceFactory.GetService<IConditionChecker>();
                _screenDesignService = serviceFactory.GetService<IScreenDesignService>(autoCompletionRequest.StoreInfo);

                // Every lookup in this core is scoped to one screen, so construction fails early
                // instead of at query time.
                if (autoCompletionRequest.ScreenId == null)
                    throw new InvalidOperationException("Screen Id is required.");

                _screenId = autoCompletionRequest.ScreenId.Value;
            }

            public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                // This check comes first, so a request that may not include graphic object items
                // gets null even for empty input.
                if (!AutoCompletionHelper.CanIncludeItems(AutoCompletionRequest, BindingType.GraphicObject))
                {
                    return null;
                }

                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    // Empty input offers both keywords with no search filter, limited by the
                    // request's IdentifiersToInclude.
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, null,
                        AutoCompletionRequest.IdentifiersToInclude);
                }

                return await AutoCompletionItemsAsyncInternalAsync(cancellationToken).ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> AutoCompletionItemsAsyncInternalAsync(CancellationToken cancellationToken)
            {
                var result = Parse(AutoCompletionInfo.NormalizedIdentifier);
                if (result == null)
                {
                    return null;
                }

                if (result.ShowKeyword)
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, result.SearchText,
                        AutoCompletionRequest.IdentifiersToInclude);
                }

                // Property segments were typed but the request excludes properties, so nothing is
                // offered.
                if (result.ShowProperties && AutoCompletionRequest.ExcludeProperties)
                {
                    return null;
                }

                if (result.ObjectType == null)
                {
                    return null;
                }

                var objectType = result.ObjectType.Value;
                // The navigation object is checked before the screen is loaded, so an unknown
                // screen id returns null without a screen load.
                var screenItem = _screenDesignService.GetNavigationObject(_screenId);

                if (screenItem == null)
                    return null;

                var screen = await _screenDesignService.GetScreenAsync(_screenId, cancellationToken).ConfigureAwait(false);

                // Only the screen named in the request is searched; no other screen is consulted.
                return objectType == ObjectType.Screen ? await GetScreenAutoCompletionItemsAsync(screen, result).ConfigureAwait(false)
                    : await GetGraphicObjectAutoCompletionItemsAsync(screen, result).ConfigureAwait(false);
            }

            private SearchParseResult Parse(string searchText)
            {
                // Splits the normalized identifier itself rather than the parameter; the only
                // caller passes the same value. Example: segments ["$Screen","Main","Vis"] give
                // ObjectType Screen, ObjectName "Main", ShowProperties true and SearchText "Vis".
                // Segments ["$GraphicObject","Bu"] give ObjectType GraphicObject with SearchText
                // "Bu" and no properties.
                var splitResult = AutoCompletionInfo.NormalizedIdentifier.SplitPropertyNames();

                //Still in first step
                //$*
                if (splitResult.Length == 1)
                {
                    //full item with $ sign.
                    return new SearchParseResult { ShowKeyword = true, SearchText = searchText };
                }

                ObjectType objectType;

                if (splitResult[0] == Keywords[0])
                {
                    objectType = ObjectType.Screen;
                }
                else if (splitResult[0] == Keywords[1])
                {
                    objectType = ObjectType.GraphicObject;
                }
                else
                {
                    // An unknown first segment such as "$Foo" yields null, which the caller turns
                    // into no items.
                    return null;
                }

                var result = new SearchParseResult { ObjectType = objectType };

                if (splitResult.Length > 2)
                {
                    result.ObjectName = splitResult[1];
                    result.ShowProperties = true;
                    // All segments from index 2 onward are recombined, so deeper paths are
                    // filtered as one property search text.
                    result.SearchText = splitResult.CombinePropertyNames(2);
                }
                else
                {
                    result.SearchText = splitResult[1];
                }

                return result;
            }

            private async Task<ICollection<AutoCompletionItem>> GetScreenAutoCompletionItemsAsync(PropertyObject screen,
                SearchParseResult result)
            {
                // Without property segments, the single screen is offered only if its name starts
                // with the search text, ignoring case; otherwise the result is null.
                if (!result.ShowProperties)
                {
                    //Not a screen with desired name.
                    return screen.Name.StartsWith(result.SearchText, StringComparison.OrdinalIgnoreCase) ? new[]
                    {
                        new AutoCompletionItem(screen.Name, screen.Type.ToString(),Kind.Information)
                    } : null;
                }

                // Property lookups need the exact, case-sensitive screen name, unlike the
                // case-insensitive prefix match above.
                if (screen.Name != result.ObjectName)
                {
                    return null;
                }

                return await CreatePropertyItemsAsync(screen, result.SearchText).ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> GetGraphicObjectAutoCompletionItemsAsync(PropertyObject screen,
                 SearchParseResult result)
            {
                // Includes the screen itself and every nested child and keeps only graphic
                // objects, so objects at any depth are found.
                var graphicObjects = screen.EnumerateSelfAndAllChildren().OfType<Domain.Core.ScreenDesign.GraphicObject>();

                if (!result.ShowProperties)
                {
                    // Returns a list, possibly empty, of objects whose names start with the search
                    // text ignoring case, each labeled with its SubType.
                    return graphicObjects.Where(o => o.Name.StartsWith(result.SearchText, StringComparison.OrdinalIgnoreCase)).
                        Select(o => new AutoCompletionItem(o.Name, o.SubType, Kind.Information)).ToList();
                }

                // The name match is exact and case-sensitive; if several objects share the name,
                // the first one in enumeration order supplies the properties.
                var graphicObject = graphicObjects.FirstOrDefault(o => o.Name == result.ObjectName);

                if (graphicObject == null)
                {
                    return null;
                }

                return await CreatePropertyItemsAsync(graphicObject, result.SearchText).ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> CreatePropertyItemsAsync(PropertyObject obj,
                string searchText)
            {
                // The object info carries the screen id along with the type, subtype and unique
                // id, and the statuses fetched for it are filtered by the property search text.
                var objectInfo = new ObjectInfo(obj.Type, obj.SubType, obj.UniqueId, _screenId);

                var propertyStatuses = await _conditionChecker.GetPropertiesWithStatusAsync(objectInfo, AutoCompletionRequest.StoreInfo).ConfigureAwait(false);

                return AutoCompletionHelper.FilterAndCreatePropertyItems(
                    PropertyDefinitionStore, obj.Type, obj.SubType, searchText, propertyStatuses);
            }
            #endregion
        }
    }
}
