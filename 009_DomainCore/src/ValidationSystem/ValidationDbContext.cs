/*
 * Stores validation records in the Validations table and reads them back through a ValidationsView
 * SQL view that adds formatted columns. OnModelCreating maps both entity types with the same JSON
 * and enum-to-string conversions, and OnDbCreated creates the view.
 */
using System.Diagnostics.CodeAnalysis;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Domain.Core.ValidationSystem;

[SuppressMessage("Usage", "EF1001:Internal EF Core API usage.", Justification = "<Pending>")]
internal class ValidationDbContext : DbContextBase
{
    public ValidationDbContext(string dbFullPath) : base(dbFullPath)
    {
    }

    [CoverageExclude]
    public DbSet<ValidationEntity> Validations { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // One converter instance serves both entities, so MetaData is written to the table and
        // read from the view in the same JSON form.
        var dictionaryJsonConvertor = new EfDictionaryToJsonConverter();

        base.OnModelCreating(modelBuilder);

        // These indexes are not unique, so many rows may share an object id or a property path.
        modelBuilder.Entity<ValidationEntity>().HasIndex(b => b.ObjectUniqueId);
        modelBuilder.Entity<ValidationEntity>().HasIndex(b => b.PropertyFullName);

        modelBuilder.Entity<ValidationEntity>()
            .Property(b => b.MetaData)
            .HasConversion(dictionaryJsonConvertor);

        // ObjectType is stored as enum names; the view mapping uses the same converter so values
        // read back.
        modelBuilder.Entity<ValidationEntity>()
            .Property(b => b.ObjectType).HasConversion(new EnumToStringConverter<ObjectType>());

        // ToView maps the entity to the view rather than a table; the view itself is created in
        // OnDbCreated.
        modelBuilder.Entity<ValidationViewEntity>().ToView("ValidationsView");
        modelBuilder.Entity<ValidationViewEntity>().Property(v => v.ObjectType).HasConversion(new EnumToStringConverter<ObjectType>());
        modelBuilder.Entity<ValidationViewEntity>().Property(v => v.MetaData).HasConversion(dictionaryJsonConvertor);

    }

    protected override void OnDbCreated()
    {
        // IF NOT EXISTS lets this run on a database that already has the view. The column list
        // must line up with the SELECT list by position.
        Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS ValidationsView([Id], [ErrorLevel], [MetaData], [ObjectType], [Subtype], [ObjectUniqueId], [ParentIds], [IsInlineValidation],
[ErrorMessageKey], [ObjectFullName],[PropertyFullName], [LocalizedPropertyName],[SourceObjectType], [ScriptIndex])
 AS 
SELECT [Id], [ErrorLevel], [MetaData], [ObjectType], [Subtype], [ObjectUniqueId], [ParentIds], [IsInlineValidation], 
	Localize([ErrorMessageKey], [MetaData]) [ErrorMessageKey], 
	FormatErrorObjectName([ObjectFullName], [ObjectType], [ParentIds], [PropertyFullName]) [ObjectFullName], 
    [PropertyFullName],
	FormatErrorPropertyName([PropertyFullName], [ObjectType], [ObjectFullName]) [LocalizedPropertyName],FormatObjectType([ObjectType]) [SourceObjectType],[ScriptIndex]
FROM [Validations]");

        base.OnDbCreated();
    }
}
