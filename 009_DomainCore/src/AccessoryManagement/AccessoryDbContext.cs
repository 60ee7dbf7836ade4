/*
 * Entity Framework Core context for the accessory table. It exposes stored accessories as a set.
 * When the model is built, it adds uniqueness and required rules, two keyless read shapes, and
 * text storage for the accessory type, then runs the base setup.
 */
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Domain.Core.AccessoryManagement
{
    internal class AccessoryDbContext : DbContextBase
    {
        public AccessoryDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        [CoverageExclude]
        public DbSet<AccessoryEntity> Accessories { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AccessoryEntity>(entity =>
            {
                // Unique indexes mean no two accessories may share an id, a name or a UI order
                // value, and a save that repeats one of them is rejected by the database.
                entity.HasIndex(e => e.UniqueId).IsUnique();
                entity.HasIndex(e => e.Name).IsUnique();
                entity.HasIndex(e => e.Order).IsUnique();
                entity.Property(e => e.UniqueId).IsRequired();
                entity.Property(e => e.Name).IsRequired();
                entity.Property(e => e.Order).IsRequired();
                entity.Property(e => e.AccessoryType).IsRequired();
                entity.Property(e => e.Interface).IsRequired();
                entity.Property(e => e.Data).IsRequired();
            });
            
            // These types have no key, so EF Core reads them through the mapped views and never
            // tracks or saves them. ParentId is left out of the NameIdPair mapping.
            modelBuilder.Entity<NameIdPair>()
                .HasNoKey().Ignore(n => n.ParentId)
                .ToView("Accessories", "NameIdPairs");

            modelBuilder.Entity<IndexIdPair>()
                .HasNoKey()
                .ToView("Accessories", "IndexIdPairs");

            // The accessory type is stored as its enum member name rather than its number, so
            // renaming a member affects how existing rows are read.
            var converter = new EnumToStringConverter<AccessoryType>();
            modelBuilder.Entity<AccessoryEntity>().Property(p => p.AccessoryType).HasConversion(converter);

            base.OnModelCreating(modelBuilder);
        }
    }
}
