/*
 * Integer codes for a brush's fill pattern. Each value is a fixed code, so the alphabetical order
 * of the declarations does not follow the numbers.
 */
namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Refer to enum in PredefinedFillStyleLiteTypes.hpp for values.
    /// </summary>
    public static class BrushFillPattern
    {
        public const int BDiagonalPattern = 5;
        public const int Dense2Pattern = 0;
        public const int Dense4Pattern = 1;
        public const int FDiagonalPattern = 4;
        public const int HorizontalPattern = 3;
        public const int LargeCheckPattern = 7;
        /// <summary>
        /// None is 8, not zero; zero is Dense2Pattern.
        /// </summary>
        public const int None = 8;
        public const int SmallCheckPattern = 6;
        public const int Solid = 9;
        public const int VerticalPattern = 2;
    }
}
