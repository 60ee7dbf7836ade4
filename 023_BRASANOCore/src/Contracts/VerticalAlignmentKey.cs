namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides properties for VerticalAlignment property <see cref="TitleTextMimic.VerticalAlignmentPropertyName"/>.
    /// </summary>
    public static class VerticalAlignmentKey
    {
        /// <summary>
        /// These text names map to the numeric vertical alignment codes.
        /// </summary>
        public const string Bottom = "Bottom";
        public const string Center = "Center";
        public const string Top = "Top";
    }
}
