/*
 * Chooses the searchers that look for non-binding references within one scope, covering either
 * direct text or security levels. GetSearchers sends SecurityLevel searches to
 * GetSecurityLevelSearchers. Every other search type goes to a table keyed by the scope's
 * TargetScope. Each entry builds new searchers from the store info and the four dependencies held
 * by this class. Some scopes get several searchers, one per object type, so callers receive a list
 * and must run each searcher in it. A scope with no entry in the chosen table gives null instead
 * of a list.
 */
using System;
using System.Collections.Generic;

using Domain.Core.Common;

using Domain.Core.ValidationSystem;
using Domain.Core.AlarmManagement;
using Domain.Core.RecipeManagement;
using Domain.Core.VariableManagement;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Has no state besides the four readonly dependencies, and building searchers does not change
    /// them, so repeated calls on one instance are independent.
    /// </summary>
    internal class NonBindingSearcherFactory
    {
        /// <summary>
        /// Passed to every searcher built in either table.
        /// </summary>
        private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;
        /// <summary>
        /// Every direct-text searcher gets this field. Among the security-level searchers, only
        /// SecurityLevelInUserGroupSearcher takes it directly. The rest take the method's
        /// serviceFactory parameter, which GetSearchers fills from this same field.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Passed to every searcher built in either table.
        /// </summary>
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// Only the specialised searchers receive this. The generic
        /// NonBindingSearcherBase&lt;TModel, TService&gt; entries and LoggingDirectTextSearcher are
        /// built without it.
        /// </summary>
        private readonly IConditionChecker _conditionChecker;

        /// <summary>
        /// Stores the dependencies without null checks. Nothing is built until GetSearchers runs.
        /// </summary>
        public NonBindingSearcherFactory(ISourceInfoProviderFactory sourceInfoProviderFactory,
                              IServiceFactory serviceFactory,
                              IAppEnvService appEnvService,
                              IConditionChecker conditionChecker)
        {
            _sourceInfoProviderFactory = sourceInfoProviderFactory;
            _serviceFactory = serviceFactory;
            _appEnvService = appEnvService;
            _conditionChecker = conditionChecker;
        }
        /// <summary>
        /// Returns a new array on each call, typed as IList, with one to five searchers, or null
        /// for a scope not in the table. Because the result is an array, adding or removing items
        /// through IList throws NotSupportedException. For example, TargetScope.Recipe gives five
        /// generic searchers over IRecipeService, one each for RecipeControl, Ingredient,
        /// RecipeFamily, RecipeGroup and Recipe. TargetScope.Variables gives a single Variable
        /// searcher.
        /// </summary>
        public IList<NonBindingSearcherBase> GetSearchers(ScopeParameterItem scope,
                                            NonBindingSourceType searchType,
                                            StoreInfo storeInfo,
                                            Guid? screenId = null)
        {
            // Checked before the scope table. A SecurityLevel search therefore never reaches the
            // direct-text searchers, even for scopes that appear in both tables, such as ScreenId
            // or AllScreens.
            if (searchType == NonBindingSourceType.SecurityLevel)
            {
                // The field is passed as the serviceFactory argument, so both tables use the same
                // factory.
                return GetSecurityLevelSearchers(scope, storeInfo, _serviceFactory);
            }

            // Target and Security appear only in the security-level table, so a direct-text search
            // on them falls to the default and returns null. SystemKeypad yields two
            // SystemPadDirectTextSearcher instances that differ only in the ObjectType they
            // search, string first and then numeric. Alarm yields one searcher for alarms and one
            // for alarm groups, both over IAlarmService. The order of entries in each array is the
            // order in which a caller that loops over the list will run them.
            return scope.TargetScope switch
            {
                // Variable
                TargetScope.Variables => new NonBindingSearcherBase[]
                {
                    new NonBindingSearcherBase<Variable, IVariableService>(storeInfo, _sourceInfoProviderFactory,
                    _appEnvService, _serviceFactory, ObjectType.Variable),
                },
                TargetScope.Converters => new NonBindingSearcherBase[]
                {
                    new ConverterDirectTextSearcher(storeInfo, _sourceInfoProviderFactory, _appEnvService, _serviceFactory,_conditionChecker),
                },
                TargetScope.Logging => new NonBindingSearcherBase[]
                {
                    new LoggingDirectTextSearcher(storeInfo, _sourceInfoProviderFactory,
                        _appEnvService, _serviceFactory, ObjectType.LoggingGroup),
                },
                TargetScope.Language => new NonBindingSearcherBase[]
                {
                    new LanguageDirectTextSearcher(storeInfo,
                        _serviceFactory, _sourceInfoProviderFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.ScreenId => new NonBindingSearcherBase[]
                {
                    new ScreenIdDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.ContentId => new NonBindingSearcherBase[]
                {
                    new ContentIdDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.AllScreens => new NonBindingSearcherBase[]
                {
                    new AllScreensDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.AllContents => new NonBindingSearcherBase[]
                {
                    new AllContentsDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.AllScripts => new NonBindingSearcherBase[]
                {
                    new AllScriptsDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.GlobalScripts => new NonBindingSearcherBase[]
                {
                    new GlobalScriptsDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.ScriptScreenId => new NonBindingSearcherBase[]
                {
                    new ScriptScreenIdDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },
                TargetScope.ScriptContentId => new NonBindingSearcherBase[]
                {
                    new ScriptContentIdDirectTextSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },

                TargetScope.SystemKeypad => new NonBindingSearcherBase[]
                {
                     new SystemPadDirectTextSearcher(storeInfo , _sourceInfoProviderFactory,
                        _appEnvService, _serviceFactory, _conditionChecker, ObjectType.SystemStringKeypad),
                     new SystemPadDirectTextSearcher(storeInfo , _sourceInfoProviderFactory,
                        _appEnvService, _serviceFactory, _conditionChecker, ObjectType.SystemNumericKeypad),
                },
                TargetScope.Recipe => new NonBindingSearcherBase[]
                {
                    new NonBindingSearcherBase<RecipeControl, IRecipeService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.RecipeControl),
                    new NonBindingSearcherBase<Ingredient, IRecipeService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.Ingredient),
                    new NonBindingSearcherBase<RecipeFamily, IRecipeService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.RecipeFamily),
                    new NonBindingSearcherBase<RecipeGroup, IRecipeService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.RecipeGroup),
                    new NonBindingSearcherBase<Core.RecipeManagement.Recipe, IRecipeService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.Recipe),
                },
                TargetScope.Alarm => new NonBindingSearcherBase[]
                {
                    new NonBindingSearcherBase<AlarmObject, IAlarmService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.Alarm),
                    new NonBindingSearcherBase<AlarmGroup, IAlarmService>(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, ObjectType.AlarmGroup),
                },

                _ => null,
            };
        }

        /// <summary>
        /// Covers six scopes, each with exactly one searcher. ScreenId, ContentId, AllScreens and
        /// AllContents also appear in the direct-text table, but here they map to security-level
        /// classes. SecurityLevelInUserGroupSearcher takes its constructor arguments in a different
        /// order from the other entries, with the app environment service before the service
        /// factory. Check the argument order when editing that entry.
        /// </summary>
        private IList<NonBindingSearcherBase> GetSecurityLevelSearchers(ScopeParameterItem scope,
                                                              StoreInfo storeInfo,
                                                              IServiceFactory serviceFactory)
        {
            // Any scope not listed, such as Variables, Logging, Recipe or Alarm, returns null for
            // a SecurityLevel search.
            return scope.TargetScope switch
            {
                TargetScope.ScreenId => new NonBindingSearcherBase[]
                {
                    new ScreenIdSecurityLevelSearcher(storeInfo, _sourceInfoProviderFactory, serviceFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.ContentId => new NonBindingSearcherBase[]
                {
                    new ContentIdSecurityLevelSearcher(storeInfo, _sourceInfoProviderFactory, serviceFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.AllScreens => new NonBindingSearcherBase[]
                {
                     new AllScreenSecurityLevelSearcher(storeInfo, _sourceInfoProviderFactory, serviceFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.AllContents => new NonBindingSearcherBase[]
                {
                    new AllContentsSecurityLevelSearcher(storeInfo, _sourceInfoProviderFactory, serviceFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.Target => new NonBindingSearcherBase[]
                {
                    new TargetSecurityLevelSearcher(storeInfo, _sourceInfoProviderFactory, serviceFactory, _appEnvService, _conditionChecker),
                },
                TargetScope.Security => new NonBindingSearcherBase[]
                {
                    new SecurityLevelInUserGroupSearcher(storeInfo,
                        _sourceInfoProviderFactory, _appEnvService, _serviceFactory, _conditionChecker),
                },

                _ => null
            };
        }
    }
}
