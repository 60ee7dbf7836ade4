/*
 * Configures an EF Core context that reads variables from VariablePaginationView and variable
 * types from VariableTypeView, and leaves folder setup to the base VariableDbContext. It also
 * declares the variable and folder entity classes these mappings use. Every relationship is
 * optional and cascades on delete. Unique indexes enforce names per folder or per parent, with
 * filtered indexes for the top level.
 */
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Domain.Core.VariableManagement
{
    internal class VariablePagingDbContext : VariableDbContext
    {
        public VariablePagingDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        /// <summary>
        /// A variable links to a parent variable, to a root variable through RootParentId with no
        /// navigation, and to a folder; deleting any of these cascades to the variable.
        /// </summary>
        protected override void OnVariableModelCreating(ModelBuilder modelBuilder)
        {
            //Cascade: delete type -> delete all variable of that type
            //SetNull: (since we have no ref to other variable apart from root parent, no need for setting nulls) 
            modelBuilder.Entity<VariableEntity>(entity =>
            {
                // self-referencing relationships: A variable can have child variables
                entity.HasOne(x => x.Parent)
                        .WithMany(x => x.Children)
                        .HasForeignKey(x => x.ParentId)
                        .IsRequired(false)
                        .OnDelete(DeleteBehavior.Cascade);
                //refers the root parent
                entity.HasOne<VariableEntity>()
                      .WithMany()
                      .HasForeignKey(x => x.RootParentId)
                      .IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // variable with type 
                entity.HasOne<VariableFolderEntity>()
                       .WithMany(x => x.Children)
                       .HasForeignKey(x => x.FolderId)
                       .IsRequired(false)
                       .OnDelete(DeleteBehavior.Cascade);

                // The (FolderId, Name) index below covers names inside a folder; this filtered
                // index covers variables with no folder, so two root variables both named Pump
                // clash here.
                modelBuilder.Entity<VariableEntity>()
                            .HasIndex(e => e.Name)
                            .HasFilter("FolderId IS NULL")
                            .IsUnique();

                // Define the unique constraint for the combination of FolderId and Name
                entity.HasIndex(e => new { e.FolderId, e.Name })
                      .IsUnique();

                //Other configurations
                entity.Property(p => p.Value).HasConversion<string>(new BindingValueConverter());
                entity.Property(p => p.Min).HasConversion<string>(new NumberToStringConverter());
                entity.Property(p => p.Max).HasConversion<string>(new NumberToStringConverter());
                
                // These three properties have no column in VariablePaginationView, so rows read
                // through this context leave them at their defaults; VariableViewDbContext maps
                // UdtType and HasExternalChildren instead.
                entity.Ignore(e => e.HasExternalChildren);
                entity.Ignore(e => e.UdtType);
                entity.Ignore(e => e.FolderParentIds);                
                // EF Core does not create a view from a ToView mapping, so VariablePaginationView
                // must already exist in the database before querying.
                entity.ToView("VariablePaginationView");
            });
        }

        protected override void OnVariableTypeModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableTypeEntity>(entity =>
            {
                //config as before
                entity.HasIndex(e => new { e.ParentId, e.Name }).IsUnique();
                // Types with neither a parent nor a folder must have distinct names; types under a
                // parent are checked by the (ParentId, Name) index above.
                entity.HasIndex(e => e.Name).HasFilter("ParentId IS NULL AND FolderId IS NULL").IsUnique();
                entity.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentId)
                        .IsRequired(false).OnDelete(DeleteBehavior.Cascade);
                entity.HasOne(x => x.Folder).WithMany(x => x.VariableTypes).HasForeignKey(x => x.FolderId)
                        .IsRequired(false).OnDelete(DeleteBehavior.Cascade);

                // ParentName and FolderParentIds have no column in the view, so this context does
                // not load them.
                entity.Ignore(e => e.ParentName);
                entity.Ignore(e => e.FolderParentIds);

                // View config
                modelBuilder.Entity<VariableTypeEntity>().ToView("VariableTypeView");
            });

        }
    }

    internal class VariableEntity : VariableBaseEntity<VariableEntity>
    {
        /// <summary>
        /// Maps to column "id" and stays -1 until a value is loaded or assigned.
        /// </summary>
        [Column("id")]
        public int Id { get; set; } = -1;
        public Guid? FolderId { get; set; }
        public string? FolderParentIds { get; set; }
        public Guid? RootParentId { get; set; }
        //Temporary store to fetch on load 
        public string? FolderName { get; set; }
        //optional output: no of array elements
        public int? NoOfElements { get; set; }//DO NOT REMOVE
        public bool Retentive { get; set; }
        public string? Source { get; set; }
        public string? ScanRate { get; set; }

        public DataSharing DataSharing { get; set; }
        public VariableStringEncode StringEncode { get; set; }
        public string? DeviceAddress { get; set; }
        public bool BaseAddress { get; set; }
        public bool IsSymbolVariable { get; set; }
        public string? FullName { get; set; }
        public string? UdtType { get; set; }
        public bool HasExternalChildren { get; set; }
    }

    /// <summary>
    /// The Table attribute names the Folders table; VariablePagingDbContext does not override the
    /// folder configuration.
    /// </summary>
    [Table("Folders")]
    internal class VariableFolderEntity : INamedEntity, IIdEntity
    {
        [Key]
        public Guid UniqueId { get; set; }
        public long Order { get; set; }
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Children and VariableTypes have setters and no initializer, so they stay null until
        /// assigned or loaded, unlike ChildFolders, which starts empty.
        /// </summary>
        public IList<VariableEntity> Children { get; set; }
        public IList<VariableFolderEntity> ChildFolders { get; } = new List<VariableFolderEntity>();
        public List<VariableTypeEntity> VariableTypes { get; set; }
        public VariableFolderEntity? Parent { get; set; }
        /// <summary>
        /// A long separate from the Guid key; only UniqueId identifies a folder row.
        /// </summary>
        public long Id { get; set; }
        public bool IsSymbol { get; set; }               // Default is false if not specified
        public string? SymbolFilePath { get; set; }      // Optional, can be null
        public string? SymbolFileFormat { get; set; }    // Optional, can be null                                                
        public Guid? ParentId { get; set; }
        public string? FullName { get; set; }
        public string? ParentIds { get; set; }
    }
}
