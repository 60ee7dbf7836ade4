/*
 * Wraps an EF Core transaction begun for bulk work together with its DbContext, so callers can
 * commit or roll back a run of bulk operations. On disposal it releases both the transaction and
 * the context's connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace EfCore.Extensions
{
    /// <summary>
    ///     Explicit transaction for a bulk operation.
    /// </summary>
    public sealed class BulkDbTransaction : IDisposable, IAsyncDisposable
    {
        private readonly IDbContextTransaction _transaction;
        private readonly DbContext _dbContext;

        internal BulkDbTransaction(IDbContextTransaction transaction, DbContext dbContext)
        {
            _transaction = transaction;
            _dbContext = dbContext;
        }

        public void Commit()
        {
            _transaction.Commit();
        }

        public Task CommitAsync(CancellationToken cancellationToken = default)
        {
            return _transaction.CommitAsync(cancellationToken);
        }

        public void Rollback()
        {
            _transaction.Rollback();
        }

        public Task RollbackAsync(CancellationToken cancellationToken = default)
        {
            return _transaction.RollbackAsync(cancellationToken);
        }

        /// <summary>
        /// The finalizer passes false, which makes Dispose(bool) return at once, so it never
        /// touches the transaction or the context.
        /// </summary>
        ~BulkDbTransaction() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _transaction.Dispose();
            _dbContext.Database.CloseConnection();
        }

        public async ValueTask DisposeAsync()
        {
            // Finalization is suppressed before anything is awaited, so it stays off even if
            // either awaited disposal throws.
            GC.SuppressFinalize(this);
            await _transaction.DisposeAsync().ConfigureAwait(false);
            await _dbContext.Database.CloseConnectionAsync().ConfigureAwait(false);
        }
    }
}
