/*
 * Copies language data from a legacy SQLite database into a new database. LanguageDbMigrator hands
 * the work to a single LanguageTableMigrator bound to the source path. Inside one transaction on
 * the new database, LanguageTableMigrator.MigrateAsync runs three steps. It copies the default
 * language table. It turns region_table rows into language table entities, bulk inserts them and
 * has LanguageTableRepository add columns for their new ids. It then joins the per-region
 * languageN tables on Id and inserts the resulting texts. Legacy ids are cached in the shared
 * MigrationContext, and counts are returned; the text step depends on the mapper and table ids
 * from the region step, so the order is fixed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.LanguageManagement;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Common.Compatibility
{
    internal class LanguageDbMigrator : DbMigratorBase
    {
        public LanguageDbMigrator(string dbPath, MigrationContext migrationContext)
            : base(dbPath, migrationContext)
        {
        }

        /// <summary>
        /// Returns one migrator whose OldDbFullPath is set to the source database. All table
        /// copying for this database goes through LanguageTableMigrator.
        /// </summary>
        protected override IEnumerable<IMigrator> GetTableMigrators(string sourceDbPath)
        {
            return new List<IMigrator>
            {
                new LanguageTableMigrator(DestinationDbPath, MigrationContext) { OldDbFullPath = sourceDbPath }
            };
        }

        /// <summary>
        /// Runs a single AnyAsync query over LanguageTables on the destination and discards the
        /// result. The query serves only to make the context reach the database before the table
        /// migrators run.
        /// </summary>
        protected override async Task InitializeDbAsync()
        {
            var languageDbContext = new LanguageDbContext(DestinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
            await using (languageDbContext.ConfigureAwait(false))
                await languageDbContext.LanguageTables.AsAsyncEnumerable().AnyAsync().ConfigureAwait(false);
        }
    }

    internal class LanguageTableMigrator : IMigrator
    {
        /// <summary>
        /// Shared with the caller: the migration writes DefaultLanguageTableId and cache entries
        /// into it.
        /// </summary>
        private readonly MigrationContext _migrationContext;

        public LanguageTableMigrator(string dbPath, MigrationContext migrationContext)
        {
            _migrationContext = migrationContext;
            // Only dbPath is checked here. OldDbFullPath must be assigned before MigrateAsync,
            // because GetDbContext(true) reads it.
            DbFullPath = dbPath ?? throw new ArgumentNullException(nameof(dbPath));
        }

        protected string DbFullPath { get; }

        public string OldDbFullPath { get; internal set; }

        private DbContextBase GetDbContext(bool isOldDb = false)
        {
            return new LanguageDbContext(isOldDb ? OldDbFullPath : DbFullPath) { StoreInfo = _migrationContext?.StoreInfo };
        }

        /// <summary>
        /// Returns two result items: one for language tables, counted from region rows, and one for
        /// language texts, counted from joined rows. If a step throws before CommitAsync, the
        /// transaction is disposed uncommitted and the work done through it is rolled back.
        /// </summary>
        public async Task<MigrationResultCollection> MigrateAsync()
        {
            var oldDbContext = GetDbContext(true);
            var newDbContext = GetDbContext();
            await using (oldDbContext.ConfigureAwait(false))
            await using (newDbContext.ConfigureAwait(false))
            {
                // Stops SaveChangesAsync from opening its own transaction, so the default-table
                // save is meant to go through tx.
                newDbContext.Database.AutoTransactionsEnabled = false;
                var tx = await newDbContext.Database.BeginTransactionAsync().ConfigureAwait(false);
                await using (tx.ConfigureAwait(false))
                {
                    await MigrateDefaultTableAsync(oldDbContext, newDbContext).ConfigureAwait(false);
                    var (languageTableMapper, tableNames) = await MigrateLanguageRegionTableAsync(oldDbContext, newDbContext).ConfigureAwait(false);

                    var result = new MigrationResultCollection();
                    var resultItem = new MigrationResultItem(ObjectType.LanguageTable, languageTableMapper.Count);
                    result.Add(resultItem);

                    var languageTextMapper = await MigrateLanguageTextTablesAsync(oldDbContext, newDbContext, languageTableMapper, tableNames).ConfigureAwait(false);
                    // Commits only after the texts are inserted, so tables and texts succeed or
                    // fail together.
                    await tx.CommitAsync().ConfigureAwait(false);

                    resultItem = new MigrationResultItem(ObjectType.LanguageText, languageTextMapper.Count);
                    result.Add(resultItem);

                    return result;
                }
            }
        }

        private async Task MigrateDefaultTableAsync(DbContext oldDbContext, DbContext newDbContext)
        {
            // Only the first row is copied. AsNoTracking keeps the entity untracked by the old
            // context before it is added to the new one.
            var defaultLanguageTable = await oldDbContext.Set<DefaultLanguageTable>().AsNoTracking().FirstOrDefaultAsync().ConfigureAwait(false);
            if (defaultLanguageTable == null)
            {
                return;
            }
            await newDbContext.AddAsync(defaultLanguageTable).ConfigureAwait(false);
            await newDbContext.SaveChangesAsync().ConfigureAwait(false);
            // Set only when a default table exists; otherwise the context value is left unchanged.
            _migrationContext.DefaultLanguageTableId = defaultLanguageTable.Id;
        }

        private async Task<(Dictionary<long, MigratedItem>, IList<Guid>)> MigrateLanguageRegionTableAsync(DbContext oldDbContext, DbContext newDbContext)
        {
            var keyMapper = new Dictionary<long, MigratedItem>();
            var languageTableEntities = new List<LanguageTableEntity>();
            var tableIds = new List<Guid>();
            // Comparison ignores case, so "English" and "english" count as duplicates and abort
            // the whole migration.
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            await foreach (var item in FetchLanguageRegionDataAsync(oldDbContext).ConfigureAwait(false))
            {
                if (!usedNames.Add(item.Name))
                {
                    throw new CompatibilityException("DUPLICATE_LANGUAGE_TABLES_FOUND_ERROR_MSG");
                }
                languageTableEntities.Add(item);
                var migratedItem = new MigratedItem(item.UniqueId, item.Name);
                // Keyed by legacy region id, which later names the languageN table. A repeated id
                // would make Add throw.
                keyMapper.Add(item.Id, migratedItem);
                _migrationContext.Cache.AddItem(ObjectType.LanguageTable, new LegacyId(item.Id), migratedItem);
                tableIds.Add(item.UniqueId);
            }

            // An empty or missing region_table yields an empty mapper;
            // MigrateLanguageTextTablesAsync then returns early without querying texts.
            if (languageTableEntities.Count == 0)
            {
                return (keyMapper, tableIds);
            }

            await newDbContext.InsertBulk(languageTableEntities).ExecuteAsync().ConfigureAwait(false);

            await LanguageTableRepository.AddColumnsAsync(newDbContext, tableIds, CancellationToken.None).ConfigureAwait(false);

            return (keyMapper, tableIds);
        }

        /// <summary>
        /// Streams region rows as entities. The cancellation token is observed between rows, and
        /// Order increases with reading order.
        /// </summary>
        private static async IAsyncEnumerable<LanguageTableEntity> FetchLanguageRegionDataAsync(DbContext oldDbContext, [EnumeratorCancellation]
            CancellationToken cancellationToken = default)
        {
            // Looks the table up in sqlite_master so that a legacy database without region_table
            // yields nothing instead of failing.
            var resultObj = await oldDbContext.ExecuteScalarAsync("SELECT name FROM sqlite_master WHERE type='table' AND name='region_table'").ConfigureAwait(false);

            if (resultObj == null || resultObj == DBNull.Value)
            {
                yield break;
            }

            var connection = oldDbContext.Database.GetDbConnection();

            using (connection)
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM region_table";
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                // One-based order of reading: the third row read gets Order 3.
                int recOrder = 1;
                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    yield return ConvertToTableEntity(reader, recOrder++);
                }
            }
        }

        /// <summary>
        /// Requires id, fonttype and regionname columns. An id or fonttype that cannot be converted
        /// throws NotSupportedException. A DBNull name becomes an empty string through ToString.
        /// Each entity gets a fresh Guid as UniqueId and keeps the legacy id in Id.
        /// </summary>
        private static LanguageTableEntity ConvertToTableEntity(IDataRecord record, int order)
        {
            if (!record["id"].TryConvert<long>(out var regionId))
            {
                throw new NotSupportedException("Invalid Value in the db.");
            }

            if (!record["fonttype"].TryConvert<int>(out var fontType))
            {
                throw new NotSupportedException("Invalid Value in the db.");
            }
            string name = record["regionname"].ToString();

            return new LanguageTableEntity
            {
                UniqueId = Guid.NewGuid(),
                Id = regionId,
                FontType = fontType,
                Name = name,
                Order = order
            };
        }

        /// <summary>
        /// Returns a mapper keyed by legacy text id. tableIds is passed on so the repository can
        /// place each text under the language table columns added earlier.
        /// </summary>
        private async Task<Dictionary<long, MigratedItem>> MigrateLanguageTextTablesAsync(DbContext oldDbContext, DbContext newDbContext, Dictionary<long, MigratedItem> languageTableMapper, ICollection<Guid> tableIds)
        {
            if (languageTableMapper.Count == 0)
            {
                return new Dictionary<long, MigratedItem>(0);
            }
            // Fetch the Language Table data from input db context for the given 'languageTables'
            var (texts, keyMapper) = await FetchLanguageTextDataAsync(oldDbContext, languageTableMapper).ConfigureAwait(false);

            // Insert the language modal into new db context.
            if (texts.Count > 0)
            {
                await LanguageTextRepository.InsertTextsAsync(newDbContext, texts, tableIds).ConfigureAwait(false);
            }
            return keyMapper;
        }

        /// <summary>
        /// Reads the joined rows and builds one LanguageText per row, with a 1-based Order. Each
        /// row is recorded both in the returned mapper and in the migration cache under
        /// ObjectType.LanguageText.
        /// </summary>
        private async Task<(List<LanguageText>, Dictionary<long, MigratedItem>)> FetchLanguageTextDataAsync(DbContext dbContext, Dictionary<long, MigratedItem> languageTableMapper)
        {
            var keyMapper = new Dictionary<long, MigratedItem>();
            var texts = new List<LanguageText>();
            var queryString = ConstructSqlQueryForFetch(languageTableMapper);

            await using (dbContext.ConfigureAwait(false))
            using (var connection = dbContext.Database.GetDbConnection())
            using (var command = connection.CreateCommand())
            {
                // The context's connection is opened directly and then again through the Database
                // facade before the reader runs.
                await connection.OpenAsync().ConfigureAwait(false);
                command.CommandText = queryString;
                await dbContext.Database.OpenConnectionAsync().ConfigureAwait(false);
                using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);

                var textOrder = 1;
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    var text = GetModelFromDbRecord(reader, textOrder, languageTableMapper);
                    var languageTexts = new List<string>();
                    // Each entry has the form "Id:text"; for example, Id 42 with the text "Hello"
                    // gives "42:Hello".
                    text.Texts.Values.ForEach(x => languageTexts.Add(string.Format("{0}:{1}", text.Id, x)));
                    var l = new LanguageTextMigratedItem(text.UniqueId, text.Id.ConvertToString(), languageTexts);
                    texts.Add(text);
                    keyMapper.Add(text.Id, l);

                    _migrationContext.Cache.AddItem(ObjectType.LanguageText, new LegacyId(text.Id), l);
                    textOrder++;
                }
            }

            return (texts, keyMapper);
        }

        /// <summary>
        /// Column 0 is the shared Id. Columns 1..n are matched to tables in the mapper's
        /// enumeration order, the same order ConstructSqlQueryForFetch used for the joins. With
        /// tables 5 and 9, column 1 maps to table 5's UniqueId and column 2 to table 9's.
        /// Non-string values become null through the as-cast.
        /// </summary>
        private static LanguageText GetModelFromDbRecord(IDataRecord reader, int textOrder, Dictionary<long, MigratedItem> languageTableMapper)
        {
            var records = new Dictionary<Guid, string>();
            var index = 1;
            foreach (var item in languageTableMapper)
            {
                var refLanguageTables = item.Value;
                var regionText = reader.GetValue(index) as string;
                records.Add(refLanguageTables.UniqueId, regionText);
                index++;
            }
            var model = new LanguageText
            {
                Id = reader.GetInt64(0),
                UniqueId = Guid.NewGuid(),
                Order = textOrder
            };
            model.Texts.AddRange(records);

            return model;
        }

        /// <summary>
        /// For keys 5 and 9 this builds "SELECT * FROM language5 JOIN language9 using (Id)". An
        /// inner join keeps only ids present in every table, and USING returns Id once, as column
        /// 0. An empty mapper would give an empty query, which the caller's Count check prevents.
        /// </summary>
        private static string ConstructSqlQueryForFetch(Dictionary<long, MigratedItem> languageTableMapper)
        {
            var stringBuilder = new StringBuilder();
            bool firstTable = true;
            foreach (var key in languageTableMapper.Select(t => t.Key))
            {
                if (firstTable)
                {
                    stringBuilder.Append($"SELECT * FROM language{key}");
                    firstTable = false;
                }
                else
                {
                    // nameof resolves to "Id", so each legacy languageN table must have an Id
                    // column.
                    stringBuilder.Append($" JOIN language{key} using ({nameof(LanguageText.Id)})");
                }
            }

            return stringBuilder.ToString();
        }
    }
}
