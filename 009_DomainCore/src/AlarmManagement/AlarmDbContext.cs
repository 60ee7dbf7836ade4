/*
 * Defines the Entity Framework model for the alarm database: alarm groups and alarms in tables,
 * and a keyless IndexIdPair set read from a view. Each time a connection opens, it attaches
 * Language.db beside the alarm file and rebuilds a per-connection temporary AlarmView. That view
 * adds computed columns: a display name, group name, variable name and a message string taken from
 * the default language table when one is found. AlarmViewDbContext reuses all of this but reads
 * alarms through that view, and it creates the file through a table-mapped context first.
 */
using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmDbContext: DbContextBase
    {
        public AlarmDbContext(string dbFullPath) :base(dbFullPath)
        {
        }

        [ExcludeFromCodeCoverage]
        public DbSet<AlarmGroupEntity> AlarmGroups { get; set; }
        
        [ExcludeFromCodeCoverage]
        public DbSet<AlarmEntity> Alarms { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A single converter instance is shared by all eight label columns below, so each
            // label is stored as a string column.
            var converter = new BindingValueConverter();

            modelBuilder.Entity<AlarmGroupEntity>(entity =>
            {
                entity.ToTable(nameof(AlarmGroup));
                // A group's Name and Id must each be unique, so inserting a duplicate of either
                // fails at save time.
                entity.HasIndex(a => a.Name).IsUnique();
                entity.HasIndex(a => a.Id).IsUnique();
                entity.HasMany(a => a.Alarms).WithOne();
                entity.Property(p => p.ActiveLabel).HasConversion<string>(converter);
                entity.Property(p => p.ACKLabel).HasConversion<string>(converter);
                entity.Property(p => p.RTNLabel).HasConversion<string>(converter);
                entity.Property(p => p.UNACKLabel).HasConversion<string>(converter);
                entity.Property(p => p.HiHiLabel).HasConversion<string>(converter);
                entity.Property(p => p.HiLabel).HasConversion<string>(converter);
                entity.Property(p => p.LoLabel).HasConversion<string>(converter);
                entity.Property(p => p.LoLoLabel).HasConversion<string>(converter);
            });

            // Virtual so the view-backed subclass can map alarms to AlarmView instead of the Alarm
            // table while keeping the group mapping above.
            OnModelCreatingAlarm(modelBuilder);
            // IndexIdPair has no key, so Entity Framework can only query it and cannot track or
            // save it.
            modelBuilder.Entity<IndexIdPair>().HasNoKey().ToView("IndexIdPairs");
            base.OnModelCreating(modelBuilder);
        }

        protected virtual void OnModelCreatingAlarm(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AlarmEntity>(entity =>
            {
                // These four members are produced as computed columns by AlarmView, so the table
                // mapping must ignore them or it would create columns for them in Alarm.
                entity.Ignore(v => v.AlarmGroupName).Ignore(v => v.Name).Ignore(a=>a.VariableName).Ignore(a=>a.MessageString);
                entity.HasIndex(a => a.Id).IsUnique();
                // Cascade: deleting a group also deletes every alarm whose AlarmGroupId points to
                // it.
                entity.HasOne(a => a.AlarmGroup)
                    .WithMany(g => g.Alarms)
                    .HasForeignKey(a => a.AlarmGroupId)
                    .OnDelete(DeleteBehavior.Cascade);
                // The table name must stay "Alarm", because the view SQL below selects FROM Alarm.
                entity.ToTable("Alarm");
            });
        }

        /// <summary>
        /// SQLite temporary views belong to a single connection, so the view is rebuilt on every
        /// open, before the base handling runs.
        /// </summary>
        protected override void OnConnectionOpen(DbConnection dbConnection)
        {
            CreateView(dbConnection);
            base.OnConnectionOpen(dbConnection);
        }

        private void CreateView(DbConnection dbConnection)
        {
            // The attach must come first, because the LEFT JOIN below reads
            // LanguagesDb.LanguageTexts through this alias.
            dbConnection.AttachDatabase(GetLanguageDbFullPath(), "LanguagesDb");
            var viewCommand = "";
            var tableId = GetDefaultLangTableId(dbConnection);
            // With no default language table, MessageString is simply the raw Message and no
            // language join is added.
            if (tableId.HasValue == false)
            {
                // Name is the bound variable name plus a level suffix, for example "Tank1.HiHi"
                // for AlarmType 1; any AlarmType outside 1 to 4 gives a NULL CASE result, so Name
                // becomes NULL.
                viewCommand = viewCommand + "DROP VIEW IF EXISTS TEMP.AlarmView;" +
                               "\r\n" + "CREATE TEMP VIEW AlarmView  AS " +
                               "\r\n" + "SELECT A.UniqueId," +
                               "\r\n" + "        GetBindingSourceName(A.UniqueId,'VariableName','Variable') || '.' ||   (CASE A.AlarmType"+
                               "\r\n" + "\t    WHEN 1 THEN 'HiHi'"+
                               "\r\n" + "\t    WHEN 2 THEN 'Hi'"+
                               "\r\n" + "\t    WHEN 3 THEN 'Lo'"+
                               "\r\n" + "\t    WHEN 4 THEN 'LoLo'"+
                               "\r\n" + "    END) Name,"+
                               "\r\n" + "    A.AlarmGroupId, A.AlarmType,A.AlarmRecordType,A.Id,A.IsOnTrigger,A.[Order]," +
                               "\r\n" + "    A.Parameter, A.Severity,A.Value,A.Deadband," +
                               "\r\n" + "    AG.Name as AlarmGroupName, AG.Id AS GroupId,"+
                               "\r\n" + "    GetBindingSourceName(A.UniqueId,'VariableName','Variable') VariableName," +
                               "\r\n" + "    [Message]," +
                               "\r\n" + "    [Message] AS [MessageString]";
            }
            else
            {
                // Here MessageString reads the column named after the default table's id, for
                // example LT.Id 5 with text "Overheat" gives "5:Overheat"; when the join finds no
                // row or the text is NULL, the || yields NULL and IFNULL falls back to Message.
                viewCommand = viewCommand + "DROP VIEW IF EXISTS TEMP.AlarmView;" +
                               "\r\n" + "CREATE TEMP VIEW AlarmView  AS " +
                               "\r\n" + "SELECT A.UniqueId," +
                               "\r\n" + "        GetBindingSourceName(A.UniqueId,'VariableName','Variable') || '.' ||   (CASE A.AlarmType"+
                               "\r\n" + "\t    WHEN 1 THEN 'HiHi'"+
                               "\r\n" + "\t    WHEN 2 THEN 'Hi'"+
                               "\r\n" + "\t    WHEN 3 THEN 'Lo'"+
                               "\r\n" + "\t    WHEN 4 THEN 'LoLo'"+
                               "\r\n" + "    END) Name,"+
                               "\r\n" + "    A.AlarmGroupId, A.AlarmType,A.AlarmRecordType,A.Id,A.IsOnTrigger,A.[Order]," +
                               "\r\n" + "    A.Parameter, A.Severity,A.Value,A.Deadband," +
                               "\r\n" + "    AG.Name as AlarmGroupName, AG.Id AS GroupId,"+
                               "\r\n" + "    GetBindingSourceName(A.UniqueId,'VariableName','Variable') VariableName," +
                               "\r\n" + "    [Message],"+
                               "\r\n" + $"    IFNULL(LT.Id||':'||LT.\"{tableId.Value.ToDbString()}\",[Message]) AS [MessageString]";
            }
            // An inner join, so an alarm whose AlarmGroupId matches no group's UniqueId does not
            // appear in the view.
            viewCommand = viewCommand + "\r\n" + "FROM" +
                          "\r\n" + "    Alarm A JOIN AlarmGroup AG ON AG.UniqueId = A.AlarmGroupId";
            // Added only in this case, because only that SELECT refers to LT.
            if (tableId.HasValue == true)
            {
                viewCommand = viewCommand + "\r\n" + "    LEFT JOIN" +
                              " " +
                              "LanguagesDb.LanguageTexts LT ON LT.UniqueId = GetBindingSourceId(A.UniqueId,'Message','LanguageText')";
            }

            viewCommand = viewCommand + ";";
            // DROP and CREATE run as one command, so reopening a connection replaces an existing
            // view instead of failing.
            dbConnection.ExecuteCommand(viewCommand);
        }

        /// <summary>
        /// Any failure, such as a missing table, or a result that does not convert to a Guid
        /// returns null, which makes the view fall back to raw messages.
        /// </summary>
        static Guid? GetDefaultLangTableId(DbConnection dbConnection)
        {
            try
            {
                if (dbConnection.ExecuteScalar(
                        "SELECT UniqueId FROM LanguageTables WHERE Id=(SELECT Id from default_language_region_table LIMIT 1) LIMIT 1;")
                    .TryConvert(out Guid defaultTableId))
                {
                    return defaultTableId;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        string GetLanguageDbFullPath()
        {
            // Language.db is expected beside the alarm database; if the directory name is null,
            // the path becomes the relative "Language.db".
            return Path.Combine(Path.GetDirectoryName(this.DbFullPath) ?? string.Empty, "Language.db");
        }
    }

    /// <summary>
    /// Reads alarms through AlarmView, so the computed Name, group name, variable name and
    /// MessageString come back filled.
    /// </summary>
    internal class AlarmViewDbContext : AlarmDbContext
    {
        public AlarmViewDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        /// <summary>
        /// This context maps alarms to the view, so a database it created would lack the Alarm
        /// table the view reads; a database read first through it (a new project's) is created
        /// through the table context, with both tables. The table context gets no store: the store is
        /// kept per thread, and its connection's close would clear the one this context's view
        /// (GetBindingSourceName) reads.
        /// </summary>
        protected override void InitializeDb()
        {
            // EnsureCreated does nothing when the database already exists, and the using releases
            // the table context once this call returns.
            using var tableContext = new AlarmDbContext(DbFullPath);
            tableContext.Database.EnsureCreated();
        }
        
        /// <summary>
        /// Unlike the base mapping, nothing is ignored here, so the four computed columns are read
        /// from the view.
        /// </summary>
        protected override void OnModelCreatingAlarm(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AlarmEntity>(entity =>
            {
                entity.HasIndex(a => a.Id).IsUnique();
                entity.HasOne(a => a.AlarmGroup)
                    .WithMany(g => g.Alarms)
                    .HasForeignKey(a => a.AlarmGroupId)
                    .OnDelete(DeleteBehavior.Cascade);
                // The view name must match the temporary view that CreateView builds on each
                // connection.
                entity.ToView("AlarmView", "AlarmView");
            });
        }
    }
}
