/*
 * Maps the alarm_type table, keyed by type_id, with optional type_name text and optional
 * navigations to one type label row and one alarm definition.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    [Table("alarm_type")]
    internal class AlarmTypeGenEntity
    {
        [Key]
        [Column("type_id")]
        public int TypeId { get; set; }

        [Column("type_name")]
        public string? TypeName { get; set; }

        public virtual TypeLabelGenEntity? TypeLabel { get; set; }

        public virtual AlarmDefinitionGenEntity? AlarmDefinition { get; set; }
    }
}
