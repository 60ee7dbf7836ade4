namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Layout kinds; NormalScreenType and GridScreenType also name layouts, but with their own
    /// numbers.
    /// </summary>
    public enum LayoutType
    {
        Grid,
        ScrollGrid,
        UniformGrid,
        Canvas,
        ScrollCanvas,
        ZoomCanvas,
        DockPanel,
        StackPanel,
        ViewBox,
        GroupObject
    }
}
