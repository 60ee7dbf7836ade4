/*
 * Layout kinds numbered 0 to 27 in order. The numbers differ from NormalScreenType, where Canvas
 * is 0 but here it is 3, so NormalScreenType.Canvas cast numerically to LayoutType becomes Grid.
 */
namespace Domain.Core.ScreenDesign
{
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
        GroupObject,
        AlarmBanner,
        Canvas2,
        ConnectCanvas,
        ExtendedGrid,
        FixedSizeLayout,
        GridLayout,
        ListItemLayout,
        ListViewLayout,
        Menu,
        NotificationBar,
        Popup,
        PopupContainer,
        ResizableLayout,
        RowLayout,
        StatusBar,
        TableLayout,
        UniformGridPanel,
        VirtualGridLayout
    }
}
