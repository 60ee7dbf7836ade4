/*
 * Maps a driver row in the Drivers table, keyed by UniqueId. Equipments is the inverse of
 * EquipmentEntity.Driver, which points to a driver through ParentId. Id is marked required apart
 * from the key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.SystemArchitecture;

[Table("Drivers")]
public class DriverEntity : INamedEntity
{
    [Key]
    public Guid UniqueId { get; set; }

    public long Order { get; set; }

    public string Name { get; set; } = null!;

    public string PortName { get; set; } = null!;

    public string? DisplayName { get; set; }

    public string InternalName { get; set; } = null!;

    [Required]
    public long Id { get; set; }

    public string? Data { get; set; }

    public virtual IList<EquipmentEntity> Equipments { get; } = new List<EquipmentEntity>();
}
