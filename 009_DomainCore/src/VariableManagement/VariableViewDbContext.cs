using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Maps folders, variables and types onto database views for full-name lookup, reusing the base
    /// context's connection to the file at dbFullPath.
    /// </summary>
    internal class VariableViewDbContext : VariableDbContext
    {
        public VariableViewDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        /// <summary>
        /// This context maps folders and variables to views, so a database it created would lack
        /// the tables the views read; a database read first through it (a new project's) is
        /// created through the table context, with its tables and views.
        /// </summary>
        protected override void InitializeDb()
        {
            using var tableContext = new VariableDbContext(DbFullPath);
            tableContext.Database.EnsureCreated();
        }

        protected override void OnVariableFolderModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableFolderEntity>(entity =>
            {
                // Root folder names are unique only among folders with no parent; nested folders
                // may repeat a root name.
                entity.HasIndex(e => e.Name).HasFilter("ParentId IS NULL").IsUnique();
                entity.HasOne(x => x.Parent).WithMany(x => x.ChildFolders).HasForeignKey(x => x.ParentId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                
                // Folders are read from FolderView, so queries through this context see the view's
                // columns (such as FullName and ParentIds) rather than the table.
                entity.ToView("FolderView");
            });
        }

        /// <summary>
        /// Relationships and indexes repeat the table model so the view entities keep the same
        /// navigation and uniqueness shape.
        /// </summary>
        protected override void OnVariableModelCreating(ModelBuilder modelBuilder)
        {
            //Cascade: delete type -> delete all variable of that type
            //SetNull: (since we have no ref to other variable apart from root parent, no need for setting nulls) 
            modelBuilder.Entity<VariableEntity>(entity =>
            {
                // self-referencing relationships: A variable can have child variables
                entity.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                //refers the root parent
                entity.HasOne<VariableEntity>().WithMany().HasForeignKey(x => x.RootParentId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // variable with type 
                entity.HasOne<VariableFolderEntity>().WithMany(x => x.Children).HasForeignKey(x => x.FolderId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // Variables outside any folder must have unique names; the composite index below
                // covers names within a folder.
                modelBuilder.Entity<VariableEntity>().HasIndex(e => e.Name).HasFilter("FolderId IS NULL").IsUnique();

                // Define the unique constraint for the combination of FolderId and Name
                entity.HasIndex(e => new { e.FolderId, e.Name }).IsUnique();

                //Other configurations
                entity.Property(p => p.Value).HasConversion<string>(new BindingValueConverter());
                // Min and Max are stored as text, so comparisons in the database are textual, not
                // numeric.
                entity.Property(p => p.Min).HasConversion<string>(new NumberToStringConverter());
                entity.Property(p => p.Max).HasConversion<string>(new NumberToStringConverter());

                // Variables are read from VariableView.
                entity.ToView("VariableView");
            });
        }

        /// <summary>
        /// Types are read from VariableTypeFullNameView; NoOfElements is ignored because it is
        /// derived from the array dimension.
        /// </summary>
        protected override void OnVariableTypeModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableTypeEntity>(entity =>
            {
                //config as before
                entity.HasIndex(e => new { e.ParentId, e.Name }).IsUnique();
                // A type name must be unique only when the type has neither a parent nor a folder.
                entity.HasIndex(e => e.Name).HasFilter("ParentId IS NULL AND FolderId IS NULL").IsUnique();
                entity.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne(x => x.Folder).WithMany(x => x.VariableTypes).HasForeignKey(x => x.FolderId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                // NoOfElements(without udt/base types): as it can be computed from array dimension
                entity.Ignore(e => e.NoOfElements);

                // View config
                entity.ToView("VariableTypeFullNameView");
            });
        }
    }
}
