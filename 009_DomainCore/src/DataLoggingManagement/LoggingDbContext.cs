/*
 * EF Core context over a SQLite logging database holding logging groups and records. Its model is
 * built in a fixed order: keyless view type, group indexes, a virtual record hook, then the base.
 * Every time a connection opens, it attaches the sibling Variables.db. It then rebuilds two
 * temporary views that join records to their groups and bound variables.
 */
using System.Data.Common;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.DataLoggingManagement;

internal class LoggingDbContext : DbContextBase
{
    public LoggingDbContext(string dbFullPath) : base(dbFullPath)
    {
        
    }

    [CoverageExclude]
    public DbSet<LoggingGroupEntity> LoggingGroups { get; set; } = default!;

    [CoverageExclude]
    public DbSet<LoggingRecordEntity> LoggingRecords { get; set; } = default!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // IndexIdPair has no key and reads from the IndexIdPairs view, so EF uses it for queries
        // only.
        modelBuilder.Entity<IndexIdPair>(entity =>
        {
            entity.HasNoKey().ToView("IndexIdPairs");
        });

        modelBuilder.Entity<LoggingGroupEntity>(entity =>
        {
            // Group names and group Ids must each be unique across the whole database.
            entity.HasIndex(e => e.Name).IsUnique();
            entity.HasIndex(e => e.Id).IsUnique();
        });


        // Record mapping sits in an overridable hook so a derived context can map records
        // differently while keeping the group and view setup above.
        OnLoggingRecordModelCreating(modelBuilder);

        base.OnModelCreating(modelBuilder);
    }

    protected virtual void OnLoggingRecordModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<LoggingRecordEntity>(entity =>
        {
            // These properties are not table columns here; LoggingRecordView supplies the group
            // name, variable name, comments, source and device address.
            entity.Ignore(e => e.Name);
            entity.Ignore(e => e.VariableName);
            entity.Ignore(e => e.LoggingGroupName);
            entity.Ignore(e => e.Comments);
            entity.Ignore(e => e.Source);
            entity.Ignore(e => e.DeviceAddress);
            // A record Id only has to be unique within its group, so the same Id may repeat in
            // different groups.
            entity.HasIndex(e => new { e.LoggingGroupId, e.Id }).IsUnique();
            entity.HasOne(e => e.LoggingGroup).WithMany(d => d.LoggingRecords).HasForeignKey(e => e.LoggingGroupId).OnDelete(DeleteBehavior.Cascade);
        });
    }

    /// <summary>
    /// TEMP views in SQLite exist only for the connection that made them, so they are recreated on
    /// each open before the base handling runs.
    /// </summary>
    protected override void OnConnectionOpen(DbConnection dbConnection)
    {
        CreateView(dbConnection);
        base.OnConnectionOpen(dbConnection);
    }

    private void CreateView(DbConnection dbConnection)
    {
        // The attached alias lets the view SQL read the Variables table from the variable
        // database.
        dbConnection.AttachDatabase(GetVariableDbFullPath(), "VariablesDb");

        // Dropping first lets the CREATE succeed on a connection that already has the view; a
        // variable with no bound source name gets Source 'Internal'.
        dbConnection.ExecuteCommand(@"DROP VIEW IF EXISTS TEMP.VariableView;
CREATE TEMP VIEW VariableView  AS 
    SELECT V.UniqueId,V.Comments,V.DeviceAddress,IFNULL(GetBindingSourceName(V.UniqueId,'Source','Equipment'),'Internal') AS Source
    FROM Variables V;");

        // The inner JOIN keeps only records whose group exists, while the LEFT JOIN keeps records
        // with no matching variable; those get null Comments and DeviceAddress and Source
        // 'Internal'.
        dbConnection.ExecuteCommand(@"DROP VIEW IF EXISTS TEMP.LoggingRecordView;

CREATE TEMP VIEW LoggingRecordView  AS SELECT
 LR.UniqueId,LR.Id,LR.[Order],LR.LoggingGroupId,LG.Name LoggingGroupName,
 GetBindingSourceName(LR.UniqueId,'VariableName','Variable') AS VariableName,
 V.Comments, IFNULL(V.Source,'Internal') Source,V.DeviceAddress,
 GetBindingId(LR.UniqueId,'VariableName','Variable') BindingId,
 GetBindingSourceId(LR.UniqueId,'VariableName','Variable') VariableUniqueId
FROM
 LoggingRecords LR JOIN LoggingGroups LG ON LR.LoggingGroupId = LG.UniqueId
 LEFT JOIN VariableView V ON V.UniqueId = GetBindingSourceId(LR.UniqueId,'VariableName','Variable');");
    }

    private string GetVariableDbFullPath()
    {
        // If the logging path has no directory part, this yields the relative path "Variables.db".
        return Path.Combine(Path.GetDirectoryName(DbFullPath) ?? string.Empty, "Variables.db");
    }
}
