/*
 * Copies variable type definitions from a legacy database into the new variable type table. When
 * the base class reports an opened connection, the code first ensures that
 * BT_SPECIFIC_VARIABLETYPES exists so the join in the select query can run. Each row returned by
 * that query goes through ConvertToEntitiesAsync, which yields one entity per row. The first time
 * a structure name is seen, a synthetic "Structure" parent is yielded before it. Member and array
 * entries are added to the migration cache under sequential legacy ids, and the counters and
 * parent map persist across rows on the instance.
 */
using Domain.Core;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class VariableTypeTableMigrator : DbToDbMigratorBase<VariableTypeEntity>
    {
        /// <summary>
        /// Keyed by the full legacy structure name, so all member rows of one structure attach to
        /// the same parent instead of each creating its own.
        /// </summary>
        private readonly IDictionary<string, VariableTypeEntity> _parentStructs = new Dictionary<string, VariableTypeEntity>();
        /// <summary>
        /// Filled lazily on the first row from the cache's variable folder items, so the folder
        /// migration must have cached its items before this runs.
        /// </summary>
        private IList<VariableFolderEntity> _allFolders;
        /// <summary>
        /// Shared by parents and members, so a parent always takes the order just before its first
        /// member.
        /// </summary>
        private int _order = 1;
        /// <summary>
        /// Advances only for cached entries; the synthetic parents are yielded but never cached, so
        /// they use no id.
        /// </summary>
        private int _id = 1;
        public VariableTypeTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) : base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            // Picks the source path for the old database and the destination path otherwise;
            // StoreInfo stays null when there is no MigrationContext.
            return new VariableDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };
        }
        protected override ObjectType GetObjectType()
        {
            return ObjectType.VariableType;
        }
        protected override void OnConnectionOpened(DbConnection connection)
        {
            CreateOldTablesInLegacyDbIfNotExists(connection);
        }

        protected override string GetSelectQuery()
        {
            // Structure rows yield one row per member, with the dimensions of the member's type
            // when that type is also an array. Array rows give IsStruct 0 and no element name. The
            // final sort is by the BT table ID, then by ROWID within that.
            return @"select * from (SELECT ds.Name,ds.ElementName,ds.ElementTypeName, da.Dimensions as Dimensions,ds.ROWID AS row_id, 1 as IsStruct from datatype_structure ds
                    left JOIN datatype_array da on da.Name = ds.ElementTypeName UNION
                    SELECT Name, NULL as ElementName, ElementTypeName,Dimensions,ROWID AS row_id, 0 as IsStruct from datatype_array ) q
                    left join BT_SPECIFIC_VARIABLETYPES bt on bt.Name = q.Name ORDER BY bt.ID, row_id ";
        }

        /// <summary>
        /// Example: legacy name "Lib.Motor" with struct members Speed and Dir. The first row yields
        /// parent Motor (Order 1, folder "Lib"), then Speed (Order 2, legacy id 1). The second row
        /// yields only Dir (Order 3, legacy id 2).
        /// </summary>
        protected override async IAsyncEnumerable<(VariableTypeEntity, LegacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            // This gives the async iterator an await; all the work below is synchronous.
            await Task.CompletedTask.ConfigureAwait(false);
            var variableFullName = record[Constants.Name].ToString();
            var nameParts = variableFullName.Split('.');
            // A dotted name marks a symbol type. Its first segment is matched only against
            // top-level folders (those with no ParentId), and its last segment is the type name.
            // For "A.B.T", the folder is "A", the name is "T", and "B" is ignored.
            var isSymbolType = nameParts.Length > 1;
            if (_allFolders == null)
            {
                _allFolders = MigrationContext.Cache.GetAllItems(ObjectType.VariableFolder).OfType<VariableFolderMigratedItem>().Select(x => x.Entity).ToList();
            }

            var folder = isSymbolType
                ? _allFolders.FirstOrDefault(f => !f.ParentId.HasValue && f.Name == nameParts[0])
                : null;
            var elementName = record["ElementName"]?.ToString();
            var elementTypeName = record["ElementTypeName"].ToString();
            var dimension = record["Dimensions"]?.ToString();
            var isStruct = PrimitiveValueConverter.TryConvertToBool(record["IsStruct"]);
            // For a structure row the entry is the member and takes the element name; for an array
            // row it takes the last segment of the full name.
            var name = isStruct == true ? elementName : nameParts.Last();
            var newEntry = new VariableTypeEntity
            {
                UniqueId = Guid.NewGuid(),
                Name = name,
                ElementTypeName = elementTypeName,
                Dimension = dimension,
                FolderId = folder?.UniqueId,
                FolderName = folder?.Name,
                IsSymbolType = isSymbolType
            };
            if (isStruct == true)
            {
                if (_parentStructs.TryGetValue(variableFullName, out var parentStruct) == false)
                {
                    parentStruct = new VariableTypeEntity
                    {
                        UniqueId = Guid.NewGuid(),
                        Name = nameParts.Last(),
                        ElementTypeName = "Structure",
                        FolderId = folder?.UniqueId,
                        FolderName = folder?.Name,
                        IsSymbolType = isSymbolType,
                        Order = _order++
                    };
                    _parentStructs.Add(variableFullName, parentStruct);
                    yield return (parentStruct, null);
                }

                // Members are linked to the parent both by name and by UniqueId.
                newEntry.ParentName = parentStruct.Name;
                newEntry.ParentId = parentStruct.UniqueId;
                parentStruct = null;
            }
            newEntry.Order = _order++;
            MigrationContext.Cache.AddItem(this.GetObjectType(), new LegacyId(_id), new VariableTypeMigratedItem(newEntry.UniqueId, newEntry));
            _id++;
            yield return (newEntry, null);
        }


        /// <summary>
        /// An empty table is enough here: the left join then gives a NULL ID for every row, and the
        /// ordering falls back to ROWID.
        /// </summary>
        private static void CreateOldTablesInLegacyDbIfNotExists(DbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                var createTableQuery = new StringBuilder();
                createTableQuery.Append(CreateBtSpecificTableVariableTypeQuery());
                command.CommandText = createTableQuery.ToString();
                command.ExecuteNonQuery();
            }
        }

        private static string CreateBtSpecificTableVariableTypeQuery()
        {
            return @" CREATE TABLE IF NOT EXISTS BT_SPECIFIC_VARIABLETYPES (
                Name             TEXT,
                ID               INTEGER,
                VarTypeName      TEXT,
                FolderName    STRING
            );";
        }
    }
}
