/*
 * Connection point positions numbered 0 to 10; an unset value is Left (0), not Unknown (10).
 */
namespace Domain.Core.Scripting
{
    public enum ConnectionPointPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        Body,
        End,
        Inner,
        NextBlock,
        Outer,
        PreviousBlock,
        Unknown
    }
}
