namespace Bellero.UI.Shared.Defines
{
    /// <summary>
    /// Brushes &amp; Pens Fill Patterns
    /// </summary>
    public static class BrushFillPattern
    {
        /// <summary>
        /// Back diagonal Pattern
        /// </summary>
        public const int BDiagonalPattern = 5;

        /// <summary>
        /// Dense 2 Pattern
        /// </summary>
        public const int Dense2Pattern = 0;

        /// <summary>
        /// Dense 4 Pattern
        /// </summary>
        public const int Dense4Pattern = 1;

        /// <summary>
        /// Front diagonal Pattern
        /// </summary>
        public const int FDiagonalPattern = 4;

        /// <summary>
        /// Horizontal Pattern
        /// </summary>
        public const int HorizontalPattern = 3;

        /// <summary>
        /// Large Check Pattern
        /// </summary>
        public const int LargeCheckPattern = 7;

        /// <summary>
        /// No Pattern
        /// </summary>
        public const int None = 8;

        /// <summary>
        /// Small Check Pattern
        /// </summary>
        public const int SmallCheckPattern = 6;

        /// <summary>
        /// Solid color
        /// </summary>
        public const int Solid = 9;

        /// <summary>
        /// Vertical Pattern
        /// </summary>
        public const int VerticalPattern = 2;
    }
}
