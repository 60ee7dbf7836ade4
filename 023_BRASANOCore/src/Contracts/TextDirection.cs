namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides definitions for the text direction.
    /// </summary>
    internal static class TextDirection
    {
        /// <summary>
        /// These are the values compared against TextLayout.Direction.
        /// </summary>
        public const int Horizontal = 0;
        public const int Vertical = 1;
    }
}
