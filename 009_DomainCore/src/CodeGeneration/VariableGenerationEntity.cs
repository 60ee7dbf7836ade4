// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using Domain.Core.VariableManagement;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// One variable row, mapped to "variable_root" through VariableGenerationDbContext rather than
/// through an attribute.
/// </summary>
internal class VariableGenerationEntity
{
    #region Properties

    /// <summary>
    /// Defaults to -1 until assigned, and the database does not generate it.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("id")]
    public long Id { get; set; } = -1;

    [Required]
    public string Name { get; set; }
    public int Type { get; set; }
    public string Source { get; set; }
    public string Address { get; set; }
    public int? Size { get; set; }
    public string InitialValue { get; set; }
    /// <summary>
    /// Lower and Upper are typed object, and the context stores both as strings through
    /// NumberToStringConverter.
    /// </summary>
    public object Lower { get; set; }
    public object Upper { get; set; }
    public string VariableLength { get; set; }
    public string StringEncode { get; set; }
    public bool RetentiveEnabled { get; set; }
    [Required]
    public string TypeName { get; set; }
    public string Parent { get; set; }
    /// <summary>
    /// A plain long with no foreign-key mapping in the context.
    /// </summary>
    public long FolderId { get; set; }
    public DataSharing DataSharing { get; set; }
    /// <summary>
    /// Same type as ScanRateGenerationEntity.Id, but no relation is configured, and null is
    /// allowed.
    /// </summary>
    public long? ScanRate { get; set; }
    #endregion Properties
}

/// <summary>
/// Keyless type (HasNoKey in the context) read from "datatype_array"; Dimensions is kept as a
/// single string.
/// </summary>
[Table("datatype_array")]
internal class ArrayGenerationEntity
{
    #region Properties
    [Required]
    public string Name { get; set; }

    [Required]
    public string ElementTypeName { get; set; }

    [Required]
    public long ElementType { get; set; }

    [Required]
    public string Dimensions { get; set; }
    #endregion Properties
}
/// <summary>
/// Keyless type read from "datatype_structure"; each row pairs a structure Name with one element's
/// name and type.
/// </summary>
[Table("datatype_structure")]
internal class StructureGenerationEntity
{
    #region Properties

    [Required]
    public string Name { get; set; }

    [Required]
    public string ElementName { get; set; }

    [Required]
    public string ElementTypeName { get; set; }

    [Required]
    public long ElementType { get; set; }
}

#endregion Properties
