namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Refer to enum in VerticalAlignmentTypes.hpp for values.
    /// </summary>
    public static class VerticalAlignment
    {
        /// <summary>
        /// These are bit flags, like the horizontal alignment codes.
        /// </summary>
        public const int Bottom = 64;
        public const int Center = 128;
        public const int Top = 32;
    }
}
