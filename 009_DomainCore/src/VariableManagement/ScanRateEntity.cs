/*
 * Holds a scan rate as a row of the ScanRates table. The row is keyed by the Guid UniqueId, and
 * the numeric Id, Name and Interval are required columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Domain.Core.Common;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.VariableManagement
{
  [Table("ScanRates")]
  class ScanRateEntity : IIdEntity, INamedEntity
  {
    [Key]
    public Guid UniqueId { get; set; }
    [Required]
    public long Id { get; set; }
    [Required]
    public string Name { get; set; }
    [Required]
    public int Interval { get; set; }
    public long Order { get; set; }
  }
}
