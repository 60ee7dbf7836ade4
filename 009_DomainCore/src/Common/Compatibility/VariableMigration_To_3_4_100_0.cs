/*
 * Replaces VariableView in the variable database by dropping any existing view and recreating it
 * from CreateVariableViewQuery. Both statements run through one migrator obtained for the Variable
 * object type, which is disposed when the method returns.
 */
using System;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the Variable data in Variable.sqlite from existing version datamodel to version 3.4.100.0 datamodel. 
    /// </summary>
    internal class VariableMigration_To_3_4_100_0 : IMigrationItem
    {
        #region Fields

        private readonly IMigrationDependency _migrationDependency;

        /// <summary>
        /// The query used for creating VariableView in variable db
        /// </summary>
        private const string CreateVariableViewQuery = @"CREATE VIEW VariableView  AS 
                       SELECT V.*, F.FullName AS FolderName, F.ParentIds as FolderParentIds,
                       (CASE WHEN coalesce(F.FullName,'') = '' THEN V.Name ELSE (F.FullName || '.' || V.Name) END) as FullName,
                       VT.ElementTypeName AS UdtType,
                       (SELECT COUNT(*) FROM Variables WHERE RootParentId = V.UniqueId AND Type > 0) AS NoOfElements,
                       GetBindingSourceName(V.UniqueId,'ScanRate','ScanRate') AS ScanRate,
                       IFNULL(GetBindingSourceName(V.UniqueId,'Source','Equipment'),'Internal') AS Source,
                       EXISTS(SELECT 1 FROM Variables CHILD WHERE CHILD.RootParentId = V.UniqueId AND CHILD.Type > 0 AND 
                       GetBindingSourceName(CHILD.UniqueId,'Source','Equipment') IS NOT NULL) AS HasExternalChildren
                       FROM Variables V LEFT JOIN FolderFullNameView F ON F.UniqueId = V.FolderId
                       LEFT JOIN Variables P ON V.RootParentId = P.UniqueId
                       LEFT JOIN VariableTypeFullNameView VT ON  
                       (CASE WHEN coalesce(VT.FolderName,'') = '' THEN VT.Name ELSE (VT.FolderName || '.' || VT.Name) END) = V.DataType AND VT.ParentId is NULL
                       ORDER BY (CASE WHEN V.RootParentId IS NULL THEN V.[Order] ELSE P.[Order] END),
                       (CASE WHEN V.RootParentId IS NULL THEN -1 ELSE V.[Order] END)";
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="VariableMigration_To_3_4_100_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public VariableMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Variable;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Performs the migration process.
        /// </summary>
        public Task PerformMigrationAsync()
        {
            //Create  the VariableView
            using (ILegacyDbMigrator legacyDbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType))
            {
                // Dropping first lets the CREATE VIEW that follows replace an existing
                // VariableView instead of failing.
                string queryString = @"DROP VIEW IF EXISTS VariableView";
                legacyDbMigrator.ExecuteNonQuery(queryString, null);
                // Each variable row gains its folder's full name and parent ids and a dotted
                // FullName, which is just Name when the folder name is null or empty. It also
                // gains the matching top-level type's element type name as UdtType, plus a count
                // and a flag over its element rows (same RootParentId, Type above 0). Source falls
                // back to Internal when GetBindingSourceName yields NULL. Rows sort by the root's
                // Order and then by the element's own Order, with -1 putting the root first: a
                // root with Order 5 sorts as (5,-1) and its elements with Order 0 and 1 as (5,0)
                // and (5,1).
                legacyDbMigrator.ExecuteNonQuery(CreateVariableViewQuery, null);
                return Task.CompletedTask;
            }
        }

        #endregion Methods
    }
}
