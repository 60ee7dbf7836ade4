using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.AccessoryManagement
{
    /// <summary>
    /// Entity representing accessory
    /// </summary>
    [Table("Accessories")]
    public class AccessoryEntity : INamedEntity, IEntity
    {
        /// <summary>
        /// Object unique identifier
        /// </summary>
        [Key]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Object order on UI
        /// </summary>
        public long Order { get; set; }

        /// <summary>
        /// Object name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the accessory
        /// </summary>
        public AccessoryType AccessoryType { get; set; }

        /// <summary>
        /// Serial port full name
        /// </summary>
        public string Interface { get; set; }

        /// <summary>
        /// Additional data for up-casting from a base type to a sub type
        /// </summary>
        public string Data { get; set; }
    }
}
