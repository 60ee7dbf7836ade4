/*
 * Sixteen navigation kinds with implicit values from 0 (Left) to 15 (SubMasterToMainMaster).
 */
namespace Domain.Core.ScreenDesign
{
    public enum NavigationType
    {
        Left,
        Icon,
        Slide,
        Blank,
        FloatingGraphicManagement,
        IconNavigation,
        LeftExpander,
        LeftIcon,
        MainMasterToSubMaster,
        Modal,
        Normal,
        SingleSceen,
        SlideLeft,
        SlideNavigation,
        StayNavigation,
        SubMasterToMainMaster
    }
}
