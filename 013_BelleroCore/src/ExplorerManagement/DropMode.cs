namespace Bellero.Core.ExplorerManagement
{
    /// <summary>
    /// Where a dragged explorer item lands on its target: appended at the end of the target's
    /// children, before the target, or at the exact place it is dropped.
    /// </summary>
    public enum DropMode
    {
        AlwaysAtEnd,
        Before,
        ExactLocation
    }
}
