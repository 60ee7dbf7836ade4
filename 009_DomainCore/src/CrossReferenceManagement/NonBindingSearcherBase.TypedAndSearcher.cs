/*
 * Finds cross-reference items by text for one model and service type, and fans a search out over
 * scope parameters. The generic searcher turns the search text into a LIKE filter over the
 * searchable properties. It runs that filter through the service from the factory and passes the
 * matching objects to the base class, which yields reference items. NonBindingSearcher builds its
 * searcher factory once. It then asks the factory for searchers per scope parameter and streams
 * their results in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CrossReferenceManagement
{
    internal class NonBindingSearcherBase<TModel, TService> : NonBindingSearcherBase
        where TModel : PropertyObject
        where TService : class, IServiceBase
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly StoreInfo _storeInfo;

        /// <summary>
        /// Reflection lookups that give null when the method is missing; that failure only shows
        /// when GetExpression builds a call.
        /// </summary>
        private readonly MethodInfo _likeCaseSensitive = typeof(Domain.Core.Internals.DbFunctionsExtensions)
            .GetMethod("LikeCaseSensitive", BindingFlags.Static | BindingFlags.Public);

#pragma warning disable IDE1006 // Naming Styles
        private readonly MethodInfo _likeCaseInSensitive =
            typeof(Domain.Core.Internals.DbFunctionsExtensions)
            .GetMethod("LikeEx", BindingFlags.Static | BindingFlags.Public);
#pragma warning restore IDE1006 // Naming Styles

        public NonBindingSearcherBase(
            StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory, 
            IAppEnvService appEnvService, 
            IServiceFactory serviceFactory,
            ObjectType objectType)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, null, objectType)
        {
            this._storeInfo = storeInfo;
            this._serviceFactory = serviceFactory;
        }

        /// <summary>
        /// Resolved from the factory on each access, using the store info from the constructor.
        /// </summary>
        protected TService ClientService => this._serviceFactory.GetService<TService>(this._storeInfo);

        /// <summary>
        /// Builds one filter lambda with a term for each property from GetSearchProperties, joined
        /// by OR. For properties Name and Code this gives p =&gt; (p.Name != null &amp;&amp;
        /// Like(EF.Functions, (string)p.Name, value)) || (p.Code != null &amp;&amp;
        /// Like(EF.Functions, (string)p.Code, value)). Like is the case-sensitive or
        /// case-insensitive method, chosen by isCaseSensitive.
        /// </summary>
        private Expression<Func<T, bool>> GetExpression<T>(string value, bool isCaseSensitive)
        {
            var parameter = Expression.Parameter(typeof(T));
            var type = Expression.Constant(value);
            // EF.Functions is embedded as a constant because the like methods take it as their
            // first argument.
            var efCoreFn = Expression.Constant(EF.Functions);
            
            var method = isCaseSensitive
                ? _likeCaseSensitive
                : _likeCaseInSensitive;
            
            return Expression
                .Lambda<Func<T, bool>>(GetSearchProperties()
                .Select(x => Expression.Property(parameter, x))
                .Select(item =>
                {
                    // The null check comes before the like call through AndAlso, so the call is
                    // skipped for null values.
                    var isNullExpression = Expression.NotEqual(item, Expression.Constant(null, typeof(object)));
                    var callExpression = Expression.Call(
                        method ?? throw new NotSupportedException("Contains not found in string."),
                        efCoreFn,
                        Expression.Convert(item, typeof(string)),
                        type);
                    return Expression.AndAlso(isNullExpression, callExpression);
                })
                .Aggregate((Expression)null, (current, callExp) => current != null
                    ? Expression.OrElse(current, callExp)
                    : callExp), parameter);
        }

        /// <summary>
        /// Filters via the service using the built expression, then passes the results with the
        /// same text and case flag to SearchInMatchedPropertyObjectsAsync and yields each reference
        /// item.
        /// </summary>
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            IAsyncEnumerable<TModel> result = this.ClientService.GetByFilterAsync<TModel>(this.GetExpression<TModel>(searchInfo.SearchText, searchInfo.IsCaseSensitive), cancellationToken: cancellationToken);
            await foreach (IReferenceItem value in this.SearchInMatchedPropertyObjectsAsync(result, searchInfo.SearchText, searchInfo.IsCaseSensitive, cancellationToken).ConfigureAwait(false))
            {
                yield return value;
            }
        }
    }

    internal class NonBindingSearcher : ICrossReferenceSearcher<NonBindingSearchInfo>
    {
        private readonly NonBindingSearcherFactory _nonBindingSearcherFactory;

        public NonBindingSearcher(
            ISourceInfoProviderFactory sourceInfoProviderFactory, 
            IServiceFactory serviceFactory,
            IAppEnvService appEnvService,
            IConditionChecker conditionChecker)
        {
            this._nonBindingSearcherFactory = new NonBindingSearcherFactory(
                sourceInfoProviderFactory, 
                serviceFactory, 
                appEnvService,
                conditionChecker);
        }

        public async IAsyncEnumerable<IReferenceItem> SearchAsync(SearchInfoBase searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (searchInfo is null)
            {
                throw new System.ArgumentNullException(nameof(searchInfo));
            }
            // Callers must pass a NonBindingSearchInfo; any other subtype fails this cast with
            // InvalidCastException.
            var nonBindingSearchInfo = (NonBindingSearchInfo)searchInfo;
            foreach (var scopeParameterItem in searchInfo.ScopeParameters)
            {
                // Cancellation is only checked between scope parameters; a running inner search
                // relies on the token it is handed.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Searchers are requested per scope using that scope, the search type and the
                // store info.
                var nonBindingSearchers = this._nonBindingSearcherFactory
                    .GetSearchers(scopeParameterItem, nonBindingSearchInfo.SearchType, searchInfo.StoreInfo);
                // A null from the factory means this scope has nothing to search, so it is skipped
                // rather than ending the whole search.
                if (nonBindingSearchers is null)
                {
                    continue;
                }
                foreach (var searcher in nonBindingSearchers)
                {
                    // Searchers run one after another, so results keep scope order and then
                    // searcher order.
                    await foreach (var value in searcher.SearchAsync(nonBindingSearchInfo, cancellationToken).ConfigureAwait(false))
                    {
                        yield return value;
                    }
                };
            }
        }
    }
}
