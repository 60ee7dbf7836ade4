/*
 * Maps a state_label row per group and state id, which the writer fills as 1 to 4. StateLabelIndex
 * is set only when the label came from a binding whose leading segment parsed as an integer.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("state_label")]
    internal class StateLabelGenEntity
    {
        [Column("group_id")]
        public int GroupId { get; set; }

        [Column("state_id")]
        public int StateId { get; set; }

        [Column("state_label")]
        public string? StateLabel { get; set; }

        [Column("state_label_index")]
        public int? StateLabelIndex { get; set; }
    }
}
