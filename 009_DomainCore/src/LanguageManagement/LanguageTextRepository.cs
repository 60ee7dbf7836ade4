/*
 * Stores language texts as rows whose columns are UniqueId, Id, Order and one text column per
 * language table, named after that table's UniqueId. Add, update and patch skip entity tracking:
 * they read the table ids and existing text keys with no-tracking queries, then run one hand-built
 * INSERT or UPDATE per text inside a single transaction. A CommandCache reuses one DbCommand and
 * its pre-created @P parameters across those statements. Reads also use raw data readers, and
 * ConvertToLanguageText maps each Guid-named column into the text's Texts dictionary. The
 * base-class entity hooks for add, update, patch and delete-query throw, because the overrides
 * replace those paths.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.LanguageManagement
{
	/// <summary>
	/// Repository for language texts. The set of text columns depends on which language tables
	/// exist, so most operations work on raw SQL rather than on LanguageTextEntity instances.
	/// </summary>
	internal class LanguageTextRepository : RepositoryBase<LanguageText, LanguageTextEntity>
	{
		public LanguageTextRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
			: base(dbPath, storeInfo, serviceDependencies)
		{
			// This check runs only after the base constructor has already received storeInfo.
			// CreateDbContext copies StoreInfo into every context it makes.
			if (storeInfo == null)
				throw new ArgumentNullException(nameof(storeInfo));
		}

		/// <summary>
		/// Texts have no name, so any caller that asks for a name prefix gets a NotSupported
		/// exception.
		/// </summary>
		public override string NamePrefix => throw Exceptions.NotSupported("Name not supported.");
		public override ObjectType ObjectType => ObjectType.LanguageText;
		protected override bool IsBindingTarget => false;

		protected override LanguageTextEntity ConvertToEntity(LanguageText model)
		{
			return LanguageModelFactory.ConvertToEntity(model);
		}

		protected override LanguageText ConvertToModel(LanguageTextEntity entity)
		{
			return LanguageModelFactory.ConvertToModel(entity);
		}

		protected override DbContextBase CreateDbContext()
		{
			// Each call returns a new context on the database file. The caller owns it and must
			// dispose it.
			return new LanguageDbContext(DbFullPath) { StoreInfo = StoreInfo };
		}

		/// <summary>
		/// Adds the set of language table UniqueIds to the base info's IdGenerator and MaxOrder, so
		/// the add path can build insert columns from the same snapshot.
		/// </summary>
		private sealed class TextExistingEntityInfo : ExistingEntityInfo
		{
			public TextExistingEntityInfo(ICollection<Guid> tableIds)
			{
				TableIds = tableIds;
			}

			public ICollection<Guid> TableIds { get; }
		}

		/// <summary>
		/// Ignores models. It loads every table UniqueId into a set, then scans the Id and Order of
		/// every stored text. Each Id is registered as used in the generator, and MaxOrder ends at
		/// the highest Order seen. For example, stored Orders 3, 7 and 5 raise MaxOrder to 7 if it
		/// started at or below that.
		/// </summary>
		protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<LanguageText> models, CancellationToken cancellationToken)
		{
			var tableIds = await dbContext.Set<LanguageTableEntity>()
				.AsNoTracking()
				.Select(t => t.UniqueId)
				.AsAsyncEnumerable()
				.ToHashSetAsync(cancellationToken)
				.ConfigureAwait(false);

			var info = new TextExistingEntityInfo(tableIds);

			await foreach (var text in dbContext.Set<LanguageTextEntity>().AsNoTracking().Select(e => new { e.Id, e.Order }).AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				info.IdGenerator.AddUsedNumber(text.Id);
				info.MaxOrder = Math.Max(info.MaxOrder, text.Order);
			}

			return info;
		}

		/// <summary>
		/// With no language tables it returns an empty result before inserting anything or touching
		/// the texts. Otherwise the per-text callback assigns keys and records the change while the
		/// insert loop runs inside one transaction. The cache is filled only after the commit
		/// succeeds.
		/// </summary>
		protected override async Task<ChangeResult<LanguageText>> PrepareModelsAndAddAsync(IList<LanguageText> texts, AddOperationOptions operationOptions, DbContext dbContext, CancellationToken cancellationToken)
		{
			operationOptions.ReportProgress(0, texts.Count, "PREPARING_DATA");

			var existingEntityInfo = (TextExistingEntityInfo)(await GetExistingEntityInfoForAddAsync(dbContext, texts, cancellationToken).ConfigureAwait(false));
			var results = CreatePatchResult();

			if (existingEntityInfo.TableIds.Count == 0)
				return results;

			var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
			var maxParameterCount = existingEntityInfo.TableIds.Count + 3; // UniqueId, Id, Order, and table ids
			using var commandCache = CommandCache.CreateCommandCache(dbContext.Database.GetDbConnection().CreateCommand(), maxParameterCount);

			await using (tx.ConfigureAwait(false))
			{
				await InsertTextsCoreAsync(
					dbContext,
					texts,
					existingEntityInfo.TableIds,
					operationOptions,
					text =>
					{
						// A text without a UniqueId gets a fresh one. Caller-supplied UniqueIds
						// are kept as they are.
						if (text.UniqueId == Guid.Empty)
							text.UniqueId = Guid.NewGuid();

						// The generator receives the model's requested Id and the add option, and
						// it knows every Id read in GetExistingEntityInfoForAddAsync.
						text.Id = existingEntityInfo.IdGenerator.GetNextId(text.Id, operationOptions.AddOperationOption);

						// The pre-increment puts new orders after every stored one. For example,
						// with MaxOrder 7, two texts with Order 0 get 8 and 9. Under AddOrUpdate,
						// even a text with a given Order is renumbered.
						if (text.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.AddOrUpdate)
							text.Order = ++existingEntityInfo.MaxOrder;

						// The change entry is recorded before the row is written, and it uses the
						// Id converted to a string as its name.
						results.Changes.Add(ChangeType.Add, ObjectType, text.UniqueId, PrimitiveValueConverter.ConvertToString(text.Id));
					},
					cancellationToken).ConfigureAwait(false);

				await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
				operationOptions.ReportStatus();
			}

			PushToCache(texts);

			return results;
		}

		/// <summary>
		/// Entry point for callers that already hold a context, and possibly a transaction. It has
		/// no callback and no progress reporting, so each text must already carry its UniqueId, Id
		/// and Order. This method starts no transaction of its own.
		/// </summary>
		public static Task InsertTextsAsync(DbContext dbContext, IList<LanguageText> texts, ICollection<Guid> tableIds, CancellationToken cancellationToken = default)
		{
			if (dbContext == null)
				throw new ArgumentNullException(nameof(dbContext));

			if (texts == null)
				throw new ArgumentNullException(nameof(texts));

			if (tableIds == null)
				throw new ArgumentNullException(nameof(tableIds));

			return InsertTextsCoreAsync(dbContext, texts, tableIds, null, null, cancellationToken);
		}

		#region Insert and Update

		/// <summary>
		/// For each text it checks cancellation, lets the callback fill in the keys, and then
		/// builds and runs the insert. The order matters because the insert reads the fields the
		/// callback sets. Progress is reported as i + 1 after each text is written.
		/// </summary>
		private static async Task InsertTextsCoreAsync(DbContext dbContext, IList<LanguageText> texts, ICollection<Guid> tableIds, AddOperationOptions? operationOptions, Action<LanguageText>? prepareCallback, CancellationToken cancellationToken)
		{
			var maxParameterCount = tableIds.Count + 3; // UniqueId, Id, Order, and table ids
			// There is one parameter per language table plus UniqueId, Id and Order. For example,
			// 4 tables give 7 parameters, @P0 to @P6.
			using var commandCache = CommandCache.CreateCommandCache(dbContext.Database.GetDbConnection().CreateCommand(), maxParameterCount);

			for (int i = 0; i < texts.Count; i++)
			{
				var text = texts[i];

				cancellationToken.ThrowIfCancellationRequested();

				prepareCallback?.Invoke(text);

				await PrepareInsertCommandExecuteAsync(tableIds, text, commandCache, cancellationToken).ConfigureAwait(false);
				operationOptions?.ReportProgress(i + 1, texts.Count, "SAVING_DATA");
			}
		}

		#region Cache

		static Task PrepareInsertCommandExecuteAsync(ICollection<Guid> tableIds, LanguageText text, CommandCache commandCache, CancellationToken cancellationToken)
		{
			// Only the command text is replaced for each text. The parameter objects stay on the
			// command and get new values.
			commandCache.Command.CommandText = PrepareInsertCommand(tableIds, text, commandCache);
			return commandCache.Command.ExecuteNonQueryAsync(cancellationToken);
		}

		static string PrepareInsertCommand(ICollection<Guid> tableIds, LanguageText text, CommandCache commandCache)
		{
			var sb = StringBuilderCache.Acquire();

			sb.AppendLine("INSERT INTO [LanguageTexts] (");
			commandCache.Reset();

			sb.AppendColumnName("UniqueId");
			commandCache.SetCurrentColumnValueAndMoveNext(text.UniqueId);

			sb.Append(',').AppendColumnName("Id");
			commandCache.SetCurrentColumnValueAndMoveNext(text.Id);

			sb.Append(',').AppendColumnName("Order");
			commandCache.SetCurrentColumnValueAndMoveNext(text.Order);

			// A text that lacks a value for a table, or holds null for it, is stored with this
			// literal instead of NULL.
			const string empty = "[Empty]";
			foreach (var tableId in tableIds)
			{
				var value = text.Texts.GetValueOrDefault(tableId) ?? empty;
				sb.Append(',').AppendColumnName(tableId);
				commandCache.SetCurrentColumnValueAndMoveNext(value);
			}

			sb.AppendLine(") VALUES (");

			PrepareColumnValues(sb, commandCache);

			sb.Append(");");

			return StringBuilderCache.GetStringAndRelease(sb);
		}

		private static void PrepareColumnValues(StringBuilder sb, CommandCache commandCache)
		{
			if (commandCache.Command.Parameters.Count != commandCache.ColumnCount)
			{
				commandCache.Command.Parameters.Clear();
				for (int i = 0; i < commandCache.ColumnCount; i++)
				{
					var parameter = commandCache.ParameterCache[i];
					commandCache.Command.Parameters.Add(parameter);

					if (i > 0)
						sb.Append(", ");

					sb.Append(parameter.ParameterName);
				}
			}
			else
			{
				for (int i = 0; i < commandCache.ColumnCount; i++)
				{
					if (i > 0)
						sb.Append(", ");

					sb.Append(commandCache.ParameterCache[i].ParameterName);
				}
			}
		}

		private sealed class CommandCache : IDisposable
		{
			private CommandCache(DbCommand command, int maxParameterCount)
			{
				Command = command;
				var parameters = new List<DbParameter>(maxParameterCount);
				parameters.AddRange(Enumerable.Range(0, maxParameterCount).Select(i => CreateParameter(command, i)));
				ParameterCache = parameters;
			}

			public DbCommand Command { get; }
			public IReadOnlyList<DbParameter> ParameterCache { get; }
			public int ColumnCount { get; private set; }

			private static DbParameter CreateParameter(DbCommand command, int paramIndex)
			{
				var parameter = command.CreateParameter();
				// Names are formatted with invariant digits so they match the @Pn text that the
				// SQL builders append.
				parameter.ParameterName = "@P" + paramIndex.ToString(NumberFormatInfo.InvariantInfo);
				return parameter;
			}

			public void Reset()
			{
				ColumnCount = 0;
			}

			public void SetCurrentColumnValueAndMoveNext(object? value)
			{
				var index = ColumnCount++;
				// ADO.NET parameters need DBNull.Value rather than null to send SQL NULL.
				ParameterCache[index].Value = value ?? DBNull.Value;
			}

			public static CommandCache CreateCommandCache(DbCommand command, int maxParameterCount)
			{
				return new CommandCache(command, maxParameterCount);
			}

			public void Dispose()
			{
				// Disposing the cache disposes the command only. The connection belongs to the
				// DbContext.
				Command.Dispose();
			}
		}
		#endregion

		protected override ChangeInfo CreateChangeInfo(LanguageText model)
		{
			// The change entry is named after the numeric Id as a string, the same form the add
			// and patch paths use.
			return new ChangeInfo(ObjectType, model.UniqueId, PrimitiveValueConverter.ConvertToString(model.Id));
		}

		protected override Task<LanguageTextEntity> PrepareModelsAndChangesForAddAsync(LanguageText text, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<LanguageText> results, CancellationToken cancellationToken)
		{
			// Add is handled entirely by PrepareModelsAndAddAsync with SQL, so this entity hook is
			// never meant to be reached.
			throw Exceptions.NotSupported("Entity class is not used for update operation.");
		}

		#endregion

		#region Update

		/// <summary>
		/// Holds the table ids and one lookup of stored texts, keyed by UniqueId or by Id. The
		/// unused lookup is left as an empty dictionary.
		/// </summary>
		private sealed class ExistingInfoForUpdate
		{
			public ExistingInfoForUpdate(ICollection<Guid> tableUniqueIds, IDictionary<Guid, LanguageTextEntity> existingTextsByUniqueId)
			{
				TableUniqueIds = tableUniqueIds;
				ExistingTextsById = new Dictionary<long, LanguageTextEntity>(); // We don't need this information but this class must have both properties set
				ExistingTextsByUniqueId = existingTextsByUniqueId;
			}

			public ExistingInfoForUpdate(ICollection<Guid> tableUniqueIds, IDictionary<long, LanguageTextEntity> existingTextsById)
			{
				TableUniqueIds = tableUniqueIds;
				ExistingTextsById = existingTextsById;
				ExistingTextsByUniqueId = new Dictionary<Guid, LanguageTextEntity>(); // We don't need this information but this class must have both properties set
			}

			public ICollection<Guid> TableUniqueIds { get; }
			public IDictionary<long, LanguageTextEntity> ExistingTextsById { get; }
			public IDictionary<Guid, LanguageTextEntity> ExistingTextsByUniqueId { get; }
		}

		/// <summary>
		/// Loads every stored text untracked into one dictionary keyed the way the update will
		/// match. ToDictionaryAsync throws if two rows share a key.
		/// </summary>
		private static async Task<ExistingInfoForUpdate> GetExistingEntityInfoForUpdateAsync(DbContextBase dbContext, bool updateByUniqueId, CancellationToken cancellationToken)
		{
			var tableUniqueIds = await dbContext.Set<LanguageTableEntity>()
				.AsNoTracking()
				.Select(t => t.UniqueId)
				.AsAsyncEnumerable()
				.ToHashSetAsync(cancellationToken)
				.ConfigureAwait(false);

			var existingTextsQuery = dbContext.Set<LanguageTextEntity>()
				.AsNoTracking();

			if (updateByUniqueId)
			{
				var existingTextsByUniqueId = await existingTextsQuery
					 .ToDictionaryAsync(t => t.UniqueId, cancellationToken)
					 .ConfigureAwait(false);

				return new ExistingInfoForUpdate(tableUniqueIds, existingTextsByUniqueId);
			}
			else
			{
				var existingTextsById = await existingTextsQuery
					 .ToDictionaryAsync(t => t.Id, cancellationToken)
					 .ConfigureAwait(false);

				return new ExistingInfoForUpdate(tableUniqueIds, existingTextsById);
			}
		}

		/// <summary>
		/// The first text alone decides the lookup for the whole batch. A non-empty UniqueId means
		/// every text is matched by UniqueId; otherwise every text is matched by Id. An empty list
		/// throws on texts[0].
		/// </summary>
		protected override async Task<ChangeResult<LanguageText>> PrepareModelsAndUpdateAsync(IList<LanguageText> texts, AddOperationOptions operationOptions, DbContextBase dbContext, CancellationToken cancellationToken)
		{
			operationOptions.ReportProgress(0, texts.Count, "PREPARING_DATA");

			var updateByUniqueId = texts[0].UniqueId != Guid.Empty;
			var existingEntityInfo = await GetExistingEntityInfoForUpdateAsync(dbContext, updateByUniqueId, cancellationToken).ConfigureAwait(false);
			var results = CreatePatchResult();

			// With no language tables there are no columns to update, so it returns an empty
			// result and changes nothing.
			if (existingEntityInfo.TableUniqueIds.Count == 0)
				return results;

			int progress = 0;
			int totalCount = texts.Count;
			var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
			// The SET clause uses at most one parameter per table, plus one for the UniqueId in
			// the WHERE clause.
			var maxParameterCount = existingEntityInfo.TableUniqueIds.Count + 1; // UniqueId and table ids
			using var commandCache = CommandCache.CreateCommandCache(dbContext.Database.GetDbConnection().CreateCommand(), maxParameterCount);

			await using (tx.ConfigureAwait(false))
			{
				for (int i = 0; i < texts.Count; i++)
				{
					var text = texts[i];

					cancellationToken.ThrowIfCancellationRequested();

					var existingTextEntity = updateByUniqueId
							? existingEntityInfo.ExistingTextsByUniqueId.GetValueOrDefault(text.UniqueId)
							: existingEntityInfo.ExistingTextsById.GetValueOrDefault(text.Id);

					// A missing text throws inside the transaction. The transaction is then
					// disposed without a commit, so earlier updates in the same batch are rolled
					// back.
					if (existingTextEntity == null)
						throw Exceptions.InvalidOperation($"Text with Id '{(updateByUniqueId ? text.UniqueId : text.Id)}' does not exists.");

					// The stored keys and Order overwrite the model's, so the returned and cached
					// texts match the database. Update never changes Order.
					text.UniqueId = existingTextEntity.UniqueId;
					text.Id = existingTextEntity.Id;
					text.Order = existingTextEntity.Order;

					// The change is recorded before the SQL runs, and PreparePatchCommand then
					// fills its PropertyFullNames with the columns it sets.
					var changeInfo = CreateChangeInfo(text);
					results.Changes.Add(ChangeType.Update, changeInfo);

					await PrepareUpdateCommandExecuteAsync(existingEntityInfo.TableUniqueIds, text, commandCache, changeInfo, cancellationToken).ConfigureAwait(false);

					operationOptions.ReportProgress(++progress, totalCount, "SAVING_DATA");
				}

				await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
				operationOptions.ReportStatus();
			}

			PushToCache(texts);

			return results;
		}

		#region Cache

		/// <summary>
		/// A null or empty command text means none of the text's entries matched a known table. The
		/// statement is then skipped and the task completes immediately.
		/// </summary>
		static Task PrepareUpdateCommandExecuteAsync(ICollection<Guid> tableUniqueIds, LanguageText text, CommandCache commandCache, ChangeInfo changeResult, CancellationToken cancellationToken)
		{
			var commandText = PrepareUpdateCommand(tableUniqueIds, text, commandCache, changeResult);

			if (string.IsNullOrEmpty(commandText))
				return Task.CompletedTask;

			commandCache.Command.CommandText = commandText;
			return commandCache.Command.ExecuteNonQueryAsync(cancellationToken);
		}

		private static string? PrepareUpdateCommand(ICollection<Guid> tableUniqueIds, LanguageText text, CommandCache commandCache, ChangeInfo changeResult)
		{
			// Passes every Texts entry. Entries for unknown tables are dropped in
			// PreparePatchCommand.
			var textValues = text.Texts.Select(t => (t.Key, t.Value));
			return PreparePatchCommand(tableUniqueIds, text.UniqueId, textValues, commandCache, changeResult);
		}

		#endregion

		protected override Task<LanguageTextEntity> PrepareModelsAndChangesForUpdateAsync(LanguageText model, LanguageTextEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<LanguageTextEntity> existingEntityInfo, ChangeResult<LanguageText> patchResult, CancellationToken cancellationToken)
		{
			throw Exceptions.NotSupported("Entity is not used for update");
		}

		#region Patch / No Entity - No ID
		/// <summary>
		/// Loads the table ids and a UniqueId-to-Id map, then applies each patch as one UPDATE
		/// within a single transaction. A patch whose object is not stored throws
		/// ObjectNotFoundException, which rolls back the patches already applied. Each operation's
		/// Path is read as the UniqueId of a table column.
		/// </summary>
		protected override async Task<ChangeResult<LanguageText>> ApplyPatchesOverrideAsync(ICollection<IPatch<LanguageText>> patches, CancellationToken cancellationToken)
		{
			var dbContext = CreateDbContext();

			await using (dbContext.ConfigureAwait(false))
			{
				var tableIds = await dbContext.Set<LanguageTableEntity>()
					 .AsNoTracking()
					 .Select(t => t.UniqueId)
					 .AsAsyncEnumerable()
					 .ToHashSetAsync(cancellationToken)
					 .ConfigureAwait(false);

				var idsByUniqueIds = await dbContext.Set<LanguageTextEntity>()
					 .AsNoTracking()
					 .Select(t => new { t.UniqueId, t.Id })
					 .ToDictionaryAsync(t => t.UniqueId, t => t.Id, cancellationToken)
					 .ConfigureAwait(false);

				var maxParameterCount = tableIds.Count + 1; // UniqueId and table ids
				var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
				using var commandCache = CommandCache.CreateCommandCache(dbContext.Database.GetDbConnection().CreateCommand(), maxParameterCount);

				await using (tx.ConfigureAwait(false))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Unlike the add and update paths, this result is not built through
					// CreatePatchResult.
					var patchResults = new ChangeResult<LanguageText>(StoreInfo, null);

					foreach (var patch in patches)
					{
						cancellationToken.ThrowIfCancellationRequested();

						if (!idsByUniqueIds.TryGetValue(patch.ObjectId, out var id))
							throw new ObjectNotFoundException(patch.ObjectId, ObjectType);

						var changeResult = new ChangeInfo(ObjectType, patch.ObjectId, PrimitiveValueConverter.ConvertToString(id));
						patchResults.Changes.Add(ChangeType.Update, changeResult);

						await PreparePatchCommandAndExecuteAsync(tableIds, patch, commandCache, changeResult, cancellationToken).ConfigureAwait(false);
					}

					await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
					return patchResults;
				}
			}
		}

		private static Task PreparePatchCommandAndExecuteAsync(ICollection<Guid> tableUniqueIds, IPatch patch, CommandCache commandCache, ChangeInfo changeResult, CancellationToken cancellationToken)
		{
			// Guid.Parse throws a FormatException if a Path is not a Guid. Convert.ToString turns
			// a null value into an empty string, so a patch never writes NULL.
			var textValues = patch.Operations.Select(t => (Guid.Parse(t.Path), Convert.ToString(t.Value, CultureInfo.InvariantCulture)!));
			var commandText = PreparePatchCommand(tableUniqueIds, patch.ObjectId, textValues, commandCache, changeResult);

			if (string.IsNullOrEmpty(commandText))
				return Task.CompletedTask;

			commandCache.Command.CommandText = commandText;
			return commandCache.Command.ExecuteNonQueryAsync(cancellationToken);
		}

		protected override Task<LanguageTextEntity> PrepareModelsAndPatchResultsAsync(LanguageTextEntity entity, LanguageText model, PatchEntityInfo<LanguageTextEntity, LanguageText> existingEntityInfo, IPatch<LanguageText> patch, ChangeResult<LanguageText> patchResults)
		{
			throw Exceptions.NotSupported("ApplyPatchesOverrideAsync is overriden.");
		}

		private static string? PreparePatchCommand(ICollection<Guid> tableIds, Guid textUniqueId, IEnumerable<(Guid columnUniqueId, string value)> changes, CommandCache commandCache, ChangeInfo changeResult)
		{
			var sb = StringBuilderCache.Acquire().AppendLine("UPDATE [LanguageTexts] SET ");
			commandCache.Reset();

			var valueParamCount = 0;
			foreach ((Guid propertyUniqueId, string value) in changes)
			{
				if (!tableIds.Contains(propertyUniqueId))
					continue;

				if (valueParamCount > 0)
					sb.Append(", ");

				var paramName = "@P" + valueParamCount.ToString(CultureInfo.InvariantCulture);
				var propName = Utils.ToDbString(propertyUniqueId);
				sb.Append('\'').Append(propName).Append("' = ").Append(paramName);

				// Parameters are attached only up to the highest index needed so far. Objects
				// already attached by an earlier statement are reused.
				if (commandCache.Command.Parameters.Count <= valueParamCount)
					commandCache.Command.Parameters.Add(commandCache.ParameterCache[valueParamCount]);

				changeResult.PropertyFullNames.Add(propName);
				commandCache.SetCurrentColumnValueAndMoveNext(value);
				valueParamCount++;
			}

			if (valueParamCount == 0)
			{
				StringBuilderCache.Release(sb);
				return null;
			}

			// The key parameter takes the slot right after the last value, so its index equals the
			// number of values set.
			sb.AppendLine().Append(" WHERE [UniqueId] = @P").Append(valueParamCount, CultureInfo.InvariantCulture).Append(';');

			// The key's parameter object is attached when the command does not yet hold one at
			// that index.
			if (commandCache.Command.Parameters.Count <= valueParamCount)
				commandCache.Command.Parameters.Add(commandCache.ParameterCache[valueParamCount]);
			else
				while (commandCache.ColumnCount > valueParamCount)
					commandCache.Command.Parameters.RemoveAt(commandCache.Command.Parameters.Count - 1);

			// The key is filled through the cursor, so it lands at index valueParamCount. That
			// matches the @P name written into the WHERE clause.
			commandCache.SetCurrentColumnValueAndMoveNext(Utils.ToDbString(textUniqueId));

			return StringBuilderCache.GetStringAndRelease(sb);
		}
		#endregion
		#endregion

		#region Delete

		/// <summary>
		/// Change entries are read before the delete so the deleted rows' Ids are still available.
		/// Requested UniqueIds with no stored row produce no change entry.
		/// </summary>
		protected override async Task<ChangeResult<LanguageText>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
		{
			var changeInfoQuery = dbContext.Set<LanguageTextEntity>()
				 .AsNoTracking()
				 .Where(t => uniqueIds.Contains(t.UniqueId))
				 .Select(t => new ChangeInfo(ObjectType, t.UniqueId, t.Id.ToString(NumberFormatInfo.InvariantInfo)));

			var changes = CreatePatchResult();
			await changes.Changes.AddRangeAsync(ChangeType.Delete, changeInfoQuery.AsAsyncEnumerable()).ConfigureAwait(false);

			await dbContext.DeleteByIdsAsync<LanguageTextEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);

			return changes;
		}

		protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<LanguageTextEntity> deleteQuery)
		{
			// Delete is handled by DeleteByIdsOverrideAsync, so building this query is never
			// expected.
			throw Exceptions.NotSupported("DeleteByIdsOverrideAsync is overriden.");
		}

		#endregion

		#region Get By IDs or Names

		/// <summary>
		/// Reads Id, UniqueId and the one text column for the given table. A null tableId falls
		/// back to the default table, and if there is none it yields nothing. The predicate is
		/// compiled and applied in memory, and a null predicate lets every row through. The column
		/// name is spliced into the SQL inside double quotes.
		/// </summary>
		public async IAsyncEnumerable<LanguageTextInfo> GetLanguageTextsForTableAsync(Expression<Func<LanguageTextInfo, bool>>? predicate, Guid? tableId, [EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			var dbContext = CreateViewDbContext();
			var filter = predicate?.Compile();

			await using (dbContext.ConfigureAwait(false))
			{
				if (tableId == null)
				{
					tableId = await GetDefaultTableUniqueIdAsync(dbContext, cancellationToken).ConfigureAwait(false);

					if (tableId == null)
						yield break;
				}

				var conn = dbContext.Database.GetDbConnection();
				var cmd = conn.CreateCommand();
				cmd.CommandText = "SELECT [Id],[UniqueId],\"" + Utils.ToDbString(tableId.Value) + "\" FROM [LanguageTexts]";
				using (cmd)
				{
					// The connection is opened only if it was closed or broken, and the finally
					// block closes it only in that case. A connection the caller opened stays
					// open.
					var closeConnection = conn.State == ConnectionState.Closed || conn.State == ConnectionState.Broken;
					try
					{
						if (closeConnection)
							await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

						using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
						while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
						{
							cancellationToken.ThrowIfCancellationRequested();

							// A row whose Id or UniqueId cannot be converted stops the enumeration
							// with an exception instead of being skipped.
							if (!PrimitiveValueConverter.TryConvert<long>(reader[0], out var id))
								throw Exceptions.NotSupported("Unsupported data.");

							if (!PrimitiveValueConverter.TryConvert<Guid>(reader[1], out var uniqueId))
								throw Exceptions.NotSupported("Unsupported data.");

							var info = new LanguageTextInfo
							{
								Id = id,
								UniqueId = uniqueId,
								LanguageText = PrimitiveValueConverter.ConvertToString(reader[2])
							};

							if (filter?.Invoke(info) != false)
								yield return info;
						}
					}
					finally
					{
						if (closeConnection)
							conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// If a DefaultLanguageTable row exists, it returns the UniqueId of the table with that Id.
		/// Otherwise it takes the table with the lowest Order; for example, with tables of Order 2
		/// and 1 it picks Order 1. No match or no tables gives Guid.Empty, which becomes null.
		/// </summary>
		private static async Task<Guid?> GetDefaultTableUniqueIdAsync(DbContextBase dbContext, CancellationToken cancellationToken)
		{
			var defaultTable = await dbContext.Set<DefaultLanguageTable>()
				.AsNoTracking()
				.FirstOrDefaultAsync(cancellationToken)
				.ConfigureAwait(false);

			var tables = dbContext.Set<LanguageTableEntity>()
				.AsNoTracking()
				.OrderBy(e => e.Order);

			IQueryable<LanguageTableEntity> query = defaultTable != null
				 ? tables.Where(e => e.Id == defaultTable.Id)
				 : tables;

			var uniqueId = await query.Select(e => e.UniqueId)
				 .FirstOrDefaultAsync(cancellationToken)
				 .ConfigureAwait(false);

			return uniqueId == Guid.Empty ? (Guid?)null : uniqueId;
		}

		/// <summary>
		/// Reads all texts ordered by Order and filters them in memory with the compiled predicate.
		/// A null predicate yields everything.
		/// </summary>
		protected override async IAsyncEnumerable<LanguageText> GetByFilterOverrideAsync(Expression<Func<LanguageText, bool>> predicate, DbContext dbContext, GetOptions options, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var filter = predicate?.Compile();
			await foreach (var text in EnumerateLanguageTextsAsync(dbContext, LanguageTextsViewCommandFactory, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				if (filter?.Invoke(text) != false)
					yield return text;
			}
		}

		/// <summary>
		/// A null collection selects every text, one id uses equality, and several ids use an IN
		/// list. The UniqueIds are formatted with Utils.ToDbString and written into the SQL text,
		/// not bound as parameters.
		/// </summary>
		protected override IAsyncEnumerable<LanguageText> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
		{
			return EnumerateLanguageTextsAsync(dbContext, connection =>
			{
				string commandText;
				if (ids == null)
				{
					commandText = "SELECT * FROM LanguageTexts ORDER BY [Order];";
				}
				else if (ids.Count == 1)
				{
					commandText = $"SELECT * FROM LanguageTexts WHERE UniqueId = '{Utils.ToDbString(ids.First())}' ORDER BY [Order];";
				}
				else
				{
					var uniqueIdList = Utils.ToDbDelimitedStringWrappedInQuotes(ids);
					commandText = $"SELECT * FROM LanguageTexts WHERE UniqueId IN ({uniqueIdList}) ORDER BY [Order];";
				}

				var cmd = connection.CreateCommand();
				cmd.CommandText = commandText;
				return cmd;
			}, cancellationToken);
		}

		/// <summary>
		/// Names are the texts' numeric Ids as strings. A single name that does not convert becomes
		/// Id -1. With several names, unparsable or non-positive entries are dropped from the IN
		/// list.
		/// </summary>
		protected override async IAsyncEnumerable<LanguageText> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			DbCommand factory(DbConnection connection)
			{
				string cmdText;
				if (fullNames.Count == 1)
				{
					var s = fullNames.First();
					var id = PrimitiveValueConverter.TryConvert<int>(s, out var value) ? value : -1;
					cmdText = $"SELECT * FROM LanguageTexts WHERE Id = {id} ORDER BY [Order];";
				}
				else
				{
					var sb = string.Join(",", fullNames.Select(f => f.TryParseToInt32OrDefault(0)).Where(id => id > 0));
					cmdText = "SELECT * FROM LanguageTexts WHERE Id IN (" + sb + ") ORDER BY [Order];";
				}

				var cmd = connection.CreateCommand();
				cmd.CommandText = cmdText;
				return cmd;
			}

			await foreach (var text in EnumerateLanguageTextsAsync(dbContext, factory, cancellationToken).ConfigureAwait(false))
			{
				yield return text;
			}
		}

		/// <summary>
		/// The shared reader loop. The factory builds the command, which is disposed when
		/// enumeration ends, and each row is turned into a LanguageText by column name. The
		/// connection is opened and closed here only if it was not already open.
		/// </summary>
		private static async IAsyncEnumerable<LanguageText> EnumerateLanguageTextsAsync(DbContext dbContext, Func<DbConnection, DbCommand> commandFactory, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var conn = dbContext.Database.GetDbConnection();
			var cmd = commandFactory.Invoke(conn);
			using (cmd)
			{
				var closeConnection = conn.State == ConnectionState.Closed || conn.State == ConnectionState.Broken;
				try
				{
					if (closeConnection)
						await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

					using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

					while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
					{
						cancellationToken.ThrowIfCancellationRequested();
						yield return ConvertToLanguageText(reader);
					}
				}
				finally
				{
					if (closeConnection)
						conn.Close();
				}
			}
		}
		#endregion
		#region Get By IDs

		#region Get DbContext.Database Based

		/// <summary>
		/// Builds a pagination query sorted ascending on the property, with the filters applied and
		/// that property included. It yields the Id for "Id", or otherwise the first text value of
		/// each row. First throws if a row has no table columns.
		/// </summary>
		protected override async IAsyncEnumerable<object> GetPropertyValuesOverrideAsync(string propertyName, PageFilters filters, DbContext dbContext, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var paginationQueryString = new PaginationQueryBuilder<LanguageTextEntity>(dbContext)
				.WithPageRequest(new PageRequest(0, 0, new List<SortDescription> {
					new SortDescription(propertyName, SortDirection.Ascending)
				}, filters))
				.IncludeProperties(propertyName)
				.BuildPaginationQuery();

			DbCommand factory(DbConnection connection)
			{
				var cmd = connection.CreateCommand();
				cmd.CommandText = paginationQueryString?.QueryString;
				if (paginationQueryString != null)
					cmd.Parameters.AddRange(paginationQueryString.Parameters);

				return cmd;
			}

			await foreach (var text in EnumerateLanguageTextsAsync(dbContext, factory, cancellationToken).ConfigureAwait(false))
			{
				if (propertyName == "Id")
					yield return text.Id;
				else
					yield return text.Texts.Values.First();
			}
		}
		#endregion

		/// <summary>
		/// Null ids throw. An empty collection returns an empty sequence without creating a
		/// context.
		/// </summary>
		public IAsyncEnumerable<LanguageText> GetByIdsAsync(ICollection<long> ids, CancellationToken cancellationToken = default)
		{
			if (ids == null)
				throw Exceptions.ArgumentNull(nameof(ids));
			if (ids.Count != 0)
				return GetByIdsCoreAsync(ids, cancellationToken);

			return AsyncEnumerableExtensions.Empty<LanguageText>();
		}

		/// <summary>
		/// Ids are formatted with invariant digits and joined into an IN list written directly into
		/// the SQL.
		/// </summary>
		private IAsyncEnumerable<LanguageText> GetByIdsCoreAsync(ICollection<long> ids, CancellationToken cancellationToken)
		{
			return EnumerateLanguageTextsAsync(connection =>
			{
				var cmd = connection.CreateCommand();
				if (ids.Count == 0)
				{
					var id = ids.First();
					cmd.CommandText = $"SELECT * FROM LanguageTexts WHERE Id == {id};";
				}
				else
				{
					var idQueryList = string.Join(",", ids.Select(id => id.ToString(NumberFormatInfo.InvariantInfo)));
					cmd.CommandText = $"SELECT * FROM LanguageTexts WHERE Id IN ({idQueryList})";
				}

				return cmd;
			}, cancellationToken);
		}

		/// <summary>
		/// Creates a view context that lives only as long as this enumeration. It is disposed when
		/// the loop completes or the enumerator is disposed early.
		/// </summary>
		private async IAsyncEnumerable<LanguageText> EnumerateLanguageTextsAsync(Func<DbConnection, DbCommand> commandFactory, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var dbContext = CreateViewDbContext();
			await using (dbContext.ConfigureAwait(false))
			{
				await foreach (var text in EnumerateLanguageTextsAsync(dbContext, commandFactory, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
				{
					yield return text;
				}
			}
		}

		#region Cache
		/// <summary>
		/// Selects every text ordered by ascending Order. GetByFilterOverrideAsync uses it for
		/// unfiltered reads.
		/// </summary>
		private static DbCommand LanguageTextsViewCommandFactory(DbConnection connection)
		{
			var cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT * FROM LanguageTexts ORDER BY [Order] ASC;";

			return cmd;
		}

		/// <summary>
		/// Maps by column name rather than position, so it works with SELECT * and with any column
		/// order. The first UniqueId, Id and Order columns fill the keys. Every other column whose
		/// name parses as a Guid becomes a Texts entry, and non-string values such as DBNull become
		/// null. Any other columns are ignored.
		/// </summary>
		private static LanguageText ConvertToLanguageText(DbDataReader reader)
		{
			var text = new LanguageText();
			bool idFound = false;
			bool uniqueIdFound = false;
			bool orderFound = false;

			for (int iCol = 0; iCol < reader.FieldCount; iCol++)
			{
				var columnName = reader.GetName(iCol);
				if (!uniqueIdFound && columnName == "UniqueId")
				{
					if (!PrimitiveValueConverter.TryConvert<Guid>(reader[iCol], out var value))
						throw Exceptions.NotSupported("Unsupported data.");
					text.UniqueId = value;
					uniqueIdFound = true;
				}
				else if (!idFound && columnName == "Id")
				{
					if (!PrimitiveValueConverter.TryConvert<long>(reader[iCol], out var value))
						throw Exceptions.NotSupported("Unsupported data.");
					text.Id = value;
					idFound = true;
				}
				else if (!orderFound && columnName == "Order")
				{
					if (!PrimitiveValueConverter.TryConvert<long>(reader[iCol], out var value))
						throw Exceptions.NotSupported("Unsupported data.");
					text.Order = value;
					orderFound = true;
				}
				else
				{
					if (PrimitiveValueConverter.TryConvert<Guid>(columnName, out var tableUniqueId))
					{
						text.Texts[tableUniqueId] = reader.GetValue(iCol) as string;
					}
				}
			}

			return text;
		}
		#endregion

		/// <summary>
		/// Runs the pagination query supplied by the base class as it is, attaching its parameters
		/// to the command.
		/// </summary>
		protected override IAsyncEnumerable<LanguageText> GetByPageOverrideAsync(PageRequest pageRequest, DbContext dbContext, PaginationQueryString paginationQueryString, CancellationToken cancellationToken)
		{
			return EnumerateLanguageTextsAsync(dbContext,
				connection =>
				{
					var cmd = connection.CreateCommand();
					cmd.CommandText = paginationQueryString.QueryString;
					cmd.Parameters.AddRange(paginationQueryString.Parameters);

					return cmd;
				},
				cancellationToken);
		}
		#endregion

		/// <summary>
		/// Returns metadata only for requested UniqueIds that are stored, keyed by UniqueId and
		/// named by the Id string. Missing ids are simply absent from the dictionary.
		/// </summary>
		protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
		{
			var query = dbContext.Set<LanguageTextEntity>()
					.AsNoTracking()
					.Where(t => objectIds.Contains(t.UniqueId))
					.Select(t => new ObjectMetadata(ObjectType, null, t.UniqueId, PrimitiveValueConverter.ConvertToString(t.Id)));

			return query.ToDictionaryAsync(t => t.UniqueId, cancellationToken);
		}
	}
}
