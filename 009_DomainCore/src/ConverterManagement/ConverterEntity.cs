/*
 * Row shape of a stored converter: key, unique name and order, type, description, and the
 * serialized converter in Data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.ConverterManagement
{
    [Table("Converters")]
    public class ConverterEntity : INamedEntity, IEntity
    {
        [Key]
        public Guid UniqueId { get; set; }

        [Required]
        public string Name { get; set; } = null!;

        [Required]
        public long Order { get; set; }

        [Required]
        public ConverterType ConverterType { get; set; }
        /// <summary>
        /// Filled only when read through ConvertersView; the table context ignores it.
        /// </summary>
        public string ConverterTypeDisplayName { get; set; } = null!;
        public string? Description { get; set; }
        public string? Data { get; set; }
    }
}
