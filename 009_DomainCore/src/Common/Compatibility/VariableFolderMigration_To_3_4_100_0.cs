/*
 * Upgrades the folder table of the variable database. It adds SymbolFilePath and SymbolFileFormat
 * TEXT columns to Folders, then replaces FolderView with a recursive view that derives each
 * folder's dotted full name and the comma-separated ids of its ancestors. The columns must be
 * added first because the new view selects both of them.
 */
using System;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the Folder data in Variable.sqlite from existing version datamodel to version 3.4.100.0 datamodel. 
    /// </summary>
    internal class VariableFolderMigration_To_3_4_100_0 : IMigrationItem
    {
        #region Fields

        private readonly IMigrationDependency _migrationDependency;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="VariableFolderMigration_To_3_4_100_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public VariableFolderMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.VariableFolder;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Performs the migration process.
        /// </summary>
        public Task PerformMigrationAsync()
        {
            // The migrator is obtained for VariableFolder and disposed when the using block exits,
            // after the view has been created and the completed task returned.
            using (ILegacyDbMigrator legacyDbMigrator = _migrationDependency.LegacyDbMigratorFactory.GetDbMigrator(ObjectType))
            {
                // Column added.
                legacyDbMigrator.ExecuteNonQuery("ALTER TABLE Folders ADD COLUMN SymbolFilePath TEXT;", null);
                legacyDbMigrator.ExecuteNonQuery("ALTER TABLE Folders ADD COLUMN SymbolFileFormat TEXT;", null);

                // Views creation.
                CreateFolderView(legacyDbMigrator);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Creates the folder view.
        /// </summary>
        /// <param name="dbMigrator">The database migrator.</param>
        private static void CreateFolderView(ILegacyDbMigrator dbMigrator)
        {
            //Create  the FolderView
            string queryString = @"DROP VIEW IF EXISTS FolderView";
            // Dropping first lets the following CREATE VIEW succeed when an older FolderView
            // exists, and IF EXISTS avoids an error when none does.
            dbMigrator.ExecuteNonQuery(queryString, null);

            // Root rows (ParentId NULL) start with FullName equal to Name and empty ParentIds.
            // Each recursive step appends a dot and the child's name, and appends the parent id
            // after a comma. For example, Root (id 1) > A (id 2) > B (id 3) gives A the name
            // Root.A with ParentIds 1, and B the name Root.A.B with ParentIds 1,2. A folder whose
            // ParentId matches no row never reaches the view.
            queryString = @"CREATE VIEW FolderView  AS 
WITH RECURSIVE FolderPath(UniqueId, [Order],Name,Id,IsSymbol,ParentId, FullName,SymbolFilePath, SymbolFileFormat, ParentIds)
AS
(   
    SELECT UniqueId,[Order],Name as Name,Id,IsSymbol,ParentId, Name as FullName , SymbolFilePath, SymbolFileFormat, '' ParentIds FROM Folders WHERE ParentId IS NULL    
    UNION 
    SELECT Folders.UniqueId,Folders.[Order] ,Folders.[Name],Folders.[Id],Folders.[IsSymbol],Folders.[ParentId], FolderPath.FullName || '.' || Folders.Name,
	Folders.SymbolFilePath, Folders.SymbolFileFormat,CASE WHEN FolderPath.ParentIds='' THEN Folders.ParentId ELSE FolderPath.ParentIds || ',' || Folders.ParentId END ParentIds
               FROM Folders JOIN FolderPath WHERE Folders.ParentId = FolderPath.UniqueId
)
SELECT UniqueId,[Order],Name,Id,IsSymbol,ParentId,FullName,SymbolFilePath, SymbolFileFormat, ParentIds FROM FolderPath;";
            dbMigrator.ExecuteNonQuery(queryString, null);
        }

        #endregion Methods
    }
}
