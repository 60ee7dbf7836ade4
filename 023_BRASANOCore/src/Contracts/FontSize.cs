namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides the font size limits.
    /// </summary>
    internal static class FontSize
    {
        /// <summary>
        /// Font size limits in points; the Size setter does not apply them.
        /// </summary>
        public const int Max = 512;
        public const int Min = 6;
    }
}
