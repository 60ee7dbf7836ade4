/*
 * String keys for a stroke's arrow map and its start and end styles.
 */
namespace BRASANO.Core.Contracts
{
    public static class StrokeArrowPropertyKey
    {
        public const string EndStyle = "EndStyle";
        public const string StartStyle = "StartStyle";
        public const string StrokeArrow = "StrokeArrow";
    }
}
