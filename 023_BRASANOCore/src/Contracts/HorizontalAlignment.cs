namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Refer to enum in HorizontalAlignmentTypes.hpp for values.
    /// </summary>
    public static class HorizontalAlignment
    {
        /// <summary>
        /// The values are bit flags, so Center is 4 and not 3.
        /// </summary>
        public const int Center = 4;
        public const int Left = 1;
        public const int Right = 2;
    }
}
