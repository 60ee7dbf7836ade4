/*
 * Content roots are always resizable; otherwise fixed-size and resizable layout types are not, and
 * all other types are.
 */
namespace Domain.Core.ScreenDesign.Internals {
    internal static class ScreenHelper {
        public static bool IsRootLayoutResizable(LayoutType layoutType, bool isContent) {
            return isContent || (layoutType != LayoutType.FixedSizeLayout && layoutType != LayoutType.ResizableLayout);
        }
    }
}
