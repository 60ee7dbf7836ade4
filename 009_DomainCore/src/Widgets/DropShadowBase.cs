namespace Domain.Core.Widgets
{
    /// <summary>
    /// An element that can cast a shadow. The alignment values are those of the legacy shadow
    /// settings: horizontal in the low bits, vertical from 32 upward, as in object alignment.
    /// </summary>
    public abstract class DropShadowBase : ScreenElementBase
    {
        public const int AlignmentXLeft = 1;
        public const int AlignmentXRight = 2;
        public const int AlignmentXCenter = 4;
        public const int AlignmentYTop = 32;
        public const int AlignmentYBottom = 64;
        public const int AlignmentYCenter = 128;

        protected DropShadowBase(string name, string subType) : base(name, subType)
        {
        }
    }
}
