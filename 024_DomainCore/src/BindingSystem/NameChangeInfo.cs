/*
 * Records renames per object, keyed by object kind and unique id, so one id under two kinds makes
 * two entries. Setting a name again for a key replaces the earlier pair, and a lookup with no
 * entry returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem;

public class NameChangeInfo
{
    private readonly Dictionary<(ObjectType ObjectType, Guid UniqueId), NamePair> _nameInfo =
        new Dictionary<(ObjectType ObjectType, Guid UniqueId), NamePair>();

    public void SetName(ObjectType objectType, Guid uniqueId, string oldName, string newName)
    {
        var key = (objectType, uniqueId);
        _nameInfo[key] = new NamePair(oldName, newName);
    }

    public NamePair GetNameChange(ObjectType type, Guid uniqueId)
    {
        return _nameInfo.TryGetValue((type, uniqueId), out var item) ? item : null;
    }
}

public class NamePair
{
    public NamePair(string oldName, string newName)
    {
        OldName = oldName;
        NewName = newName;
    }

    public string OldName { get; }

    public string NewName { get; }
}
