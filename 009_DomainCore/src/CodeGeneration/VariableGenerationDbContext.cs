// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// EF Core context over the database file at dbFullPath: scan rates, folder lists and folders are
/// exposed as sets, while variables, arrays and structures are mapped only in OnModelCreating.
/// </summary>
internal class VariableGenerationDbContext : DbContextBase
{
    #region Constructors

    public VariableGenerationDbContext(string dbFullPath)
        : base(dbFullPath) { }

    #endregion Constructors

    #region Properties

    protected override bool Optimize => false;

    #endregion Properties

    #region Methods
    public DbSet<ScanRateGenerationEntity> ScanRates { get; set; }
    public DbSet<VariableFolderListGenerationEntity> VariableFolderList { get; set; }
    public DbSet<VariableFolderGenerationEntity> VariableFolders { get; set; }
    /// <summary>
    /// Virtual hook that OnModelCreating calls first; by default it maps VariableGenerationEntity
    /// to "variable_root", and an override can map it elsewhere.
    /// </summary>
    protected virtual void OnModelCreatingContextSpecific(ModelBuilder modelBuilder)
    {

        modelBuilder.Entity<VariableGenerationEntity>(entity =>
        {
            entity.ToTable("variable_root");
        });
    }

    /// <summary>
    /// The order is context-specific mapping, then converters and keyless types, then the base
    /// configuration last.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        OnModelCreatingContextSpecific(modelBuilder);

        modelBuilder.Entity<VariableGenerationEntity>(entity =>
        {
            // Lower and Upper are typed object, so EF needs a converter to store them;
            // NumberToStringConverter maps both to string columns.
            entity.Property(p => p.Lower).HasConversion<string>(new Domain.Core.VariableManagement.NumberToStringConverter());
            entity.Property(p => p.Upper).HasConversion<string>(new Domain.Core.VariableManagement.NumberToStringConverter());

        });



        // Arrays and structures have no key, so EF treats them as keyless types that can be
        // queried but are not tracked for updates.
        modelBuilder.Entity<ArrayGenerationEntity>().HasNoKey();
        modelBuilder.Entity<StructureGenerationEntity>().HasNoKey();
        // Folder ids are never generated by the database and must be supplied.
        modelBuilder.Entity<VariableFolderGenerationEntity>().Property(a => a.FolderId).ValueGeneratedNever();

        base.OnModelCreating(modelBuilder);
    }

    #endregion Methods
}
