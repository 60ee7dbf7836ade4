/*
 * Source end of a binding; its object id is optional, and Binding.IsUndefined treats a missing id
 * or an undefined property as undefined.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.BindingSystem;

public class BindingSource : BindingParticipant
{
    private bool _isPropertyUndefined;
    private Guid? _objectId;

    public Guid? ObjectId
    {
        get => _objectId;
        set => SetProperty(ref _objectId, value);
    }

    public bool IsPropertyUndefined
    {
        get => _isPropertyUndefined;
        set => SetProperty(ref _isPropertyUndefined, value);
    }
}
