/*
 * Finds the bindings that match a search and streams them back as reference items. SearchAsync
 * checks its argument and hands off to SearchCoreAsync. For language-table-text searches,
 * SearchCoreAsync first swaps in a search info built from the ids of matching language texts. It
 * then loads every binding, plus the language texts their first sources point at. Each binding
 * goes through PrimaryFilter, which excludes it, includes it at once, or defers it to a per-object
 * visibility check. Deferred bindings are registered in the validation context's cache during the
 * first pass and checked only after all directly included items have been yielded.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Binding searcher for the cross-reference search. All screen, content and script distinctions
    /// are resolved through the screen design service held in _screenDesignService.
    /// </summary>
    internal class BindingSearcher : ICrossReferenceSearcher<BindingSearchInfo>
    {
        private readonly IValidationContextFactory _validationContextFactory;
        private readonly IBindingServiceFactory _bindingServiceFactory;
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Resolved once in the constructor from the service factory without store info, and reused
        /// for every navigation lookup in scope checks and target paths.
        /// </summary>
        private readonly IScreenDesignService _screenDesignService;

        /// <summary>
        /// Maps the "all of a kind" scopes to the object types they accept. Graphic objects, local
        /// variables and script blocks found here must still pass the per-screen check. Scopes
        /// missing from this map are handled only through ScopeWithIds, or they accept nothing.
        /// </summary>
        private static readonly Dictionary<TargetScope, IReadOnlyCollection<ObjectType>> ScopeMappingDictionary = new Dictionary<TargetScope, IReadOnlyCollection<ObjectType>>()
        {
            {TargetScope.AllScreens, new List<ObjectType>{ObjectType.GraphicObject, ObjectType.LocalVariable, ObjectType.Screen, ObjectType.MasterScreen, ObjectType.Form}},
            {TargetScope.AllContents, new List<ObjectType>{ObjectType.Content, ObjectType.LocalVariable, ObjectType.GraphicObject}},
            {TargetScope.AllScripts, new List<ObjectType>{ObjectType.Block}},
            {TargetScope.Variables, new List<ObjectType>{ObjectType.Variable}},
            {TargetScope.Document, new List<ObjectType>{ObjectType.Action, ObjectType.ActionSet, ObjectType.Dictionary, ObjectType.DictionaryJson, ObjectType.DocumentContent}},
            {TargetScope.Service, new List<ObjectType>{ObjectType.REST, ObjectType.REST_Argument, ObjectType.REST_Header, ObjectType.ODataConnectionService, ObjectType.ODataMetadataService, ObjectType.SoapService, ObjectType.WsdlOperation}},
            {TargetScope.BusinessComponent, new List<ObjectType>{ObjectType.BusComp, ObjectType.Method}},
            {TargetScope.BusinessObject, new List<ObjectType>{ObjectType.BusObj}},
            {TargetScope.Pds, new List<ObjectType>{ObjectType.Pds, ObjectType.PlainPds, ObjectType.DataView}},
            {TargetScope.Converters, new List<ObjectType>{ObjectType.Converter}},
            {TargetScope.Alarm, new List<ObjectType>{ObjectType.Alarm}},
            {TargetScope.Logging, new List<ObjectType>{ObjectType.LoggingGroup, ObjectType.LoggingRecord}},
            {TargetScope.Query, new List<ObjectType>{ObjectType.Query, ObjectType.QueryForm}},
        };

        /// <summary>
        /// Scopes that name a specific screen, content or script group. For these, every binding is
        /// checked per scope item regardless of its object type.
        /// </summary>
        private static readonly HashSet<TargetScope> ScopeWithIds = new HashSet<TargetScope>
        {
            TargetScope.GlobalScripts,
            TargetScope.ScreenId,
            TargetScope.ContentId,
            TargetScope.ScriptScreenId,
            TargetScope.ScriptContentId,
        };

        /// <summary>
        /// Target properties reported without any visibility check. The lookup in PrimaryFilter
        /// builds its key from the binding's own subtype, so an entry applies only when
        /// TypeKey.Create of that object type and subtype equals the key stored here.
        /// </summary>
        private static readonly Dictionary<TypeKey, IReadOnlyCollection<string>> IgnoreConditionCheckList = new Dictionary<TypeKey, IReadOnlyCollection<string>>()
                                                                                                                {
                                                                                                                    {TypeKey.Create(ObjectType.Variable, null), new List<string>{"Value"}},
                                                                                                                };


        /// <summary>
        /// The screen design service is fetched only after serviceFactory has passed its null
        /// check, so the GetService call cannot run on a null factory.
        /// </summary>
        public BindingSearcher(IValidationContextFactory validationContextFactory, IBindingServiceFactory bindingServiceFactory, IServiceFactory serviceFactory)
        {
            _validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
            _bindingServiceFactory = bindingServiceFactory ?? throw new ArgumentNullException(nameof(bindingServiceFactory));
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _screenDesignService = serviceFactory.GetService<IScreenDesignService>();
        }

        /// <summary>
        /// Kept as a plain method wrapping the async iterator. This makes a null searchInfo throw
        /// when SearchAsync is called, instead of being deferred until the first enumeration.
        /// </summary>
        public IAsyncEnumerable<IReferenceItem> SearchAsync(SearchInfoBase searchInfo, CancellationToken cancellationToken = default)
        {
            if (searchInfo == null)
            {
                throw new ArgumentNullException(nameof(searchInfo));
            }

            return SearchCoreAsync(searchInfo, cancellationToken);
        }

        /// <summary>
        /// Collects the ids of language texts that match the search text either alone or as
        /// "Id:Text". For example, a text with Id 12 and text "Hello" is tested both as "Hello" and
        /// as "12:Hello". That second form is the same one CreateBindingReferenceItem writes into
        /// the source path. The ids are returned as invariant-culture strings, wrapped together
        /// with the original search info.
        /// </summary>
        private async Task<LanguageTextSearchInfo> GetLanguageIdsToSearch(BindingSearchInfo searchInfo, CancellationToken cancellationToken)
        {
            var languageService = _serviceFactory.GetService<ILanguageService>(searchInfo.StoreInfo);
            var languageTexts = await languageService.GetLanguageTextsForTableAsync(x => x.LanguageText.Like(searchInfo.SearchText, searchInfo.IsCaseSensitive) || (x.Id.ToString(CultureInfo.InvariantCulture) + ":" + x.LanguageText).Like(searchInfo.SearchText, searchInfo.IsCaseSensitive), cancellationToken: cancellationToken)
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            return new LanguageTextSearchInfo(searchInfo, languageTexts.Select(x => x.Id.ToString(CultureInfo.InvariantCulture)).ToList());
        }

        private async IAsyncEnumerable<IReferenceItem> SearchCoreAsync(SearchInfoBase searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var updatedSearchInfo = searchInfo;
            // Only language-text binding searches are rewritten into a search by text ids;
            // every other search info passes through unchanged.
            if (updatedSearchInfo is BindingSearchInfo bindingSearchInfo && bindingSearchInfo.BindingType == BindingType.LanguageTableText)
            {
                // From here on, the rewritten search info is what the binding service, the filters
                // and the reference items all receive.
                updatedSearchInfo = await GetLanguageIdsToSearch(bindingSearchInfo, cancellationToken).ConfigureAwait(false);
            }

            // Holds bindings whose property is not in the static visible list; they are only
            // reported if the validation cache later confirms the property.
            var conditionalBindings = new List<Binding>();
            // One validation context per search, scoped to the search's store. Its cache collects
            // requests for every deferred binding during the loop below.
            var validationContext = _validationContextFactory.CreateDefault(updatedSearchInfo.StoreInfo);
            // All bindings are loaded into memory before any filtering, so filtering starts only
            // after the binding service has been fully enumerated.
            var (bindings, languageTexts) = await GetBindingsAndIncludedLanguageTextsAsync(updatedSearchInfo, cancellationToken).ConfigureAwait(false);

            foreach (var binding in bindings)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var filterResult = PrimaryFilter(binding, updatedSearchInfo);
                if (filterResult == PrimaryFilterResult.Exclude)
                {
                    continue;
                }

                if (filterResult == PrimaryFilterResult.Include)
                {
                    yield return CreateBindingReferenceItem(binding, updatedSearchInfo, languageTexts);
                    continue;
                }

                conditionalBindings.Add(binding);
                // Registering the target here means every deferred binding has been requested from
                // the cache before the first GetAvailablePropertyNamesAsync call in the second
                // pass.
                validationContext.Cache.RequestToCache(binding.BindingTarget.ObjectId, binding.BindingTarget.ObjectType, binding.BindingTarget.ScreenId);
            }

            // With nothing deferred, the second pass and its property lookups are skipped.
            if (conditionalBindings.Count == 0)
            {
                yield break;
            }

            // Deferred items come after every directly included one, so the output order can
            // differ from the order in which bindings were loaded.
            await foreach (var referenceItem in EnumerateVisibleReferenceItems(updatedSearchInfo, conditionalBindings, languageTexts, validationContext, cancellationToken).ConfigureAwait(false))
            {
                yield return referenceItem;
            }
        }

        /// <summary>
        /// Returns the loaded bindings in service order, together with the language texts keyed by
        /// UniqueId for the language-text bindings among them.
        /// </summary>
        private async Task<(List<Binding> bindings, Dictionary<Guid, LanguageTextInfo> languageTexts)> GetBindingsAndIncludedLanguageTextsAsync(SearchInfoBase updatedSearchInfo, CancellationToken cancellationToken)
        {
            var bindingService = _bindingServiceFactory.CreateBindingService(updatedSearchInfo.StoreInfo);
            var bindings = new List<Binding>();

            var languageIds = new HashSet<Guid>();
            var languageTexts = new Dictionary<Guid, LanguageTextInfo>();

            await foreach (var binding in bindingService.GetBindingsAsync(updatedSearchInfo, cancellationToken).ConfigureAwait(false))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Only the first source of a language-text binding is read as a language-text unique
                // id; such bindings without sources would fail here on index 0.
                if (binding.Type == BindingType.LanguageTableText && binding.BindingSources[0].ObjectId.HasValue)
                {
                    // The HashSet keeps each referenced language text id once, even when many
                    // bindings point at the same text.
                    languageIds.Add(binding.BindingSources[0].ObjectId.Value);
                }

                bindings.Add(binding);
            }

            // The language table is queried only when some language-text binding carries an id;
            // otherwise the empty dictionary is returned.
            if (languageIds.Any())
            {
                var languageService = _serviceFactory.GetService<ILanguageService>(updatedSearchInfo.StoreInfo);
                // Only texts whose UniqueId was collected above are fetched, in a single query.
                // They are keyed by UniqueId to match the source ObjectId used in
                // CreateBindingReferenceItem.
                languageTexts = await languageService.GetLanguageTextsForTableAsync(x => languageIds.Contains(x.UniqueId), cancellationToken: cancellationToken)
                    .ToDictionaryAsync(x => x.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);
            }

            return (bindings, languageTexts);
        }

        /// <summary>
        /// Second pass: keeps the deferred bindings, in their original order, whose target property
        /// appears in the cached list of available property names for that exact object.
        /// </summary>
        private async IAsyncEnumerable<IReferenceItem> EnumerateVisibleReferenceItems(SearchInfoBase searchInfo, IList<Binding> bindings, Dictionary<Guid, LanguageTextInfo> languageTexts, IValidationContext validationContext, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IReferenceItem referenceItem = null;
            foreach (var bindingItem in bindings)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (await IsPropertyVisibleAsync(bindingItem, validationContext).ConfigureAwait(false))
                {
                    referenceItem = CreateBindingReferenceItem(bindingItem, searchInfo, languageTexts);

                    yield return referenceItem;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order. The subtype, scope and expression-source exclusions come
        /// first, so a binding on the ignore list is still dropped when it is out of scope. Only
        /// bindings that survive all of them are included or deferred.
        /// </summary>
        private PrimaryFilterResult PrimaryFilter(Binding binding, SearchInfoBase searchInfo)
        {
            // Ordinal comparison, so only the exact, case-matching subtype "NavigationSwitch" is
            // excluded.
            if ("NavigationSwitch".Equals(binding.BindingTarget.SubType, StringComparison.Ordinal))
            {
                return PrimaryFilterResult.Exclude;
            }

            if (!IsBindingIsInSearchScope(binding, searchInfo))
            {
                return PrimaryFilterResult.Exclude;
            }

            // For expression searches, a variable's "Source" binding is left out of the
            // results.
            if (searchInfo is BindingSearchInfo bindingSearchInfo
                && bindingSearchInfo.BindingType == BindingType.Expression
                && binding.BindingTarget.ObjectType == ObjectType.Variable
                && binding.BindingTarget.PropertyFullName == "Source")
            {
                return PrimaryFilterResult.Exclude;
            }

            // Listed properties skip the visibility check entirely and are always reported; for
            // example a variable's "Value" binding is included even though it may not be in
            // the visible-property list.
            if (IgnoreConditionCheckList.TryGetValue(TypeKey.Create(binding.BindingTarget.ObjectType, binding.BindingTarget.SubType), out var propertyList) && propertyList.Contains(binding.BindingTarget.PropertyFullName))
            {
                return PrimaryFilterResult.Include;
            }

            // A property missing from the static visible list is deferred, not excluded. The
            // per-object check in EnumerateVisibleReferenceItems decides whether it is reported.
            if (!VisiblePropertyList.GetVisibleProperties(binding.BindingTarget.ObjectType, binding.BindingTarget.SubType).Contains(binding.BindingTarget.PropertyFullName))
            {
                return PrimaryFilterResult.PerformConditionalFilter;
            }

            return PrimaryFilterResult.Include;
        }

        private bool IsBindingIsInSearchScope(Binding binding, SearchInfoBase searchInfo)
        {
            // A binding is in scope if any scope parameter accepts it. Id-based scopes always
            // check the concrete screen; mapped scopes accept by object type, except graphic
            // objects, local variables and script blocks, which must also pass the per-screen
            // check because they live on a screen.
            var res = searchInfo.ScopeParameters.Any(scopeItem =>
                (ScopeWithIds.Contains(scopeItem.TargetScope) && IsBindingIsInSearchScope(binding, scopeItem))
                    || (ScopeMappingDictionary.TryGetValue(scopeItem.TargetScope, out var scopeObjectTypes)
                        && scopeObjectTypes.Contains(binding.BindingTarget.ObjectType)
                        && (binding.BindingTarget.ObjectType != ObjectType.GraphicObject && binding.BindingTarget.ObjectType != ObjectType.Block && binding.BindingTarget.ObjectType != ObjectType.LocalVariable
                        || IsBindingIsInSearchScope(binding, scopeItem))));

            // Bindings rejected above, or without a screen id, stop here. A binding on a screen
            // must also match a scope of the same screen kind below.
            if (!res || !binding.BindingTarget.ScreenId.HasValue)
            {
                return res;
            }

            // Example: an Action binding with a screen id, searched with only the Document scope,
            // passes the mapping test above. It is then rejected here, because neither a screen
            // nor a content scope is present.
            if (binding.BindingTarget.ObjectType != ObjectType.Block)
            {
                return IsContent(binding.BindingTarget.ScreenId.Value)
                    ? searchInfo.ScopeParameters.Any(x => x.TargetScope == TargetScope.ContentId || x.TargetScope == TargetScope.AllContents)
                    : searchInfo.ScopeParameters.Any(x => x.TargetScope == TargetScope.ScreenId || x.TargetScope == TargetScope.AllScreens);
            }

            // Script blocks split three ways: global scripts match AllScripts or GlobalScripts;
            // non-global scripts on a content match AllScripts or ScriptContentId; on any other
            // screen, AllScripts or ScriptScreenId.
            return !ScriptBlockHelper.IsGlobalScript(binding.BindingTarget.ScreenId.Value)
                ? IsContent(binding.BindingTarget.ScreenId.Value)
                    ? searchInfo.ScopeParameters.Any(x => x.TargetScope == TargetScope.AllScripts || x.TargetScope == TargetScope.ScriptContentId)
                    : searchInfo.ScopeParameters.Any(x => x.TargetScope == TargetScope.AllScripts || x.TargetScope == TargetScope.ScriptScreenId)
                : searchInfo.ScopeParameters.Any(x => x.TargetScope == TargetScope.AllScripts || x.TargetScope == TargetScope.GlobalScripts);
        }

        /// <summary>
        /// The global script id is never a content and needs no lookup. An id with no navigation
        /// object also counts as not a content.
        /// </summary>
        private bool IsContent(Guid screenId)
        {
            if (screenId == ScriptBlockHelper.GlobalScriptId)
            {
                return false;
            }

            var navigationObject = _screenDesignService.GetNavigationObject(screenId);
            return navigationObject != null && navigationObject.ObjectType == ObjectType.Content;
        }

        /// <summary>
        /// Every type other than a script block, including types reached through id-based scopes,
        /// is judged by the graphic-object rules.
        /// </summary>
        private bool IsBindingIsInSearchScope(Binding binding, ScopeParameterItem scopeItem)
        {
            if (binding.BindingTarget.ObjectType != ObjectType.Block)
            {
                return IsGraphicObjectIsInScope(binding, scopeItem);
            }

            return IsScriptBlockIsInScope(binding, scopeItem);
        }

        /// <summary>
        /// AllScreens and AllContents accept a script block according to the kind of screen it sits
        /// on, and the id scopes compare the block's screen with the scope's target.
        /// </summary>
        private bool IsScriptBlockIsInScope(Binding binding, ScopeParameterItem scopeItem)
        {
            // AllScripts accepts every script block; scopes not listed here reject it.
            return scopeItem.TargetScope switch
            {
                TargetScope.AllScreens => IsScreenInScope(binding),
                TargetScope.ScriptScreenId => IsScreenInScope(scopeItem, binding, NavigationRootFolderType.Screen),
                TargetScope.AllContents => IsContentInScope(binding),
                TargetScope.ScriptContentId => IsScreenInScope(scopeItem, binding, NavigationRootFolderType.Content),
                TargetScope.AllScripts => true,
                TargetScope.GlobalScripts => binding.BindingTarget.ScreenId.HasValue && ScriptBlockHelper.IsGlobalScript(binding.BindingTarget.ScreenId.Value),
                _ => false
            };
        }

        /// <summary>
        /// Only screen and content scopes can accept a graphic object; a script scope such as
        /// GlobalScripts always rejects it.
        /// </summary>
        private bool IsGraphicObjectIsInScope(Binding binding, ScopeParameterItem scopeItem)
        {
            return scopeItem.TargetScope switch
            {
                TargetScope.AllScreens => IsScreenInScope(binding),
                TargetScope.AllContents => IsContentInScope(binding),
                TargetScope.ContentId => IsScreenInScope(scopeItem, binding, NavigationRootFolderType.Content),
                TargetScope.ScreenId => IsScreenInScope(scopeItem, binding, NavigationRootFolderType.Screen),
                _ => false
            };
        }

        /// <summary>
        /// Looks up the scope's TargetId only within the given root folder. If the id is not found
        /// there, the result is false, so a ScreenId scope whose target is a content never matches.
        /// Otherwise the binding's screen id must equal that object's UniqueId.
        /// </summary>
        private bool IsScreenInScope(ScopeParameterItem scopeItem, Binding binding, NavigationRootFolderType folderType)
        {
            if (_screenDesignService.GetNavigationObjectByIds(new[] { scopeItem.TargetId }, folderType).TryGetValue(scopeItem.TargetId, out var navigationObject))
            {
                return binding.BindingTarget.ScreenId == navigationObject.UniqueId;
            }

            return false;
        }

        /// <summary>
        /// Both screens and master screens count as screens for the AllScreens scope.
        /// </summary>
        private bool IsScreenInScope(Binding binding)
        {
            var objectType = _screenDesignService.GetNavigationObject(binding.BindingTarget.ScreenId.Value).ObjectType;
            return objectType == ObjectType.Screen || objectType == ObjectType.MasterScreen;
        }

        private bool IsContentInScope(Binding binding)
        {
            return _screenDesignService.GetNavigationObject(binding.BindingTarget.ScreenId.Value).ObjectType == ObjectType.Content;
        }

        /// <summary>
        /// Asks the validation cache for the property names available on this particular target
        /// object and screen. The result is true only when the binding's full property name is
        /// among them.
        /// </summary>
        private static async Task<bool> IsPropertyVisibleAsync(Binding binding, IValidationContext context)
        {
            return (await context.Cache.GetAvailablePropertyNamesAsync(binding.BindingTarget.ObjectType, binding.BindingTarget.SubType, binding.BindingTarget.ObjectId, binding.BindingTarget.ScreenId).ConfigureAwait(false)).Contains(binding.BindingTarget.PropertyFullName);
        }

        /// <summary>
        /// Builds the reference item that is reported. Target fields are copied from the binding,
        /// and the source path is chosen by search kind and binding type.
        /// </summary>
        private IReferenceItem CreateBindingReferenceItem(Binding binding, SearchInfoBase searchInfo, Dictionary<Guid, LanguageTextInfo> languageTexts)
        {
            string sourcePath;

            // In a converter search, the converter name stands in for the source path whenever the
            // binding has one.
            if (searchInfo is BindingConverterSearchInfo && !string.IsNullOrEmpty(binding.ConverterName))
            {
                sourcePath = binding.ConverterName;
            }
            else
            {
                // A language-text binding whose text was loaded shows as "Id:Text", for example
                // "12:Hello". In any other case, including a text missing from the dictionary, the
                // raw binding text is used.
                sourcePath = binding.Type == BindingType.LanguageTableText && binding.BindingSources[0].ObjectId.HasValue && languageTexts.TryGetValue(binding.BindingSources[0].ObjectId.Value, out var languageText)
                    ? languageText.Id.ToString(CultureInfo.InvariantCulture) + ":" + languageText.LanguageText
                    : binding.BindingText;
            }

            var targetPath = GetTargetPath(binding);

            var result = new BindingReferenceItem
            {
                BindingId = binding.Id,
                BindingObjectType = binding.Type.ToString(),
                ParentIds = binding.BindingTarget.ParentIds,
                TargetId = binding.BindingTarget.ObjectId,
                TargetType = binding.BindingTarget.ObjectType.ToString(),
                TargetSubType = binding.BindingTarget.SubType,
                TargetPath = targetPath,
                TargetPropertyName = binding.BindingTarget.PropertyFullName,
                SourcePath = sourcePath,
            };
            // Adds one (full name, type name) pair per binding source, in source order.
            result.BindingSourceInfo.AddRange(binding.BindingSources.Select(source => ValueTuple.Create(source.ObjectFullName, source.ObjectType.ToString())));

            return result;
        }

        /// <summary>
        /// Prefixes the object and property path with the screen name for screen element types that
        /// have a screen id. Global scripts use the global script name instead of a navigation
        /// lookup.
        /// </summary>
        private string GetTargetPath(Binding binding)
        {
            string screenName = null;

            if (binding.BindingTarget.ScreenId.HasValue && binding.BindingTarget.ObjectType.IsScreenElementType())
            {
                screenName = ScriptBlockHelper.IsGlobalScript(binding.BindingTarget.ScreenId.Value)
                    ? ScriptBlockHelper.GlobalScriptName
                    : _screenDesignService.GetNavigationObject(binding.BindingTarget.ScreenId.Value).Name;

                // In text script mode, a script block's binding points at the screen's whole
                // script editor instead of at a dotted object path.
                if (ScriptModeConfiguration.IsTextScriptMode && binding.BindingTarget.ObjectType == ObjectType.Block)
                {
                    return screenName + " Editor";
                }
            }

            // Empty parts are dropped. For example, a binding with no screen name, object "Var1"
            // and property "Value" yields "Var1.Value".
            return CombinePath(screenName, binding.BindingTarget.ObjectFullName, binding.BindingTarget.PropertyFullName);
        }

        /// <summary>
        /// Joins the non-empty parts with '.', so a null screen name or property leaves no leading,
        /// trailing or doubled dots.
        /// </summary>
        private static string CombinePath(params string[] paths)
        {
            return string.Join('.'.ToString(), paths.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// Outcome of PrimaryFilter: drop the binding, report it at once, or defer it to the
        /// per-object visibility check.
        /// </summary>
        private enum PrimaryFilterResult
        {
            Exclude = 0,
            Include = 1,
            PerformConditionalFilter = 2
        }
    }
}
