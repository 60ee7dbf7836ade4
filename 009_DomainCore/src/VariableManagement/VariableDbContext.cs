/*
 * Defines the Entity Framework Core model over a database holding folders, variable types,
 * variables and scan rates, and builds the SQL views that fill the properties the model ignores.
 * OnModelCreating runs three overridable hooks, one per hierarchical entity, to set
 * self-referencing foreign keys, cascade deletes and filtered unique indexes, then maps the
 * keyless and view-backed types. OnDbCreated runs raw CREATE VIEW statements; most views join
 * FolderFullNameView to turn a folder id into a dotted path. Those views also supply the element
 * counts, folder names and binding sources that the entities mark as ignored.
 */
using Domain.Core.Common;
using Domain.Core.Internals;
using Bellero.Shared.Helpers;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Domain.Core.VariableManagement
{
    internal class VariableDbContext : DbContextBase
    {
        // ReSharper disable once NotNullOrRequiredMemberIsNotInitialized
        public VariableDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        [CoverageExclude]
        public DbSet<ScanRateEntity> ScanRates { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            OnVariableFolderModelCreating(modelBuilder);
            OnVariableTypeModelCreating(modelBuilder);
            OnVariableModelCreating(modelBuilder);

            // key less enitites, just map to view
            modelBuilder.Entity<NameIdPair>().HasNoKey().ToView("Variables", "NameIdPairs");
            // Keyless types are read-only to EF Core: they can be queried but not tracked or
            // saved.
            modelBuilder.Entity<IndexIdPair>().HasNoKey().ToView("IndexIdPairs");

            // Each of Name, Id and Order gets its own unique index, so two scan rates cannot share
            // any one of them.
            modelBuilder.Entity<ScanRateEntity>(entity =>
            {
                entity.HasIndex(e => e.Name).IsUnique();
                entity.HasIndex(e => e.Id).IsUnique();
                entity.HasIndex(e => e.Order).IsUnique();
            });

            // These two views are mapped without HasNoKey, so EF Core must find a key on each view
            // type by convention.
            modelBuilder.Entity<FolderFullNameView>().ToView("FolderFullNameView");
            modelBuilder.Entity<AllSymbolView>().ToView("AllSymbolView");

            // Runs after the hooks so the base class sees the finished entity configuration.
            base.OnModelCreating(modelBuilder);
        }

        protected virtual void OnVariableFolderModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableFolderEntity>(entity =>
            {
                // Filtered so only root folders must have distinct names; folders with a parent
                // are not covered by this index.
                entity.HasIndex(e => e.Name).IsUnique().HasFilter($"{nameof(VariableFolderEntity.ParentId)} IS NULL");

                // Cascade means deleting a folder deletes its whole subtree of child folders.
                entity.HasOne(x => x.Parent).WithMany(x => x.ChildFolders).HasForeignKey(x => x.ParentId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                entity.Ignore(e => e.FullName);
                entity.Ignore(e => e.ParentIds); // caluclated in db by sqlite function
            });
        }

        /// <summary>
        /// A type with a ParentId is an element of that parent type; a type with no parent is a
        /// top-level type.
        /// </summary>
        protected virtual void OnVariableTypeModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableTypeEntity>(entity =>
            {
                // Rows with a null ParentId never clash in this composite index, because unique
                // indexes treat NULLs as distinct; the filtered index below covers root types
                // outside any folder.
                entity.HasIndex(e => new { e.ParentId, e.Name }).IsUnique();
                entity.HasIndex(e => e.Name).IsUnique().HasFilter($"{nameof(VariableTypeEntity.ParentId)} IS NULL AND {nameof(VariableTypeEntity.FolderId)} IS NULL");

                entity.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne(x => x.Folder).WithMany(x => x.VariableTypes).HasForeignKey(x => x.FolderId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // These values come from VariableTypeView or VariableTypeFullNameView rather than
                // from columns of VariableTypes.
                entity.Ignore(e => e.NoOfElements);  // read from database and set manually 
                entity.Ignore(e => e.IsUdtArray);    // set manually 
                entity.Ignore(e => e.FolderName);    // read from database and set manually
                entity.Ignore(e => e.ParentName);    // read from database and set manually
                entity.Ignore(e => e.FolderParentIds);    // read from database and set manually

            });
        }

        protected virtual void OnVariableModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableEntity>(entity =>
            {
                // A variable can sit in three hierarchies: its direct Parent, its RootParentId at
                // the top of an element tree, and its folder; deleting any of them cascades to the
                // variable.
                entity.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne<VariableEntity>().WithMany().HasForeignKey(x => x.RootParentId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne<VariableFolderEntity>().WithMany(x => x.Children).HasForeignKey(x => x.FolderId).IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // Both indexes cover every row in Variables, element rows included: names must be
                // unique among rows without a folder and within each folder.
                modelBuilder.Entity<VariableEntity>().HasIndex(e => e.Name).IsUnique().HasFilter($"{nameof(VariableEntity.FolderId)} IS NULL");
                modelBuilder.Entity<VariableEntity>().HasIndex(e => new { e.FolderId, e.Name }).IsUnique();

                // Min and Max go through a string converter; the trailing comments state this
                // keeps large unsigned and decimal values exact.
                entity.Property(p => p.Value).HasConversion(new BindingValueConverter());               // this is to save and restore value as same type
                entity.Property(p => p.Min).HasConversion(new NumberToStringConverter());               // this is to save long u and decimal u without loss of information
                entity.Property(p => p.Max).HasConversion(new NumberToStringConverter());


                // Each property ignored here is a computed column of VariableView or
                // VariablePaginationView.
                entity.Ignore(e => e.FolderName);           // read from database and set manually
                entity.Ignore(e => e.NoOfElements);         // read from database and set manually
                entity.Ignore(e => e.Source);               // read from database and set manually
                entity.Ignore(e => e.ScanRate);             // read from database and set manually
                entity.Ignore(e => e.FullName);             // read from database and set manually
                entity.Ignore(e => e.HasExternalChildren);  // read from database and set manually
                entity.Ignore(e => e.UdtType);              // read from databse and set manully
                entity.Ignore(e => e.FolderParentIds);      // read from database and set manually

                // Element rows and root variables share this one table and are told apart by
                // ParentId and RootParentId.
                entity.ToTable("Variables");
            });
        }

        /// <summary>
        /// FolderFullNameView is created first because VariableTypeFullNameView and the variable
        /// views join it. The IF NOT EXISTS views stay as they are if already present, while
        /// VariableView and VariablePaginationView are dropped and rebuilt every time this runs.
        /// </summary>
        protected override void OnDbCreated()
        {
            CreateFolderFullNameView();
            CreateFolderView();
            CreateAllSymbolView();
            CreateVariableTypeView();
            CreateVariableTypeFullNameView();
            CreateView();
            CreatePaginationView();
        }

        private void CreateFolderView()
        {
            // The recursion starts at root folders, with FullName equal to Name and ParentIds
            // empty, and appends one child level per step. For root A (UniqueId 1), child B
            // (ParentId 1) and grandchild C (ParentId 2), the rows are A with '', A.B with '1',
            // and A.B.C with '1,2'.
            Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS FolderView  AS 
WITH RECURSIVE FolderPath(UniqueId, [Order],Name,Id,IsSymbol,ParentId, FullName,SymbolFilePath, SymbolFileFormat, ParentIds)
AS
(   
    SELECT UniqueId,[Order],Name as Name,Id,IsSymbol,ParentId, Name as FullName , SymbolFilePath, SymbolFileFormat, '' ParentIds FROM Folders WHERE ParentId IS NULL    
    UNION 
    SELECT Folders.UniqueId,Folders.[Order] ,Folders.[Name],Folders.[Id],Folders.[IsSymbol],Folders.[ParentId], FolderPath.FullName || '.' || Folders.Name,
	Folders.SymbolFilePath, Folders.SymbolFileFormat,CASE WHEN FolderPath.ParentIds='' THEN Folders.ParentId ELSE FolderPath.ParentIds || ',' || Folders.ParentId END ParentIds
               FROM Folders JOIN FolderPath WHERE Folders.ParentId = FolderPath.UniqueId
)
SELECT UniqueId,[Order],Name,Id,IsSymbol,ParentId,FullName,SymbolFilePath, SymbolFileFormat, ParentIds FROM FolderPath;", Array.Empty<object>());
        }

        /// <summary>
        /// Same recursion as FolderView but keeps only the id, order, dotted path and ancestor id
        /// list, which is the part the other views join.
        /// </summary>
        private void CreateFolderFullNameView()
        {
            Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS FolderFullNameView AS 
WITH RECURSIVE FolderPath(UniqueId, [Order], FullName, ParentIds)
AS
(   
    SELECT UniqueId,[Order], Name, '' ParentIds FROM Folders WHERE ParentId IS NULL    
    UNION 
    SELECT Folders.UniqueId,Folders.[Order] ,FolderPath.FullName || '.' || Folders.Name,
        CASE WHEN FolderPath.ParentIds='' THEN Folders.ParentId ELSE FolderPath.ParentIds || ',' || Folders.ParentId END ParentIds
               FROM Folders JOIN FolderPath WHERE Folders.ParentId = FolderPath.UniqueId
)
SELECT UniqueId,[Order], FullName,ParentIds FROM FolderPath;", Array.Empty<object>());
        }

        private void CreateAllSymbolView()
        {
            // The first half lists symbol folders with at least one variable directly in them as
            // VariableFolder rows, padding the variable-only columns with fixed values. The second
            // half lists symbol variables with a nonzero Type. The inner join on
            // FolderFullNameView drops variables that have no folder. For an element with Order 2
            // under a root with Order 3, ParentOrder is 3 and Order is 5; a root variable with
            // Order 4 gets 4 for both.
            Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS AllSymbolView AS 
SELECT F.[UniqueId],0 AS [FolderOrder],0 AS [ParentOrder],F.[Order], FF.FullName as Name, null[ParentId],'VariableFolder'[EntityType], ''[FolderName], null [FolderId], 
null[RootParentId], F.IsSymbol as IsSymbolVariable,  ( SELECT COUNT(*) FROM Variables V WHERE  V.FolderId = F.UniqueId) as NoOfVariables,FF.FullName[FullName],'' [InitialValue],false [InputRange], null [Min],null [Max],0 [NoOfElements], 
 0 [Size],'' [Dimension],false [IsArray],'' [DataType],false [BaseAddress],'' [Source],'' [DeviceAddress],'' [ScanRate],
0 [DataSharing],false [Retentive],0 [StringEncode],false [EnableVariableLength],'' [Comments]
FROM Folders F  INNER join FolderFullNameView FF on FF.UniqueId = F.UniqueId Where F.IsSymbol = 1 AND NoOfVariables > 0
UNION
SELECT V.[UniqueId],FF.[Order] [FolderOrder], IFNULL(p.[Order],v.[Order]) [ParentOrder], IFNULL(p.[Order],0)+V.[Order] [Order],V.[Name], V.[FolderId], 
'Variable'[EntityType], FF.FullName as FolderName ,V.[FolderId], V.[RootParentId],V.IsSymbolVariable IsSymbolVariable, 0 [NoOfVariables],V.[FullName],V.[InitialValue],V.[InputRange], V.[Min],V.[Max],V.[NoOfElements], 
V.[Size],V.[Dimension],V.[IsArray],V.[DataType],V.[BaseAddress],V.[Source],V.[DeviceAddress],V.[ScanRate],
V.[DataSharing],V.[Retentive],V.[StringEncode],V.[EnableVariableLength],V.[Comments]
FROM VariablePaginationView V LEFT OUTER JOIN Variables P ON V.RootParentId = P.UniqueId INNER join FolderFullNameView FF on FF.UniqueId = V.FolderId
WHERE V.IsSymbolVariable = 1 AND V.Type != 0;", Array.Empty<object>());
        }

        private void CreateVariableTypeView()
        {
            // FolderName here is the folder's own Name, not its dotted path. NoOfElements counts
            // only direct child types, and IsUdtArray is true for a top-level type that has a
            // Dimension.
            Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS VariableTypeView  AS 
SELECT V.*, F.Name [FolderName],
(SELECT COUNT(*) FROM VariableTypes WHERE ParentId = V.UniqueId) AS NoOfElements,
(V.Dimension IS NOT NULL AND V.ParentId IS NULL) As IsUdtArray
FROM VariableTypes V
LEFT JOIN Folders F ON V.FolderId=F.UniqueId", Array.Empty<object>());
        }

        private void CreateVariableTypeFullNameView()
        {
            // Adds the parent type's name, the folder's full dotted path and the folder's ancestor
            // ids to each type row.
            Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS VariableTypeFullNameView  AS 
SELECT T.*,P.Name [ParentName],F.FullName [FolderName], F.ParentIds as FolderParentIds FROM VariableTypes T 
LEFT JOIN FolderFullNameView F ON T.FolderId=F.UniqueId
LEFT JOIN VariableTypes P ON T.ParentId=P.UniqueId", Array.Empty<object>());
        }

        private void CreateView()
        {
            // FullName is the folder path plus '.' plus Name, or just Name with no folder. UdtType
            // comes from the top-level type whose qualified name equals the variable's DataType.
            // Source falls back to 'Internal' when no equipment binding is found. The ORDER BY
            // places each element after its root: a root with Order 2 sorts as (2,-1), and its
            // elements as (2,0), (2,1) and so on.
            Database.ExecuteSqlRaw(@"DROP VIEW IF EXISTS VariableView;
CREATE VIEW VariableView  AS 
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
(CASE WHEN V.RootParentId IS NULL THEN -1 ELSE V.[Order] END)", Array.Empty<object>());
        }

        private void CreatePaginationView()
        {
            // Keeps root variables and elements whose Type is above zero. Min and Max are null
            // unless InputRange is true, and DATE_AND_TIME values are passed through
            // FormatDateTime before they are returned.
            Database.ExecuteSqlRaw(@"DROP VIEW IF EXISTS VariablePaginationView;
            CREATE VIEW VariablePaginationView AS
            SELECT
            V.UniqueId,
            V.DataType,
            V.Type,
            V.IsArray,
            V.Dimension,
            V.EnableVariableLength,
            V.Size,
            CASE WHEN (V.DataType='DATE_AND_TIME' AND V.InitialValue IS NOT NULL) THEN 
					FormatDateTime(V.InitialValue) ELSE V.InitialValue END [InitialValue],
            V.InputRange,
            CASE V.InputRange WHEN TRUE THEN 
				 (CASE WHEN (V.DataType='DATE_AND_TIME' AND V.[Min] IS NOT NULL) THEN 
					FormatDateTime(V.[Min]) ELSE V.[Min] END)
			ELSE NULL END[Min],
            CASE V.InputRange WHEN TRUE THEN 
				 (CASE WHEN (V.DataType='DATE_AND_TIME' AND V.[Max] IS NOT NULL) THEN 
					FormatDateTime(V.[Max]) ELSE V.[Max] END)
			ELSE NULL END[Max],
            V.Comments,
            V.Value,
            V.[Order],
            V.ParentId,
            V.Name,
            V.id,
            V.FolderId,
            V.RootParentId,
            V.Retentive,
            V.DataSharing,
            V.StringEncode,
            V.DeviceAddress,
            V.BaseAddress,
            V.IsSymbolVariable,
            F.FullName AS FolderName,
            (CASE WHEN coalesce(F.FullName,'') = '' THEN V.Name ELSE(F.FullName || '.' || V.Name) END) as FullName,
            (SELECT COUNT(*) FROM Variables WHERE RootParentId = V.UniqueId AND Type > 0) AS NoOfElements,
                GetBindingSourceName(V.UniqueId, 'ScanRate', 'ScanRate') AS ScanRate,
                IFNULL(GetBindingSourceName(V.UniqueId, 'Source', 'Equipment'), 'Internal') AS Source
            FROM Variables V LEFT JOIN FolderFullNameView F ON F.UniqueId = V.FolderId
            WHERE V.RootParentId IS NULL OR V.Type > 0;", Array.Empty<object>());
        }
    }
}
