/*
 * Configures Entity Framework Core for local variables, storing them as a parent/child tree in the
 * LocalVariables table. A subclass reads the same entity through a SQL view that formats values
 * and adds element counts. MapToSchema is the virtual step that picks either the table or the
 * view. The view is rebuilt whenever the OnDbCreated hook runs. The converters here turn typed Min
 * and Max values into strings for storage.
 */
using System;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Domain.Core.VariableManagement
{
    internal class LocalVariableDbContext : DbContextBase
    {
        public LocalVariableDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        // Used to perform conversion between db and c#
        private static readonly NumberToStringConverter NumberToStringConverter = new NumberToStringConverter();
        private static readonly BindingValueConverter BindingValueConverter = new BindingValueConverter();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LocalVariableEntity>(
                entity =>
                {
                    // Each child row points to its parent. ParentId is optional, so top-level
                    // variables hold null, and deleting a parent deletes all its children.
                    entity.HasOne(x => x.Parent)
                          .WithMany(x => x.Children)
                          .HasForeignKey(x => x.ParentId)
                          .IsRequired(false)
                          .OnDelete(DeleteBehavior.Cascade);

                    // The index is on Name alone, so every name must be unique across the whole
                    // table, including names of children.
                    entity.HasIndex(e => e.Name).IsUnique();
                    // No two rows may share the same Order under the same ParentId, which keeps
                    // each sibling list strictly ordered.
                    entity.HasIndex(e => new { e.Order, e.ParentId }).IsUnique();

                    // Binding values are always sent to DB as string. For quick fix sake.
                    entity.Property(p => p.Value).HasConversion(BindingValueConverter);
                    // Reading back returns the stored string unchanged, so Min and Max come back
                    // as strings rather than their original numeric types.
                    entity.Property(p => p.Min).HasConversion(NumberToStringConverter);
                    entity.Property(p => p.Max).HasConversion(NumberToStringConverter);

                    // Map entity into appropriate table or view
                    MapToSchema(entity);
                });

            // Keyless types are read from views and are not tracked for inserts or updates.
            modelBuilder.Entity<NameIdPair>().HasNoKey().ToView("LocalVariables", "NameIdPairs");
            modelBuilder.Entity<IndexIdPair>().HasNoKey().ToView("IndexIdPairs");
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// This is the base mapping. NoOfElements is ignored because the table has no such column.
        /// </summary>
        protected virtual void MapToSchema(EntityTypeBuilder<LocalVariableEntity> entity)
        {
            entity.Ignore(e => e.NoOfElements);
            entity.ToTable("LocalVariables");
        }

        /// <summary>
        /// Dropping the view first lets this run repeatedly, each time replacing the view with the
        /// definition below.
        /// </summary>
        protected override void OnDbCreated()
        {
            CreatePaginationView();
        }

        private void CreatePaginationView()
        {
            // DATE_AND_TIME values go through FormatDateTime. Min and Max are NULL unless
            // InputRange is true. NoOfElements counts direct children whose Type is above zero.
            Database.ExecuteSqlRaw(
                @"DROP VIEW IF EXISTS VariablePaginationView;
            CREATE VIEW VariablePaginationView AS
            SELECT [UniqueId],[Name],[DataType],[Type],[IsArray],[Dimension],[EnableVariableLength],[Size],[ParentId],
	        CASE WHEN (DataType='DATE_AND_TIME' AND InitialValue IS NOT NULL) THEN 
					FormatDateTime(InitialValue) ELSE InitialValue END [InitialValue],
            InputRange,
            CASE InputRange WHEN TRUE THEN 
				 (CASE WHEN (DataType='DATE_AND_TIME' AND [Min] IS NOT NULL) THEN 
					FormatDateTime([Min]) ELSE [Min] END)
			ELSE NULL END[Min],
            CASE InputRange WHEN TRUE THEN 
				 (CASE WHEN (DataType='DATE_AND_TIME' AND [Max] IS NOT NULL) THEN 
					FormatDateTime([Max]) ELSE [Max] END)
			ELSE NULL END[Max],
            (SELECT COUNT(*) FROM LocalVariables WHERE ParentId = LV.UniqueId AND Type > 0) AS NoOfElements,
            [Comments],[Value],[Order]
            FROM LocalVariables LV;");
        }
    }

    /// <summary>
    /// Because this context maps the entity to the view, NoOfElements and the formatted values are
    /// filled in when rows are read.
    /// </summary>
    internal class LocalVariablePaginationDbContext : LocalVariableDbContext
    {
        public LocalVariablePaginationDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        protected override void MapToSchema(EntityTypeBuilder<LocalVariableEntity> entity)
        {
            // This replaces the table mapping, so the NoOfElements property is not ignored here.
            entity.ToView("VariablePaginationView", "VariablePaginationView");
        }
    }

    internal class NumberToStringConverter : ValueConverter<object, string>
    {
        public NumberToStringConverter() : base(
            ConvertToDbValue(),
            ConvertToValue()
        )
        {
        }

#pragma warning disable IDE0060
        /// <summary>
        /// A stored string is handed back as is, with no parsing.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<string, object>> ConvertToValue()
        {
            return value =>  value;
        }
#pragma warning restore IDE0060

        private static System.Linq.Expressions.Expression<Func<object, string>> ConvertToDbValue()
        {
            // Any object, for example a number or a date, is turned into its string form through
            // PrimitiveValueConverter.
            return value => PrimitiveValueConverter.ConvertToString(value);
        }
    }
}
