/*
 * Maps drivers and their equipment for Entity Framework Core, with each equipment row tied to a
 * parent driver through ParentId and deleted along with it. It also maps read-only, keyless
 * projections and the DriverEquipmentView hierarchy. When the database is first created, two SQL
 * views over the Drivers and Equipments tables are built before the base creation hook runs. A
 * derived context can remap equipment by overriding OnEquipmentModelCreating.
 */
using System.Diagnostics.CodeAnalysis;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Core.SystemArchitecture
{
    internal class DriverDbContext : DbContextBase
    {
        [ExcludeFromCodeCoverage]
        public DbSet<DriverEntity> Drivers { get; set; }

        [ExcludeFromCodeCoverage]
        public DbSet<EquipmentEntity> Equipments { get; set; }

        public DriverDbContext(string dbFullPath)
            : base(dbFullPath)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<DriverEntity>(
                entity =>
                {
                    entity.HasIndex(e => e.Order);
                });

            // Runs before the relationship below, so an override can remap equipment while the
            // cascade link is still configured here.
            OnEquipmentModelCreating(modelBuilder);

            modelBuilder.Entity<EquipmentEntity>()
                .HasOne(e => e.Driver)
                .WithMany(d => d.Equipments)
                .HasForeignKey(e => e.ParentId)
                .OnDelete(DeleteBehavior.Cascade);

            // A keyless, read-only projection whose ParentId property is not mapped to any column.
            modelBuilder.Entity<NameIdPair>().HasNoKey().Ignore(x => x.ParentId).ToView("Drivers", "NameIdPairs");

            modelBuilder.Entity<DriverEquipmentView>(
                entity =>
                {
                    // The optional foreign key lets driver rows, whose ParentId is NULL in the
                    // view, act as roots with no parent.
                    entity.HasOne(x => x.Parent)
                        .WithMany(x => x.Children)
                        .HasForeignKey(x => x.ParentId)
                        .IsRequired(false);

                    entity.ToView("DriverEquipmentView");
                });

            modelBuilder.Entity<IndexIdPair>().HasNoKey().ToView("Drivers", "IndexIdPairs");

            base.OnModelCreating(modelBuilder);
        }

        protected virtual void OnEquipmentModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<EquipmentEntity>(
                entity =>
                {
                    // The Equipments table has no DriverName column; only EquipmentView supplies
                    // it through its join with Drivers.
                    entity.Ignore(e => e.DriverName);
                    entity.HasIndex(e => e.Order);
                });
        }

        protected override void OnDbCreated()
        {
            // The views read both tables, so they are created only after the database and its
            // tables exist.
            CreateView();
            base.OnDbCreated();
        }

        private void CreateView()
        {
            // Each view is dropped before it is created so that rerunning does not fail on an
            // existing view; UNION also drops any duplicate rows.
            Database.ExecuteSqlRaw(
                "DROP VIEW IF EXISTS DriverEquipmentView;\r\n" +
                "CREATE VIEW DriverEquipmentView AS \r\n" +
                "SELECT [UniqueId], [Order], [Name], NULL [ParentId], 'Driver' [Type], [InternalName], NULL [IpAddress], [PortName] AS [PortName], [Data]\r\n" +
                "FROM Drivers UNION SELECT [UniqueId], [Order], [Name], [ParentId], 'Equipment' [Type], [InternalName], [IpAddress], NULL [PortName], [Data]\r\n" +
                "FROM Equipments");

            // The inner join leaves out any equipment whose ParentId matches no driver.
            Database.ExecuteSqlRaw(
                "DROP VIEW IF EXISTS EquipmentView;\r\n" +
                "CREATE VIEW EquipmentView AS \r\n" +
                "SELECT E.[UniqueId], E.[Order], E.[Name], E.[ParentId], E.[InternalName], E.[IpAddress], E.[Id], E.[Data], D.[Name] [DriverName]\r\n" +
                "FROM Equipments E JOIN Drivers D ON E.[ParentId] = D.[UniqueId];");
        }
    }
}
