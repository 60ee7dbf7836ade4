// ReSharper disable once CheckNamespace
namespace Domain.Core.BindingSystem;

using Domain.Core.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// One source row of a BindingEntity, holding its own copy of the object and property identity
/// fields and a link back to its owning binding.
/// </summary>
internal class BindingSourceEntity
{
    #region Constructors

    public BindingSourceEntity() { }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Not generated by the database, so the caller supplies the Guid.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [ExcludeFromCodeCoverage]
    public Guid Id { get; set; }

    /// <summary>
    /// Unlike BindingEntity.ObjectId, this is nullable, and only ObjectFullName is required here.
    /// </summary>
    public Guid? ObjectId { get; set; }
    public string ParentIds { get; set; }
    public Guid? ScreenId { get; set; }
    public ObjectType ObjectType { get; set; }
    public string SubType { get; set; }
    [Required]
    public string ObjectFullName { get; set; }
    public string PropertyFullName { get; set; }
    /// <summary>
    /// The attribute names the Binding navigation, so this column and Binding describe the same
    /// relation to BindingEntity.Id.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [ForeignKey(nameof(Binding))]
    public Guid BindingId { get; set; }
    public BindingEntity Binding { get; set; }
    public bool IsPropertyUndefined { get; set; }

    #endregion Properties
}
