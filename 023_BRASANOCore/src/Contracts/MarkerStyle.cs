/*
 * Integer codes for marker shapes, with None as zero and Circle as 4.
 */
namespace BRASANO.Core.Contracts
{
    public static class MarkerStyle
    {
        public const int Arrow = 1;
        public const int Circle = 4;
        public const int None = 0;
        public const int Square = 3;
        public const int Triangle = 2;
    }
}
