/*
 * Builds the Lua data for a data-logging database script named DataLoggingDB.lua. The output
 * starts with a fixed logging_state table, followed by three table definitions for each logging
 * group: a data table, a filtered view over it, and a start-log table. GenerateAsync reports
 * progress and passes the output path to the inherited GenerateAsyncInternal. GenerateLuaDataAsync
 * puts the assembled list under the "source" key. For each group, its logging records are read and
 * each record's bound variable is resolved to a numeric Id through the property cache; the
 * resulting column set is shared by the group table and its view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    // ReSharper disable ClassNeverInstantiated.Global
    internal partial class DataLoggingDbLuaGenerator : LuaCodeGenerator
    {
        /// <summary>
        /// Supplies the logging groups, their records and the global logging settings that control
        /// overwrite behaviour.
        /// </summary>
        private readonly ILoggingService _loggingService;

        public DataLoggingDbLuaGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(serviceFactory, context)
        {
            _loggingService = serviceFactory.GetService<ILoggingService>();
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // The progress message is reported before the output directory is created, so it
            // appears even if path creation fails.
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_LOGGING_INFO"));

            var filePath = CreateDirectoryAndGetOutputFilePath("DataLoggingDB.lua");
            await GenerateAsyncInternal(filePath).ConfigureAwait(false);

            return GenerationOutput.Success;
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            // The header table goes first, so logging_state always precedes the group tables; with
            // N groups the source list holds 3N + 1 entries.
            var loggingGroupDbContents = new List<IDictionary<string, object>> {GetDataLoggingDbHeaderString()};
            loggingGroupDbContents.AddRange(await GetLoggingGroupsLuaAsync().ConfigureAwait(false));

            var data = LuaData.Create(new Dictionary<string, object>
            {
                ["source"] = loggingGroupDbContents
            }).IncludeDefaults();

            return data;
        }

        private static IDictionary<string, object> GetDataLoggingDbHeaderString()
        {
            // The fixed state table has an integer primary key state_id and a string state_name.
            var table = new Dictionary<string, object>
            {
                ["ModelType"] = "permanent",
                ["TableName"] = "logging_state",
                ["Fields"] = new Dictionary<LuaKey, object>
                {
                    ["state_id"] = new LuaString("DBModel.DBTypeInteger{Primary = true, NotNull = true}"),
                    ["state_name"] = new LuaString("DBModel.DBTypeString{}")
                }
            };

            return table;
        }

        private async Task<IEnumerable<IDictionary<string, object>>> GetLoggingGroupsLuaAsync()
        {
            var tableList = new List<IDictionary<string, object>>();

            // All groups are fetched unfiltered and materialized before looping, so the output
            // order follows the order the service returns them in.
            var groups = await _loggingService.GetByFilterAsync<LoggingGroup>().ToListAsync().ConfigureAwait(false);
            foreach (var loggingGroup in groups)
            {
                tableList.AddRange(await GetLoggingGroupLuaAsync(loggingGroup).ConfigureAwait(false));
            }
            return tableList;
        }

        private async Task<IEnumerable<IDictionary<string, object>>> GetLoggingGroupLuaAsync(LoggingGroup loggingGroup)
        {
            var tableList = new List<IDictionary<string, object>>();

            // Only records whose LoggingGroupId matches this group's UniqueId contribute columns
            // to it.
            var loggingRecords = await _loggingService.GetByFilterAsync<LoggingRecord>(x => x.LoggingGroupId == loggingGroup.UniqueId).ToListAsync().ConfigureAwait(false);
            // The single fields dictionary returned here is handed to both the data table and the
            // view, so both tables reference the same instance.
            var (fields, variableEntries) = await GetFieldsTableAndVariableEntriesStringAsync(loggingRecords).ConfigureAwait(false);

            // The order per group is data table, then view, then start-log table.
            tableList.Add(await GetLoggingGroupTableAsync(loggingGroup, fields).ConfigureAwait(false));
            tableList.Add(GetLoggingGroupViewTableAsync(loggingGroup, fields, variableEntries));
            tableList.Add(await GetLoggingGroupStartLogTableAsync(loggingGroup).ConfigureAwait(false));

            return tableList;
        }

        private async Task<(IDictionary<LuaKey, object> fieldTable, string variableEntries)> GetFieldsTableAndVariableEntriesStringAsync(IEnumerable<LoggingRecord> loggingRecords)
        {
            // These four columns exist even when the group has no records; in that case
            // variableEntries comes back empty.
            var fieldTable = new Dictionary<LuaKey, object>
            {
                ["log_id"] = new LuaString("DBModel.DBTypeInteger{Primary = true, NotNull = true}"),
                ["time"] = new LuaString("DBModel.DBTypeReal{}"),
                ["hidden"] = new LuaString("DBModel.DBTypeInteger{}"),
                ["exported"] = new LuaString("DBModel.DBTypeInteger{}"),
            };

            var variableEntries = new StringBuilder();
            foreach (var loggingRecord in loggingRecords)
            {
                // An unbound record yields -1, giving columns ID-1_value and ID-1_quality; a
                // second such record, or a second record of one variable, maps to the same keys and
                // adds no columns of its own.
                var variableId = await GetVariableIdFromBindingAsync(loggingRecord).ConfigureAwait(false);
                // For example, a variable Id of 42 gives the column prefix ID42, producing
                // ID42_value and ID42_quality.
                var mId = $"ID{variableId}";
                if (fieldTable.ContainsKey($"{mId}_value"))
                {
                    continue;
                }

                fieldTable.AddRange(new Dictionary<LuaKey, object>
                {
                    [FormattableString.Invariant($"{mId}_value")] = new LuaString("DBModel.DBTypeUnknown{DataType=\"DINT\"}"),
                    [FormattableString.Invariant($"{mId}_quality")] = new LuaString("DBModel.DBTypeInteger{}"),
                });
                // Each entry ends with a comma at one tab of indent. This works because GetQuery
                // always follows these entries with the hidden and exported columns.
                variableEntries.TabAndAppendLine($"{mId}_value,", tabCount: 1)
                                    .TabAndAppendLine($"{mId}_quality,", tabCount: 1);
            }

            return (fieldTable, variableEntries.ToString());
        }

        private async Task<long> GetVariableIdFromBindingAsync(PropertyObject loggingRecord)
        {
            var variableId = -1L;
            // Anything other than a BindingValue, including an unset property, is treated as
            // unbound and yields -1.
            var loggingRecordPropVariableName = loggingRecord.GetValue("VariableName") as BindingValue;
            
            // if no binding, no variable is assigned so no need to search for its id.
            if (loggingRecordPropVariableName == null)
            {
                return variableId;
            }

            // Only the first binding source is consulted; its ObjectId is the unique id used to
            // look up the variable.
            var variableUniqueId = loggingRecordPropVariableName.BindingSources?.First()?.ObjectId;
            
            // if name somehow exists but no unique id, something is wrong.
            if (!variableUniqueId.HasValue)
            {
                return variableId;
            }

            // Unlike an unbound record, a binding whose variable has no cached properties, or
            // whose properties lack an Id, throws and stops generation.
            var variableProperty = (await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.Variable, variableUniqueId.Value).ConfigureAwait(false)) ?? throw new ObjectNotFoundException(variableUniqueId.Value, ObjectType.Variable);
            if (!variableProperty.TryGetPropertyValue("Id", out variableId))
            {
                throw new InvalidOperationException("variable id is not found");
            }
            return variableId;
        }

        private async Task<IDictionary<string, object>> GetLoggingGroupTableAsync(LoggingGroup loggingGroup, IDictionary<LuaKey, object> fields)
        {
            // Overwrite is true only when the global setting is OverwriteOldData; a null settings
            // object yields false through the null-conditional access.
            var allDataLogging = await _loggingService.GetAllLoggingAsync().ConfigureAwait(false);

            var table = new Dictionary<string, object>
            {
                ["ModelType"] = "permanent",
                ["MaxRecord"] = loggingGroup.MaxRecord,
                ["Overwrite"] = allDataLogging?.WhenExceedLimit == WhenExceedLimit.OverwriteOldData,
                ["TableName"] = ((PropertyObject) loggingGroup).Name,
                ["Fields"] = fields
            };
            return table;

        }

        private static IDictionary<string, object> GetLoggingGroupViewTableAsync(LoggingGroup loggingGroup, IDictionary<LuaKey, object> fields, string variableEntries)
        {            
            // The view is named "<group>_View" and reuses the data table's columns, with a SQL
            // view definition attached.
            var table = new Dictionary<string, object>
            {
                ["ModelType"] = "permanent",
                ["TableName"] = $"{loggingGroup.Name}_View",
                ["Fields"] = fields,
                ["View"] = GetQuery(loggingGroup, variableEntries)
            };
            return table;
        }
        private static LuaString GetQuery(PropertyObject loggingGroup, string variableEntries)
        {
            // The group name is passed to SqlHelper.CheckForSqlInjection before it is
            // interpolated, quoted, into the FROM and WHERE clauses below.
            SqlHelper.CheckForSqlInjection(loggingGroup.Name);
            // This produces a Lua table of the form { As = [[SELECT ... ]] }. The SELECT returns
            // time twice (once aliased Date), then log_id, the variable columns, hidden as Delete
            // and exported. Only rows with hidden = 0 are included.
            var query = new StringBuilder()
                .TabAndAppendLine("{")
                .TabAndAppendLine("As =", tabCount: 1)
                .TabAndAppendLine("[[SELECT", tabCount: 1)
                .TabAndAppendLine("\ttime AS 'Date',", tabCount: 1)
                .TabAndAppendLine($"\ttime{","}", tabCount: 1)
                .TabAndAppendLine($"\tlog_id{","}", tabCount: 1)
                .TabAndAppendLine(variableEntries, tabCount: 1)
                .TabAndAppendLine("hidden AS 'Delete',", tabCount: 1)
                .TabAndAppendLine("exported", tabCount: 1)
                .TabAndAppendLine(FormattableString.Invariant($"FROM '{loggingGroup.Name}'"), tabCount: 1)
                .TabAndAppendLine(FormattableString.Invariant($"WHERE '{loggingGroup.Name}'.hidden = 0"), tabCount: 1)
                .TabAndAppendLine("\t]]", tabCount: 1)
                .Append('}')
                .ToString();
            return new LuaString(query);
        }

        private async Task<IDictionary<string, object>> GetLoggingGroupStartLogTableAsync(PropertyObject loggingGroup)
        {
            // The start-log table is named "<group>_Startlog" and has its own fixed columns rather
            // than the group's variable columns. Its Overwrite flag comes from the same global
            // WhenExceedLimit setting.
            var allDataLogging = await _loggingService.GetAllLoggingAsync().ConfigureAwait(false);
            var table = new Dictionary<string, object>
            {
                ["ModelType"] = "permanent",
                ["Overwrite"] = allDataLogging.WhenExceedLimit == WhenExceedLimit.OverwriteOldData,
                ["TableName"] = $"{loggingGroup.Name}_Startlog",
                ["Fields"] = new Dictionary<LuaKey, object>
                {
                    ["log_id"] = new LuaString("DBModel.DBTypeInteger{Primary = true, NotNull = true}"),
                    ["time"] = new LuaString("DBModel.DBTypeReal{}"),
                    ["startlog"] = new LuaString("DBModel.DBTypeInteger{}")
                }
            };
            return table;
        }
    }
}
