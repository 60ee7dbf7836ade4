/*
 * Maps a type_label row per group and type id, which the writer fills as 1 to 4. TypeLabelIndex is
 * set only from a binding value with an integer leading segment.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("type_label")]
    internal class TypeLabelGenEntity
    {
        [Column("group_id")]
        public int GroupId { get; set; }

        [Column("type_id")]
        public int TypeId { get; set; }

        [Column("type_label")]
        public string? TypeLabel { get; set; }

        [Column("type_label_index")]
        public int? TypeLabelIndex { get; set; }
    }
}
