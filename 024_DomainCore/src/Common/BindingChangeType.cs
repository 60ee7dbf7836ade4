/*
 * Kinds of binding change, with None as 0 and the rest numbered in declaration order.
 */
namespace Domain.Core.Common
{
    public enum BindingChangeType
    {
        None,
        Set,
        Unset,
        Rename,
        Create,
        Moved,
        ObjectRename,
        Register,
        Remove,
        Unregister,
        Update
    }
}
