/*
 * Migrates variable folders from two source tables into folder entities arranged in a parent
 * hierarchy. One UNION query reads the rows, and each row becomes an entity that is also stored in
 * the migration cache. Before saving, a dotted name links the folder to the folder named by its
 * prefix and is cut to its last segment. The list is then reordered so that parents come before
 * their children. On connection open, duplicate rows are deleted from two type tables.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    internal class VariableFolderTableMigrator : DbToDbMigratorBase<VariableFolderEntity>
    {
        #region Constructors

        /// <summary>
        /// Sort position for each converted row, from 1 upward, following the FolderId order of the
        /// query.
        /// </summary>
        private int _order = 1;

        public VariableFolderTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) :
            base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        #endregion Constructors

        #region Methods

        protected override ObjectType GetObjectType()
        {
            return ObjectType.VariableFolder;
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            return new VariableDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            { StoreInfo = MigrationContext?.StoreInfo };
        }

        protected override string GetSelectQuery()
        {
            // folder_root rows get an empty TableName, which later yields IsSymbol false. The
            // variable_root row of VariableFolderList is excluded, and UNION drops rows that are
            // identical in all three columns.
            return @"SELECT FolderId, FolderName, ''[TableName] from folder_root UNION 
                     SELECT Id[FolderId], Name[FolderName], TableName[TableName] from VariableFolderList where TableName<>'variable_root' order by FolderId";
        }

        protected override async IAsyncEnumerable<(VariableFolderEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            await Task.CompletedTask.ConfigureAwait(false);

            var tableName = PrimitiveValueConverter.ConvertToString(record["TableName"]);
            var id = Convert.ToInt64(record["FolderId"].ToString(), CultureInfo.InvariantCulture);
            var entity = new VariableFolderEntity
            {
                UniqueId = Guid.NewGuid(),
                Id = id,
                Name = PrimitiveValueConverter.ConvertToString(record["FolderName"]),
                Order = _order++,
                IsSymbol = tableName.StartsWith("variable_", StringComparison.InvariantCulture),
            };

            // The cache key pairs the old id with IsSymbol as 0 or 1, so equal FolderIds from a
            // symbol and a non-symbol folder stay separate entries.
            MigrationContext.Cache.AddItem(GetObjectType(),
                new LegacyId((id, Convert.ToInt64(entity.IsSymbol))),
                new VariableFolderMigratedItem(entity.UniqueId, tableName, entity));

            // No legacy id is returned; the cache entry above holds the old id together with the
            // new UniqueId and the table name.
            yield return (entity, default);
        }

        protected override Task SaveDataAsync(IList<VariableFolderEntity> entities)
        {
            // Keys are the full dotted names, fixed before the loop shortens Name, so parent
            // lookups still match the original names. ToDictionary throws if two folders share a
            // name.
            var allowedEntityNames = entities.ToDictionary(x => x.Name, x => x);

            foreach (var variableFolderEntity in entities)
            {
                SetParentFolderIdAndName(variableFolderEntity, allowedEntityNames);
            }

            var list = new HashSet<Guid>();
            var allowedEntity = new List<VariableFolderEntity>();
            var allowedEntityIds = entities.ToDictionary(x => x.UniqueId);

            // For the rows Plant.Line1 then Plant, the parent of Line1 is not yet in the set, so
            // Plant is added ahead of it and marked. When Plant itself comes, it has no parent but
            // is already in the set, so it is not added a second time.
            foreach (var variableFolderEntity in entities)
            {
                if (!variableFolderEntity.ParentId.HasValue && !list.Contains(variableFolderEntity.UniqueId))
                {
                    allowedEntity.Add(variableFolderEntity);
                }
                else
                {
                    if (variableFolderEntity.ParentId.HasValue && list.Contains(variableFolderEntity.ParentId.Value))
                    {
                        allowedEntity.Add(variableFolderEntity);
                    }
                    else
                    {
                        if (variableFolderEntity.ParentId.HasValue &&
                            allowedEntityIds.TryGetValue(variableFolderEntity.ParentId.Value,
                                out var parentEntity))
                        {
                            allowedEntity.Add(parentEntity);
                            allowedEntity.Add(variableFolderEntity);
                            list.Add(variableFolderEntity.ParentId.Value);
                        }
                    }
                }

                list.Add(variableFolderEntity.UniqueId);
            }

            return base.SaveDataAsync(allowedEntity);
        }

        private static void SetParentFolderIdAndName(VariableFolderEntity variableFolderEntity, IDictionary<string, VariableFolderEntity> entities)
        {
            // With a folder named Plant present, Plant.Line1 gets Plant's UniqueId as ParentId and
            // Line1 as its Name. A name without a dot is left untouched. If the prefix names no
            // folder, only the name is shortened.
            var names = variableFolderEntity.Name.Split('.');

            if (names.Length < 2)
            {
                return;
            }

            var parentFolderName = string.Join(".", names, 0, names.Length - 1);

            if (entities.TryGetValue(parentFolderName, out var parentEntity))
            {
                variableFolderEntity.ParentId = parentEntity.UniqueId;
            }

            variableFolderEntity.Name = names.Last();
        }

        protected override void OnConnectionOpened(DbConnection connection)
        {
            // Both cleanups permanently delete rows through the opened connection.
            RemoveDuplicateRecordsFrom_DatatypeStructure(connection);
            RemoveDuplicateRecordsFrom_BT_SPECIFIC_VARIABLETYPES(connection);
        }

        /// <summary>
        /// Keeps the lowest rowid in each group of equal Name, ElementName, ElementTypeName and
        /// ElementType, and deletes the rest.
        /// </summary>
        private static void RemoveDuplicateRecordsFrom_DatatypeStructure(DbConnection connection)
        {
            using var command = connection.CreateCommand();
            var query = new StringBuilder();
            query.Append("delete from datatype_structure where rowid not in (select  min(rowid) from datatype_structure group by Name, ElementName, ElementTypeName, ElementType)");
            command.CommandText = query.ToString();
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Same rule as above, grouped by Name, VarTypeName and FolderName.
        /// </summary>
        private static void RemoveDuplicateRecordsFrom_BT_SPECIFIC_VARIABLETYPES(DbConnection connection)
        {
            using var command = connection.CreateCommand();
            var query = new StringBuilder();
            query.Append("delete from BT_SPECIFIC_VARIABLETYPES where rowid not in (select  min(rowid) from BT_SPECIFIC_VARIABLETYPES group by Name, VarTypeName, FolderName)");
            command.CommandText = query.ToString();
            command.ExecuteNonQuery();
        }

        #endregion Methods
    }
}
