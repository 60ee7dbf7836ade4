/*
 * Runs a built InsertOperation against a SQLite-backed DbContext. Execute and ExecuteAsync follow
 * the same path: check the provider, open the connection if needed, and start a transaction unless
 * one is explicit or already current. They then run the pre-execution commands, execute one
 * command per entity as EnumerateCommands yields it, and commit. EnumerateCommands builds table
 * metadata and a command once per entity group and reuses that command, rewriting its parameters
 * from each entity through UpdateParameterValues. The explicit-transaction helpers hand out a
 * BulkDbTransaction that the caller commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace EfCore.Extensions
{
    internal static class BulkOperationImpl
    {
        #region Execution

        /// <summary>
        /// Returns the sum of ExecuteNonQuery results over all entity commands; results of
        /// pre-execution commands are not counted.
        /// </summary>
        public static int Execute<T>(InsertOperation<T> bulkOperation)
            where T : class
        {
            DbContext dbContext = bulkOperation.DbContext;
            CheckProvider(dbContext.Database.ProviderName);
            // A missing options object acts like defaults: no explicit transaction and no progress
            // callback.
            BulkOperationOptions options = bulkOperation.Options ?? new BulkOperationOptions();

            (DbConnection connection, bool isAlreadyOpen) = OpenConnection(dbContext);
            IDbContextTransaction? transaction = null;
            try
            {
                // A transaction is started here only when the caller neither marked the operation
                // with HasExplicitTransaction nor already has one current on the context.
                // Otherwise the run works inside the existing one and leaves commit to the caller.
                if (!options.HasExplicitTransaction && dbContext.Database.CurrentTransaction == null)
                {
                    transaction = dbContext.Database.BeginTransaction();
                }

                int count = 0;

                var progressReport = bulkOperation.Options?.ProgressCallback;
                // The progress total is the size of the primary list only, and included navigation
                // entities never advance the callback. With three primary entities the callback
                // sees (1,3), (2,3), (3,3).
                var baseCount = bulkOperation.GetBaseCount();
                var primaryCount = 0;

                ExecutePreExecutionCommands(bulkOperation, connection);

                foreach
                (
                    (DbCommand command, bool
                        isPrimaryEntity) in EnumerateCommands(dbContext, connection, bulkOperation)
                )
                {
                    // The yielded command is shared, and its parameters are overwritten on the
                    // next iteration, so it must be executed before the loop advances.
                    count += command.ExecuteNonQuery();

                    if (isPrimaryEntity && progressReport != null)
                    {
                        progressReport(++primaryCount, baseCount);
                    }
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }

                return count;
            }
            finally
            {
                // Runs on success and on failure; a transaction that reaches this point without
                // Commit is disposed uncommitted. The connection is closed only if this method
                // opened it, so a connection the caller opened stays open.
                transaction?.Dispose();

                if (!isAlreadyOpen)
                {
                    dbContext.Database.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Invokes each registered factory with the open connection and executes the resulting
        /// command, in registration order, before any entity is written; the results are discarded.
        /// </summary>
        private static void ExecutePreExecutionCommands<T>
        (
            InsertOperation<T> bulkOperation,
            DbConnection dbConnection)
            where T : class
        {
            var commands = bulkOperation.PreExecutionCommands
                .Select(c => c.Invoke(dbConnection));

            foreach (var command in commands)
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Async twin of Execute with the same transaction, progress and connection rules. The
        /// token is passed to opening, beginning, each command and the commit.
        /// </summary>
        public static async Task<int> ExecuteAsync<T>(InsertOperation<T> bulkOperation, CancellationToken cancellationToken)
            where T : class
        {
            DbContext dbContext = bulkOperation.DbContext;
            CheckProvider(dbContext.Database.ProviderName);
            BulkOperationOptions options = bulkOperation.Options ?? new BulkOperationOptions();

            (DbConnection connection, bool isAlreadyOpen) =
                await OpenConnectionAsync(dbContext, cancellationToken).ConfigureAwait(false);
            IDbContextTransaction? transaction = null;

            try
            {
                if (!options.HasExplicitTransaction && dbContext.Database.CurrentTransaction == null)
                {
                    transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken)
                        .ConfigureAwait(false);
                }

                int count = 0;

                var progressReport = bulkOperation.Options?.ProgressCallback;
                var baseCount = bulkOperation.GetBaseCount();
                var primaryCount = 0;

                await ExecutePreExecutionCommandsAsync
                        (bulkOperation, connection, cancellationToken)
                    .ConfigureAwait(false);

                foreach
                (
                    (DbCommand command, bool
                        isPrimaryEntity) in EnumerateCommands(dbContext, connection, bulkOperation)
                )
                {
                    count += await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                    if (isPrimaryEntity && progressReport != null)
                    {
                        progressReport(++primaryCount, baseCount);
                    }
                }

                if (transaction != null)
                {
                    await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                }

                return count;
            }
            finally
            {
                transaction?.Dispose();

                if (!isAlreadyOpen)
                {
                    await dbContext.Database.CloseConnectionAsync().ConfigureAwait(false);
                }
            }
        }

        private static async Task ExecutePreExecutionCommandsAsync<T>
        (
            InsertOperation<T> bulkOperation,
            DbConnection dbConnection,
            CancellationToken cancellationToken)
            where T : class
        {
            var commands = bulkOperation.PreExecutionCommands
                .Select(c => c.Invoke(dbConnection));

            foreach (var command in commands)
            {
                // Cancellation is checked before each pre-execution command is executed, in
                // addition to passing the token to execution.
                cancellationToken.ThrowIfCancellationRequested();

                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Lazily yields one (command, isPrimary) pair per entity, walking the groups from
        /// EnumerateEntries in order. The entity type is read from the first entity of each group
        /// and applied to the whole group. Metadata and the command are rebuilt only when that type
        /// differs from the previous group's; for example, groups of Order, Order, Customer build
        /// commands twice.
        /// </summary>
        private static IEnumerable<(DbCommand, bool)> EnumerateCommands<T>(DbContext dbContext,
            DbConnection connection, InsertOperation<T> bulkOperation) where T : class
        {
            Type? previousEntityType = null;
            TableMetadata? tableMetadata = null;
            CommandInfo? commandInfo = null;

            foreach (var typeEntry in bulkOperation.EnumerateEntries())
            {
                Type? currentEntityType = null;
                foreach (var entity in typeEntry.Entities)
                {
                    var triggerHasChanged = false;
                    if (currentEntityType == null)
                    {
                        currentEntityType = entity.GetType();
                        triggerHasChanged = previousEntityType != currentEntityType;
                        previousEntityType = currentEntityType;
                    }

                    if (tableMetadata == null || triggerHasChanged)
                    {
                        tableMetadata = TableMetadata.CreateInstance(dbContext, currentEntityType,
                            typeEntry.OperationParams);
                        commandInfo = GetCommand(tableMetadata, connection, bulkOperation.OperationType,
                            bulkOperation.Options);
                    }

                    // Parameters are filled right before the pair is yielded, so the caller sees
                    // values for this entity only.
                    UpdateParameterValues(tableMetadata!, commandInfo!, entity);

                    yield return (commandInfo!.Command, typeEntry.IsPrimary);
                }

                currentEntityType = null;
            }
        }

        private static CommandInfo GetCommand(TableMetadata tableMetadata, DbConnection connection,
            OperationType operationType, BulkOperationOptions? options)
        {
            return SqliteCommandBuilder.CreateCommand(connection, tableMetadata, operationType, options);
        }

        /// <summary>
        /// Copies one entity's values into the command's parameters, keyed by property name. Map
        /// entries without a parameter are skipped, and shadow properties are written as DBNull
        /// because no value is read for them. Names containing a dot are read through a navigation;
        /// all others use the cached accessor.
        /// </summary>
        private static void UpdateParameterValues(TableMetadata tableMetadata, CommandInfo commandInfo, object entity)
        {
            foreach (var propertyColumnInfo in commandInfo.PropertyColumnMap)
            {
                string propertyName = propertyColumnInfo.Key;
                ColumnAndParameter columnAndParameter = propertyColumnInfo.Value;
                if (columnAndParameter.Parameter == null)
                {
                    continue;
                }

                object? propertyValue = null;
                if (!tableMetadata.IsShadowProperty(propertyName))
                {
                    if (propertyName.IndexOf('.') >= 0)
                    {
                        propertyValue = GetNavigationalPropertyValue(tableMetadata, propertyName, entity);
                    }
                    else
                    {
                        propertyValue = tableMetadata.GetPropertyAccessor(propertyName).Get(entity);
                    }
                }

                // The metadata's value converter runs on every value except DBNull.Value,
                // including null; any null left afterwards is stored as DBNull.Value.
                if (!ReferenceEquals(propertyValue, DBNull.Value))
                {
                    var converter = tableMetadata.GetConverter(propertyName);
                    if (converter != null)
                    {
                        propertyValue = converter.ConvertToProvider(propertyValue);
                    }
                }

                columnAndParameter.Parameter.Value = propertyValue ?? DBNull.Value;
            }
        }

        [ExcludeFromCodeCoverage]
        private static object? GetNavigationalPropertyValue(TableMetadata tableMetadata, string propertyColumn,
            object entity)
        {
            // Handle Navigation properties
            // Input is like "Details.Id"
            var propertyParts = propertyColumn.Split('.');
            // The caller passes only names containing a dot, so at least two segments exist. For a
            // name like "A.B.C", only A and B are used.
            var navPropertyName = propertyParts[0];
            var innerPropertyName = propertyParts[1];

            var propertyAccessor = tableMetadata.GetPropertyAccessor(navPropertyName);
            var navPropertyValue = propertyAccessor.Get(entity);

            // In the above example of "Details.Id", navigation property "Details" is itself
            // another entity. Therefore, tableMetadata has information cached in the form of
            // "Details_Id" to "Id". 
            var manyToOneColumnName = navPropertyName + '_' + innerPropertyName;
            var manyToOnePropertyAccessor = tableMetadata.GetPropertyAccessor(manyToOneColumnName);
            return manyToOnePropertyAccessor.Get(navPropertyValue);
        }

        #endregion

        #region Explicit Transaction

        /// <summary>
        /// Begins a transaction on the context and wraps it; a null context throws
        /// ArgumentNullException before any database call.
        /// </summary>
        public static BulkDbTransaction BeginTransactionForBulkInsert(DbContext dbContext)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }

            return new BulkDbTransaction(
                dbContext.Database.BeginTransaction(), dbContext);
        }

        /// <summary>
        /// Reports whether the connection was open on entry, so the caller closes it only if it was
        /// opened here.
        /// </summary>
        private static (DbConnection connection, bool isAlreadyOpen) OpenConnection(DbContext dbContext)
        {
            var connection = dbContext.Database.GetDbConnection();
            var isAlreadyOpen = connection.State == ConnectionState.Open;
            if (!isAlreadyOpen)
            {
                dbContext.Database.OpenConnection();
            }

            return (connection, isAlreadyOpen);
        }

        /// <summary>
        /// The null check sits outside the async core, so ArgumentNullException reaches the caller
        /// directly instead of being stored in the returned task.
        /// </summary>
        public static Task<BulkDbTransaction> BeginTransactionForBulkInsertAsync(DbContext dbContext,
            CancellationToken cancellationToken)
        {
            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }

            return BeginBulkTransactionCoreAsync(dbContext, cancellationToken);
        }

        private static async Task<BulkDbTransaction> BeginBulkTransactionCoreAsync(DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return new BulkDbTransaction(
                await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false),
                dbContext);
        }

        /// <summary>
        /// Same open-state rule as OpenConnection, using the async open.
        /// </summary>
        private static async Task<(DbConnection connection, bool isAlreadyOpen)> OpenConnectionAsync(
            DbContext dbContext, CancellationToken cancellationToken)
        {
            var connection = dbContext.Database.GetDbConnection();
            var isAlreadyOpen = connection.State == ConnectionState.Open;
            if (!isAlreadyOpen)
            {
                await dbContext.Database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
            }

            return (connection, isAlreadyOpen);
        }

        #endregion

        /// <summary>
        /// Accepts any provider name containing "Sqlite" in any letter case, such as
        /// Microsoft.EntityFrameworkCore.Sqlite. Any other provider, for example SqlServer, gets
        /// NotSupportedException before the connection is touched.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static void CheckProvider(string providerName)
        {
            if (providerName.IndexOf("Sqlite", StringComparison.OrdinalIgnoreCase) < 0)
            {
                throw new NotSupportedException("Provider '" + providerName + "' is not supported.");
            }
        }
    }
}
