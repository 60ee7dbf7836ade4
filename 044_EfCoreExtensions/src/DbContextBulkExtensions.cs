/*
 * Entry points on DbContext that build a bulk insert, update or insert-or-update operation without
 * running it, plus helpers that begin an explicit transaction for such operations. Each builder
 * validates the list and returns an InsertOperation that the caller configures and then executes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace EfCore.Extensions
{
    public static class DbContextBulkExtensions
    {
        /// <summary>
        /// Nothing touches the database until Execute or ExecuteAsync is called on the result.
        /// </summary>
        public static InsertOperation<T> InsertBulk<T>(this DbContext dbContext,
            IList<T> entities, InsertOperationParams? operationParams = null)
            where T : class
        {
            return Operation(dbContext, OperationType.Insert, entities, operationParams);
        }

        public static InsertOperation<T> InsertOrUpdateBulk<T>(this DbContext dbContext,
            IList<T> entities, InsertOperationParams? operationParams = null)
            where T : class
        {
            return Operation(dbContext, OperationType.InsertOrUpdate, entities, operationParams);
        }

        public static InsertOperation<T> UpdateBulk<T>(this DbContext dbContext,
            IList<T> entities, InsertOperationParams? operationParams = null)
            where T : class
        {
            return Operation(dbContext, OperationType.Update, entities, operationParams);
        }

        /// <summary>
        /// A null list throws ArgumentNullException and an empty one throws ArgumentException, so
        /// an operation always starts with at least one primary entity. The context is checked for
        /// null by the InsertOperation constructor.
        /// </summary>
        private static InsertOperation<T> Operation<T>(this DbContext dbContext, OperationType operationType,
            IList<T> entities, InsertOperationParams? operationParams = null)
            where T : class
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            if (entities.Count == 0)
            {
                throw new ArgumentException("Empty collection.", nameof(entities));
            }

            return new InsertOperation<T>(dbContext, entities, operationType, operationParams);
        }

        /// <summary>
        ///     Allows executing SQL transaction explicitly for <see cref="InsertOperation{T}" /> executing methods.
        /// </summary>
        public static BulkDbTransaction BeginTransactionForBulkInsert(this DbContext dbContext)
        {
            // The caller commits the returned transaction; marking operations with
            // HasExplicitTransaction keeps them from managing their own.
            return BulkOperationImpl.BeginTransactionForBulkInsert(dbContext);
        }

        /// <summary>
        ///     Allows executing SQL transaction explicitly for <see cref="InsertOperation{T}" /> executing methods.
        /// </summary>
        public static Task<BulkDbTransaction> BeginTransactionForBulkInsertAsync(this DbContext dbContext,
            CancellationToken cancellationToken = default)
        {
            // The null-context check happens before the returned task starts, as in the
            // synchronous helper.
            return BulkOperationImpl.BeginTransactionForBulkInsertAsync(dbContext, cancellationToken);
        }
    }
}
