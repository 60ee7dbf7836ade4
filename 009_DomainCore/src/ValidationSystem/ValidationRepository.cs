/*
 * Keeps validation error records in a database file whose location depends on the store type, and
 * applies incremental changes to them. Each public operation creates its own context through
 * CreateDbContext with change tracking off, does most of its work with raw SQL built from the
 * mapped table and column names, and disposes the context when it finishes. UpdateChangesAsync
 * runs a fixed sequence of deletions, then inserts and renames, inside one bulk-insert
 * transaction. The text-script methods delete and re-add Block errors scoped to a screen id and
 * its script section indices. Two mapping helpers convert between entities and models, and parent
 * ids are stored as one delimited string.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.TextScripting;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    internal class ValidationRepository : IValidationRepository
    {
        /// <summary>
        /// Set once in the constructor; every context this repository creates opens this same file.
        /// </summary>
        private readonly string _dbPath;

        public ValidationRepository(IAppEnvService appEnvService, StoreInfo storeInfo)
        {
            if (appEnvService == null)
            {
                throw Exceptions.ArgumentNull(nameof(appEnvService));
            }

            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            // ACO stores return before the project-path check, so they work even when
            // ProjectTempPath is null.
            if (storeInfo.StoreType == StoreType.ACO)
            {
                _dbPath = Path.Combine(appEnvService.ACOTempPath, storeInfo.StoreId.ToString(), "Validations.db");
                return;
            }

            if (appEnvService.ProjectTempPath == null)
            {
                throw Exceptions.InvalidOperation("Project path not set.");
            }

            // Snapshot stores get their own StoreId subfolder. Any other non-ACO store type uses
            // the single Validations.db at the project temp root, so two such stores in one
            // project share one file.
            _dbPath = storeInfo.StoreType == StoreType.Snapshot ? Path.Combine(appEnvService.ProjectTempPath,
                storeInfo.StoreId.ToString(), "Validations.db") : Path.Combine(appEnvService.ProjectTempPath, "Validations.db");
        }

        /// <summary>
        /// Order matters here: every deletion runs before the inserts and renames. Errors added by
        /// the same call therefore cannot be removed by its own key, id or property deletions.
        /// </summary>
        public async Task UpdateChangesAsync(ValidationResults validationChanges)
        {
            if (validationChanges == null)
            {
                throw Exceptions.ArgumentNull(nameof(validationChanges));
            }

            var dbContext = CreateDbContext();
            await using var dbContextDisposal = dbContext.ConfigureAwait(false);

            // If any step throws before CommitAsync, the transaction is disposed without a commit
            // and EF Core rolls back all earlier deletions. The store keeps its previous state.
            var transaction =
                await dbContext.BeginTransactionForBulkInsertAsync().ConfigureAwait(false);
            await using var transactionDisposal = transaction.ConfigureAwait(false);

            // When this flag is set, all non-inline rows are wiped first, while inline rows are
            // kept for the finer-grained deletions below.
            if (validationChanges.DeleteNonInlineValidations)
            {
                await DeleteNonInlineValidationDataAsync(dbContext).ConfigureAwait(false);
            }

            await DeleteUsingErrorKeysAsync(validationChanges.ErrorKeysToRemove, dbContext).ConfigureAwait(false);

            await DeleteByObjectIdsAsync(validationChanges.DeletedObjectIds, validationChanges.ValidatedObjectIds,
                dbContext).ConfigureAwait(false);

            await DeleteValidatedPropertiesDataAsync(validationChanges.ValidatedProperties, dbContext)
                .ConfigureAwait(false);

            // Errors is read without a null check, unlike NameChanges.
            if (validationChanges.Errors.Count > 0)
            {
                await AddNewValidationDataAsync(validationChanges.Errors, dbContext).ConfigureAwait(false);
            }

            // A null NameChanges makes the lifted comparison false, so the rename step is skipped.
            if (validationChanges.NameChanges?.Count > 0)
            {
                await UpdateObjectNamesInValidationDataAsync(validationChanges.NameChanges, dbContext)
                    .ConfigureAwait(false);
            }

            await transaction.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Validation runs synchronously, so a null argument throws at the call rather than inside
        /// the returned task.
        /// </summary>
        public Task ReorderScriptBlockSectionsAsync(ScriptSectionReorderOptions options)
        {
            if (options == null)
            {
                throw Exceptions.ArgumentNull(nameof(options));
            }

            return ReorderScriptBlockSectionsCoreAsync(options);
        }

        /// <summary>
        /// Remaps the ScriptIndex of rows belonging to one screen, using old-to-new index pairs.
        /// The pairs go into a temporary table with columns O (old) and N (new), and a single
        /// UPDATE looks up each row's new value from its original index. For example, swapping
        /// sections with pairs (1,2) and (2,1) turns 1 into 2 and 2 into 1 correctly. Two separate
        /// updates would have left both rows at 1.
        /// </summary>
        private async Task ReorderScriptBlockSectionsCoreAsync(ScriptSectionReorderOptions options)
        {
            var dbContext = CreateDbContext();
            await using var dbContextDisposal = dbContext.ConfigureAwait(false);

            string tableName = dbContext.GetTableName<ValidationEntity>();

            string parentIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ParentIds));

            string scriptIndexColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ScriptIndex));

            // The connection is opened explicitly and held for the whole block. The temporary
            // table belongs to this connection, and every statement below must run on it to see
            // the table.
            using (var connection = dbContext.GetConnection())
            {
                await connection.OpenAsync().ConfigureAwait(false);

                // This transaction covers only creating and filling the temporary table. It is
                // committed before the UPDATE, so the update and the drop run outside it.
                var transaction = await dbContext.Database.BeginTransactionAsync().ConfigureAwait(false);
                await using var transactionDisposal = transaction.ConfigureAwait(false);

                using (var dbCommand = connection.CreateCommand())
                {
                    dbCommand.CommandType = CommandType.Text;

                    // The N format gives 32 hex digits with no hyphens. The name is a valid
                    // unquoted identifier and differs on every call.
                    string tempTableName = FormattableString.Invariant($"Validation_Temp_{Guid.NewGuid():N}");

                    await ExecuteDbQueryAsync(dbCommand,
                        FormattableString.Invariant($"CREATE TEMPORARY TABLE {tempTableName}(O INTEGER, N INTEGER);")).ConfigureAwait(false);

                    // One INSERT per pair. The integer indices are formatted invariantly, so the
                    // culture cannot change the SQL text. An empty list leaves the table empty,
                    // and the UPDATE then changes nothing.
                    foreach (var newIndexInfo in options.UpdatedSectionIndices)
                    {
                        await ExecuteDbQueryAsync(dbCommand,
                                FormattableString.Invariant(
                                    $"INSERT INTO {tempTableName}(O, N) VALUES({newIndexInfo.OldIndex}, {newIndexInfo.NewIndex});"))
                            .ConfigureAwait(false);
                    }

                    await transaction.CommitAsync().ConfigureAwait(false);

                    // table name is escaped using square brace so that sql reserved words can be used as a valid name.
                    await ExecuteDbQueryAsync(dbCommand,
                            FormattableString.Invariant(
                                $@"UPDATE [{tableName}] SET [{scriptIndexColumn}]=(Select N FROM {tempTableName} WHERE O = {tableName}.{scriptIndexColumn}) 
                            WHERE [{scriptIndexColumn}] IN(SELECT O FROM {tempTableName}) AND [{parentIdColumn}] = '{options.ScreenId.ToDbString()}';"))
                        .ConfigureAwait(false);

                    await ExecuteDbQueryAsync(dbCommand,
                            FormattableString.Invariant($"DROP TABLE {tempTableName};")).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The same command object is reused, and each call overwrites its text before executing.
        /// </summary>
        private static async Task ExecuteDbQueryAsync(DbCommand dbCommand, string query)
        {
            dbCommand.CommandText = query;

            await dbCommand.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        private static void RemoveAndAddTextScriptErrorsAsyncCheck(TextScriptValidationInfo textScriptValidationInfo)
        {
            if (textScriptValidationInfo == null)
            {
                throw new ArgumentNullException(nameof(textScriptValidationInfo));
            }
        }

        /// <summary>
        /// Replaces a screen's text-script errors in three steps, with no explicit transaction.
        /// First it deletes the Block rows for the screen, either all of them or only the given
        /// sections. Next it deletes the rows matching each error key and object id in
        /// ErrorsToRemoveAndAdd. Last it bulk-inserts both ErrorsToAdd and the re-created
        /// ErrorsToRemoveAndAdd entries.
        /// </summary>
        public async Task RemoveAndAddTextScriptErrorsAsync(TextScriptValidationInfo scriptErrorsInfo)
        {
            RemoveAndAddTextScriptErrorsAsyncCheck(scriptErrorsInfo);

            var dbContext = CreateDbContext();
            await using var dbContextDisposal = dbContext.ConfigureAwait(false);

            string tableName = dbContext.GetTableName<ValidationEntity>();

            string objTypeColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectType));

            string parentIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ParentIds));

            // The single screen id is wrapped in the quoted delimited form so it can sit inside
            // IN. That compares the whole ParentIds value, not a substring.
            string scriptName = new[] { scriptErrorsInfo.ScreenId.ToDbString() }.ToDbDelimitedStringWrappedInQuotes();

            string query;

            string scriptIndexColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ScriptIndex));

            // Null or empty indices delete every Block error of the screen. Otherwise the indices
            // are turned into invariant strings, so only those sections are cleared; with indices
            // 2 and 5, just those two sections lose their rows.
            if (scriptErrorsInfo.ScriptIndices == null || !scriptErrorsInfo.ScriptIndices.Any())
            {
                query = FormattableString.Invariant(
                    $@"DELETE FROM [{tableName}] 
WHERE [{objTypeColumn}] = 'Block' AND [{parentIdColumn}] in ({scriptName});");
            }
            else
            {
                var indices = scriptErrorsInfo.ScriptIndices
                    .Select(index => index.ToString(CultureInfo.InvariantCulture))
                    .ToDbDelimitedStringWrappedInQuotes();
                query = FormattableString.Invariant(
                    $@"DELETE FROM [{tableName}] 
WHERE [{objTypeColumn}] = 'Block' AND [{parentIdColumn}] in ({scriptName}) 
AND [{scriptIndexColumn}] in ({indices});");
            }

            await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);

            // ErrorsToRemoveAndAdd is read without a null check. Errors are grouped by key so that
            // one DELETE per key covers all its object ids. Three errors with keys A, A and B
            // produce two statements. A null ObjectUniqueId throws at the Value access.
            if (scriptErrorsInfo.ErrorsToRemoveAndAdd.Any())
            {
                string errorKeyColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ErrorMessageKey));

                string objIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectUniqueId));

                await scriptErrorsInfo.ErrorsToRemoveAndAdd
                    .ToMultiValueDictionary(x => x.ErrorMessageKey)
                    .ForEachAsync(objError =>
                    {
                        var ids = objError.Value.Select(x => x.ObjectUniqueId!.Value).ToDbDelimitedStringWrappedInQuotes();

                        string innerQuery = FormattableString.Invariant(
                            $@"DELETE FROM [{tableName}] 
WHERE [{errorKeyColumn}] = '{objError.Key.ToDbString()}'
AND [{objIdColumn}] in ({ids});");

                        return dbContext.Database.ExecuteSqlRawAsync(innerQuery);
                    }).ConfigureAwait(false);
            }

            var dbData = new List<ValidationEntity>();
            // Each new script error becomes an inline Block row with a fresh Guid. Its SectionId
            // becomes ScriptIndex, and its Severity is cast straight to ErrorLevel. ParentIds
            // holds just the screen id.
            if (scriptErrorsInfo.ErrorsToAdd?.Any() == true)
            {
                dbData = scriptErrorsInfo.ErrorsToAdd.Select(model => new ValidationEntity
                {
                    Id = Guid.NewGuid(),
                    ObjectType = ObjectType.Block,
                    ObjectFullName = TextScriptMessageHelper.GetObjectFullName(model),
                    ParentIds = Utils.ConvertIdsToDbString(new[] { scriptErrorsInfo.ScreenId }),
                    ErrorLevel = (ErrorLevel)model.Severity,
                    ErrorMessageKey = model.ErrorKey,
                    MetaData = TextScriptMessageHelper.GetMetaData(model),
                    IsInlineValidation = true,
                    ScriptIndex = model.SectionId
                }).ToList();
            }

            // The removed-and-re-added errors go through the shared mapper and keep their model
            // UniqueId. Appending them here lets one bulk insert write both groups.
            dbData.AddRange(scriptErrorsInfo.ErrorsToRemoveAndAdd.Select(x => CreateEntityFromModel(x.ToValidationModel())));

            // The bulk insert is skipped when there is nothing to write.
            if (dbData.Count > 0)
            {
                await dbContext.InsertBulk(dbData).ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unlike the deletes, which compare the whole ParentIds value, these queries match rows
        /// whose ParentIds text merely contains the screen id. Null or empty indices return all of
        /// the screen's Block errors. Otherwise only rows with a non-null ScriptIndex in the given
        /// set are returned.
        /// </summary>
        public async Task<ICollection<ValidationModel>> GetTextScriptValidationErrorsAsync(
            ICollection<int> scriptIndices, Guid screenId)
        {
            string strScreenId = screenId.ToDbString();

            var validationErrorsList = new List<ValidationModel>();

            await using var dbContext = CreateDbContext();

            if (scriptIndices == null || !scriptIndices.Any())
            {
                await dbContext.Validations
                    .AsNoTracking()
                    .Where(b => b.ObjectType == ObjectType.Block
                                && b.ParentIds != null
                                && b.ParentIds.Contains(strScreenId))
                    .Select(b => CreateModelFromEntity(b))
                    .ForEachAsync(validationErrorsList.Add).ConfigureAwait(false);
            }
            else
            {
                // This branch omits AsNoTracking but still runs untracked, because CreateDbContext
                // sets NoTracking as the default.
                await dbContext.Validations.AsQueryable()
                    .Where(b => b.ObjectType == ObjectType.Block
                                && b.ParentIds != null
                                && b.ParentIds.Contains(strScreenId)
                                && b.ScriptIndex != null
                                && scriptIndices.Contains(b.ScriptIndex.Value))
                    .Select(b => CreateModelFromEntity(b))
                    .ForEachAsync(validationErrorsList.Add).ConfigureAwait(false);
            }
            return validationErrorsList;
        }

        /// <summary>
        /// Deletes every row whose ObjectType is in the options, in a single statement.
        /// </summary>
        public async Task RemoveErrorsAsync(RemoveErrorOptions options)
        {
            RemoveErrorsAsyncCheck(options);

            var dbContext = CreateDbContext();
            await using var dbContextDisposal = dbContext.ConfigureAwait(false);

            string tableName = dbContext.GetTableName<ValidationEntity>();

            string objTypeColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectType));

            // Enum values are compared by name, matching how the column is queried elsewhere with
            // the literal 'Block'.
            var objectTypes = options.ObjectTypes.Select(x => x.ToString()).ToDbDelimitedStringWrappedInQuotes();

            var query = FormattableString.Invariant($@"DELETE FROM [{tableName}] 
WHERE [{objTypeColumn}] IN ({objectTypes});");

            await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
        }

        private static void RemoveErrorsAsyncCheck(RemoveErrorOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
        }

        /// <summary>
        /// Removes only rows flagged as not inline; inline rows survive a full revalidation.
        /// </summary>
        private static Task DeleteNonInlineValidationDataAsync(ValidationDbContext dbContext)
        {
            string tableName = dbContext.GetTableName<ValidationEntity>();

            string isInlineValidationColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.IsInlineValidation));

            var query = FormattableString.Invariant($"DELETE FROM [{tableName}] WHERE [{isInlineValidationColumn}] = false;");

            return dbContext.Database.ExecuteSqlRawAsync(query);
        }

        /// <summary>
        /// Handles four kinds of removal in turn. Plain error keys are deleted anywhere. A key
        /// paired with object ids deletes only those objects' rows. A key paired with parent ids
        /// deletes rows whose ParentIds includes any of them. An object type paired with keys
        /// deletes those keys for that type only.
        /// </summary>
        private static async Task DeleteUsingErrorKeysAsync(ErrorKeysToRemove errorKeys, ValidationDbContext dbContext)
        {
            var errorKeysToRemove = errorKeys.GetErrorKeysToRemove();

            var objectErrorsToRemove = errorKeys.GetObjectErrorsToRemove();
            var objectErrorsToRemoveByParentId = errorKeys.GetObjectErrorsToRemoveWithParentId();
            var objectErrorsToRemoveByType = errorKeys.GetObjectErrorsToRemoveWithType();

            string tableName = dbContext.GetTableName<ValidationEntity>();

            string errorKeyColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ErrorMessageKey));

            string objIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectUniqueId));

            string parentIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ParentIds));

            string typeColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectType));

            // The keys statement is skipped when the set is empty, so no empty IN list is sent.
            if (errorKeysToRemove.Count > 0)
            {
                var keys = errorKeysToRemove.ToDbDelimitedStringWrappedInQuotes();

                var query = FormattableString.Invariant($@"DELETE FROM [{tableName}] WHERE [{errorKeyColumn}] IN 
({keys});");

                await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
            }

            await objectErrorsToRemove.ForEachAsync(objError =>
            {
                string query = FormattableString.Invariant(
                    $@"DELETE FROM [{tableName}] WHERE [{errorKeyColumn}] = '{objError.Key.ToDbString()}'
AND [{objIdColumn}] in ({objError.Value.ToDbDelimitedStringWrappedInQuotes()});");

                return dbContext.Database.ExecuteSqlRawAsync(query);
            }).ConfigureAwait(false);

            // The parent ids are registered in a session whose id is passed to the ContainsAnyId
            // SQL function. That function tests the delimited ParentIds column against the set.
            // The session is disposed once its statement has finished.
            await objectErrorsToRemoveByParentId.ForEachAsync(async objError =>
            {
                using (var session = Microsoft.EntityFrameworkCore.EF.Functions
                    .InitializeContainsAnyIdFunc(objError.Value))
                {
                    var sessionId = session.SessionId;
                    var query = FormattableString.Invariant(
                        $@"DELETE FROM [{tableName}] WHERE [{errorKeyColumn}] = '{objError.Key.ToDbString()}'
AND ContainsAnyId({sessionId},[{parentIdColumn}]);");

                    await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
                }
            }).ConfigureAwait(false);

            // Here the dictionary key is written directly as the ObjectType value, and the values
            // are the error keys for that type.
            await objectErrorsToRemoveByType.ForEachAsync(objError =>
            {
                string query = FormattableString.Invariant(
                    $@"DELETE FROM [{tableName}] WHERE [{typeColumn}] = '{objError.Key}'
AND [{errorKeyColumn}] in ({objError.Value.ToDbDelimitedStringWrappedInQuotes()});");

                return dbContext.Database.ExecuteSqlRawAsync(query);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Deleted ids remove rows on the object itself and any row that lists it among its
        /// parents, so errors on the children of a removed object go too. Validated ids remove only
        /// that object's inline rows.
        /// </summary>
        private static async Task DeleteByObjectIdsAsync(ICollection<Guid> deletedIds, ICollection<Guid> validatedIds,
            ValidationDbContext dbContext)
        {
            string tableName = dbContext.GetTableName<ValidationEntity>();

            string objectIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ObjectUniqueId));

            string parentIdColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.ParentIds));

            string isInlineValidationColumn = dbContext.GetColumnName<ValidationEntity>(nameof(ValidationEntity.IsInlineValidation));

            if (deletedIds.Count > 0)
            {
                using (var session = Microsoft.EntityFrameworkCore.EF.Functions.InitializeContainsAnyIdFunc(deletedIds))
                {
                    var sessionId = session.SessionId;
                    var ids = deletedIds.ToDbDelimitedStringWrappedInQuotes();

                    var query =
                        FormattableString.Invariant($@"DELETE FROM [{tableName}] WHERE ([{objectIdColumn}] IS NOT NULL AND 
[{objectIdColumn}] IN ({ids})) 
OR ([{parentIdColumn}] IS NOT NULL AND ContainsAnyId({sessionId},[{parentIdColumn}]));");

                    await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
                }
            }

            // Inline rows here are matched with the value 1, whereas
            // DeleteNonInlineValidationDataAsync compares the same column with false.
            if (validatedIds.Count > 0)
            {
                var ids = validatedIds.ToDbDelimitedStringWrappedInQuotes();

                var query =
                    FormattableString.Invariant($@"DELETE FROM [{tableName}] WHERE [{objectIdColumn}] IS NOT NULL AND 
[{objectIdColumn}] IN ({ids}) AND [{isInlineValidationColumn}] = 1;");

                await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs one query per object to collect the ids of rows whose PropertyFullName is among
        /// that object's validated properties, then deletes them all in one call. For an entry like
        /// obj1 mapped to Name and Width, only obj1's rows for those two properties are removed,
        /// and its other rows stay.
        /// </summary>
        private static async Task DeleteValidatedPropertiesDataAsync(
            MultiValueDictionary<Guid, string> validatedProperties, ValidationDbContext dbContext)
        {
            if (validatedProperties.Count == 0)
            {
                return;
            }

            var ids = new List<Guid>();

            foreach (var entry in validatedProperties)
            {
                await dbContext.Validations.AsQueryable()
                    .Where(b => b.ObjectUniqueId == entry.Key
                                && b.PropertyFullName != null
                                && entry.Value.Contains(b.PropertyFullName))
                    .Select(b => b.Id)
                    .ForEachAsync(ids.Add)
                    .ConfigureAwait(false);
            }

            await dbContext.DeleteByIdsAsync<ValidationEntity>(ids).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps every model with CreateEntityFromModel and skips the bulk insert when the result is
        /// empty.
        /// </summary>
        private static Task AddNewValidationDataAsync(IEnumerable<ValidationModel> validationData,
            ValidationDbContext dbContext)
        {
            var validationEntityList = validationData.Select(CreateEntityFromModel).ToList();

            if (!validationEntityList.Any())
            {
                return Task.CompletedTask;
            }

            return dbContext.InsertBulk(validationEntityList).ExecuteAsync();
        }

        /// <summary>
        /// For each rename it loads the affected rows: those on the renamed object, and those whose
        /// ParentIds contains its id. Rows with a null ObjectType or an empty full name are
        /// skipped. The rest get a recomputed ObjectFullName and are written back in one bulk
        /// update, because the rows were loaded untracked and SaveChanges would not see them.
        /// </summary>
        private static async Task UpdateObjectNamesInValidationDataAsync(IEnumerable<ChangeInfo> nameChanges,
            ValidationDbContext dbContext)
        {
            var entities = new List<ValidationEntity>();

            foreach (var change in nameChanges)
            {
                await foreach (var validationData in GetValidationDataImpactedByRenameAsync(dbContext, change.ObjectId)
                    .ConfigureAwait(false))
                {
                    if (validationData.ObjectType == null)
                    {
                        continue;
                    }

                    // A row that belongs to a different object was matched only through its
                    // parents, so the name helper is told that an ancestor was renamed.
                    bool isParentRename = validationData.ObjectUniqueId.HasValue &&
                                          validationData.ObjectUniqueId.Value != change.ObjectId;

                    if (!string.IsNullOrEmpty(validationData.ObjectFullName))
                    {
                        validationData.ObjectFullName = Rename(validationData.ObjectFullName,
                            validationData.ObjectType.Value,
                            change.ObjectType, change.ObjectFullName, isParentRename);

                        entities.Add(validationData);
                    }
                }
            }

            if (entities.Any())
            {
                await dbContext.UpdateBulk(entities).ExecuteAsync().ConfigureAwait(false);
            }
        }

        private static IAsyncEnumerable<ValidationEntity> GetValidationDataImpactedByRenameAsync(
            ValidationDbContext dbContext, Guid objectId)
        {
            // The id is matched as text against the delimited ParentIds string, using the default
            // Guid string format.
            string strId = objectId.ToString();
            var query = dbContext.Validations.AsNoTracking()
                .Where(v => v.ObjectUniqueId == objectId
                            || (v.ParentIds != null && v.ParentIds.Contains(strId)));

            return query.AsAsyncEnumerable();
        }

        /// <summary>
        /// Only the new name from the helper's result tuple is used.
        /// </summary>
        private static string Rename(string currentFullName, ObjectType objectType, ObjectType changedObjectType,
            string changedObjectName, bool isParentRename)
        {
            return ObjectNamingHelper
                .Rename(currentFullName, objectType, changedObjectType, changedObjectName, isParentRename).Item1;
        }

        /// <summary>
        /// Deletes every row and then runs VACUUM in the same raw batch to shrink the database
        /// file.
        /// </summary>
        public async Task CleanupAsync()
        {
            var dbContext = CreateDbContext();
            await using var dbContextDisposal = dbContext.ConfigureAwait(false);

            string tableName = dbContext.GetTableName<ValidationEntity>();

            var query = FormattableString.Invariant(
                $@"DELETE FROM [{tableName}];VACUUM;");

            await dbContext.Database.ExecuteSqlRawAsync(query).ConfigureAwait(false);
        }

        /// <summary>
        /// A fresh context is created for each operation. Tracking and automatic change detection
        /// are off, because writes go through raw SQL or bulk operations and reads are projected to
        /// models.
        /// </summary>
        private ValidationDbContext CreateDbContext()
        {
            var dbContext = new ValidationDbContext(_dbPath);

            { //disable change tracking
                dbContext.ChangeTracker.LazyLoadingEnabled = false;
                dbContext.ChangeTracker.AutoDetectChangesEnabled = false;
                dbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            }

            return dbContext;
        }

        /// <summary>
        /// The row Id comes from the model's UniqueId. Text-script errors added from ErrorsToAdd
        /// get a new Guid instead. ParentIds is flattened into the delimited string stored in the
        /// column.
        /// </summary>
        private static ValidationEntity CreateEntityFromModel(ValidationModel model)
        {
            return new ValidationEntity
            {
                Id = model.UniqueId,
                ObjectUniqueId = model.ObjectUniqueId,
                ObjectFullName = model.ObjectFullName,
                PropertyFullName = model.PropertyFullName,
                ObjectType = model.ObjectType,
                Subtype = model.Subtype,
                ParentIds = Utils.ConvertIdsToDbString(model.ParentIds),
                ErrorLevel = model.ErrorLevel,
                ErrorMessageKey = model.ErrorMessageKey,
                MetaData = model.Metadata,
                IsInlineValidation = model.IsInlineValidation,
                ScriptIndex = model.ScriptIndex
            };
        }

        /// <summary>
        /// Inverse of CreateEntityFromModel; Utils turns the stored ParentIds string back into ids.
        /// </summary>
        private static ValidationModel CreateModelFromEntity(ValidationEntity entity)
        {
            return new ValidationModel
            {
                UniqueId = entity.Id,
                ObjectUniqueId = entity.ObjectUniqueId,
                ObjectFullName = entity.ObjectFullName,
                PropertyFullName = entity.PropertyFullName,
                ObjectType = entity.ObjectType,
                Subtype = entity.Subtype,
                ParentIds = Utils.ConvertStringToIds(entity.ParentIds),
                ErrorLevel = entity.ErrorLevel,
                ErrorMessageKey = entity.ErrorMessageKey,
                Metadata = entity.MetaData,
                IsInlineValidation = entity.IsInlineValidation,
                ScriptIndex = entity.ScriptIndex
            };
        }
    }
}
