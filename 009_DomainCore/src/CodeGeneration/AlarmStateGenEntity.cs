/*
 * Maps the alarm_state table: state_id is the key, state_name is optional text, and StateLabel
 * navigates to a state label row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("alarm_state")]
    internal class AlarmStateGenEntity
    {
        [Key]
        [Column("state_id")]
        public int StateId { get; set; }

        [Column("state_name")]
        public string? StateName { get; set; }

        public virtual StateLabelGenEntity? StateLabel { get; set; }
    }
}
