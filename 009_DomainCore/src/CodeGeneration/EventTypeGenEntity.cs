/*
 * Maps the event_type table through its event_type_id and event_name columns, with an optional
 * navigation to an active-org row.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("event_type")]
    internal class EventTypeGenEntity
    {
        [Column("event_type_id")]
        public int EventTypeId { get; set; }

        [Column("event_name")]
        public int EventName { get; set; }

        public virtual AlarmActiveOrgGenEntity? AlarmActiveOrg { get; set; }
    }
}
