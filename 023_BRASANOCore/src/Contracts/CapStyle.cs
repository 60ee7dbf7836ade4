/*
 * Integer line cap codes; Flat (2) is the default cap in ConvertToStrokePens.
 */
namespace BRASANO.Core.Contracts
{
    public static class CapStyle
    {
        public const int Flat = 2;
        public const int Round = 1;
        public const int Square = 0;
    }
}
