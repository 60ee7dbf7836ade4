using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// A DbSet is both a query (IQueryable) and an async sequence (IAsyncEnumerable), so LINQ
    /// called on the set itself fits the query operators and the async sequence operators alike.
    /// These overloads take the set itself and always build the database query.
    /// </summary>
    public static class DbSetExtensions
    {
        public static IQueryable<TEntity> Where<TEntity>(this DbSet<TEntity> source, Expression<Func<TEntity, bool>> predicate)
            where TEntity : class
        {
            return Queryable.Where(source, predicate);
        }

        public static IQueryable<TResult> Select<TEntity, TResult>(this DbSet<TEntity> source, Expression<Func<TEntity, TResult>> selector)
            where TEntity : class
        {
            return Queryable.Select(source, selector);
        }

        public static Task<List<TEntity>> ToListAsync<TEntity>(this DbSet<TEntity> source, CancellationToken cancellationToken = default)
            where TEntity : class
        {
            return EntityFrameworkQueryableExtensions.ToListAsync(source, cancellationToken);
        }

        public static Task<int> CountAsync<TEntity>(this DbSet<TEntity> source, CancellationToken cancellationToken = default)
            where TEntity : class
        {
            return EntityFrameworkQueryableExtensions.CountAsync(source, cancellationToken);
        }

        public static Task<bool> AnyAsync<TEntity>(this DbSet<TEntity> source, CancellationToken cancellationToken = default)
            where TEntity : class
        {
            return EntityFrameworkQueryableExtensions.AnyAsync(source, cancellationToken);
        }
    }
}
