/*
 * Collects text-script change records into four lists by kind and defines the record types.
 * AddChangeToCollection routes each record to the list for its ChangeType. Rename and property
 * records are subclasses that carry the old full name or the property names.
 */
using Domain.Core.Common;
using System.Collections.Generic;

namespace Domain.Core.TextScripting;

public class TextScriptObjectModifiedInfo
{
    public ICollection<TextScriptChangeInfo> AddItems { get; }

    public ICollection<TextScriptChangeInfo> DeleteItems { get; }

    public ICollection<TextScriptChangeInfo> RenameItems { get; }

    public ICollection<TextScriptChangeInfo> PropertyItems { get; }

    /// <summary>
    /// The lists are created up front and exposed get-only, so callers add through them but cannot
    /// replace them.
    /// </summary>
    public TextScriptObjectModifiedInfo()
    {
        this.AddItems = new List<TextScriptChangeInfo>();
        this.DeleteItems = new List<TextScriptChangeInfo>();
        this.RenameItems = new List<TextScriptChangeInfo>();
        this.PropertyItems = new List<TextScriptChangeInfo>();
    }

    /// <summary>
    /// A change type other than the four checked adds nothing, and a null changeInfo is stored like
    /// any other entry.
    /// </summary>
    public void AddChangeToCollection(ChangeType changeType, TextScriptChangeInfo changeInfo)
    {
        if (changeType == ChangeType.Add)
        {
            this.AddItems.Add(changeInfo);
        }

        if (changeType == ChangeType.Delete)
        {
            this.DeleteItems.Add(changeInfo);
        }

        if (changeType == ChangeType.Rename)
        {
            this.RenameItems.Add(changeInfo);
        }

        if (changeType == ChangeType.PropertyChange)
        {
            this.PropertyItems.Add(changeInfo);
        }
    }
}

public class TextScriptChangeInfo
{
    public string ObjectType { get; set; }

    public string ObjectFullName { get; set; }
}

public class TextScriptRenameChangeInfo : TextScriptChangeInfo
{
    public string OldFullName { get; set; }
}

public class TextScriptPropertyChangeInfo : TextScriptChangeInfo
{
    public string[] PropertyFullName { get; set; }
}
