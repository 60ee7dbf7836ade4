namespace Bellero.UI.Shared.Events
{
    /// <summary>
    /// Where a quick-reference search was started from, as QuickReferenceSearchEventArgs carries it. No code
    /// of this program names a value yet, so it has none.
    /// </summary>
    public enum QuickReferenceSearchSourceType
    {
    }
}
