using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Domain.Core.Internals;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Provides the ability to see a subset of data that is stored in the database 
    /// not as an entity. Useful when we are trying to read a subset of data in metadb that is not 
    /// necessarily and entity.
    /// </summary>
    public class DriverEquipmentView : INamedEntity, IHierarchicalEntity<DriverEquipmentView>
    {
        /// <summary>
        /// UniqueId is the primary key; children point back to it through ParentId.
        /// </summary>
        [Key]
        public Guid UniqueId { get; set; }

        public long Order { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string InternalName { get; set; }

        public string IpAddress { get; set; }

        public string PortName { get; set; }

        /// <summary>
        /// Provides the ability to serialized data as XML that 
        /// are not within entity and not necessarily a normalized properly. 
        /// Use it only when all else fails.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// A null ParentId marks a root row of the driver and equipment tree.
        /// </summary>
        public Guid? ParentId { get; set; }

        public DriverEquipmentView Parent { get; set; }

        /// <summary>
        /// Get-only and created empty, so Children is never null and can be filled in place but not
        /// replaced.
        /// </summary>
        public IList<DriverEquipmentView> Children { get; } = new List<DriverEquipmentView>();
    }
}
