/*
 * Defines two Entity Framework Core contexts over the same converter database: one maps
 * ConverterEntity to the Converters table and creates ConvertersView once the database exists, the
 * other reads converters through that view so ConverterTypeDisplayName is filled in. The subclass
 * swaps the mapping by overriding OnModelCreatingOverride, which OnModelCreating calls before the
 * base configuration. In both, ConverterType is stored as its enum name, and Name and Order each
 * carry a unique index.
 */
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterDbContext : DbContextBase
    {
        public ConverterDbContext(string dbFullPath)
            : base(dbFullPath)
        {
        }
        
        [CoverageExclude]
        public DbSet<ConverterEntity> Converters { get; set;} = null!;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            OnModelCreatingOverride(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }

        protected virtual void OnModelCreatingOverride(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConverterEntity>(
                entity =>
                {
                    entity.HasIndex(e => e.Name).IsUnique();

                    entity.HasIndex(e => e.Order).IsUnique();

                    // The display name is not a table column; it exists only in ConvertersView.
                    entity.Ignore(e => e.ConverterTypeDisplayName);
                    entity.ToTable("Converters");
                });

            // Registered without a key, so these rows can be queried but not tracked or saved.
            modelBuilder.Entity<NameIdPair>().HasNoKey()
                .Ignore(n => n.ParentId)
                .ToView("Converters", "NameIdPairs");

            modelBuilder.Entity<IndexIdPair>().HasNoKey()
                .ToView("Converters", "IndexIdPairs");

            var valueConverter = new EnumToStringConverter<ConverterType>();
            modelBuilder.Entity<ConverterEntity>().Property(p => p.ConverterType)
                .HasConversion(valueConverter);
        }

        protected override void OnDbCreated()
        {
            // The view computes the display name with LocalizeConverter, a function the database
            // connection has to provide whenever the view is queried; IF NOT EXISTS lets this run
            // against a database that already has the view.
            Database.ExecuteSqlRaw("CREATE VIEW IF NOT EXISTS ConvertersView([UniqueId], [Name], [Order], [ConverterType], [ConverterTypeDisplayName], [Description], [Data])\n" +
                                   " AS \n" +
                                   "SELECT [UniqueId], [Name], [Order], [ConverterType], LocalizeConverter([ConverterType]) [ConverterTypeDisplayName], [Description], [Data]\n" +
                                   "FROM [Converters]");

            base.OnDbCreated();
        }
    }

    internal class ConverterViewDbContext : ConverterDbContext
    {
        public ConverterViewDbContext(string dbFullPath)
            : base(dbFullPath)
        {
        }

        /// <summary>
        /// This context maps converters to a view, so a database it created would lack the
        /// Converters table the view reads; a database read first through it (a new project's) is
        /// created through the table context, with its table and view.
        /// </summary>
        protected override void InitializeDb()
        {
            using var tableContext = new ConverterDbContext(DbFullPath);
            tableContext.Database.EnsureCreated();
        }

        /// <summary>
        /// Same mapping as the table context except the entity points at ConvertersView and the
        /// display name stays mapped, so queries read it from the view.
        /// </summary>
        protected override void OnModelCreatingOverride(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ConverterEntity>(
                entity =>
                {
                    entity.HasIndex(e => e.Name).IsUnique();

                    entity.HasIndex(e => e.Order).IsUnique();

                    entity.ToView("ConvertersView", "ConvertersView");
                });

            modelBuilder.Entity<NameIdPair>().HasNoKey()
                .Ignore(n => n.ParentId)
                .ToView("Converters", "NameIdPairs");

            modelBuilder.Entity<IndexIdPair>().HasNoKey()
                .ToView("Converters", "IndexIdPairs");

            var valueConverter = new EnumToStringConverter<ConverterType>();
            modelBuilder.Entity<ConverterEntity>().Property(p => p.ConverterType)
                .HasConversion(valueConverter);
        }
    }
}
