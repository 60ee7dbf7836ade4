/*
 * Maps a level_alarm row: the alarm writer stores the alarm's Value text unparsed in Level and its
 * Deadband in DeadBand.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("level_alarm")]
    internal class LevelAlarmGenEntity
    {
        [Column("alarm_id")]
        public int AlarmId { get; set; }

        [Column("level")]
        public string? Level { get; set; }

        [Column("deadband")]
        public int DeadBand { get; set; }
    }
}
