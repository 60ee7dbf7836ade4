namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// A property item context for numeric values; the numeric editors read the lower limit from it.
    /// </summary>
    public interface INumericValuePropertyEditorItemContext
    {
        /// <summary>
        /// The smallest value the property accepts, or null when it has no lower limit.
        /// </summary>
        object MinValue { get; }
    }
}
