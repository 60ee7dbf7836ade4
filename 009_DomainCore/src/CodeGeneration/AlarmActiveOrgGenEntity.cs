/*
 * Describes one row of the alarm_active_org table as a plain entity, mapping each property to its
 * column: identifiers, state, counters, the three optional time columns and the active value.
 */
using EfCore.Extensions;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    using System;

    [Table("alarm_active_org")]
    public class AlarmActiveOrgGenEntity
    {
        [Column("active_id")]
        public Int32 ActiveId { get; set; }

        [Column("alarm_id")]
        public Int32 AlarmId { get; set; }

        /// <summary>
        /// DefaultValueAttribute does not set the property, so a new instance holds 0 here, not 3,
        /// until the property is assigned. The attribute is only metadata for whatever code reads
        /// it.
        /// </summary>
        [DefaultValue(3)]
        [Column("state_id")]
        public Int32 StateId { get; set; }

        [DefaultValue(0)]
        [Column("alarm_count")]
        public Int32 AlarmCount { get; set; }

        /// <summary>
        /// The act, ack and rtn times are nullable and stay null until they are set.
        /// </summary>
        [Column("act_time")]
        public Int32? ActTime { get; set; }

        [Column("ack_time")]
        public Int32? AckTime { get; set; }

        [Column("rtn_time")]
        public Int32? RtnTime { get; set; }

        [Column("act_value")]
        public String ActiveValue { get; set; }

        [DefaultValue(0)]
        [Column("ack_count")]
        public Int32 AckCount { get; set; }

        [DefaultValue(0)]
        [Column("duration_by_ack")]
        public Int32 DurationByAck { get; set; }

        [DefaultValue(0)]
        [Column("duration_by_rtn")]
        public Int32 DurationByRtn { get; set; }

        [DefaultValue(0)]
        [Column("hidden")]
        public Int32 Hidden { get; set; }

        [DefaultValue(1)]
        [Column("event_type_id")]
        public Int32 EventTypeId { get; set; }
    }
}
