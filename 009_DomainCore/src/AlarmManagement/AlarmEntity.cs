/*
 * Describes how one alarm is stored: an Alarm table row keyed by UniqueId and linked to its owning
 * group through the required AlarmGroupId and the AlarmGroup navigation. AlarmObjectFactory copies
 * these fields to and from an AlarmObject.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.AlarmManagement
{
    [Table("Alarm")]
    internal class AlarmEntity : IIdEntity, IImplicitlyNamedEntity
    {
        public string AlarmGroupName { get; set; }

        [Required]
        public Guid AlarmGroupId { get; set; }

        public AlarmGroupEntity AlarmGroup { get; set; }

        [Required]
        public AlarmType AlarmType { get; set; }

        public AlarmRecordType AlarmRecordType { get; set; }

        public string Name { get; set; }

        [Required]
        public long Id { get; set; }

        public bool IsOnTrigger { get; set; }

        public string Message { get; set; }

        public string MessageString { get; set; }

        /// <summary>
        /// Holds only the binding text of the model's variable, and is null when the model has no
        /// variable.
        /// </summary>
        public string VariableName { get; set; }

        public long Order { get; set; }

        public int Parameter { get; set; }

        public int Severity { get; set; }

        /// <summary>
        /// UniqueId is the table key, not the required numeric Id.
        /// </summary>
        [Key]
        public Guid UniqueId { get; set; }

        public string Value { get; set; }

        public int Deadband { get; set; }
    }
}
