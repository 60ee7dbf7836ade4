namespace Bellero.UI.Shared.Defines
{
    /// <summary>
    /// Corner shape codes stored as numbers; the values must not be renumbered.
    /// </summary>
    public static class CornerStyle
    {
        /// <summary>
        /// Cut
        /// </summary>
        public const int Cut = 1;

        /// <summary>
        /// None
        /// </summary>
        public const int None = 0;

        /// <summary>
        /// Round
        /// </summary>
        public const int Round = 2;
    }
}
