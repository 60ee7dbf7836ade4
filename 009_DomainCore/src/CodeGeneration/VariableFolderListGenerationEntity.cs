// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Maps to the "VariableFolderList" table, with the int key stored in column "id".
/// </summary>
[Table("VariableFolderList")]
internal class VariableFolderListGenerationEntity
{
    #region Properties
    /// <summary>
    /// The database does not generate this key; values come from the caller.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column("id")]
    public int Id { get; set; }

    public string Name { get; set; }
    public string TableName { get; set; }
    public long Offset { get; set; }
    public long Count { get; set; }

    #endregion Properties
}
