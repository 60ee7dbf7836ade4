namespace Bellero.UI.Shared.Defines
{
    /// <summary>
    /// The type of start and end cap.
    /// </summary>
    public static class CapStyle
    {
        ///<summary>
        ///	Flattened.
        ///</summary>
        public const int Flat = 2;

        ///<summary>
        ///	Round end.
        ///</summary>
        public const int Round = 1;

        ///<summary>
        ///	Square end.
        ///</summary>
        public const int Square = 0;
    }
}
