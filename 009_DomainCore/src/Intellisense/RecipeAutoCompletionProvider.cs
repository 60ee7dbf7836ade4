/*
 * Offers auto-completion for dotted recipe paths that start with one of two keywords, and only in
 * the project store for three binding types. For each request the outer provider builds a nested
 * core object from the service factory, the request and the completion info. That core splits the
 * normalized identifier on dots into a parse result. From it, the core returns keyword items,
 * queries the recipe service for names that start with the typed text, or returns property items
 * for an object that exists. Ingredient paths resolve family, then group, then ingredient, each
 * lookup scoped by the previous id. A null result means the path did not resolve or properties
 * were excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Intellisense.Internals;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.RecipeManagement;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Intellisense
{
    internal partial class RecipeAutoCompletionProvider : AutoCompletionProviderBase
    {
        #region Fields

        private readonly IServiceFactory _serviceFactory;

        /// <summary>
        /// These keywords are listed when nothing is typed and are used to validate the first path
        /// segment. IsRecipeControl compares against its own literal, so renaming an entry here
        /// also means changing that comparison.
        /// </summary>
        private static readonly string[] Keywords = new[] {"$RecipeControl", "$Ingredient"};
        /// <summary>
        /// These are segment counts after splitting on dots. For example, "$Ingredient.Fam.Grp" has
        /// three segments and completes a group name inside family "Fam".
        /// </summary>
        private const int IndexTwo = 2;
        private const int IndexThree = 3;
        private const int IndexFour = 4;

        public override string ProviderName => "Recipe";

        #endregion

        #region Constructors

        internal RecipeAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            // Fails at construction so a missing factory is not first hit later, when a completion
            // core is created.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Recipe completion is offered only for the project store.
        /// </summary>
        public override bool CanUseInStore(StoreType storeType)
        {
            return storeType == StoreType.Project;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            return bindingType == BindingType.Recipe || bindingType == BindingType.Expression || bindingType == BindingType.DataPanel;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            // A fresh core is built per request, so its request, info and recipe service are never
            // shared between requests.
            return new RecipeAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        #endregion

        #region Embedded Types

        private sealed partial class RecipeAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            private readonly IRecipeService _recipeService;

            #region Constructors

            public RecipeAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
                : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                // The recipe service is resolved against the request's store, so every lookup
                // below queries that store.
                _recipeService = serviceFactory.GetService<IRecipeService>(autoCompletionRequest.StoreInfo);
            }

            #endregion

            #region Methods

            public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                // With no identifier typed, every keyword is offered; null is passed as the filter
                // text.
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, null, AutoCompletionRequest.IdentifiersToInclude);
                }

                var parseResult = ParseText(AutoCompletionInfo.NormalizedIdentifier);

                // Null here means the first segment was not an allowed keyword, so no items are
                // offered.
                if (parseResult == null)
                {
                    return null;
                }

                // This check runs before the keyword branch. Property-level paths yield nothing
                // when the caller asked to exclude properties.
                if (parseResult.ShowProperties && AutoCompletionRequest.ExcludeProperties)
                {
                    return null;
                }

                // A single segment is still a partial keyword, so the keywords are filtered by
                // what was typed.
                if (parseResult.ShowKeyword)
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, parseResult.SearchText, AutoCompletionRequest.IdentifiersToInclude);
                }

                return await GetRecipeAutoCompleteItems(parseResult, cancellationToken).ConfigureAwait(false);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Worked example: "$Ingredient.Fam.Grp.Ing.Va" has five segments and takes the default
            /// branch, giving FamilyName "Fam", GroupName "Grp", IngredientName "Ing" and
            /// SearchText combined from index 4 on. A trailing dot, as in "$RecipeControl.", yields
            /// an empty last segment, so the prefix filter matches every name.
            /// </summary>
            private RecipeParseResult ParseText(string searchText)
            {
                var searchItems = searchText.Split('.');

                if (searchItems.Length == 1)
                {
                    return new RecipeParseResult { ShowKeyword = true, SearchText = searchText };
                }

                var keyword = searchItems[0];

                // The check also receives the request, so whether a keyword is allowed can depend
                // on the request and not only on the keyword list.
                if (!IsValidKeyword(keyword))
                {
                    return null;
                }

                // Recipe controls have one naming level. Two segments complete a control name, and
                // three or more complete properties of the control named in the second segment.
                if (IsRecipeControl(keyword))
                {
                    return searchItems.Length == IndexTwo 
                        ? new RecipeParseResult { ObjectType = ObjectType.RecipeControl, SearchText = searchItems[1] }
                        : new RecipeParseResult
                        {
                            ObjectType = ObjectType.RecipeControl,
                            ControlName = searchItems[1],
                            SearchText = searchItems.CombinePropertyNames(IndexTwo),
                            ShowProperties = true
                        };
                }

                // Every other allowed keyword is treated as an ingredient path, and the segment
                // count picks the level being completed.
                switch (searchItems.Length)
                {
                    case IndexTwo:
                        return new RecipeParseResult {ObjectType = ObjectType.RecipeFamily, SearchText = searchItems[1]};

                    case IndexThree:
                        return new RecipeParseResult { ObjectType = ObjectType.RecipeGroup, FamilyName = searchItems[1], SearchText = searchItems[2] };

                    case IndexFour:
                        return new RecipeParseResult { ObjectType = ObjectType.Ingredient, FamilyName = searchItems[1], GroupName = searchItems[2], SearchText = searchItems[3] };

                    default:
                        return new RecipeParseResult
                        {
                            ObjectType = ObjectType.Ingredient,
                            FamilyName = searchItems[1],
                            GroupName = searchItems[2],
                            IngredientName = searchItems[3],
                            SearchText = searchItems.CombinePropertyNames(IndexFour),
                            ShowProperties = true
                        };
                }
            }

            private bool IsValidKeyword(string keyword)
            {
                return AutoCompletionHelper.IsKeywordAllowed(Keywords, keyword, AutoCompletionRequest);
            }

            /// <summary>
            /// An unmatched object type yields an empty list, which differs from the null returned
            /// when a named family, group, ingredient or control is not found.
            /// </summary>
            private Task<ICollection<AutoCompletionItem>> GetRecipeAutoCompleteItems(RecipeParseResult parseResult, CancellationToken cancellationToken)
            {
                return parseResult.ObjectType switch
                {
                    ObjectType.RecipeControl => GetRecipeControlAutoCompletionItems(parseResult, cancellationToken),
                    ObjectType.RecipeFamily => GetRecipeFamilyAutoCompletionItems(parseResult, cancellationToken),
                    ObjectType.RecipeGroup => GetRecipeGroupAutoCompletionItems(parseResult, cancellationToken),
                    ObjectType.Ingredient => GetIngredientAutoCompletionItems(parseResult, cancellationToken),
                    _ => Task.FromResult<ICollection<AutoCompletionItem>>(Array.Empty<AutoCompletionItem>())
                };
            }

            private Task<ICollection<AutoCompletionItem>> GetRecipeControlAutoCompletionItems(RecipeParseResult parseResult, CancellationToken cancellationToken)
            {
                if (parseResult.ShowProperties)
                {
                    return GetRecipeControlProperties(parseResult.ControlName, parseResult.SearchText, cancellationToken);
                }
                
                // The trailing "%" makes this a starts-with match on the typed text. The query is
                // only described here and runs when ToAutoCompletionItems enumerates it.
                var names = _recipeService.GetByFilterAsync<RecipeControl, string>(c => EF.Functions.LikeEx(c.Name, parseResult.SearchText + "%"), c => c.Name, cancellationToken);
                return ToAutoCompletionItems(ObjectType.RecipeControl, names, cancellationToken);
            }

            private Task<ICollection<AutoCompletionItem>> GetRecipeFamilyAutoCompletionItems(RecipeParseResult parseResult, CancellationToken cancellationToken)
            {
                var names = _recipeService.GetByFilterAsync<RecipeFamily, string>(f => EF.Functions.LikeEx(f.Name, parseResult.SearchText + "%"), f => f.Name, cancellationToken);
                return ToAutoCompletionItems(ObjectType.RecipeFamily, names, cancellationToken);
            }

            private async Task<ICollection<AutoCompletionItem>> GetRecipeGroupAutoCompletionItems(RecipeParseResult parseResult, CancellationToken cancellationToken)
            {
                // The family is matched by exact name and the first id found is used. A missing
                // family ends the lookup with null instead of listing groups.
                var familyId = await _recipeService.GetByFilterAsync<RecipeFamily, Guid?>(f => f.Name == parseResult.FamilyName, 
                                                                                          f => f.UniqueId, 
                                                                                          cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                if (familyId == null)
                {
                    return null;
                }

                // Group names are restricted to the resolved family, so groups with the same name
                // in other families are not offered.
                var names = _recipeService.GetByFilterAsync<RecipeGroup, string>(g => EF.Functions.LikeEx(g.Name, parseResult.SearchText + "%") && g.FamilyId == familyId,
                                                                               g => g.Name,
                                                                               cancellationToken);
                return await ToAutoCompletionItems(ObjectType.RecipeGroup, names, cancellationToken).ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> GetIngredientAutoCompletionItems(RecipeParseResult parseResult, CancellationToken cancellationToken)
            {
                // This resolves the family first, the same way as group completion, because the
                // group lookup below needs its id.
                var familyId = await _recipeService.GetByFilterAsync<RecipeFamily, Guid?>(f => f.Name == parseResult.FamilyName,
                                                                                          f => f.UniqueId,
                                                                                          cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                if (familyId == null)
                {
                    return null;
                }

                // The group is looked up by exact name within that family, so the ingredient level
                // is reached only when both names exist.
                var groupId = await _recipeService.GetByFilterAsync<RecipeGroup, Guid?>(g => g.Name == parseResult.GroupName && g.FamilyId == familyId,
                                                                                        g => g.UniqueId,
                                                                                        cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                if (groupId == null)
                {
                    return null;
                }

                if (parseResult.ShowProperties)
                {
                    // This only confirms that the ingredient exists in the group. The offered
                    // properties come from the property definitions for the Ingredient type, not
                    // from this ingredient's data.
                    var ingredientId = await _recipeService.GetByFilterAsync<Ingredient, Guid?>(i => i.Name == parseResult.IngredientName && i.GroupId == groupId,
                            i => i.UniqueId,
                            cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                    return ingredientId == null
                        ? null :
                        AutoCompletionHelper.FilterAndCreatePropertyItems(PropertyDefinitionStore, ObjectType.Ingredient, null, parseResult.SearchText);
                }

                // Ingredient names are prefix-matched and limited to the resolved group.
                var names = _recipeService.GetByFilterAsync<Ingredient, string>(i => EF.Functions.LikeEx(i.Name, parseResult.SearchText + "%") && i.GroupId == groupId,
                    i => i.Name,
                    cancellationToken);
                return await ToAutoCompletionItems(ObjectType.Ingredient, names, cancellationToken).ConfigureAwait(false);
            }

            private static async Task<ICollection<AutoCompletionItem>> ToAutoCompletionItems(ObjectType objectType, IAsyncEnumerable<string> names, CancellationToken cancellationToken)
            {
                // The item type label is the enum member name, for example "RecipeGroup" for group
                // completions.
                var typeName = objectType.ToString();

                // Enumerating the async sequence here is what actually executes the recipe service
                // query.
                var autoCompletionItems = await names.Select(n => new AutoCompletionItem(n, typeName), cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);

                return autoCompletionItems;
            }

            private async Task<ICollection<AutoCompletionItem>> GetRecipeControlProperties(string objectName, string propertySearchText, CancellationToken cancellationToken)
            {
                // Projecting each match to true only serves the existence test. AnyAsync stops at
                // the first matching control.
                var isValidObject = await _recipeService.GetByFilterAsync<RecipeControl, bool>(c => c.Name == objectName, c => true, cancellationToken).AnyAsync(cancellationToken).ConfigureAwait(false);

                // Property items are offered only when the named control exists, filtered by the
                // text after the control name.
                return !isValidObject ? null : AutoCompletionHelper.FilterAndCreatePropertyItems(PropertyDefinitionStore, ObjectType.RecipeControl, null, propertySearchText);
            }

            private static bool IsRecipeControl(string keyword)
            {
                // The comparison is ordinal and case-sensitive, so "$recipecontrol" falls through
                // to the ingredient-path handling if the keyword check allowed it.
                return "$RecipeControl".Equals(keyword, StringComparison.Ordinal);
            }

            #endregion
        }

        /// <summary>
        /// This holds the path segments already typed before the segment being completed.
        /// ControlName is used only for recipe controls, and IngredientName only when properties
        /// are shown.
        /// </summary>
        private sealed class RecipeParseResult : ParseResult
        {
            public string ControlName { get; set; }

            public string FamilyName { get; set; }

            public string GroupName { get; set; }

            public string IngredientName { get; set; }
        }

        #endregion
    }
}
