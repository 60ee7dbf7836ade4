/*
 * Maps an equipment row in the Equipments table, keyed by UniqueId. ParentId is the foreign key
 * behind the Driver navigation, tying each equipment to a DriverEntity whose Equipments list holds
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.SystemArchitecture;

[Table("Equipments")]
public class EquipmentEntity : INamedEntity
{
    [Key]
    public Guid UniqueId { get; set; }

    public long Order { get; set; }

    public string Name { get; set; } = null!;

    public Guid ParentId { get; set; }

    [ForeignKey("ParentId")] public DriverEntity? Driver { get; set; }

    public string InternalName { get; set; } = null!;

    public string? IpAddress { get; set; }
    
    [Required]
    public long Id { get; set; }

    public string? Data { get; set; }

    public string? DriverName { get; set; }
}
