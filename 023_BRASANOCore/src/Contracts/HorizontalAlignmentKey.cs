namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides properties for HorizontalAlignment property <see cref="TitleTextMimic.HorizontalAlignmentPropertyName"/>.
    /// </summary>
    public static class HorizontalAlignmentKey
    {
        /// <summary>
        /// These text names map to the numeric alignment codes.
        /// </summary>
        public const string Center = "Center";
        public const string Left = "Left";
        public const string Right = "Right";
    }
}
