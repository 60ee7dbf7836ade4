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
        PropertyChange
    }
}
