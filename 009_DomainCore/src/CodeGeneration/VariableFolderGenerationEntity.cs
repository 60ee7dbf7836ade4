// ReSharper disable once CheckNamespace
namespace Domain.Core.CodeGeneration;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Maps to the "folder_root" table.
/// </summary>
[Table("folder_root")]
internal class VariableFolderGenerationEntity
{
    #region Properties
    /// <summary>
    /// The context also sets FolderId to ValueGeneratedNever, so every folder row must carry its
    /// own id.
    /// </summary>
    [Key]
    public long FolderId { get; set; }
    [Required]
    public string FolderName { get; set; }
    public long ParentId { get; set; }

    #endregion Properties
}
