namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides definitions for the line dash style.
    /// </summary>
    public static class DashStyleKey
    {
        /// <summary>
        /// Dash is 0, so an unset value means dashed, not solid.
        /// </summary>
        public const int Dash = 0x0000;
        public const int DashDot = 0x0002;
        public const int DashDotDot = 0x0003;
        public const int Dot = 0x0001;
        public const int None = 0x0004;
        public const int Solid = 0x0005;
    }
}
