/*
 * Holds what both ends of a binding share: parent ids, screen, full object and property names,
 * object kind and subtype. Every setter goes through SetProperty from FreezableBase, and
 * FreezeOverride adds nothing, so freezing a participant involves only the base class's own
 * handling.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

public abstract class BindingParticipant : FreezableBase
{
    private IList<Guid> _parentIds;
    private string _objectFullName;
    private string _propertyFullName;
    private ObjectType _objectType;
    private string _subType;
    private Guid? _screenId;

    public IList<Guid> ParentIds
    {
        get => _parentIds;
        set => SetProperty(ref _parentIds, value);
    }

    public Guid? ScreenId
    {
        get => _screenId;
        set => SetProperty(ref _screenId, value);
    }

    public string ObjectFullName
    {
        get => _objectFullName;
        set => SetProperty(ref _objectFullName, value);
    }

    public string PropertyFullName
    {
        get => _propertyFullName;
        set => SetProperty(ref _propertyFullName, value);
    }

    public ObjectType ObjectType
    {
        get => _objectType;
        set => SetProperty(ref _objectType, value);
    }

    public string SubType
    {
        get => _subType;
        set => SetProperty(ref _subType, value);
    }

    protected override void FreezeOverride()
    {
    }
}
