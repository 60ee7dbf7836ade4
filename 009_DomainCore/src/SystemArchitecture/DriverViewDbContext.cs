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
