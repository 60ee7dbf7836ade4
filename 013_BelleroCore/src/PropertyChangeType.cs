namespace Bellero.Core
{
    /// <summary>
    /// Defines the kind of property change.
    /// </summary>
    public enum PropertyChangeType
    {
        /// <summary>
        /// Zero is the default, so an unset value means no change was described.
        /// </summary>
        None = 0,
        SingleValueChange = 1,
        ListChange = 2
    }
}
