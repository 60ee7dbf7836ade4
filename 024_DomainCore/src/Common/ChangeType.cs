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
        Added,
        AddedOrUpdated,
        AlterLabel,
        Change,
        Create,
        Deleted,
        Edited,
        Insert,
        ModelNameChanged,
        Modified,
        Modify,
        NEW,
        Name,
        NameChanged,
        NameReplace,
        Patch,
        PossibleUpdate,
        Property,
        PropertyChanged,
        PropertyDefinition,
        RefreshRequested,
        Remove,
        Removed,
        Renamed,
        Replaced,
        Update,
        Updated,
        ValueChanged,
        ValueUpdated
    }
}
