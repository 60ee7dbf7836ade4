/*
 * Holds the context of one binding change: its change type, an optional screen id, the store info,
 * the validation context and the options. It also holds the bindings added during the change,
 * grouped by the ObjectType of each binding's target. Store info and validation context must be
 * non-null. Options fall back to a default BindingOptions. Each AddBinding also records the
 * binding's Type in the lazily created Changes collection.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.BindingSystem;

/// <summary>
///     Represents the changes to the binding process (e.g. the results of the constraint evaluator, <see cref="IBindingResolver" />,
///     etc. are all stored in this class).
/// </summary>
internal class BindingChanges
{
    public BindingChanges(BindingChangeType changeType, Guid? screenId, StoreInfo? storeInfo,
                          IValidationContext? validationContext, BindingOptions? options)
    {
        ChangeType = changeType;
        ScreenId = screenId;
        StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
        ValidationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
        Options = options ?? new BindingOptions();
    }

    public ICollection<Binding> GetBindings(ObjectType objectType)
    {
        if(_bindings.TryGetValue(objectType, out var value) is false)
        {
            // When an ObjectType has no bindings, a shared empty array is returned. It is
            // fixed-size, so calling Add on the returned collection throws NotSupportedException.
            ICollection<Binding> emptyBindings = Array.Empty<Binding>();
            return emptyBindings;
        }

        return value;
    }

    /// <summary>
    /// Built on first access from StoreInfo and ScreenId and then reused. Both are get-only, so the
    /// collection always matches this instance.
    /// </summary>
    public ChangeInfoCollection Changes => _changes ??= new ChangeInfoCollection(StoreInfo, ScreenId);

    public StoreInfo StoreInfo { get; }

    public IValidationContext ValidationContext { get; }

    public BindingOptions Options { get; }

    public BindingChangeType ChangeType { get; }

    public Guid? ScreenId { get; }

    public void AddBinding(Binding binding)
    {
        if(binding is null)
        {
            throw new ArgumentNullException(nameof(binding));
        }

        _bindings.Add(binding.BindingTarget.ObjectType, binding);
        // Reading Changes here creates it if needed, so the Type of every added binding ends up
        // among the changed binding types.
        Changes.ChangedBindingTypes.Add(binding.Type);
    }

    private ChangeInfoCollection? _changes;

    /// <summary>Holds a dictionary that stores the bindings registered per ObjectType.</summary>
    private readonly MultiValueDictionary<ObjectType, Binding> _bindings = new();
}
