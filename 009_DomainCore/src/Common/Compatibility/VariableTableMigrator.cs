/*
 * Copies variables from a legacy SQLite variable database into the new one, turning each legacy
 * row into a VariableEntity, a scan-rate binding and a migration cache entry. When a connection
 * opens, OnConnectionOpened ensures the BT_SPECIFIC_TABLE_VARIABLES side table and its Description
 * column exist. The query from GetSelectQuery then feeds ConvertToEntitiesAsync one record at a
 * time. Rows come from variable_root and from each folder table already held in the migration
 * cache, so variable folders must be migrated first. Each converted row is indexed by full name in
 * _fullNameIdList, and UpdateCacheAsync later uses that index to re-resolve parent and root parent
 * ids before writing cache items.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrator for variables stored in legacy databases.
    /// </summary>
    internal class VariableTableMigrator : DbToDbMigratorBase<VariableEntity>
    {
        /// <summary>
        /// Folder entities read from the migration cache on the first record and reused for every
        /// later record. Null until then, and stays null if the cache returns no folder items.
        /// </summary>
        private IList<VariableFolderEntity> _allFolders;
        /// <summary>
        /// Every converted variable, keyed by its full name, with its legacy id and the raw Parent
        /// column value. Parent and root parent lookups walk this map by parent name, so only rows
        /// read earlier can be found. Add throws on a duplicate full name.
        /// </summary>
        private readonly Dictionary<string, (VariableEntity entity, long variableId, string parentName)> _fullNameIdList = new();
        /// <summary>
        /// Running sequence number assigned to VariableEntity.Order in read order, starting at 1.
        /// </summary>
        private int _order = 1;

        /// <inheritdoc />
        public VariableTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) : base(destinationDbPath, sourceDbPath, migrationContext)
        {
            // Turned off because this class writes its own cache items in UpdateCacheAsync, after
            // parent ids have been resolved against the full set of rows.
            AddResultItemsToCacheOnRead = false;
        }

        /// <inheritdoc />
        protected override ObjectType GetObjectType()
        {
            return ObjectType.Variable;
        }

        /// <inheritdoc />
        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            return new VariableDbContext(isOldDb ? SourceDbPath : DestinationDbPath);
        }

        /// <inheritdoc />
        protected override string GetSelectQuery()
        {
            // The base query reads variable_root with a NULL FolderUniqueId, so those rows resolve
            // their folder later through the legacy FolderId column instead.
            var builder = new StringBuilder("SELECT NULL as FolderUniqueId, Name,Type, Source, Address, Size, InitialValue, Lower, Upper, VariableLength, StringEncode, RetentiveEnabled, \n                    TypeName, Parent, DataSharing, Scanrate, V.id as id, inputRange, BaseAddressEnabled,   BT.Description, V.FolderId, \n                    ScanrateName from variable_root V left join BT_SPECIFIC_TABLE_VARIABLES BT on BT.id = V.id");
            // Only cached folders that carry a table name get their own SELECT, because each one
            // has a separate variable table.
            var results = MigrationContext.Cache.GetAllItems(ObjectType.VariableFolder)?.OfType<VariableFolderMigratedItem>()
                .Where(x => !string.IsNullOrEmpty(x.TableName));
            if (results != null)
            {
                foreach (var result in results)
                {
                    // The table name is concatenated into the SQL text, so it is passed through
                    // the legacy injection check first.
                    SqlHelper.CheckForSqlInjectionLegacy(result.TableName);
                    // Each folder-table SELECT tags its rows with the folder's UniqueId as a
                    // literal, which ConvertToEntitiesAsync later matches against the cached
                    // folders. It reads FolderId from BT, whereas the base SELECT reads it from V.
                    builder.Append(@$" UNION SELECT '{result.UniqueId}' as FolderUniqueId, Name, Type, Source, Address, Size, InitialValue,Lower, Upper, VariableLength, " +
                        "StringEncode, RetentiveEnabled,  TypeName,  Parent, DataSharing, Scanrate, V.id as id, inputRange, BaseAddressEnabled," +
                        "BT.Description, BT.FolderId, ScanrateName from " + result.TableName + " V left join BT_SPECIFIC_TABLE_VARIABLES BT on BT.id = V.id");
                }
            }
            // Sorting the whole union by legacy id sets the order in which rows are converted,
            // which in turn decides which parents already exist in _fullNameIdList when a row is
            // converted.
            builder.Append(" ORDER By V.id");
            return builder.ToString();
        }

        /// <inheritdoc />
        protected override async IAsyncEnumerable<(VariableEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            // The method does no real asynchronous work. This completed await only gives the async
            // iterator something to await.
            await Task.CompletedTask.ConfigureAwait(false);
            // A NULL FolderUniqueId marks a variable_root row. Any other value is the folder GUID
            // literal written by GetSelectQuery.
            var folderId = record["FolderUniqueId"] is DBNull ? null : (Guid?)Guid.Parse(record["FolderUniqueId"].ToString());
            if (_allFolders == null)
            {
                _allFolders = MigrationContext.Cache.GetAllItems(ObjectType.VariableFolder)?.OfType<VariableFolderMigratedItem>().Select(x => x.Entity).ToList();
            }
            var variableFolderEntity = _allFolders?.FirstOrDefault(x => x.UniqueId == folderId);
            if (variableFolderEntity != null)
            {
                // Sets FullName on the shared cached folder entity. ConvertToVariableEntity needs
                // it to strip the folder-path prefix from the variable name.
                variableFolderEntity.FullName = GetFolderFullName(variableFolderEntity, _allFolders);
            }
            
            var (variableEntity, variableId, parentName) = ConvertToVariableEntity(record, variableFolderEntity);
            
            // The key is computed after conversion, so it uses the stripped name and the folder.
            // For example, folder B under A with variable x gives "A.B.x".
            _fullNameIdList.Add(GetVariableFullName(variableEntity, _allFolders), (variableEntity, variableId, parentName));
            // The binding is built here from ParentId and RootParentId as resolved at read time,
            // before UpdateCacheAsync reassigns them.
            AddScanRateBinding(variableEntity, record, _allFolders);

            yield return (variableEntity, new LegacyId(variableId));
        }

        /// <inheritdoc />
        protected override MigratedItem CreateResultItem(VariableEntity entity)
        {
            var fullName = GetVariableFullName(entity, _allFolders);
            var parentIds = GetVariableParentIds(entity);
            return new VariableMigratedItem(entity.UniqueId, fullName, null, entity.Order, parentIds.ToArray());
        }

        /// <summary>
        /// Builds the ancestor list in this order: root parent, then the direct parent only when it
        /// differs from the root, then the folder, then each enclosing folder upward. For example,
        /// root R, parent P and folder F inside G give [R, P, F, G].
        /// </summary>
        private IEnumerable<Guid?> GetVariableParentIds(VariableEntity entity)
        {
            var parentIds = new List<Guid?>();
            if (entity.RootParentId.HasValue)
            {
                parentIds.Add(entity.RootParentId.Value);
            }

            if (entity.ParentId.HasValue
                && entity.ParentId != entity.RootParentId)
            {
                parentIds.Add(entity.ParentId.Value);
            }

            if (entity.FolderId.HasValue)
            {
                parentIds.Add(entity.FolderId.Value);
                GetParentFolderIds(entity.FolderId.Value, parentIds);
            }

            return parentIds;
        }

        /// <summary>
        /// Recursively appends the parent of each folder until it reaches a folder with no ParentId
        /// or one that is not in _allFolders.
        /// </summary>
        private void GetParentFolderIds(Guid folderId, IList<Guid?> parentIds)
        {
            var parentFolder = _allFolders.FirstOrDefault(f => f.UniqueId == folderId);
            if (parentFolder is not null)
            {
                if (parentFolder.ParentId.HasValue)
                {
                    parentIds.Add(parentFolder.ParentId.Value);
                    GetParentFolderIds(parentFolder.ParentId.Value, parentIds);
                }
            }
        }

        /// <inheritdoc />
        protected override void UpdateCacheAsync(IList<(VariableEntity entity, LegacyId legacyId)> entitiesWithLegacyId)
        {
            // Runs after the batch has been read, so parents that appeared later in the row order
            // can now be found in _fullNameIdList.
            foreach (var (entity, id) in entitiesWithLegacyId)
            {
                if (_fullNameIdList.TryGetValue(GetVariableFullName(entity, _allFolders), out var fullNameInfo))
                {
                    entity.ParentId = GetParentId(_fullNameIdList, fullNameInfo.parentName);
                    entity.RootParentId = GetRootParentId(_fullNameIdList, fullNameInfo.parentName);
                }
                // The cache item is created only after the parent ids are reassigned, so its
                // parent list reflects the re-resolved ids.
                MigrationContext.Cache.AddItem(GetObjectType(), id, CreateResultItem(entity));
            }
        }
        
        /// <inheritdoc />
        protected override void OnConnectionOpened(DbConnection connection)
        {
            CreateOldTablesInLegacyDbIfNotExists(connection);
        }
        
        /// <summary>
        /// Builds a dotted name. With no folder name it returns just the variable name. With a
        /// top-level or unknown folder it returns "Folder.Name". With a nested folder it prefixes
        /// the parent folder's full path. It returns null when a nested folder's parent is missing
        /// from the list.
        /// </summary>
        private static string GetVariableFullName(VariableEntity entity, IList<VariableFolderEntity> typeFolders = null)
        {
            if (string.IsNullOrEmpty(entity.FolderName))
            {
                return entity.Name;
            }

            var folderEntity = typeFolders == null ?
                null : typeFolders.FirstOrDefault(f => f.UniqueId == entity.FolderId);
            if (folderEntity is null || folderEntity.ParentId is null)
            {
                return entity.FolderName + "." + entity.Name;
            }

            var parentFolder = typeFolders.FirstOrDefault(f => f.UniqueId == folderEntity.ParentId);
            if (parentFolder is null)
            {
                return null;
            }

            return GetFolderFullName(parentFolder, typeFolders) + "." + entity.FolderName + "." + entity.Name;
        }

        /// <summary>
        /// Walks up the ParentId chain recursively, joining names with dots. For example, C under B
        /// under A gives "A.B.C".
        /// </summary>
        private static string GetFolderFullName(VariableFolderEntity folderEntity, IList<VariableFolderEntity> typeFolders)
        {
            if (folderEntity.ParentId == null)
            {
                return folderEntity.Name;
            }
            return GetFolderFullName(typeFolders.FirstOrDefault(f => f.UniqueId == folderEntity.ParentId), typeFolders) + "." + folderEntity.Name;
        }

        /// <summary>
        /// Older legacy databases may lack the side table that the select query left-joins, so it
        /// is created before any query runs.
        /// </summary>
        private static void CreateOldTablesInLegacyDbIfNotExists(DbConnection connection)
        {
            using var command = connection.CreateCommand();
            var sqlCreateOldTablesLegacyQuery = new StringBuilder();
            sqlCreateOldTablesLegacyQuery.Append(CreateBtSpecificTableVariableQuery());
            command.CommandText = sqlCreateOldTablesLegacyQuery.ToString();
            command.ExecuteNonQuery();
            AddDescriptionColumnIfNotExists(connection);
        }

        private static string CreateBtSpecificTableVariableQuery()
        {
            // Description is included here for newly created tables. Tables that already exist may
            // lack it, which AddDescriptionColumnIfNotExists handles.
            return " CREATE TABLE IF NOT EXISTS BT_SPECIFIC_TABLE_VARIABLES(\n                id                  INTEGER PRIMARY KEY NOT NULL,\n                inputRange          BOOL,\n                BaseAddressEnabled  BOOL,\n                index_variable      INTEGER,\n                Description         TEXT,\n                FolderId            INTEGER,\n                ScanrateName        TEXT\n           );";
        }
        private static void AddDescriptionColumnIfNotExists(DbConnection connection)
        {
            var isDescriptionColumnExisting = false;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(BT_SPECIFIC_TABLE_VARIABLES);";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (reader["name"].ToString().Equals(Constants.DescriptionProperty, StringComparison.OrdinalIgnoreCase))
                    {
                        isDescriptionColumnExisting = true;
                        break;
                    }
                }

                // Adding the column lets the select query's BT.Description reference resolve on
                // older tables.
                if (!isDescriptionColumnExisting)
                {
                    using var alterTableCmd = connection.CreateCommand();
                    alterTableCmd.CommandText = $"ALTER TABLE BT_SPECIFIC_TABLE_VARIABLES ADD COLUMN Description TEXT;";
                    alterTableCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Follows parentName links through the map until it reaches an entry with an empty parent,
        /// and returns that top entry's id. For example, c→b→a with a having no parent returns a's
        /// UniqueId. The indexer throws KeyNotFoundException for a name that is not yet in the map.
        /// </summary>
        private static Guid? GetRootParentId(IDictionary<string, (VariableEntity entity, long Id, string parentName)> allItemsList, string parentName)
        {
            if (string.IsNullOrEmpty(parentName))
            {
                return null;
            }
            var name = parentName;
            (VariableEntity entity, long Id, string parentName) parent;
            do
            {
                parent = allItemsList[name];
                name = parent.parentName;
            } while (!string.IsNullOrEmpty(name));

            return parent.entity.UniqueId;
        }

        /// <summary>
        /// Returns null for an empty parent name. Otherwise it needs the parent name to be a key in
        /// the map, because the indexer throws when it is absent.
        /// </summary>
        private static Guid? GetParentId(IDictionary<string, (VariableEntity entity, long Id, string parentName)> allItemsList, string parentName)
        {
            return string.IsNullOrEmpty(parentName) ?
                null :
                allItemsList[parentName].entity.UniqueId;
        }
        /// <summary>
        /// Maps one legacy row to a new VariableEntity with a fresh GUID. It returns the legacy id
        /// and the raw Parent value alongside, so the caller can index the row and later resolve
        /// parents.
        /// </summary>
        private (VariableEntity entity, long Id, string parentName) ConvertToVariableEntity(DbDataReader record, VariableFolderEntity typeFolder = null)
        {
            var id = record["id"].ConvertToString().TryParseToInt64OrDefault();
            var parentName = record["Parent"].ToString();
            // Splits the legacy type name into a data type, an array flag and a dimension. Array
            // element types are reduced to their base name.
            var (dataType, isArray, dimension) = GetArrayDimensionFromDataType(record["TypeName"].ToString());
            var name = record[Constants.Name].ConvertToString();
            string folderName;
            Guid? folderId;
            var isSymbolVariable = false;
            if (typeFolder != null)
            {
                folderId = typeFolder.UniqueId;
                folderName = typeFolder.Name;
                // Everything up to and including "FullName." is removed. For example, with
                // FullName "A.B", the name "A.B.x" becomes "x". If the prefix is missing, the name
                // is kept as it is.
                var prefixIndex = name.IndexOf(typeFolder.FullName + ".", StringComparison.InvariantCulture);
                if (prefixIndex >= 0)
                {
                    name = name[(prefixIndex + typeFolder.FullName.Length + 1)..];
                }
                // Rows from per-folder tables are the only ones marked as symbol variables.
                isSymbolVariable = true;
            }
            else
            {
                // A NULL FolderId becomes 0, which GetFolderFromResults treats as "no folder". Any
                // positive id must already be in the cache or migration stops with an exception.
                var legacyId = record["FolderId"] is DBNull ? 0 : record["FolderId"].ConvertToString().TryParseToInt64OrDefault();
                var folderEntity = GetFolderFromResults(legacyId, false);
                folderId = folderEntity?.UniqueId;
                folderName = folderEntity?.Name;
            }
            var min = record["Lower"].ConvertToString();
            var max = record["Upper"].ConvertToString();
            // Empty initial values are replaced with the type's default first, so the date and
            // time reformatting below also applies to those defaults.
            var initialValue = ConvertDbValBasedOnType(record["InitialValue"].ConvertToString(), dataType);
            switch (dataType)
            {
                case "DATE_AND_TIME":
                    initialValue = GetDateTimeValueInCorrectFormat(initialValue,"MM/dd/yyyy hh:mm tt");
                    min = GetDateTimeValueInCorrectFormat(min, "MM/dd/yyyy hh:mm tt");
                    max = GetDateTimeValueInCorrectFormat(max, "MM/dd/yyyy hh:mm tt");
                    break;
                case "DATE":
                    initialValue = GetDateTimeValueInCorrectFormat(initialValue, "MM/dd/yyyy");
                    min = GetDateTimeValueInCorrectFormat(min, "MM/dd/yyyy");
                    max = GetDateTimeValueInCorrectFormat(max, "MM/dd/yyyy");
                    break;
                case "TIME":
                case "TIME_OF_DAY":
                    initialValue = GetTimeValueInCorrectFormat(initialValue, dataType);
                    min = GetTimeValueInCorrectFormat(min, dataType);
                    max = GetTimeValueInCorrectFormat(max, dataType);
                    break;
            }

            return (new VariableEntity
            {
                UniqueId = Guid.NewGuid(),
                Name = name,
                DataType = dataType,
                IsArray = isArray,
                Dimension = dimension,
                Source = record[Constants.Source].ConvertToString(),
                DeviceAddress = record["Address"].ConvertToString(),
                InitialValue = initialValue,
                Min = min,
                Max = max,
                EnableVariableLength = ConvertDbValToBoolean(record["VariableLength"]),
                StringEncode = PrimitiveValueConverter.TryConvert(record["StringEncode"], out VariableStringEncode stringEncode) ? stringEncode : VariableStringEncode.ASCII8,
                Comments = record[Constants.DescriptionProperty].ConvertToString(),
                DataSharing = (DataSharing)(long)record["DataSharing"],
                InputRange = ConvertDbValToBoolean(record["inputRange"]),
                Retentive = ConvertDbValToBoolean(record["RetentiveEnabled"]),
                Size = GetVariableSizeBasedOnType(record["Size"].ConvertToString(), dataType),
                BaseAddress = ConvertDbValToBoolean(record["BaseAddressEnabled"]),
                FolderId = folderId,
                FolderName = folderName,
                IsSymbolVariable = isSymbolVariable,
                Order = _order++,
                ParentId = GetParentId(_fullNameIdList, parentName),
                RootParentId = GetRootParentId(_fullNameIdList, parentName),
                Value = null
            }, id, parentName);
        }

        /// <summary>
        /// Accepts either a parseable date string or an unsigned Unix-time integer, and returns the
        /// input unchanged when it is neither. For DATE_AND_TIME, a parsed value is marked Local
        /// and formatted through ConvertToString rather than with customFormat.
        /// </summary>
        private static string GetDateTimeValueInCorrectFormat(string dateTime,string customFormat)
        {
            if (dateTime.TryParseToDateTime(out var time))
            {
                if (customFormat == "MM/dd/yyyy hh:mm tt")
                {
                    var unspecifiedTime = DateTime.SpecifyKind(time, DateTimeKind.Local);
                    return unspecifiedTime.ConvertToString();
                }
                return time.ToString(customFormat, CultureInfo.InvariantCulture);
            }
            // NumberStyles.None accepts digits only, so signs, whitespace and decimals fall
            // through and the value is returned unchanged.
            if (uint.TryParse(dateTime, NumberStyles.None, CultureInfo.InvariantCulture, out var unixTime))
            {
                return UnixTime.FromUnixUtcTime(unixTime).ToString(customFormat, CultureInfo.InvariantCulture);
            }
            return dateTime;
        }

        /// <summary>
        /// Treats a plain integer with no colon as a number of seconds. For example, 90 becomes
        /// "00:01:30" for TIME_OF_DAY and "0 00:01:30" for TIME. Null and colon-containing values
        /// pass through unchanged.
        /// </summary>
        private static string GetTimeValueInCorrectFormat(string value,string dataType)
        {
            if (value != null && !value.Contains(':') && value.TryParseToInt32(out var result))
            {
                if (dataType == "TIME_OF_DAY")
                {
                    return new TimeSpan(0, 0, result).ToString();
                }
                else
                {
                    return "0 " + new TimeSpan(0, 0, result).ToString();
                }
            }

            return value;
        }

        /// <summary>
        /// Type names that do not convert to VariableTypes keep their stored value. For known
        /// types, an empty value becomes the default and time types are normalised to a TimeSpan
        /// string.
        /// </summary>
        private static string ConvertDbValBasedOnType(string dbInitialValue,string dataType)
        {
            if (!PrimitiveValueConverter.TryConvert(dataType, out VariableTypes variableType))
            {
                return dbInitialValue;
            }
            if (string.IsNullOrEmpty(dbInitialValue))
            {
                return VariableHelper.GetDefaultInitialValue(dataType);
            }
            if (variableType == VariableTypes.Time || variableType == VariableTypes.TimeOfDay)
            {
                return dbInitialValue.TryConvertTimeToTimeSpanString();
            }

            return dbInitialValue;
        }
        /// <summary>
        /// Only STRING and WSTRING get a default size when the column is empty. Every other type
        /// goes through TryParseToInt32OrDefault, including an empty value.
        /// </summary>
        private static int GetVariableSizeBasedOnType(string dbSizeValue, string dataType)
        {
            if (string.IsNullOrEmpty(dbSizeValue) && ( dataType == "STRING" || dataType == "WSTRING"))
            {
                return VariableHelper.GetDefaultSize(dataType);
            }

            return dbSizeValue.TryParseToInt32OrDefault();
        }

        /// <summary>
        /// Creates the scan-rate binding for one variable. A missing scan rate falls back to
        /// "DefaultScanRate" unless the source is "Internal", in which case no binding is made.
        /// </summary>
        private void AddScanRateBinding(VariableEntity variableEntity, DbDataReader record, IList<VariableFolderEntity> typeFolders = null)
        {
            var scanRate = Convert.ToString(record["ScanrateName"], CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(scanRate))
            {
                if (!string.Equals(Convert.ToString(record[Constants.Source], CultureInfo.InvariantCulture), "Internal", StringComparison.OrdinalIgnoreCase))
                {
                    scanRate = "DefaultScanRate";
                }
                else
                {
                    return;
                }
            }

            // Keeps only the text before the first space. For example, "Fast member" binds to
            // "Fast".
            var scanRateName = scanRate.Split(' ').First();//if it has structure member at the end
            // The binding stores the variable's non-null ancestor ids as a comma-separated list,
            // in the same order GetVariableParentIds produces.
            var parentIds = GetVariableParentIds(variableEntity).Where(x=>x.HasValue).Select(parentId =>
                parentId.Value.ToDbString());
            var longParentIds = string.Join(",", parentIds);
            var binding = new BindingEntity
            {
                Id = Guid.NewGuid(),
                ObjectType = ObjectType.Variable,
                BindingText = scanRateName,
                BindingMode = BindingMode.LegacyId,
                BindingType = BindingType.ScanRate,
                ObjectFullName = GetVariableFullName(variableEntity, typeFolders),
                ObjectId = variableEntity.UniqueId,
                PropertyFullName = "ScanRate",
                ParentIds = longParentIds
            };

            MigrationContext.AddBinding(binding, ObjectType.ScanRate, null, scanRateName);
        }
        /// <summary>
        /// DBNull, null and values that do not convert to a boolean all become false.
        /// </summary>
        private static bool ConvertDbValToBoolean(object value)
        {
            if (value is DBNull or null)
            {
                return false;
            }
            return PrimitiveValueConverter.TryConvertToBool(value) ?? false;
        }

        private (string DataType, bool IsArray, string Dimension) GetArrayDimensionFromDataType(string typeName)
        {
            if (VariableType.IsPrimitiveType(typeName))
            {
                return (typeName, false, null);
            }

            return GetDataTypeFromName(typeName);
        }

        /// <summary>
        /// Tries the migrated variable types first, where a match is treated as an array with that
        /// type's dimension. Otherwise it parses inline array syntax: "ARRAY[0..9] OF INT" gives
        /// dimension "0..9" and type "INT". Any other name is returned as a non-array type.
        /// </summary>
        private (string DataType, bool IsArray, string Dimension) GetDataTypeFromName(string typeName)
        {
            var item = MigrationContext.Cache.GetItemIdByName(ObjectType.VariableType, typeName);
            if (item is VariableTypeMigratedItem variableType)
            {
                return (typeName, true, variableType.Entity.Dimension);
            }

            if (item == null && typeName.StartsWith("ARRAY[", StringComparison.OrdinalIgnoreCase))
            {
                var dimensionStartIndex = typeName.IndexOf('[') + 1;
                var dimension = typeName.Substring(dimensionStartIndex, typeName.IndexOf(']') - dimensionStartIndex);

                return (typeName[(typeName.LastIndexOf(' ') + 1)..], true, dimension);
            }

            return (typeName, false, null);
        }

        /// <summary>
        /// Legacy folder ids of 0 or less mean no folder. The cache key pairs the folder id with
        /// the symbol flag as 0 or 1.
        /// </summary>
        private VariableFolderEntity GetFolderFromResults(long folderId, bool isSymbol)
        {
            if (folderId > 0)
            {
                if (MigrationContext.Cache.GetItemById(ObjectType.VariableFolder, new LegacyId((folderId, Convert.ToInt64(isSymbol)))) is VariableFolderMigratedItem item)
                {
                    return item.Entity;
                }

                throw new InvalidOperationException("Folder Migration result not found");
            }

            return null;
        }
    }
}
