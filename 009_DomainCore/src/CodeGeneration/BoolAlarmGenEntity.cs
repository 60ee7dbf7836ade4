/*
 * Maps a bool_alarm row; the alarm writer sets Condition to 1 when IsOnTrigger is true, else 0.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("bool_alarm")]
    internal class BoolAlarmGenEntity
    {
        [Column("alarm_id")]
        public int AlarmId { get; set; }

        [Column("condition")]
        public int Condition { get; set; }
    }
}
