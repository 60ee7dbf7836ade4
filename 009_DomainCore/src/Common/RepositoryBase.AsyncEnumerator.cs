/*
 * Streams query results one item at a time from a read-only view context that exists only for the
 * length of one enumeration. The first overload yields whole models under fetch options; the
 * second yields projected values built by a selector.
 */
namespace Domain.Core.Common;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

internal abstract partial class RepositoryBase<TModel, TEntity> : IRepositoryBase<TModel>
	where TModel : class, IUniqueModel
	where TEntity : class, IEntity {
	/// <summary>
	/// Streams the models matching the predicate
	/// from a read-only context
	/// </summary>
	public virtual async IAsyncEnumerable<TModel?> AsyncEnumerator(Expression<Func<TModel, bool>> predicate, GetOptions options, [EnumeratorCancellation] CancellationToken cancellationToken) {
		var readContext = CreateViewDbContext();
		// Because this is an `await using` inside an iterator, the context stays open while items
		// are yielded and is disposed only when the caller finishes or abandons the loop.
		await using var readContextScope = readContext.ConfigureAwait(false);

		// A null options argument becomes a default instance.
		options ??= new();

		// Cancellation reaches the inner stream through WithCancellation, and each MoveNextAsync
		// resumes without the captured context.
		var enumerator = GetByFilterOverrideAsync(predicate, readContext, options, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();

		// The finally block disposes the inner enumerator before the view context, so the query is
		// closed first.
		try {
			while (await enumerator.MoveNextAsync()) {
				yield return enumerator.Current;
			}
		} finally { await enumerator.DisposeAsync(); }
	}

	public virtual async IAsyncEnumerable<TResult> AsyncEnumerator<TResult>(Expression<Func<TModel, bool>> predicate, Expression<Func<TModel, TResult>> selector,
		[EnumeratorCancellation] CancellationToken cancellationToken) {

		var readContext = CreateViewDbContext();
		await using var readContextScope = readContext.ConfigureAwait(false);

		// This overload takes no options and passes the selector for projection.
		var enumerator = GetByFilterOverrideAsync<TResult>(predicate, selector, readContext, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();

		try {
			while (await enumerator.MoveNextAsync()) {
				yield return enumerator.Current;
			}
		} finally { await enumerator.DisposeAsync(); }

	}


}
