/*
 * Describes a database of alarm configuration in two separate ways: an Entity Framework Core
 * model, and hand-written SQL that creates the tables. The entities cover alarm groups, states,
 * types, event types, alarm definitions, state and type labels, active-alarm rows and the bool and
 * level alarm detail tables. OnModelCreating tells EF how these entities map onto keys, indexes
 * and relationships. CreateTables, run through InitializeDb, builds the actual tables. The model
 * and the SQL are written separately, so a change to a table, column or key has to be made in both
 * places to keep them agreeing.
 */
using System.Linq;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// DB context class that only includes what is needed to create
    /// and populate the DB that is used in code generation.
    /// 
    /// Matches the schema defined in the partial and RT DB contexts 
    /// for Alarm logging.
    /// 
    /// </summary>
    internal sealed class AlarmCodeGenDbContext : DbContextBase
    {
        protected override bool Optimize => false;

        public AlarmCodeGenDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        /// <summary>
        /// The mapping only tells EF how to read, write and relate rows. The tables themselves come
        /// from CreateTables, so each key and unique index here should have a counterpart in that
        /// SQL.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AlarmGroupGenEntity>()
                .HasKey(a => a.GroupId);

            // ValueGeneratedNever makes EF insert whatever GroupId the caller set. A new group
            // left at GroupId 0 is stored with id 0 rather than receiving the next
            // database-assigned id, and a second such group collides on the primary key.
            modelBuilder.Entity<AlarmGroupGenEntity>()
                .Property(a => a.GroupId)
                .ValueGeneratedNever();

            // Mirrors the UNIQUE constraint on group_name. Saving two groups with the same name
            // fails on save instead of creating a duplicate.
            modelBuilder.Entity<AlarmGroupGenEntity>()
                .HasIndex(a => a.GroupName)
            .IsUnique();

            // Each state label belongs to one group through GroupId. EF applies the cascade to
            // labels it is tracking when their group is deleted. The foreign key in CreateTables
            // declares no delete action of its own.
            modelBuilder.Entity<StateLabelGenEntity>()
            .HasOne<AlarmGroupGenEntity>()
            .WithMany(a => a.StateLabels)
            .HasForeignKey(a => a.GroupId)
            .OnDelete(DeleteBehavior.Cascade);

            // WithOne gives this a one-to-one shape: in the model, each alarm state is referenced
            // by at most one state label, through StateId.
            modelBuilder.Entity<StateLabelGenEntity>()
                .HasOne<AlarmStateGenEntity>()
                .WithOne(a => a.StateLabel)
                .HasForeignKey<StateLabelGenEntity>(a => a.StateId);

            // The key is the pair of columns, matching PRIMARY KEY('group_id','state_id') in the
            // SQL. A label is identified by its group together with its state, so GroupId 1 with
            // StateId 2 and GroupId 2 with StateId 2 are distinct keys.
            modelBuilder.Entity<StateLabelGenEntity>()
            .HasKey(c => new { c.GroupId, c.StateId });

            modelBuilder.Entity<StateLabelGenEntity>()
                .HasIndex(a => a.GroupId)
                .IsUnique();

            // Type labels follow the same pattern as state labels. They hang off a group with
            // cascade delete, and each alarm type has at most one label through TypeId.
            modelBuilder.Entity<TypeLabelGenEntity>()
           .HasOne<AlarmGroupGenEntity>()
           .WithMany(a => a.TypeLabels)
           .HasForeignKey(a => a.GroupId)
           .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<TypeLabelGenEntity>()
                .HasOne<AlarmTypeGenEntity>()
                .WithOne(a => a.TypeLabel)
                .HasForeignKey<TypeLabelGenEntity>(a => a.TypeId);

            // Composite key matching PRIMARY KEY('group_id','type_id') in the type_label table.
            modelBuilder.Entity<TypeLabelGenEntity>()
            .HasKey(c => new { c.GroupId, c.TypeId });

            modelBuilder.Entity<TypeLabelGenEntity>()
                .HasIndex(a => a.GroupId)
                .IsUnique();

            // States, types and event types all use caller-assigned integer ids. Seed rows must
            // therefore carry explicit ids, which the rows referencing them rely on.
            modelBuilder.Entity<AlarmStateGenEntity>()
                .HasKey(s => s.StateId);

            modelBuilder.Entity<AlarmStateGenEntity>()
                .Property(s => s.StateId)
                .ValueGeneratedNever();

            modelBuilder.Entity<AlarmTypeGenEntity>()
                .HasKey(s => s.TypeId);

            modelBuilder.Entity<AlarmTypeGenEntity>()
                .Property(s => s.TypeId)
                .ValueGeneratedNever();

            modelBuilder.Entity<EventTypeGenEntity>()
                .HasKey(s => s.EventTypeId);

            modelBuilder.Entity<EventTypeGenEntity>()
                .Property(s => s.EventTypeId)
                .ValueGeneratedNever();

            // Mirrors no SQL constraint shown in CreateTables. The uniqueness of EventName is
            // enforced only as far as EF's model is used to create or validate the schema.
            modelBuilder.Entity<EventTypeGenEntity>()
            .HasIndex(s => s.EventName)
            .IsUnique();

            // An alarm definition belongs to one group, and deleting a tracked group also deletes
            // its tracked definitions. The definition's own dependents, configured below, cascade
            // in turn.
            modelBuilder.Entity<AlarmDefinitionGenEntity>()
            .HasOne<AlarmGroupGenEntity>()
            .WithMany(a => a.AlarmDefinitions)
            .HasForeignKey(a => a.GroupId)
            .OnDelete(DeleteBehavior.Cascade);

            // One-to-one on TypeId: in the model, an alarm type is linked to at most one
            // definition.
            modelBuilder.Entity<AlarmDefinitionGenEntity>()
                .HasOne<AlarmTypeGenEntity>()
                .WithOne(a => a.AlarmDefinition)
                .HasForeignKey<AlarmDefinitionGenEntity>(a => a.TypeId);

            modelBuilder.Entity<AlarmDefinitionGenEntity>()
                .HasKey(s => s.AlarmId);

            modelBuilder.Entity<AlarmDefinitionGenEntity>()
                .Property(s => s.AlarmId)
                .ValueGeneratedNever();

            // The active-alarm row depends on its definition through AlarmId and is removed with
            // it by cascade.
            modelBuilder.Entity<AlarmActiveOrgGenEntity>()
            .HasOne<AlarmDefinitionGenEntity>()
            .WithOne(a => a.AlarmActiveOrg)
            .HasForeignKey<AlarmActiveOrgGenEntity>(a => a.AlarmId)
            .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<AlarmActiveOrgGenEntity>()
            .HasOne<EventTypeGenEntity>()
            .WithOne(a => a.AlarmActiveOrg)
            .HasForeignKey<AlarmActiveOrgGenEntity>(a => a.EventTypeId);

            modelBuilder.Entity<AlarmActiveOrgGenEntity>()
                .HasKey(s => s.ActiveId);

            modelBuilder.Entity<AlarmActiveOrgGenEntity>()
                .Property(s => s.ActiveId)
                .ValueGeneratedNever();

            // Matches UNIQUE('alarm_id','event_type_id') ON CONFLICT IGNORE. At the SQL level, a
            // second row for the same alarm and event type is skipped rather than raising an
            // error.
            modelBuilder.Entity<AlarmActiveOrgGenEntity>()
                .HasIndex(s => new { s.AlarmId, s.EventTypeId })
                .IsUnique();

            // Bool and level detail rows use AlarmId as both primary key and foreign key. A
            // definition can therefore have at most one row of each kind, and that row is deleted
            // along with the definition.
            modelBuilder.Entity<BoolAlarmGenEntity>()
            .HasOne<AlarmDefinitionGenEntity>()
            .WithOne(a => a.BoolAlarmGenEntity)
            .HasForeignKey<BoolAlarmGenEntity>(a => a.AlarmId)
            .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<BoolAlarmGenEntity>()
                .HasKey(s => s.AlarmId);

            modelBuilder.Entity<BoolAlarmGenEntity>()
                .Property(s => s.AlarmId)
                .ValueGeneratedNever();

            modelBuilder.Entity<LevelAlarmGenEntity>()
            .HasOne<AlarmDefinitionGenEntity>()
            .WithOne(a => a.LevelAlarmGenEntity)
            .HasForeignKey<LevelAlarmGenEntity>(a => a.AlarmId)
            .OnDelete(DeleteBehavior.Cascade);

            modelBuilder.Entity<LevelAlarmGenEntity>()
                .HasKey(s => s.AlarmId);

            modelBuilder.Entity<LevelAlarmGenEntity>()
                .Property(s => s.AlarmId)
                .ValueGeneratedNever();

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// For this context, initialization consists only of running CreateTables.
        /// </summary>
        protected override void InitializeDb() => CreateTables();

        /// <summary>
        /// Ensure that the DB can be initialized with the proper tables.
        /// This has been deemed the most maintanable solution as opposed to EF Core
        /// migrations since the DB can be initialized from a file, i.e. in case of updates.
        /// </summary>
        private void CreateTables()
        {
            // Every statement uses CREATE TABLE IF NOT EXISTS, so running this against an existing
            // file leaves its tables and data untouched. The same clause means a column added here
            // never reaches a table that already exists. Several columns get defaults when an
            // insert omits them: the counters and durations default to 0, state_id to 3 and
            // event_type_id to 1. Rows written through EF rely on these defaults only for columns
            // the entities do not map.
            Database.ExecuteSqlRaw(@"
                  CREATE TABLE IF NOT EXISTS 'alarm_group' (
	                'group_id'	INTEGER NOT NULL,
	                'group_name'	TEXT NOT NULL UNIQUE,
	                'parameter'	INTEGER,
	                'group_type'	INTEGER,
                    'group_alarm_behavior' INTEGER NOT NULL DEFAULT(0),
	                PRIMARY KEY('group_id'));
	                
                  CREATE TABLE IF NOT EXISTS 'alarm_state' (
	                'state_id'	INTEGER NOT NULL,
	                'state_name'	TEXT,
	                PRIMARY KEY('state_id'));
	                
                  CREATE TABLE IF NOT EXISTS  'state_label' (
	                'group_id'	INTEGER NOT NULL,
	                'state_id'	INTEGER NOT NULL,
	                'state_label'	TEXT,
	                'state_label_index'	INTEGER,
	                PRIMARY KEY('group_id','state_id'),
	                FOREIGN KEY('state_id') REFERENCES 'alarm_state',
	                FOREIGN KEY('group_id') REFERENCES 'alarm_group');
	                
                  CREATE TABLE IF NOT EXISTS 'alarm_definition' (
	                'alarm_id'	INTEGER NOT NULL,
	                'group_id'	INTEGER NOT NULL,
	                'type_id'	INTEGER NOT NULL,
	                'variable'	TEXT NOT NULL,
	                'variable_id'	INTEGER NOT NULL,
	                'equ_name'	TEXT,
	                'msg'	TEXT,
	                'msg_index'	INTEGER,
	                'severity'	INTEGER,
	                'parameter'	INTEGER,
	                FOREIGN KEY('group_id') REFERENCES 'alarm_group',
	                FOREIGN KEY('type_id') REFERENCES 'alarm_type',
	                PRIMARY KEY('alarm_id'));
	                
                   CREATE TABLE IF NOT EXISTS 'alarm_active_org' (
	                'active_id'	INTEGER NOT NULL,
	                'alarm_id'	INTEGER NOT NULL,
	                'state_id'	INTEGER NOT NULL DEFAULT (3),
	                'alarm_count'	INTEGER NOT NULL DEFAULT (0),
	                'act_time'	INTEGER,
	                'ack_time'	INTEGER,
	                'rtn_time'	INTEGER,
	                'act_value'	TEXT,
	                'ack_count'	INTEGER NOT NULL DEFAULT (0),
	                'duration_by_ack'	INTEGER NOT NULL DEFAULT (0),
	                'duration_by_rtn'	INTEGER NOT NULL DEFAULT (0),
	                'hidden'	INTEGER NOT NULL DEFAULT (0),
	                'event_type_id'	INTEGER NOT NULL DEFAULT (1),
                    'unack_count'	INTEGER NOT NULL DEFAULT (0),
	                UNIQUE('alarm_id','event_type_id') ON CONFLICT IGNORE,
	                PRIMARY KEY('active_id'),
	                FOREIGN KEY('event_type_id') REFERENCES 'event_type');
	                
	                CREATE TABLE IF NOT EXISTS 'type_label' (
	                'group_id'	INTEGER NOT NULL,
	                'type_id'	INTEGER NOT NULL,
	                'type_label'	TEXT,
	                'type_label_index'	INTEGER,
	                PRIMARY KEY('group_id','type_id'),
	                FOREIGN KEY('group_id') REFERENCES 'alarm_group',
	                FOREIGN KEY('type_id') REFERENCES 'alarm_type');

                    CREATE TABLE  IF NOT EXISTS 'level_alarm'(
                    'alarm_id'  INTEGER NOT NULL,
                    'level' TEXT NOT NULL,
                    'deadband'  INTEGER,
                    FOREIGN KEY('alarm_id') REFERENCES 'alarm_definition',
                    PRIMARY KEY('alarm_id'));

                    CREATE TABLE IF NOT EXISTS 'bool_alarm' (
                    'alarm_id'  INTEGER NOT NULL,
                    'condition' INTEGER NOT NULL,
                    PRIMARY KEY('alarm_id'),
                    FOREIGN KEY('alarm_id') REFERENCES 'alarm_definition');");
        }
    }
}
