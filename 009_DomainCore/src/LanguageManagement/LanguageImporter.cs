/*
 * Imports language tables and their texts from a CSV file into the store reached through
 * ILanguageService. InitializeImportAsync loads the existing tables by Id and an Id-to-UniqueId
 * map of the existing texts into an ImportData object. That object is then handed as state to
 * Convert for every row and to ImportOverrideAsync. Convert works as a small state machine: the
 * column headers define one table per column after the first; the "Language Font Type" and
 * "Language ID" rows fill in font types and ids; a "Text ID" row switches to text mode; and each
 * later row becomes a LanguageText. ImportOverrideAsync then splits the results into additions and
 * updates, fixes table names and ids for the chosen import option, checks the limits and writes
 * through the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageImporter : ImporterBase
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly ICsvReaderFactory _csvReaderFactory;
        private readonly IValidationContextFactory _validationContextFactory;
        private readonly IApplicationLimits _applicationLimits;
        /// <summary>
        /// Allowed font type values, built on the first call to GetFontTypes and then reused by
        /// every importer instance for the rest of the process.
        /// </summary>
        private static HashSet<int> _fontTypes;

        /// <summary>
        /// Projection target, so that only Id and UniqueId are read for existing texts instead of
        /// whole LanguageText objects.
        /// </summary>
        private sealed class IdUniqueIdPair
        {
            public Guid UniqueId { get; set; }

            public long Id { get; set; }
        }

        public LanguageImporter(IServiceFactory serviceFactory, ICsvReaderFactory csvReaderFactory, 
            IValidationContextFactory validationContextFactory, IApplicationLimits applicationLimits)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _csvReaderFactory = csvReaderFactory ?? throw new ArgumentNullException(nameof(csvReaderFactory));
            _validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
            _applicationLimits = applicationLimits ?? throw new ArgumentNullException(nameof(applicationLimits));
        }

        protected override IImportDataReader GetReader(ImportParams args)
        {
            return new LanguageImportDataReader(args.FilePath, new CsvReaderParams
            {
                HasFieldsEnclosedInQuotesForOld = true,
            }, _csvReaderFactory);
        }

        /// <summary>
        /// The ImportData returned here is the state object that Convert and ImportOverrideAsync
        /// later cast back. Tables are keyed by Id so that replace mode can match imported tables
        /// to existing ones.
        /// </summary>
        protected override async Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken)
        {
            var languageService = _serviceFactory.GetService<ILanguageService>(args.StoreInfo);
            var data = new ImportData();

            await foreach (var table in languageService.GetByFilterAsync<LanguageTable>(cancellationToken: cancellationToken)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                data.ExistingTablesById.Add(table.Id, table);
            }

            // A null predicate reads all texts. The Id-to-UniqueId map later decides whether an
            // imported text is an update and which UniqueId it keeps.
            await foreach (var pair in languageService.GetByFilterAsync<LanguageText, IdUniqueIdPair>(predicate: null, selector: l => new IdUniqueIdPair { UniqueId = l.UniqueId, Id = l.Id },
                cancellationToken:cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                data.ExistingTextsIdMap.Add(pair.Id, pair.UniqueId);
            }

            return data;
        }

        /// <summary>
        /// Consumes the converted rows in order. A Critical row aborts the whole import before
        /// anything is written. Rows that cannot be imported are skipped, and text rows are split
        /// by IsExisting.
        /// </summary>
        protected override async Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object state, CancellationToken cancellationToken = default)
        {
            args.ProgressReporter?.ReportProgress(0, "PREPARING_DATA");

            IList<LanguageTable> tablesToAdd = null;
            IList<LanguageTable> tablesToUpdate = null;
            List<LanguageText> textsToAdd = new();
            List<LanguageText> textsToUpdate = new();
            var importData = state.Cast<ImportData>();

            await foreach (var row in data.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                if (row.Status == RowItemStatus.Critical)
                {
                    return new ImportResult(ImportSummary, 1, false, HasErrors, HasWarnings, null, row.Message, row.MessageParams);
                }

                args.ProgressReporter?.ReportProgress(row.Progress, "PREPARING_DATA");

                if (!row.CanImport())
                {
                    continue;
                }

                // The table row carries no per-row model work here: table preparation runs on the
                // shared ImportData.Tables list, which is the same list Convert put into the row's
                // model.
                if (row.Type == ObjectType.LanguageTables)
                {
                    (tablesToAdd, tablesToUpdate) = PrepareTableData(importData, args.ImportOption);
                    continue;
                }
                
                var text = row.Model.Cast<LanguageText>();
                (row.IsExisting ? textsToUpdate : textsToAdd).Add(text);
            }

            // Both lists stay null when no LanguageTables row was accepted, so a file with texts
            // but no valid "Language ID" row fails here. This also guarantees non-null lists for
            // ImportCoreAsync and HasLimitExceededAsync.
            if ((tablesToAdd?.Count ?? 0) == 0 && (tablesToUpdate?.Count ?? 0) == 0)
            {
                return new ImportResult(ImportSummary, 1, false, HasErrors, HasWarnings,
                    null, "FILE_IMPORT_FAILED", null);
            }

            var result = await ImportCoreAsync(args, tablesToAdd, tablesToUpdate,
                 textsToAdd, textsToUpdate, cancellationToken).ConfigureAwait(false);

            return !result ? new ImportResult(ImportSummary, 1, false, HasErrors, HasWarnings, null,
                "ERROR_MESSAGE_UNSUCCESS_IMPORT", null) : new ImportResult(ImportSummary, 0, true, 
                HasErrors, HasWarnings, null, "ERROR_MESSAGE_IMPORT_GROUP", null);
        }

        /// <summary>
        /// Any option other than AddToExisting takes the replace path. In add mode nothing is
        /// updated, so the update list is empty rather than null.
        /// </summary>
        private static (IList<LanguageTable> TablesToAdd, IList<LanguageTable> TablesToUpdate) PrepareTableData(ImportData data, ImportOption importOption)
        {
            if (importOption == ImportOption.AddToExisting)
            {
                return (PrepareTablesForAddToExisting(data), Array.Empty<LanguageTable>());
            }

            var result = PrepareTablesForReplaceExisting(data);
            return (result.TablesToAdd, result.TablesToUpdate);
        }

        /// <summary>
        /// Imported tables whose Id matches an existing table update it and keep its UniqueId and
        /// Order. Other tables are added with a fresh UniqueId. Names are deduplicated against
        /// every existing name.
        /// </summary>
        private static (IList<LanguageTable> TablesToAdd, List<LanguageTable> TablesToUpdate) PrepareTablesForReplaceExisting(ImportData data)
        {
            var tablesToAdd = new List<LanguageTable>();
            var tablesToUpdate = new List<LanguageTable>();
            var existingNames = data.ExistingTablesById.Values.Select(t => t.Name ).ToHashedSet(StringComparer.Ordinal);
            var nameGenerator = new UniqueNameGenerator();
            nameGenerator.SetUsedNames(existingNames);

            for (var i = 0; i < data.Tables.Count; i++)
            {
                var table = data.Tables[i];
                // Names of the imported tables that come after this one are also reserved. A
                // renamed table therefore cannot take a name that a later imported table still
                // needs.
                var usedNames = data.Tables.Skip(i + 1).Select(t => t.Name).ToHashedSet();

                if (!data.ExistingTablesById.TryGetValue(table.Id, out var existingTable))
                {
                    table.Name = nameGenerator.GetNextName(table.Name, "Table", usedNames);
                    table.UniqueId = Guid.NewGuid();
                    tablesToAdd.Add(table);
                    continue;
                }

                // An unchanged name is kept as is. A changed name goes through the generator
                // because it may clash with another existing table. For example, importing Id 2 as
                // "English" when Id 1 is already "English" yields a different generated name.
                if (!existingTable.Name.Equals(table.Name, StringComparison.Ordinal))
                {
                    table.Name = nameGenerator.GetNextName(table.Name, "Table", usedNames);
                }
                table.UniqueId = existingTable.UniqueId;
                table.Order = existingTable.Order;

                tablesToUpdate.Add(table);
            }

            return (tablesToAdd, tablesToUpdate);
        }

        /// <summary>
        /// Every imported table becomes a new table. Its name and Id are drawn from generators
        /// seeded with all existing names and Ids, so existing tables are never overwritten.
        /// </summary>
        private static List<LanguageTable> PrepareTablesForAddToExisting(ImportData data)
        {
            var nameGenerator = new UniqueNameGenerator();
            var idGenerator = new UniqueLongGenerator(1);

            foreach (var existingTable in data.ExistingTablesById.Values)
            {
                nameGenerator.AddUsedName(existingTable.Name);
                idGenerator.AddUsedNumber(existingTable.Id);
            }

            var tablesToAdd = new List<LanguageTable>();

            foreach (var table in data.Tables)
            {
                table.UniqueId = Guid.NewGuid();
                table.Name = nameGenerator.GetNextName(table.Name, "Table", AddOperationOption.ThrowErrorIfAlreadyExits);
                table.Id = idGenerator.GetNextId(table.Id, AddOperationOption.ThrowErrorIfAlreadyExits);
                tablesToAdd.Add(table);
            }

            return tablesToAdd;
        }

        /// <summary>
        /// Nothing is written when a limit would be exceeded. Otherwise tables are written before
        /// texts, and additions before updates, all inside one shared validation context that is
        /// disposed when the method returns.
        /// </summary>
        private async Task<bool> ImportCoreAsync(ImportParams args, IList<LanguageTable> tablesToAdd, IList<LanguageTable> tablesToUpdate,
            List<LanguageText> textsToAdd, List<LanguageText> textsToUpdate, CancellationToken cancellationToken)
        {
            var languageService = _serviceFactory.GetService<ILanguageService>(args.StoreInfo);
            var addOptions = new AddOperationOptions()
            {
                ProgressReporter = args.ProgressReporter
            };

            if (await HasLimitExceededAsync(languageService, tablesToAdd, textsToAdd, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            using ISharedContext context = _validationContextFactory.CreateShared(args.StoreInfo);

            if (tablesToAdd?.Count > 0)
            {
                await languageService.AddRangeAsync(tablesToAdd, addOptions, cancellationToken).ConfigureAwait(false);
            }

            if (tablesToUpdate?.Count > 0)
            {
                await languageService.UpdateRangeAsync(tablesToUpdate, addOptions, cancellationToken).ConfigureAwait(false);
            }

            if (textsToAdd?.Count > 0)
            {
                await languageService.AddRangeAsync(textsToAdd, addOptions, cancellationToken).ConfigureAwait(false);
            }

            if (textsToUpdate?.Count > 0)
            {
                await languageService.UpdateRangeAsync(textsToUpdate, addOptions, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Only additions count toward the limits, because updates do not change the number of
        /// stored rows. With 14 stored tables, 3 to add and a limit of 16, 17 &gt; 16 reports the
        /// limit as exceeded. Texts are counted only if the tables fit.
        /// </summary>
        private async Task<bool> HasLimitExceededAsync(ILanguageService languageService, IList<LanguageTable> tablesToAdd, List<LanguageText> textsToAdd,
            CancellationToken cancellationToken = default)
        {
            int tableCount = await languageService.GetAllCountAsync<LanguageTable>(cancellationToken).ConfigureAwait(false);
            int maxTableLimit = GetMaxTableLimit();

            if (tableCount + tablesToAdd.Count > maxTableLimit)
            {
                return true;
            }

            int textCount = await languageService.GetAllCountAsync<LanguageText>(cancellationToken).ConfigureAwait(false);
            int maxTextLimit = GetMaxTextLimit();

            if (textCount + textsToAdd.Count > maxTextLimit)
            {
                return true;
            }

            return false;
        }

        private int GetMaxTableLimit()
        {
            // Falls back to 16 tables and 32767 texts (below) when no user-defined limits are
            // configured.
            return _applicationLimits.UserDefinedLimits?.LanguageTables ?? 16;
        }

        private int GetMaxTextLimit()
        {
            return _applicationLimits.UserDefinedLimits?.LanguageItems ?? 32767;
        }

        /// <summary>
        /// Called once per CSV row with the shared ImportData. The order of the checks matters,
        /// because TextsStarted and TableIdsUpdated carry state from earlier rows.
        /// </summary>
        protected override ConversionResult Convert(RawData row, string currentPath, object state)
        {
            var data = (ImportData)state;

            // IndexMap is keyed by column name, so two headers with the same name leave it shorter
            // than Columns. For example, four headers with "English" twice give a map of three
            // entries, and every row then fails.
            if (row.ColumnInfo.Columns.Count > row.ColumnInfo.IndexMap.Count)
            {
                return ConversionResult.CreateError(row, "Duplicate Table Names.", Array.Empty<object>());
            }

            if (data.TextsStarted)
            {
                return CreateTextsData(row, data);
            }

            // The entries after the first in the "Language ID" row must be distinct. The first
            // repeat is reported with a 1-based row number.
            if (row[0].Equals("Language ID", StringComparison.OrdinalIgnoreCase))
            {
                var tableColumns = new HashSet<string>();
                
                foreach (string tableColumn in row.Skip(1))
                {
                    if (!tableColumns.Add(tableColumn))
                    {
                        return ConversionResult.CreateCritical(row, "FILE_IMPORT_FAILED_DUPLICATE_COLUMNS", tableColumn, row.RowIndex + 1);
                    }
                }
            }

            // Handle the row with "Text Id"
            if (data.TableIdsUpdated && row[0].Equals("Text ID", StringComparison.OrdinalIgnoreCase))
            {
                // Text mode is entered only after a valid "Language ID" row. An earlier "Text ID"
                // row falls through to CreateTableData and is ignored there.
                data.TextsStarted = true;
                return ConversionResult.CreateIgnore(row, null);
            }

            return CreateTableData(row, data);
        }

        /// <summary>
        /// Builds one LanguageText from a row after the "Text ID" marker. Its value for each table
        /// is taken from that table's column index.
        /// </summary>
        private static ConversionResult CreateTextsData(RawData row, ImportData data)
        {
            // Ids that do not parse or are below 1 are ignored. A repeated Id is also ignored, so
            // the first row with a given Id wins.
            if (!row[0].TryParseToInt64(out long id) || id < 1 || !data.TextIdsToImport.Add(id))
            {
                return ConversionResult.CreateIgnore(row, null);
            }

            var text = new LanguageText(data.Tables.Select((t, i) => (t, i)).ToDictionary(t => t.Item1.UniqueId, 
                t => row[data.TextColumnIndices[t.Item2]]))
            {
                Id = id
            };

            // A text whose Id already exists keeps the stored UniqueId and is later sent as an
            // update; any other text gets a new Guid and is added.
            var isExisting = data.ExistingTextsIdMap.TryGetValue(id, out var uniqueId);
            text.UniqueId = isExisting ? uniqueId : Guid.NewGuid();

            return new ConversionResult(row, text, ObjectType.LanguageText)
            {
                IsExisting = isExisting
            };
        }

        /// <summary>
        /// Handles the rows before text mode. Only the "Language Font Type" and "Language ID" rows
        /// have an effect; every other row is ignored.
        /// </summary>
        private ConversionResult CreateTableData(RawData row, ImportData data)
        {
            ConversionResult conversionResult;

            // Runs once, on the first row that reaches this method. It creates one table per
            // header after the first and records its column index, so Tables and TextColumnIndices
            // stay parallel by position.
            if (data.Tables.Count == 0)
            {
                foreach (string tableName in row.ColumnInfo.Columns.Skip(1))
                {
                    data.Tables.Add(new LanguageTable{ Name = tableName});
                    data.TextColumnIndices.Add(row.ColumnInfo.IndexMap[tableName]);
                }
            }

            if (row[0].Equals("Language Font Type", StringComparison.OrdinalIgnoreCase))
            {
                if (ValidateAndUpdateFontType(row, data))
                {
                    return ConversionResult.CreateIgnore(row, null);
                }

                return ConversionResult.CreateCritical(row, "TXT_INVALID_FONT_TYPE");
            }

            if (!row[0].Equals("Language ID", StringComparison.OrdinalIgnoreCase))
            {
                return ConversionResult.CreateIgnore(row, null);
            }

            if (!UpdateTableIds(row, data, out conversionResult))
            {
                return conversionResult;
            }

            // Stays false when the header has no table columns, which keeps Convert from ever
            // entering text mode.
            data.TableIdsUpdated = data.Tables.Count > 0;
            return new ConversionResult(row, data.Tables, ObjectType.LanguageTables);
        }

        /// <summary>
        /// Stops at the first table whose value does not parse or is not a known font type. Tables
        /// checked before that one keep their newly assigned FontType.
        /// </summary>
        private bool ValidateAndUpdateFontType(RawData row, ImportData data)
        {
            var fontTypes = GetFontTypes(_serviceFactory);

            for (var i = 0; i < data.Tables.Count; i++)
            {
                var table = data.Tables[i];
                string columnValue = row[table.Name];

                if (!columnValue.TryParseToInt32(out var value) || !fontTypes.Contains(value))
                {
                    LogError(row.RowIndex, "TXT_INVALID_FONT_TYPE", table.Name, columnValue);
                    return false;
                }

                table.FontType = value;
            }

            return true;
        }

        private static ICollection<int> GetFontTypes(IServiceFactory serviceFactory)
        {
            if (_fontTypes == null)
            {
                // Enum values that do not convert to an int contribute 0 to the set.
                _fontTypes = serviceFactory.GetService<IEnumDefinitionStore>().GetEnumDefinition("FontNameList")
                    .ValueDefinitions.Select(v => PrimitiveValueConverter.TryConvertToNumber<int>(v.Value).GetValueOrDefault()).ToHashedSet();
            }

            return _fontTypes;
        }

        /// <summary>
        /// Every table column is checked, so each invalid Id is logged. The returned Critical
        /// result belongs to the last invalid column. A valid Id must lie in 1..32 and must not
        /// already be used, which also makes a second "Language ID" row fail.
        /// </summary>
        private bool UpdateTableIds(RawData row, ImportData data, out ConversionResult conversionResult)
        {
            bool hasErrors = false;
            conversionResult = null;

            foreach (var table in data.Tables)
            {
                string columnValue = row[table.Name];

                if (!columnValue.TryParseToInt64(out var id) || id is < 1 or > 32 || !data.TablesIdsToImport.Add(id))
                {
                    hasErrors = true;
                    LogError(row.RowIndex, "TXT_INVALID_TABLE_ID", table.Name, columnValue);
                    conversionResult = ConversionResult.CreateCritical(row, "INFO_INVALID_TABLE_LANGUAGE_IMPORT_FAILED",
                        table.Name, columnValue);
                    continue;
                }

                // Once an error has occurred, later tables are not assigned Ids, although their
                // values are still validated.
                if (!hasErrors)
                {
                    table.Id = id;
                }
            }

            return !hasErrors;
        }

        /// <summary>
        /// Mutable state shared by all calls to Convert and by ImportOverrideAsync during one
        /// import.
        /// </summary>
        private sealed class ImportData
        {
            public Dictionary<long, LanguageTable> ExistingTablesById { get; } = new();

            public Dictionary<long, Guid> ExistingTextsIdMap { get; } = new();

            public HashSet<long> TablesIdsToImport { get; } = new();

            public List<LanguageTable> Tables { get; } = new();

            /// <summary>
            /// Holds the CSV column index of the table at the same position in Tables.
            /// </summary>
            public List<int> TextColumnIndices { get; } = new();

            public HashSet<long> TextIdsToImport { get; } = new();

            /// <summary>
            /// Once true, Convert treats every remaining row as a text.
            /// </summary>
            public bool TextsStarted { get; set; }

            /// <summary>
            /// Set by a successful "Language ID" row, and only when at least one table exists. It
            /// gates the switch to text mode.
            /// </summary>
            public bool TableIdsUpdated { get; set; }
        }
    }
}
