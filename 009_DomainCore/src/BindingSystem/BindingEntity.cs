// ReSharper disable once CheckNamespace
namespace Domain.Core.BindingSystem;

using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Persisted binding record: one target object property with its binding mode, an optional
/// converter, the binding text and the list of sources it reads from in BindingSources.
/// </summary>
internal class BindingEntity
{
    private string _bindingText;

    #region Properties

    /// <summary>
    /// The database does not generate this key, so a Guid must be assigned before the entity is
    /// saved.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }
    [Required]
    public Guid ObjectId { get; set; }
    public string ParentIds { get; set; }
    public Guid? ScreenId { get; set; }
    [Required]
    public ObjectType ObjectType { get; set; }
    public string SubType { get; set; }
    [Required]
    public string ObjectFullName { get; set; }
    [Required]
    public string PropertyFullName { get; set; }
    [Required]
    public BindingMode BindingMode { get; set; }
    public Guid? ConverterId { get; set; }
    public string ConverterName { get; set; }
    [Required]
    public string BindingText
    {
        get => _bindingText;

        // The value is trimmed on assignment, so " a.b " is stored as "a.b"; null passes through
        // unchanged because of the null-conditional call.
        set { _bindingText = value?.Trim(); }
    }

    [Required]
    public BindingType BindingType { get; set; }

    /// <summary>
    /// Starts as an empty list so a new binding can take sources without a null check; each
    /// BindingSourceEntity points back here through its BindingId.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter used by EF")]
    public IList<BindingSourceEntity> BindingSources { get; set; } = new List<BindingSourceEntity>();
    #endregion Properties
}
