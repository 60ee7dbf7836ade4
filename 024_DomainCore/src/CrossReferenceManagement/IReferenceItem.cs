using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.CrossReferenceManagement;

/// <summary>
/// Defines Cross Reference item
/// </summary>
public interface IReferenceItem : INotifyPropertyChanged
{
    /// <summary>
    /// Gets or sets the source of the TargetBindable
    /// </summary>
    /// <example>Triggers[0]</example>
    string SourcePath { get; set; }

    /// <summary>
    /// Gets or sets the target object type 
    /// </summary>
    [SuppressMessage("Performance", "CA1720:Identifier contains type name", Justification = "Reviewd. Suppression is OK here.")]
    string TargetType { get; set; }
    /// <summary>
    /// Gets or sets the target object type name that used for display
    /// </summary>
    string TargetTypeDisplayName { get; set; }
    /// <summary>
    /// Gets or sets the target object sub type
    /// </summary>
    string TargetSubType { get; set; }
    /// <summary>
    /// Gets or sets the target object path
    /// </summary>
    string TargetPath { get; set; }
    /// <summary>
    /// Gets or Sets the name of the TargetBindable
    /// </summary>
    string TargetPropertyName { get; set; }
    /// <summary>
    /// Gets or Sets target ID
    /// </summary>
    Guid TargetId { get; set; }
    /// <summary>
    /// Gets or Sets parent IDs
    /// </summary>
    IList<Guid> ParentIds { get; set; }
}
