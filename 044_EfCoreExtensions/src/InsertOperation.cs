/*
 * Collects everything a bulk run needs through chained calls: context, primary entities, operation
 * type, per-group column settings, options, included navigation paths and pre-execution command
 * factories. It then hands itself to BulkOperationImpl on Execute or ExecuteAsync.
 * EnumerateEntries turns the primary list and each Include into entity groups, primary first, with
 * a shared set that keeps any entity from appearing twice across groups. Options stays null until
 * a With call or HasExplicitTransaction creates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace EfCore.Extensions
{
    /// <summary>
    ///     Capture parameters to perform one of the below operations on given entities.
    ///     1) Insert
    ///     2) Update
    ///     3) Insert or update
    /// </summary>
    /// <typeparam name="T">The type of entity being operated on.</typeparam>
    public class InsertOperation<T>
        where T : class
    {
        /// <summary>
        /// Include registrations in call order; each pairs a navigation selector with its own
        /// column settings.
        /// </summary>
        private readonly List<(Expression<Func<T, object>> Expression, InsertOperationParams? OperationParams)>
            _navigationPropertyPaths = new();

        private readonly IList<T> _entries;
        private readonly InsertOperationParams? _operationParams;

        internal InsertOperation(DbContext dbContext, IList<T> entries, OperationType operationType,
            InsertOperationParams? operationParams)
        {
            _entries = entries ?? throw new ArgumentNullException(nameof(entries));
            DbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            OperationType = operationType;
            _operationParams = operationParams;
        }

        internal BulkOperationOptions? Options { get; private set; }
        public DbContext DbContext { get; }
        internal OperationType OperationType { get; }

        public IList<Func<DbConnection, DbCommand>> PreExecutionCommands { get; } =
            new List<Func<DbConnection, DbCommand>>();

        public InsertOperation<T> WithTableName(Type entityType, string tableName)
        {
            if (entityType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            // Calling this again for the same type replaces the earlier table name.
            Options ??= new BulkOperationOptions();
            Options.EntityTable[entityType] = tableName ?? throw new ArgumentNullException(nameof(tableName));
            return this;
        }

        public InsertOperation<T> WithBatchSize(int batchSize)
        {
            Options ??= new BulkOperationOptions();
            Options.BatchSize = batchSize;
            return this;
        }

        public InsertOperation<T> WithProgressReporter(Action<int, int> progressCallback)
        {
            Options ??= new BulkOperationOptions();
            Options.ProgressCallback = progressCallback;
            return this;
        }

        /// <summary>
        /// Tells the run that the caller owns the transaction, such as one from
        /// BeginTransactionForBulkInsert, so the run neither starts nor commits one.
        /// </summary>
        public InsertOperation<T> HasExplicitTransaction()
        {
            Options ??= new BulkOperationOptions();
            Options.HasExplicitTransaction = true;
            return this;
        }

        public InsertOperation<T> Include(Expression<Func<T, object>> navigationPropertyPath,
            InsertOperationParams? operationParams = null)
        {
            if (navigationPropertyPath == null)
            {
                throw new ArgumentNullException(nameof(navigationPropertyPath));
            }

            _navigationPropertyPaths.Add((navigationPropertyPath, operationParams));
            return this;
        }

        public InsertOperation<T> IncludePreExecutionCommands(Func<DbConnection, DbCommand> commandFactory)
        {
            if (commandFactory == null)
            {
                throw new ArgumentNullException(nameof(commandFactory));
            }

            PreExecutionCommands.Add(commandFactory);
            return this;
        }

        public int Execute()
        {
            return BulkOperationImpl.Execute(this);
        }

        public Task<int> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            return BulkOperationImpl.ExecuteAsync(this, cancellationToken);
        }

        /// <summary>
        /// Total passed to the progress callback; counts only the primary list.
        /// </summary>
        internal int GetBaseCount()
        {
            return _entries.Count;
        }

        internal IEnumerable<BulkOperationEntry> EnumerateEntries()
        {
            // The primary list is always yielded first and unfiltered, with isPrimary true.
            yield return new BulkOperationEntry(_entries, _operationParams, true);

            if (_navigationPropertyPaths.Count == 0)
            {
                yield break;
            }

            // Seeded with the primary entities and shared across all includes, so an included
            // entity equal to a primary one, or to one already yielded, is skipped. Equality uses
            // the entities' own Equals and GetHashCode. The set fills lazily, as the returned
            // groups are enumerated.
            var uniqueSet = new HashSet<object>(_entries);
            foreach ((Expression<Func<T, object>> navigationPropertyPath,
                         InsertOperationParams? navigationPropertyOperationParams) in _navigationPropertyPaths)
            {
                // Compiled each time the entries are enumerated.
                var func = navigationPropertyPath.Compile();

                yield return
                    (new BulkOperationEntry
                        (_entries.SelectMany(e => EnumerateIncludedEntities(e, uniqueSet, func)),
                            navigationPropertyOperationParams,
                            false));
            }
        }

        /// <summary>
        /// Two orders whose selector returns the same customer yield that customer once. A selector
        /// returning a list yields each unseen element, and null yields nothing.
        /// </summary>
        private static IEnumerable<object>? EnumerateIncludedEntities(T entity, ISet<object> uniqueSet,
            Func<T, object> navigationPropertyPath)
        {
            var navigationEntities = navigationPropertyPath(entity);
            if (navigationEntities == null)
            {
                yield break;
            }

            // Any IEnumerable result is treated as a collection of entities; any other value is
            // treated as a single entity.
            if (navigationEntities is IEnumerable enumerableEntities)
            {
                foreach (var ne in enumerableEntities)
                {
                    if (uniqueSet.Add(ne!))
                    {
                        yield return ne;
                    }
                }
            }
            else if (uniqueSet.Add(navigationEntities))
            {
                yield return navigationEntities;
            }
        }
    }

    /// <summary>
    /// Optional per-group column settings, passed to TableMetadata.CreateInstance for the primary
    /// list or for an included group.
    /// </summary>
    public class InsertOperationParams
    {
        public IList<string>? PropertiesToInclude { get; set; }

        public IList<string>? PropertiesToExclude { get; set; }
        public IList<string>? UpdateByProperties { get; set; }
    }
}
