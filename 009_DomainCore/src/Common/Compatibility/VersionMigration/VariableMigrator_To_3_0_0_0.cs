/*
 * Upgrades a legacy SQLite variable database in two passes that share one migrator opened by
 * MigrateAsync. The first pass removes spaces and slashes from source values, from the folder
 * prefixes of names and parents, and from per-folder table names and the type table. It keeps
 * variableFolderList in step with any renamed table. The second pass gives each folder table other
 * than variable_root a FolderId that does not clash with folder_root and stamps it onto
 * BT_SPECIFIC_TABLE_VARIABLES rows. It then rewrites bare type names to their folder-qualified
 * form in structures, folder tables, variable_root and arrays. The second pass reads the table
 * names, Name values and FolderName column that the first pass leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class VariableMigrator_To_3_0_0_0 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_VARIABLE";
        /// <summary>
        /// Prefix that marks a per-folder variable table; it is matched case-insensitively, and it
        /// is stripped and added back when a table name is corrected.
        /// </summary>
        private readonly string variableTablePrefix = "variable_";

        public VariableMigrator_To_3_0_0_0(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            // The migrator is disposed once both passes finish or either one throws; the work is
            // synchronous, so an already completed task is returned.
            using (var variableDbMigrator = GeLegacyDbMigrator())
            {
                RemoveInvalidCharactersFromVariableNames(variableDbMigrator);
                UpdateFolderIdsAndVariableTypeBindings(variableDbMigrator);
                return Task.CompletedTask;
            }
        }

        public override ObjectType ObjectType { get => ObjectType.Variable; }

        private void RemoveInvalidCharactersFromVariableNames(ILegacyDbMigrator variableDbMigrator)
        {
            // The result is only tested for null, and a null result skips this whole pass,
            // including the BT_SPECIFIC_VARIABLETYPES cleanup at its end.
            var tableNames = variableDbMigrator.ExecuteScalar<string>("select TableName as name from variableFolderList where TableName in (select name from sqlite_master where type='table' and name like 'variable_%')");
            if (tableNames == null)
            {
                return;
            }

            var SqlQuery = string.Empty;

            // The reader is drained into an array before any UPDATE or RENAME runs, so the list is
            // not being read while tables are altered.
            var allTables = variableDbMigrator.ExecuteReader("select TableName as name from variableFolderList where TableName in (select name from sqlite_master where type='table' and name like 'variable_%')")
              .Select(dr => new
              {
                  name = (string)dr["name"],
              })
              .ToArray();

            var tableNameList = allTables.Select(x => x.name);
            foreach (var tableName in tableNameList)
            {
                // In SQL LIKE an underscore is a single-character wildcard, so 'variable_%' also
                // matches names without a literal underscore; this check keeps only real prefixed
                // names before they are spliced into SQL.
                if (tableName.StartsWith(variableTablePrefix, StringComparison.OrdinalIgnoreCase) == true)
                {
                    SqlHelper.CheckForSqlInjectionLegacy(tableName);

                    // Source is cleaned in full, but Name and Parent only up to and including
                    // their first dot. For "My Folder.Var 1", instr is 10, so "My Folder." becomes
                    // "MyFolder." and "Var 1" is appended untouched. With no dot, instr is 0, the
                    // first substr is empty and the value is kept. Rows of variable_root only have
                    // Source cleaned.
                    SqlQuery = "UPDATE " + tableName + " SET source= replace(replace(source, ' ',''), '/','')"
                        + (!string.Equals(tableName, "variable_root", StringComparison.OrdinalIgnoreCase) ? ",Name= replace(replace(substr(Name, 1, instr(Name, '.')), ' ',''), '/','') ||substr(Name,  instr(Name, '.') + 1) ,  Parent= replace(replace(substr(Parent, 1, instr(Parent, '.')), ' ',''), '/','') ||substr(Parent,  instr(Parent, '.') + 1) " : string.Empty);
                    // This update runs outside the try below, so an SQLite error here is not
                    // caught by it.
                    variableDbMigrator.ExecuteNonQuery(SqlQuery);
                    try
                    {
                        // Underscores after the prefix are removed before the rest is cleaned, so
                        // "variable_my_folder" becomes "variable_" plus the cleaned form of
                        // "myfolder".
                        var correctedTableName = variableTablePrefix + CompatibilityHelper.RemoveInvalidCharacters(tableName.Substring(variableTablePrefix.Length).Replace("_", string.Empty));

                        // Only a name that changed is renamed; the list row is then pointed at the
                        // new table, and its Name is cleaned so lookups by TableName find the
                        // renamed table.
                        if (tableName != correctedTableName)
                        {
                            SqlHelper.CheckForSqlInjectionLegacy(tableName);
                            SqlHelper.CheckForSqlInjectionLegacy(correctedTableName);
                            SqlQuery = "ALTER TABLE " + tableName + " RENAME TO " + correctedTableName;
                            variableDbMigrator.ExecuteNonQuery(SqlQuery);
                            SqlQuery = @"Update variableFolderList SET Name= replace(replace(Name, ' ',''), '/',''), TableName= @CorrectedTableName WHERE TableName= @TableName";
                            variableDbMigrator.ExecuteNonQuery(SqlQuery, new { CorrectedTableName = correctedTableName, TableName = tableName });
                        }
                    }
                    catch (SqliteException ex)
                    {
                        // A failed rename or list update is logged and the loop moves on to the
                        // next table, with the cleanup above already applied.
                        CompatibilityHelper.LogError(ex);
                    }
                }
            }

            if (variableDbMigrator.ExecuteScalar<long>(@"Select count(*) from pragma_table_info('BT_SPECIFIC_VARIABLETYPES') WHERE name = 'FolderName'") == 0)
            {
                try
                {
                    variableDbMigrator.ExecuteNonQuery(@"ALTER table BT_SPECIFIC_VARIABLETYPES add FolderName string", null);
                }
                catch (SqliteException ex)
                {
                    CompatibilityHelper.LogError(ex);
                }
            }

            // Fills FolderName for dotted names that have none. SQLite substr with start 0 returns
            // one character fewer than the requested length: for "Motors.Speed" instr is 7, and
            // substr(Name, 0, 7) gives "Motors" without the dot. Name itself keeps its prefix.
            SqlQuery = "Update BT_SPECIFIC_VARIABLETYPES SET FolderName = substr(Name, 0, instr(Name, '.')) where FolderName is NULL and Name Like '%.%'";
            variableDbMigrator.ExecuteNonQuery(SqlQuery);
            SqlQuery = @"Update 'BT_SPECIFIC_VARIABLETYPES' SET Name= replace(replace(Name, ' ',''), '/',''), FolderName= replace(replace(FolderName, ' ',''), '/','')";
            variableDbMigrator.ExecuteNonQuery(SqlQuery);
        }

        //When saving project only folderroot has valid entry, FolderId is not used in every table.
        private void UpdateFolderIdsAndVariableTypeBindings(ILegacyDbMigrator variableDbMigrator)
        {
            UpdateFolderIds(variableDbMigrator);
            MigrateVariableTypeBindingInfo(variableDbMigrator);
        }

        private void UpdateFolderIds(ILegacyDbMigrator variableDbMigrator)
        {
            // Folder ids are assigned only when BT_SPECIFIC_VARIABLETYPES exists, even though the
            // writes go to BT_SPECIFIC_TABLE_VARIABLES.
            var tableName = variableDbMigrator.ExecuteScalar<string>(@"SELECT name FROM sqlite_master WHERE type='table' AND name='BT_SPECIFIC_VARIABLETYPES'");
            if (tableName == null)
            {
                return;
            }

            var queryResult = new List<int>();
            foreach (var dr in variableDbMigrator.ExecuteReader("select FolderId from folder_root"))
            {
                // Ids used by folder_root are reserved. Each value passes through ToString and
                // int.Parse, so a NULL or non-numeric FolderId throws FormatException.
                queryResult.Add(int.Parse(dr["FolderId"].ToString(), CultureInfo.InvariantCulture));
            }

            var idTablemapper = new Dictionary<int, string>();
            foreach (var dr in variableDbMigrator.ExecuteReader(@"select id,TableName from VariableFolderList where TableName!='variable_root'"))
            {
                // A folder keeps its list id unless folder_root or an earlier folder already holds
                // it; otherwise it takes the next free number. This keeps the Add below from
                // hitting a duplicate key.
                var idKey = GetAvailableFolderId(int.Parse(dr["id"].ToString(), CultureInfo.InvariantCulture), queryResult, idTablemapper);
                idTablemapper.Add(idKey, dr["TableName"].ToString());
            }

            // Row count of all mapped folder tables plus variable_root, compared below with the
            // row count of the shared table.
            long totalVariableCount = 0;

            var tableList = idTablemapper.Select(x => x.Value);
            foreach (var tableName1 in tableList)
            {
                SqlHelper.CheckForSqlInjectionLegacy(tableName1);
                totalVariableCount += variableDbMigrator.ExecuteScalar<long>(@"select count(*) FROM " + tableName1);
            }

            totalVariableCount += variableDbMigrator.ExecuteScalar<long>(@"select count(*) FROM variable_root");

            if (CompatibilityHelper.TableExists(variableDbMigrator, "BT_SPECIFIC_TABLE_VARIABLES"))
            {
                // When the counts differ, ids from the folder tables are inserted. Ids that
                // already exist in the shared table are skipped.
                if (variableDbMigrator.ExecuteScalar<long>(@"select count(*) FROM BT_SPECIFIC_TABLE_VARIABLES") != totalVariableCount)
                {
                    foreach (var tableName2 in tableList)
                    {
                        SqlHelper.CheckForSqlInjectionLegacy(tableName2);
                        var queryString = "Insert into BT_SPECIFIC_TABLE_VARIABLES(id)   SELECT Id FROM " + tableName2 + " WHERE Id NOT IN (SELECT id FROM BT_SPECIFIC_TABLE_VARIABLES)";
                        variableDbMigrator.ExecuteNonQuery(queryString);
                    }
                }

                // The FolderId column must exist before the updates below. The updates run
                // only when BT_SPECIFIC_TABLE_VARIABLES exists.
                AddFolderIdColumIfNotExists(variableDbMigrator);

                foreach (var idTablePair in idTablemapper)
                {
                    SqlHelper.CheckForSqlInjectionLegacy(idTablePair.Value);
                    // Each shared row whose Id appears in a folder table gets that folder's
                    // assigned id. If an Id sits in several folder tables, the last update run
                    // wins. Rows found in no folder table keep their FolderId.
                    variableDbMigrator.ExecuteNonQuery(string.Format("Update BT_SPECIFIC_TABLE_VARIABLES  set FolderId = {0}  where EXISTS (SELECT Id FROM {1} WHERE Id = BT_SPECIFIC_TABLE_VARIABLES.Id)", idTablePair.Key, idTablePair.Value));
                }
            }
        }

        /// <summary>
        /// Builds the qualified type name: FolderName "Motors" with Name "Speed" gives
        /// "Motors.Speed", and an empty folder leaves Name unchanged.
        /// </summary>
        private static string? GetName(IDataRecord item)
        {
            string name = PrimitiveValueConverter.ConvertToString(item["Name"]);
            var FolderName = PrimitiveValueConverter.ConvertToString(item["FolderName"]);
            if (string.IsNullOrEmpty(FolderName) == false)
            {
                name = FolderName + "." + (item["Name"]?.ToString());
            }

            return name;
        }

        /// <summary>
        /// Renames an array type from name.Key to name.Value, first where it is used as an element
        /// type and then the array's own name. Each statement uses its own disposed command on the
        /// already opened connection.
        /// </summary>
        private static void UpdateArrayElementTypeNameAndName(IDbConnection variableDbMigratorConnection, KeyValuePair<string, string> name)
        {
            using (var command = variableDbMigratorConnection.CreateCommand())
            {
                command.CommandText = @"Update datatype_array  set ElementTypeName = @NameValue WHERE ElementTypeName = @NameKey";
                command.Parameters.Clear();
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameValue", name.Value));
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameKey", name.Key));
                command.ExecuteNonQuery();
            }

            using (var command = variableDbMigratorConnection.CreateCommand())
            {
                command.CommandText = @"Update datatype_array  set name =  @NameValue  WHERE name = @NameKey";
                command.Parameters.Clear();
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameValue", name.Value));
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameKey", name.Key));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The same two renames as for arrays, applied to datatype_structure.
        /// </summary>
        private static void UpdateStructureElementTypeNameAndName(IDbConnection variableDbMigratorConnection, KeyValuePair<string, string> name)
        {
            using (var command = variableDbMigratorConnection.CreateCommand())
            {
                command.CommandText = @"Update datatype_structure  set ElementTypeName = @NameValue WHERE ElementTypeName = @NameKey";
                command.Parameters.Clear();
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameValue", name.Value));
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameKey", name.Key));
                command.ExecuteNonQuery();
            }

            using (var command = variableDbMigratorConnection.CreateCommand())
            {
                command.CommandText = @"Update datatype_structure  set name =  @NameValue WHERE name = @NameKey";
                command.Parameters.Clear();
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameValue", name.Value));
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameKey", name.Key));
                command.ExecuteNonQuery();
            }
        }

        private static void ChangeTypeName(ILegacyDbMigrator variableDbMigrator)
        {
            // Strips one leading dot: ".Motor" has length 6, so substr(TypeName, 2, 5) gives
            // "Motor"; names without a leading dot are kept.
            variableDbMigrator.ExecuteNonQuery("update variable_root set TypeName = CASE WHEN TypeName LIKE '.%' THEN substr(TypeName, 2, length(TypeName)-1)ELSE TypeName END");
        }

        private void MigrateVariableTypeBindingInfo(ILegacyDbMigrator variableDbMigrator)
        {
            // Maps each type's bare Name to its qualified name; tableNames starts empty and is
            // filled by UpdateVariableTypeData.
            var nameMapper = new Dictionary<string, string>();
            var tableNames = new List<string>();
            var tableName = variableDbMigrator.ExecuteScalar<string>(@"SELECT name FROM sqlite_master WHERE type='table' AND name='BT_SPECIFIC_VARIABLETYPES'");
            if (tableName == null)
            {
                return;
            }

            //Add FolderName for existing project

            var isFolderNameExist = false;

            try
            {
                // Each row of table_info describes one column, and the loop stops at FolderName,
                // so the flag ends true only if that column was seen. A read failure is logged and
                // handled as if the column were absent.
                foreach (var dr in variableDbMigrator.ExecuteReader(@"PRAGMA table_info(BT_SPECIFIC_VARIABLETYPES);"))
                {
                    isFolderNameExist = (dr["name"].ToString() == "FolderName");
                    if (isFolderNameExist)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CompatibilityHelper.LogError(ex);
            }

            if (isFolderNameExist == false)
            {
                try
                {
                    variableDbMigrator.ExecuteNonQuery(@"ALTER table BT_SPECIFIC_VARIABLETYPES add FolderName string", null);
                }
                catch (SqliteException ex)
                {
                    CompatibilityHelper.LogError(ex);
                }
            }

            foreach (var dirRecord in variableDbMigrator.ExecuteReader(@"select FolderName, Name from BT_SPECIFIC_VARIABLETYPES"))
            {
                // When several rows share a Name, the first row read decides its mapping.
                if (nameMapper.ContainsKey(dirRecord["Name"].ToString()) == false)
                {
                    var name = GetName(dirRecord);
                    nameMapper.Add(dirRecord["Name"].ToString(), name);
                }
            }

            // variable_root type names lose their leading dot before the mapping runs, so they are
            // matched against the bare names in nameMapper.
            ChangeTypeName(variableDbMigrator);
            UpdateVariableTypeData(variableDbMigrator, nameMapper, tableNames);
        }

        private void UpdateVariableRoot(IDbConnection variableDbMigratorConnection, KeyValuePair<string, string> name)
        {
            using (var command = variableDbMigratorConnection.CreateCommand())
            {
                command.CommandText = @"Update variable_root set TypeName =  @NameValue WHERE TypeName = @NameKey";
                command.Parameters.Clear();
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameValue", name.Value));
                command.Parameters.Add(DbContextExtensions.CreateParameter("@NameKey", name.Key));
                command.ExecuteNonQuery();
            }
        }

        private void UpdateVariableTypeData(ILegacyDbMigrator variableDbMigrator, Dictionary<string, string> nameMapper, List<string> tableNames)
        {
            // The connection opened here is disposed at the end of the using. The structure,
            // variable_root and array updates go through it, while the folder list read and the
            // folder table updates go through the migrator.
            var variableDbMigratorConnection = variableDbMigrator.GetConnection();
            using (variableDbMigratorConnection)
            {
                variableDbMigratorConnection.Open();
                foreach (var name in nameMapper)
                {
                    // Empty keys are skipped for structures and arrays, but not for the folder
                    // tables and variable_root below.
                    if (string.IsNullOrEmpty(name.Key) == false)
                    {
                        UpdateStructureElementTypeNameAndName(variableDbMigratorConnection, name);
                    }
                }

                foreach (var dr in variableDbMigrator.ExecuteReader("select * from VariableFolderList"))
                {
                    // DBNull.ToString gives an empty string, so folder rows with a NULL TableName
                    // or Name are skipped like empty ones.
                    if (string.IsNullOrEmpty(dr["TableName"].ToString()) == false && string.IsNullOrEmpty(dr["Name"].ToString()) == false)
                    {
                        var tableName = dr["TableName"].ToString();
                        SqlHelper.CheckForSqlInjectionLegacy(tableName);
                        tableNames.Add(tableName);
                    }
                }

                // For each mapping, every collected folder table and then variable_root has
                // matching TypeName values replaced.
                foreach (var name in nameMapper)
                {
                    foreach (var tableName in tableNames)
                    {
                        SqlHelper.CheckForSqlInjectionLegacy(tableName);
                        var queryString = "Update " + tableName + " set TypeName =  @Value WHERE TypeName = @Name";
                        variableDbMigrator.ExecuteNonQuery(queryString, new { Value = name.Value, Name = name.Key });
                    }

                    UpdateVariableRoot(variableDbMigratorConnection, name);
                }

                foreach (var name in nameMapper)
                {
                    if (string.IsNullOrEmpty(name.Key) == false)
                    {
                        UpdateArrayElementTypeNameAndName(variableDbMigratorConnection, name);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a nullable INTEGER FolderId only when table_info lists no such column; unlike the
        /// FolderName additions, this one is not wrapped in a catch.
        /// </summary>
        private void AddFolderIdColumIfNotExists(ILegacyDbMigrator variableDbMigrator)
        {
            var isFolderIdExist = false;

            foreach (var dr in variableDbMigrator.ExecuteReader(@"PRAGMA table_info(BT_SPECIFIC_TABLE_VARIABLES);"))
            {
                if (dr["name"].ToString() == "FolderId")
                {
                    isFolderIdExist = true;
                    break;
                }
            }

            if (isFolderIdExist == false)
            {
                variableDbMigrator.ExecuteNonQuery("ALTER TABLE BT_SPECIFIC_TABLE_VARIABLES ADD COLUMN FolderId INTEGER;");
            }
        }

        /// <summary>
        /// Returns the first id at or above folderId that is neither a folder_root id nor already
        /// assigned: with folder_root ids 1 and 2, folders listed as 1 and then 2 get 3 and then 4.
        /// </summary>
        private int GetAvailableFolderId(int folderId, List<int> idLsitOfFolderRoot, Dictionary<int, string> idTablemapper)
        {
            while (idLsitOfFolderRoot.Contains(folderId) || idTablemapper.ContainsKey(folderId))
            {
                ++folderId;
            }

            return folderId;
        }
    }
}
