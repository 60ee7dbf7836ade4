/*
 * Describes how an alarm group is stored in the AlarmGroup table, keyed by UniqueId, with its
 * labels, enable flag, running counters and the alarms it owns. AlarmObjectFactory fills it from
 * an AlarmGroup and rebuilds the model from it, converting the Alarms list in both directions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.AlarmManagement
{
    [Table("AlarmGroup")]
    internal class AlarmGroupEntity :  INamedEntity
    {
        [Key]
        public Guid UniqueId {get;set;}
        public long Order {get;set;}
        [Required]
        public string Name {get;set;}
        [Required]
        public long Id {get;set;}
        public int Parameter {get;set;}
        /// <summary>
        /// The label fields are typed object, and the factory copies them unchanged in both
        /// directions.
        /// </summary>
        public object ActiveLabel {get;set;}
        public object ACKLabel {get;set;}
        public object RTNLabel {get;set;}
        public object UNACKLabel {get;set;}
        public object HiHiLabel {get;set;}
        public object HiLabel {get;set;}
        public object LoLabel {get;set;}
        public object LoLoLabel {get;set;}
        public bool Enable {get;set;}
        public int CurrentActiveCount {get;set;}
        public int CurrentRtnCount {get;set;}
        public int CurrentAckCount {get;set;}
        public int CurrentUnAckCount {get;set;}
        public int CurrentLogCount {get;set;}
        public int CumulativeActiveCount { get; set; }
        /// <summary>
        /// Stored as a plain int, which AllAlarmDataValidator compares with the int value of
        /// AlarmGroupBehavior.KEEPACTIVE.
        /// </summary>
        public int AlarmBehavior { get; set; }
        /// <summary>
        /// The list is get-only and starts empty, so callers fill it by adding items rather than by
        /// replacing it.
        /// </summary>
        public virtual IList<AlarmEntity> Alarms { get; } = new List<AlarmEntity>();
    }
}
