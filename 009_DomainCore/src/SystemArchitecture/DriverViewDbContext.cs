using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Core.SystemArchitecture
{
    internal class DriverViewDbContext : DriverDbContext
    {
        public DriverViewDbContext(string dbFullPath)
            : base(dbFullPath)
        {
        }

        /// <summary>
        /// This context maps equipment to a view, so a database it created would lack the
        /// Equipments table the views read; a database read first through it (a new project's) is
        /// created through the table context, with its tables and views.
        /// </summary>
        protected override void InitializeDb()
        {
            using var tableContext = new DriverDbContext(DbFullPath);
            tableContext.Database.EnsureCreated();
        }

        /// <summary>
        /// Maps equipment to EquipmentView, which supplies the DriverName column that the base
        /// context ignores; this override replaces the base mapping instead of adding to it.
        /// </summary>
        protected override void OnEquipmentModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<EquipmentEntity>(
                entity =>
                {
                    entity.HasIndex(e => e.Order);
                    entity.ToView("EquipmentView", "EquipmentView");
                });
        }
    }
}
