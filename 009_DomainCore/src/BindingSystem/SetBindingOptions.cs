#nullable enable

using System;
using System.Collections.Generic;

namespace Domain.Core.BindingSystem;

/// <summary>Provides options to the binding engine that can be set via parameters.</summary>
internal class BindingOptions
{
    /// <summary>If set to <c>True</c>, binding engine will not recalculate and recreate the validation rules.</summary>
    public bool SkipValidation { get; set; }

    /// <summary>If set to <c>true</c>, binding engine will not publish the changes.</summary>
    public bool SkipPublication { get; set; }
}

/// <summary>
///     Provides options to the binding engine that can be set via parameters with the inheritance of the
///     <see cref="BindingOptions" />.
/// </summary>
internal class SetBindingOptions : BindingOptions
{
    /// <summary>Set to <c>true</c> for when calling set binding via add object operation.</summary>
    public bool IsCalledViaAddObjectOperation { get; set; }

    /// <summary>Must be sent empty, internally filled in to be used in root state resolver.</summary>
    public ICollection<Guid> ObjectIdsToRemoveBinding { get; } = new HashSet<Guid>();
}
