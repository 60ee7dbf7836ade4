using Microsoft.EntityFrameworkCore;

namespace Domain.Core.DataLoggingManagement;

/// <summary>
/// Read variant: records are read from LoggingRecordView, which supplies the fields the base
/// context ignores.
/// </summary>
internal class LoggingViewDbContext : LoggingDbContext
{
    public LoggingViewDbContext(string dbFullPath) : base(dbFullPath)
    {

    }

    protected override void OnLoggingRecordModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<LoggingRecordEntity>(entity =>
        {
            entity.Ignore(e => e.Name);
            entity.HasIndex(e => new { e.LoggingGroupId, e.Id }).IsUnique();
            entity.HasOne(e => e.LoggingGroup).WithMany(d => d.LoggingRecords).HasForeignKey(e => e.LoggingGroupId).OnDelete(DeleteBehavior.Cascade);
            // Both the view name and the view schema are "LoggingRecordView".
            entity.ToView("LoggingRecordView", "LoggingRecordView");
        });
    }
}
