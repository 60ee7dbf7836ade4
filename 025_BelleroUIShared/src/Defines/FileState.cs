/*
 * Whether a file can be accessed, cannot be accessed, or was not found.
 */
namespace Bellero.UI.Shared.Defines
{
    public enum FileState
    {
        CanAccess,
        CannotAccess,
        FileNotFound
    }
}
