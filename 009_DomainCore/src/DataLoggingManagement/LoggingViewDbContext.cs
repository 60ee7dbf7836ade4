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

    /// <summary>
    /// This context maps records to the view, so a database it created would lack the
    /// LoggingRecords table the view reads; a database read first through it (a new project's) is
    /// created through the table context, with its tables.
    /// </summary>
    protected override void InitializeDb()
    {
        using var tableContext = new LoggingDbContext(DbFullPath);
        tableContext.Database.EnsureCreated();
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
