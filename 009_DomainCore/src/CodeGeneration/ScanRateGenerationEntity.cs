// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Maps to the "scanrate" table, with the key stored in column "id".
/// </summary>
[Table("scanrate")]
internal class ScanRateGenerationEntity
{
    #region Properties
    /// <summary>
    /// The database does not generate Id, so values must be supplied when rows are inserted.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("id")]
    public long Id { get; set; }

    [Required]
    public string Name { get; set; }

    [Required]
    public int Interval { get; set; }
}

#endregion Properties
