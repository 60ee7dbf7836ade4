/*
 * Path marker shape codes: the filled shapes take 1 to 4 and their outlined forms take 5 to 8 in
 * the same order, then Cross at 9.
 */
namespace BRASANO.Core.Contracts
{
    public static class PathMarkerType
    {
        public const int Circle = 5;
        public const int Cross = 9;
        public const int FilledCircle = 1;
        public const int FilledSpade = 4;
        public const int FilledSquare = 3;
        public const int FilledTriangle = 2;
        public const int None = 0;
        public const int Spade = 8;
        public const int Square = 7;
        public const int Triangle = 6;
    }
}
