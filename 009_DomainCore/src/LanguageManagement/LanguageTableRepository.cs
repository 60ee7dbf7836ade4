/*
 * Manages language tables in a store where each table is both a row in LanguageTables and a text
 * column in LanguageTexts named after the table's UniqueId, so each text row holds one value per
 * table. Adding tables first reads the existing names, ids, orders and text ids, then resolves
 * each model and, in a single transaction, bulk inserts the rows. It then adds one column per new
 * table and writes text values with raw UPDATE and INSERT commands. Deleting drops the matching
 * columns and clears every text row once no table is left. Reads with children run one SELECT over
 * all requested table columns and regroup the values per table.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.LanguageManagement
{
    /// <summary>
    /// Provides methods and properties for managing repository
    /// </summary>
    internal class LanguageTableRepository : RepositoryBase<LanguageTable, LanguageTableEntity>
    {
        /// <summary>
        /// Constructor for <see cref="LanguageTableRepository"/>
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="storeInfo"></param>
        /// <param name="serviceDependencies"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public LanguageTableRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }
        }

        /// <inheritdoc/>
        public override string NamePrefix => "Table";

        /// <inheritdoc/>
        public override ObjectType ObjectType => ObjectType.LanguageTable;

        /// <inheritdoc/>
        protected override bool IsBindingTarget => false;

        /// <inheritdoc/>
        protected override LanguageTableEntity ConvertToEntity(LanguageTable model)
        {
            return LanguageModelFactory.ConvertToEntity(model);
        }

        /// <inheritdoc/>
        protected override LanguageTable ConvertToModel(LanguageTableEntity entity)
        {
            return LanguageModelFactory.ConvertToModel(entity);
        }

        #region -- Add --

        /// <inheritdoc/>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(
            DbContext dbContext, IList<LanguageTable> models, CancellationToken cancellationToken)
        {
            // Text ids from every incoming table are gathered, duplicates included, so one query
            // can find which of them already exist as LanguageTexts rows. Only UniqueId, Id and
            // Order are loaded, and the dictionary is keyed by Id.
            var languageIds = models.SelectMany(l => l.LanguageTexts).Select(l => l.Id).ToList();

            var existingTexts = await dbContext.Set<LanguageTextEntity>().AsNoTracking()
                .Where(l => languageIds.Contains(l.Id))
                .Select(e => new LanguageText { UniqueId = e.UniqueId, Id = e.Id, Order = e.Order })
                .ToDictionaryAsync(e => e.Id, cancellationToken)
                .ConfigureAwait(false);

            var info = new TableExistingEntityInfo(existingTexts);

            // Every stored table is streamed to seed the name generator, the id generator and the
            // highest Order, so the new tables get names, ids and orders that do not collide with
            // stored ones.
            await foreach (var row in dbContext.Set<LanguageTableEntity>().AsNoTracking()
                .Select(e => new { e.Id, e.Name, e.Order })
                .AsAsyncEnumerable()
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                info.NameGenerator.AddUsedName(row.Name);
                info.IdGenerator.AddUsedNumber(row.Id);
                info.MaxOrder = Math.Max(info.MaxOrder, row.Order);
            }

            return info;
        }

        /// <inheritdoc/>
        protected override Task<LanguageTableEntity> PrepareModelsAndChangesForAddAsync(
            LanguageTable table, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo,
            ChangeResult<LanguageTable> results, CancellationToken cancellationToken)
        {
            // A table gets a fresh UniqueId when it has none or when AddAndReplace is requested.
            // That UniqueId then becomes its column name in LanguageTexts.
            if (table.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.AddAndReplace)
            {
                table.UniqueId = Guid.NewGuid();
            }

            // Name and numeric Id are resolved against the used sets seeded in
            // GetExistingEntityInfoForAddAsync, with the add option passed through to each
            // generator.
            table.Name = existingEntityInfo.NameGenerator
                .GetNextName(table.Name, GetNamePrefix(table), operationOptions.AddOperationOption);
            table.Id = existingEntityInfo.IdGenerator.GetNextId(table.Id, operationOptions.AddOperationOption);
            // The Added change is recorded while preparing, before anything is written to the
            // database.
            results.Changes.Add(ChangeType.Added, this.ObjectType, table.UniqueId, table.Name);

            return Task.FromResult(this.ConvertToEntity(table));
        }

        /// <inheritdoc/>
        protected override async Task<ChangeResult<LanguageTable>> PrepareModelsAndAddAsync(
            IList<LanguageTable> models, AddOperationOptions operationOptions, DbContext dbContext,
            CancellationToken cancellationToken)
        {
            // Progress is reported once per model against the original count. Models that are
            // skipped still advance the counter.
            operationOptions.ReportProgress(0, models.Count, "PREPARING_DATA");
            var results = this.CreatePatchResult();

            var entities = new List<LanguageTableEntity>(models.Count);

            // The cast holds because this class's GetExistingEntityInfoForAddAsync always returns
            // a TableExistingEntityInfo.
            var existingEntityInfo = (TableExistingEntityInfo)await this
                .GetExistingEntityInfoForAddAsync(dbContext, models, cancellationToken).ConfigureAwait(false);

            var progress = 0;
            var idx = 0;
            var totalCount = models.Count;

            // Record text modified by user to be updated after adding tables.
            var textsToAdd = new Dictionary<long, LanguageText>();
            // One text id can map to several (table UniqueId, value) pairs, one for each added
            // table that supplies a value for an existing text.
            var textsToUpdate = new MultiValueDictionary<long, NameIdPair>();

            while (idx < models.Count)
            {
                var model = models[idx];
                progress++;
                cancellationToken.ThrowIfCancellationRequested();
                var entity = await this
                    .PrepareModelsAndChangesForAddAsync(model, operationOptions, existingEntityInfo,
                        results, cancellationToken).ConfigureAwait(false);

                // Ignore models
                if (entity == null)
                {
                    // A skipped model is removed in place and idx is not advanced, so the next
                    // model slides into the same index. Removed models are also left out of
                    // PushToCache.
                    models.RemoveAt(idx);
                    continue;
                }

                idx++;

                // A negative Order throws before any insert runs, because all writes happen after
                // this loop. Changes already added to results for earlier models stay in results.
                if (entity.Order < 0)
                {
                    throw InvalidOperation("Order must be positive number");
                }
                else if (entity.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.AddAndReplace)
                {
                    // Zero, or any order under AddAndReplace, is replaced by the next order after
                    // the running maximum. For example, with a stored maximum of 5, two such
                    // tables receive 6 and 7.
                    entity.Order = ++existingEntityInfo.MaxOrder;
                }

                entities.Add(entity);

                // Runs after the entity is accepted, so texts of skipped models are never written.
                PrepareTextsToAddOrUpdate(model, existingEntityInfo, textsToAdd, textsToUpdate);

                operationOptions.ReportProgress(progress, totalCount, "PREPARING_DATA");
            }

            // When every model was skipped, no transaction is started and nothing is written.
            if (entities.Any())
            {
                await this.InsertTablesAndTextsAsync(dbContext, entities, textsToAdd, textsToUpdate,
                    existingEntityInfo, results, operationOptions, cancellationToken).ConfigureAwait(false);
            }

            this.PushToCache(models);
            operationOptions.ReportStatus();

            return results;
        }

        /// <summary>
        /// Splits a table's texts into updates for text rows that already exist and inserts for new
        /// ones. New texts are merged across all tables by Id, and the first table that supplies an
        /// Id sets its Order. For example, if new tables A and B both carry new text 10, one
        /// LanguageText holds Texts {A: valueA, B: valueB}, which becomes a single row with two
        /// filled columns.
        /// </summary>
        private static void PrepareTextsToAddOrUpdate(LanguageTable model, TableExistingEntityInfo existingEntityInfo,
            Dictionary<long, LanguageText> textsToAdd, MultiValueDictionary<long, NameIdPair> textsToUpdate)
        {
            foreach (var text in model.LanguageTexts)
            {
                if (existingEntityInfo.ExistingTexts.ContainsKey(text.Id))
                {
                    textsToUpdate.Add(text.Id, new NameIdPair(model.UniqueId, text.Value));
                    continue;
                }

                if (!textsToAdd.TryGetValue(text.Id, out var addingEntity))
                {
                    addingEntity = new LanguageText { Id = text.Id, Order = text.Order, UniqueId = Guid.NewGuid() };
                    textsToAdd.Add(text.Id, addingEntity);
                }

                addingEntity.Texts[model.UniqueId] = text.Value;
            }
        }

        private async Task InsertTablesAndTextsAsync(DbContext dbContext, List<LanguageTableEntity> entities,
            Dictionary<long, LanguageText> languageTextsToAdd, MultiValueDictionary<long, NameIdPair> languageTextsToUpdate,
            TableExistingEntityInfo existingEntityInfo, ChangeResult<LanguageTable> results,
            AddOperationOptions operationOptions, CancellationToken cancellationToken)
        {
            // Table rows, new columns, text updates and text inserts share this one transaction.
            // The transaction is disposed in the finally block, so it is committed only when every
            // step succeeds.
            var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            var connection = dbContext.Database.GetDbConnection();
            operationOptions.HasTransaction = true;

            try
            {
                await this.InsertBulkAsync(dbContext, entities, operationOptions, cancellationToken).ConfigureAwait(false);

                // Add columns.
                await AddColumnsAsync(dbContext, entities.Select(t => t.UniqueId), cancellationToken).ConfigureAwait(false);

                if (languageTextsToUpdate.Count > 0)
                {
                    await UpdateTextsAsync(connection, languageTextsToUpdate, existingEntityInfo, results, cancellationToken)
                        .ConfigureAwait(false);
                }

                if (languageTextsToAdd.Count > 0)
                {
                    await InsertTextsAsync(connection, languageTextsToAdd.Values, results, cancellationToken)
                        .ConfigureAwait(false);
                }

                await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                await tx.DisposeAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs one ALTER TABLE for each table id. Text rows that already exist get the column
        /// default '[Empty]' for the new table until a value is written.
        /// </summary>
        public static Task AddColumnsAsync(DbContext dbContext, IEnumerable<Guid> tableIds, CancellationToken cancellationToken)
        {
            return tableIds.Select(GetAddColumnSql)
                .ForEachAsync(sql =>
                {
                    return dbContext.Database.ExecuteSqlRawAsync(sql, cancellationToken);
                }, false, cancellationToken);
        }

        /// <summary>
        /// Builds the column name with AppendColumnName(Guid), the same call
        /// CreateSelectTextsStatement and the update and insert builders use, so all statements
        /// address the same column.
        /// </summary>
        private static string GetAddColumnSql(Guid tableId)
        {
            var sb = StringBuilderCache.Acquire(16)
                .Append("ALTER TABLE [").Append("LanguageTexts").Append("] ADD COLUMN ")
                .AppendColumnName(tableId)
                .Append(" TEXT default '[Empty]';");
            return StringBuilderCache.GetStringAndRelease(sb, 0, 0);
        }

        /// <summary>
        /// One command and one parameter cache are reused for every text row. Each row's change is
        /// reported under the UniqueId loaded in ExistingTexts, with the text Id as its name.
        /// </summary>
        private static async Task UpdateTextsAsync(DbConnection dbConnection,
            MultiValueDictionary<long, NameIdPair> languageTextsToUpdate, TableExistingEntityInfo existingEntityInfo,
            ChangeResult<LanguageTable> results, CancellationToken cancellationToken)
        {
            var parameterCache = new List<DbParameter>();
            using var command = dbConnection.CreateCommand();

            foreach (var entry in languageTextsToUpdate)
            {
                PrepareUpdateCommand(command, entry.Key, entry.Value, parameterCache);
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                results.Changes.Add(ChangeType.Updated, ObjectType.LanguageText,
                    existingEntityInfo.ExistingTexts[entry.Key].UniqueId, entry.Key.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        private static void PrepareUpdateCommand(DbCommand command, long id, ICollection<NameIdPair> texts,
            List<DbParameter> parameterCache)
        {
            var sb = StringBuilderCache.Acquire(16).AppendLine("UPDATE [LanguageTexts] SET ");
            var idx = 0;

            // Parameters are reused when the count matches and cleared otherwise. For example, a
            // row with 3 values leaves @P0 to @P2; the next row with 2 values clears them and then
            // reattaches the first two cached parameters.
            if (command.Parameters.Count > 0 && texts.Count != command.Parameters.Count)
            {
                command.Parameters.Clear();
            }

            foreach (var text in texts)
            {
                if (idx > 0)
                {
                    sb.Append(", ");
                }

                var parameterName = "@P" + idx.ToString(NumberFormatInfo.InvariantInfo);
                sb.AppendColumnName(text.UniqueId).Append(" = ").Append(parameterName);

                AddAndSetParameterValue(idx, command, parameterCache, text.Name);
                idx++;
            }

            sb.AppendLine().Append("WHERE [Id] = ").Append(id).AppendLine(";");
            command.CommandText = StringBuilderCache.GetStringAndRelease(sb, 0, 0);
        }

        /// <summary>
        /// Inserts one row per new text and reports each as an Added LanguageText under its
        /// generated UniqueId.
        /// </summary>
        private static async Task InsertTextsAsync(DbConnection dbConnection, ICollection<LanguageText> languageTextsToAdd,
            ChangeResult<LanguageTable> results, CancellationToken cancellationToken)
        {
            var parameterCache = new List<DbParameter>();
            using var command = dbConnection.CreateCommand();

            foreach (var languageText in languageTextsToAdd)
            {
                if (languageText.Texts.Count == 0)
                {
                    continue;
                }

                PrepareInsertCommand(command, languageText, parameterCache);
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                results.Changes.Add(ChangeType.Added, ObjectType.LanguageText, languageText.UniqueId,
                    languageText.Id.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        private static void PrepareInsertCommand(DbCommand command, LanguageText languageText, List<DbParameter> parameterCache)
        {
            var sb = StringBuilderCache.Acquire(16).AppendLine("INSERT INTO [LanguageTexts] ([UniqueId], [Id], [Order]");

            // The expected parameter count is the value count plus the three fixed columns. If the
            // count differs, the parameters are cleared and rebuilt from the cache.
            if (command.Parameters.Count > 0 && command.Parameters.Count != languageText.Texts.Count + 3)
            {
                command.Parameters.Clear();
            }

            AddAndSetParameterValue(0, command, parameterCache, languageText.UniqueId.ToDbString());
            AddAndSetParameterValue(1, command, parameterCache, languageText.Id);
            AddAndSetParameterValue(2, command, parameterCache, languageText.Order);

            // Texts is walked twice, once for column names and once for values. The same
            // unmodified collection must yield the same order both times, or columns and values
            // would not line up.
            foreach (var text in languageText.Texts)
            {
                _ = sb.Append(',').AppendColumnName(text.Key);
            }

            _ = sb.AppendLine(")").Append("VALUES(@P0, @P1, @P2");

            var idx = 3;
            foreach (var text in languageText.Texts)
            {
                _ = sb.Append(",@P").Append(idx);
                AddAndSetParameterValue(idx, command, parameterCache, text.Value);
                idx++;
            }

            _ = sb.AppendLine().Append(");");
            command.CommandText = StringBuilderCache.GetStringAndRelease(sb, 0, 0);
        }

        private static void AddAndSetParameterValue(int index, DbCommand command, List<DbParameter> parameterCache, object value)
        {
            if (index >= command.Parameters.Count)
            {
                if (index >= parameterCache.Count)
                {
                    parameterCache.Add(command.CreateParameter());
                }

                _ = command.Parameters.Add(parameterCache[index]);
            }

            var parameter = command.Parameters[index];
            parameter.ParameterName = "@P" + index.ToString();
            parameter.Value = value ?? DBNull.Value;
        }

        #endregion

        #region -- Update --

        /// <inheritdoc/>
        protected override Task<LanguageTableEntity> PrepareModelsAndChangesForUpdateAsync(
            LanguageTable model, LanguageTableEntity entity, AddOperationOptions operationOptions,
            UpdateEntityInfo<LanguageTableEntity> existingEntityInfo, ChangeResult<LanguageTable> patchResult,
            CancellationToken cancellationToken)
        {
            // The Updated change is recorded before the model's values are copied onto the tracked
            // entity.
            patchResult.Changes.Add(ChangeType.Updated, this.CreateChangeInfo(model));
            entity = LanguageModelFactory.UpdateEntity(entity, model);

            return Task.FromResult<LanguageTableEntity>(entity);
        }

        /// <inheritdoc/>
        protected override void PreparePreUpdateInitializationCommands(
            InsertOperation<LanguageTableEntity> updateOperation, IList<LanguageTableEntity> entities,
            ChangeResult<LanguageTable> patchResult)
        {
            // Before the update runs, one extra command sets Name to NULL on every table being
            // updated. The affected ids are inlined as a quoted, delimited list.
            updateOperation.IncludePreExecutionCommands(
                connection =>
                {
                    var ids = entities.Select(t => t.UniqueId).ToDbDelimitedStringWrappedInQuotes();
                    var command = connection.CreateCommand();
                    command.CommandText = "UPDATE [LanguageTables] " +
                        $"SET [Name] = NULL WHERE [UniqueId] IN ({ids});";

                    return command;
                });
        }

        /// <inheritdoc/>
        protected override Task<LanguageTableEntity> PrepareModelsAndPatchResultsAsync(
            LanguageTableEntity entity, LanguageTable model, PatchEntityInfo<LanguageTableEntity, LanguageTable> existingEntityInfo,
            IPatch<LanguageTable> patch, ChangeResult<LanguageTable> patchResults)
        {
            // Patches are applied to the model first, and then the whole patched model is copied
            // onto the entity.
            PatchHelper.ApplyPatches(model, patch, () => this.CreateChangeInfo(model), patchResults);
            entity = LanguageModelFactory.UpdateEntity(entity, model);

            return Task.FromResult<LanguageTableEntity>(entity);
        }
        #endregion

        /// <inheritdoc/>
        protected override ChangeInfo CreateChangeInfo(LanguageTable model)
        {
            return new ChangeInfo(ObjectType.LanguageTable, null, model.UniqueId, model.Name);
        }

        #region -- Delete --

        /// <inheritdoc/>
        protected override async Task<ChangeResult<LanguageTable>> DeleteByIdsOverrideAsync(
            ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // Deletion is handled here in full, which is why BuildChangeInfoQueryForDelete throws.
            var results = this.CreatePatchResult();
            var languageEntitySet = dbContext.Set<LanguageTextEntity>();

            var deletedIds = new List<Guid>(uniqueIds.Count);
            // Only ids found in LanguageTables are recorded, so columns are dropped only for
            // tables that were present.
            await dbContext.Set<LanguageTableEntity>().AsNoTracking()
                .Where(t => uniqueIds.Contains(t.UniqueId))
                .Select(t => new ChangeInfo(this.ObjectType, t.UniqueId, t.Name))
                .ForEachAsync(c =>
                {
                    deletedIds.Add(c.ObjectId);
                    results.Changes.Add(ChangeType.Deleted, c);
                }, cancellationToken).ConfigureAwait(false);

            _ = await dbContext.DeleteByIdsAsync<LanguageTableEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            await DropColumnsAsync(dbContext, deletedIds, cancellationToken).ConfigureAwait(false);

            // Counted after the delete. Zero means no table remains, so every text row loses
            // meaning.
            var deleteAllTexts = await dbContext.Set<LanguageTableEntity>().AsNoTracking().CountAsync(cancellationToken).ConfigureAwait(false) == 0;

            // Every text row is reported, as Deleted when no table remains or as Updated
            // otherwise, because each row just lost the deleted tables' columns.
            await languageEntitySet.AsQueryable().Select(t => new ChangeInfo(ObjectType.LanguageText, t.UniqueId, t.Id.ToString(NumberFormatInfo.InvariantInfo)))
                .ForEachAsync(c => results.Changes.Add(deleteAllTexts ? ChangeType.Deleted : ChangeType.Updated, c), cancellationToken)
                .ConfigureAwait(false);

            if (deleteAllTexts)
            {
                _ = await dbContext.Database.ExecuteSqlRawAsync("DELETE FROM LanguageTexts", cancellationToken).ConfigureAwait(false);
            }

            return results;
        }

        /// <summary>
        /// This is not supported by current repository
        /// </summary>
        /// <param name="deleteQuery"></param>
        /// <exception cref="NotSupportedException"></exception>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<LanguageTableEntity> deleteQuery)
        {
            // Never used, because DeleteByIdsOverrideAsync builds its own change list.
            throw NotSupported($"{nameof(DeleteByIdsOverrideAsync)} is overriden.");
        }

        /// <summary>
        /// Runs one ALTER TABLE ... DROP COLUMN for each table that was actually deleted.
        /// </summary>
        private static Task DropColumnsAsync(DbContext dbContext, IEnumerable<Guid> deletedIds, CancellationToken cancellationToken)
        {
            return deletedIds.Select(GetDeleteColumnSql)
                .ForEachAsync(sql =>
                {
                    return dbContext.Database.ExecuteSqlRawAsync(sql, cancellationToken);
                }, false, cancellationToken);
        }

        private static string GetDeleteColumnSql(Guid tableId) => StringBuilderCache.GetStringAndRelease(
            StringBuilderCache.Acquire(16).Append("ALTER TABLE [")
            .Append("LanguageTexts").Append("] DROP COLUMN ").AppendColumnName(tableId)
            .Append(';'), 0, 0);

        #endregion

        /// <summary>
        /// Gets the set of font type IDs of which all tables use.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns>The set of font type IDs of which all tables use.</returns>
        public async Task<ICollection<int>> GetUsedFontsAsync(CancellationToken cancellationToken = default)
        {
            // Reads FontType from every table through a view context. The HashSet keeps each font
            // id once.
            using var dbContext = this.CreateViewDbContext();
            var results = new HashSet<int>();
            await dbContext.Set<LanguageTableEntity>().AsQueryable().Select(t => t.FontType)
                .ForEachAsync(ft => results.Add(ft), cancellationToken)
                .ConfigureAwait(false);
            return results;
        }

        /// <summary>
        /// Overrides base implementations and handles getting <see cref="LanguageTable"/> by specified <paramref name="ids"/>.
        /// </summary>
        /// <param name="ids">Collection of <see cref="LanguageTable"/> IDs.</param>
        /// <param name="dbContext"><see cref="DbContext"/> that manages database operations.</param>
        /// <param name="options"><see cref="GetOptions"/> containing option values for object retrieving.</param>
        /// <param name="cancellationToken"></param>
        /// <returns><see cref="IAsyncEnumerable{T}"/> of <see cref="LanguageTable"/>.</returns>
        protected override IAsyncEnumerable<LanguageTable> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            var tables = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);

            if (options.IncludeChildren)
            {
                // A null ids collection gives -1 as the expected count, and FillTextsAsync raises
                // that to a list capacity of 1.
                return FillTextsAsync(tables, dbContext, ids?.Count ?? -1, cancellationToken);
            }

            return tables;
        }

        /// <inheritdoc/>
        protected override IAsyncEnumerable<LanguageTable> GetByNamesOverrideAsync(
            ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var tables = base.GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken);

            if (options.IncludeChildren)
            {
                return FillTextsAsync(tables, dbContext, fullNames.Count, cancellationToken);
            }

            return tables;
        }

        /// <inheritdoc/>
        protected override IAsyncEnumerable<LanguageTable> GetByFilterOverrideAsync(
            System.Linq.Expressions.Expression<Func<LanguageTable, bool>> predicate, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            var tables = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);

            if (options.IncludeChildren)
            {
                return FillTextsAsync(tables, dbContext, -1, cancellationToken);
            }

            return tables;
        }

        /// <summary>
        /// Buffers all tables before yielding any, keeping the first occurrence of each UniqueId.
        /// It then loads the texts of all of them with one query and attaches each table's list.
        /// Because the query sorts by Order, each table's texts arrive in Order.
        /// </summary>
        private static async IAsyncEnumerable<LanguageTable> FillTextsAsync(IAsyncEnumerable<LanguageTable> tables,
            DbContext dbContext, int expectedCount, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var tableList = new List<LanguageTable>(Math.Max(1, expectedCount));
            var tableIds = new HashSet<Guid>();

            await tables.ForEachAsync(t =>
            {
                // Avoid duplicated items.
                if (tableIds.Add(t.UniqueId))
                {
                    tableList.Add(t);
                }
            }, false, cancellationToken)
            .ConfigureAwait(false);

            var texts = await GetLanguageTextAsync(dbContext, tableIds, cancellationToken).ConfigureAwait(false);

            foreach (var table in tableList)
            {
                table.LanguageTexts.AddRange(texts[table.UniqueId]);
                yield return table;
            }
        }

        /// <summary>
        /// Opens the context's connection only when it is closed or broken, and in that case closes
        /// it afterwards. A connection that is already open is left as it was.
        /// </summary>
        private static async Task<MultiValueDictionary<Guid, LanguageTextValue>> GetLanguageTextAsync(
            DbContext dbContext, ICollection<Guid> tableIds, CancellationToken cancellationToken)
        {
            var connection = dbContext.Database.GetDbConnection();

            using var command = connection.CreateCommand();
            command.CommandText = CreateSelectTextsStatement(tableIds);

            var isAlreadyOpen = connection.State is not (ConnectionState.Closed or ConnectionState.Broken);

            var texts = new MultiValueDictionary<Guid, LanguageTextValue>();

            try
            {
                if (!isAlreadyOpen)
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                }

                using var reader = await command.ExecuteReaderAsync(cancellationToken)
                    .ConfigureAwait(false);

                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // EnumerateTextValues is lazy and reads the current row, so it must be
                    // consumed fully here before the next ReadAsync moves the reader on.
                    EnumerateTextValues(reader).ForEach(text => texts.Add(text.UniqueId, text.Value));
                }
            }
            finally
            {
                if (!isAlreadyOpen)
                {
                    connection.Close();
                }
            }

            return texts;
        }

        /// <summary>
        /// Each row yields one value per table column from index 3 on, keyed by the table id parsed
        /// from the column name. Any column that cannot be converted throws NotSupported. Because
        /// this is an iterator, the checks on columns 0 to 2 run only when enumeration starts. A
        /// value that is not a string, such as DBNull, becomes null.
        /// </summary>
        private static IEnumerable<(Guid UniqueId, LanguageTextValue Value)> EnumerateTextValues(DbDataReader reader)
        {
            if (!PrimitiveValueConverter.TryConvert(reader[0], out Guid uniqueId))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert(reader[1], out long id))
            {
                throw NotSupported("Unsupported data.");
            }

            if (!PrimitiveValueConverter.TryConvert(reader[2], out long order))
            {
                throw NotSupported("Unsupported data.");
            }

            for (var idx = 3; idx < reader.FieldCount; idx++)
            {
                // Single and double quote characters around the column name are stripped before it
                // is parsed as the table's Guid.
                if (!PrimitiveValueConverter.TryConvert(reader.GetName(idx).Trim('\'', '"'), out Guid tableId))
                {
                    throw NotSupported("Unsupported data.");
                }

                var value = new LanguageTextValue(uniqueId, id, reader.GetValue(idx) as string, order);
                yield return (tableId, value);
            }
        }

        /// <summary>
        /// For tables A and B this produces SELECT UniqueId, Id, Order, colA, colB FROM
        /// LanguageTexts ORDER BY [Order] ASC. With no ids, only the three fixed columns are
        /// selected, and rows yield no values.
        /// </summary>
        private static string CreateSelectTextsStatement(IEnumerable<Guid> tableIds)
        {
            var sb = StringBuilderCache.Acquire(16).Append("SELECT ")
                .AppendColumnName("UniqueId").Append(',')
                .AppendColumnName("Id").Append(',').AppendColumnName("Order");

            tableIds.ForEach(tId =>
            {
                _ = sb.Append(", ").AppendColumnName(tId);
            });

            _ = sb.Append(" FROM ").Append("LanguageTexts").Append(" ORDER BY [Order] ASC;");

            return StringBuilderCache.GetStringAndRelease(sb, 0, 0);
        }

        /// <inheritdoc/>
        protected override DbContextBase CreateDbContext()
        {
            // Each write context is bound to this repository's database file and store info.
            return new LanguageDbContext(this.DbFullPath) { StoreInfo = this.StoreInfo };
        }

        /// <inheritdoc/>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
            ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Ids with no stored table are left out of the dictionary.
            return dbContext.Set<LanguageTableEntity>().AsNoTracking()
                .Where(v => objectIds.Contains(v.UniqueId))
                .Select(x => new ObjectMetadata(this.ObjectType, null, x.UniqueId, x.Name))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }

        /// <summary>
        /// When any default row exists, default_language_region_table is cleared with raw SQL, and
        /// then a single row with the new id is added and saved.
        /// </summary>
        public async Task SetDefaultTableAsync(long id, CancellationToken cancellationToken = default)
        {
            using var dbContext = this.CreateDbContext();

            if (await dbContext.Set<DefaultLanguageTable>().AsNoTracking().CountAsync(cancellationToken).ConfigureAwait(false) > 0)
            {
                await dbContext.ExecuteScalarAsync("Delete from default_language_region_table;").ConfigureAwait(false);
            }

            await dbContext.Set<DefaultLanguageTable>()
                .AddAsync(new DefaultLanguageTable() { Id = id }, cancellationToken).ConfigureAwait(false);

            await dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<long> GetDefaultTableIdAsync(CancellationToken cancellationToken = default)
        {
            using var dbContext = this.CreateViewDbContext();
            var entity = await dbContext.Set<DefaultLanguageTable>().AsNoTracking()
                .FirstOrDefaultAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

            // Returns -1 when no default table has been set.
            return entity?.Id ?? -1;
        }

        /// <summary>
        /// Customized <see cref="ExistingEntityInfo"/> for <see cref="LanguageTable"/>.
        /// </summary>
        private sealed class TableExistingEntityInfo : ExistingEntityInfo
        {
            /// <summary>
            /// Initializes a new instance of <see cref="TableExistingEntityInfo"/>.
            /// </summary>
            /// <param name="existingTexts"></param>
            public TableExistingEntityInfo(Dictionary<long, LanguageText> existingTexts)
            {
                // ExistingTexts is keyed by text Id and holds only UniqueId, Id and Order, no
                // values. PrepareTextsToAddOrUpdate uses it to choose between update and insert,
                // and UpdateTextsAsync uses it to look up the UniqueId it reports.
                this.ExistingTexts = existingTexts;
            }

            /// <summary>
            /// Gets existing texts
            /// </summary>
            public Dictionary<long, LanguageText> ExistingTexts { get; }
        }
    }
}
