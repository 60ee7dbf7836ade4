/*
 * Declares the asynchronous contract for reading and changing bindings. Reads work by object, by
 * object and property, by screen, by binding ids, or by filter queries over binding, source and
 * target views. Each change returns a BindingChangeResult. Every member takes a CancellationToken
 * that defaults to none, so callers may omit it. IBindingServiceFactory creates instances per
 * StoreInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    public interface IBindingService
    {
        /// <summary>
        /// Given a property name, this overload returns one Binding; the overload without it
        /// returns the object's whole BindingCollection.
        /// </summary>
        Task<Binding> GetBindingsByObjectIdAsync(Guid objectId, string propertyName, CancellationToken cancellationToken = default(CancellationToken));
        Task<IDictionary<Guid, BindingCollection>> GetBindingsByObjectIdsAsync(ICollection<Guid> objectUniqueIds, CancellationToken cancellationToken = default(CancellationToken));
        Task<BindingCollection> GetBindingsByObjectIdAsync(Guid objectUniqueId, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<Binding>> GetBindingsByScreenIdAsync(Guid screenUniqueId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns IAsyncEnumerable rather than a Task, so callers read the results with await
        /// foreach instead of awaiting one list.
        /// </summary>
        IAsyncEnumerable<Binding> GetBindingsByBindingIds(ICollection<Guid> bindingIds, CancellationToken cancellationToken = default);
        IAsyncEnumerable<Binding> GetBindingsAsync(SearchInfoBase searchInfo, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Predicate and selector are expression trees, so an implementation receives the lambdas
        /// as data it can inspect or translate, not just as compiled delegates; selector defaults
        /// to null.
        /// </summary>
        Task<IList<T>> GetByFilterAsync<T>(System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> predicate, System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<T>> GetByTargetFilterAsync<T>(System.Linq.Expressions.Expression<Func<IBindingTargetFilter, bool>> targetPredicate, System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> bindingPredicate = null, System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// None of the three expressions has a default here, unlike the binding and target filter
        /// queries.
        /// </summary>
        Task<IList<T>> GetBySourceFilterAsync<T>(System.Linq.Expressions.Expression<Func<IBindingSourceFilter, bool>> sourcePredicate, System.Linq.Expressions.Expression<Func<IBindingFilter, bool>> bindingPredicate, System.Linq.Expressions.Expression<Func<IBindingFilter, T>> selector, CancellationToken cancellationToken = default(CancellationToken));

        Task<BindingChangeResult> SetBindingAsync(BindingInfo bindingInfo, CancellationToken cancellationToken = default);
        Task<BindingChangeResult> SetBindingsAsync(IList<BindingInfo> bindingInfoCollection, CancellationToken cancellationToken = default);
        Task<BindingChangeResult> RemoveBindingAsync(Guid objectId, string propertyFullName, CancellationToken cancellationToken = default);
        Task<BindingChangeResult> ReplaceBindingsAsync(BindingReplaceInfoBase replaceInfo, CancellationToken cancellationToken = default);
        /// <summary>
        /// The answer comes through Task&lt;bool&gt;, so it must be awaited before use.
        /// </summary>
        Task<bool> DoesBindingSourceExist(BindingReplaceInfoBase replaceInfo, BindingType sourceBindingType, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same binding type, text and optional screen id as
        /// IBindingTextParser.TryParseBindingText.
        /// </summary>
        Task<BindingSource> GetPrimaryBindingSourceAsync(BindingType bindingType, string bindingText, Guid? screenId, CancellationToken cancellationToken = default(CancellationToken));

    }
}
