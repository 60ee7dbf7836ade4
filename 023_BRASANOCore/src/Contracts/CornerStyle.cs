/*
 * Integer corner style codes, with zero meaning None and Round at 2.
 */
namespace BRASANO.Core.Contracts
{
    public static class CornerStyle
    {
        public const int Cut = 1;
        public const int None = 0;
        public const int Round = 2;
    }
}
