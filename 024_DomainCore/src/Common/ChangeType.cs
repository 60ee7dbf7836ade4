namespace Domain.Core.Common
{
    // Add, Delete use for CompoundObjects
    // Rename use for UniqueNameObject
    // PropertyChange use for any kind of property
    public enum ChangeType
    {
        Add,
        Delete,
        Rename,
        PropertyChange,
        AddedOrUpdated,
        PropertyDefinition,
        RefreshRequested,
        // The other names the code gives the four kinds of change, joined to them: an object added, deleted, renamed, or
        // one of its properties changed.
        Added = Add,
        AlterLabel = PropertyChange,
        Change = PropertyChange,
        Create = Add,
        Deleted = Delete,
        Edited = PropertyChange,
        Insert = Add,
        ModelNameChanged = Rename,
        Modified = PropertyChange,
        Modify = PropertyChange,
        NEW = Add,
        Name = Rename,
        NameChanged = Rename,
        NameReplace = Rename,
        Patch = PropertyChange,
        PossibleUpdate = PropertyChange,
        Property = PropertyChange,
        PropertyChanged = PropertyChange,
        Remove = Delete,
        Removed = Delete,
        Renamed = Rename,
        Replaced = PropertyChange,
        Update = PropertyChange,
        Updated = PropertyChange,
        ValueChanged = PropertyChange,
        ValueUpdated = PropertyChange,
        // Changes of several kinds at once, as applying a set of patches (undo/redo by patch) gives; explicit, as it
        // follows the aliases.
        Mixed = 7
    }
}
