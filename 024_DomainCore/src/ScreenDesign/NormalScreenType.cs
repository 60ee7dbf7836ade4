/*
 * Normal screen kinds with fixed values 0 to 3, which differ from the values of the same names in
 * LayoutType.
 */
namespace Domain.Core.ScreenDesign
{
    public enum NormalScreenType
    {
        Canvas = 0,
        ViewBox = 1,
        ScrollCanvas = 2,
        ZoomCanvas = 3
    }
}
