/*
 * Grid screen kinds with fixed values 0 and 1, the same numbers Grid and ScrollGrid have in
 * LayoutType.
 */
namespace Domain.Core.ScreenDesign
{
    public enum GridScreenType
    {
        Grid = 0,
        ScrollGrid = 1,
    }
}
