/*
 * Integer codes for dash styles; the values 0 to 5 do not follow the declaration order.
 */
namespace Bellero.UI.Shared.Defines
{
    public static class DashStyleKey
    {
        public const int Dash = 0;

        public const int DashDot = 2;

        public const int DashDotDot = 3;

        public const int Dot = 1;

        public const int None = 4;

        public const int Solid = 5;
    }
}
