/*
 * Setting names for the splash screen and for the main screen and its geometry, plus the default
 * splash image file and background colour.
 */
namespace Domain.Core.CodeGeneration
{
    public static class ProjectScreenConstants
    {
        public const string SplashScreen = "SplashScreen";
        /// <summary>
        /// The SplashScreen name followed by a .png extension.
        /// </summary>
        public const string SplashScreenImageFile = "SplashScreen.png";
        public const string Image = "Image";
        public const string BgColor = "BgColor";
        /// <summary>
        /// Eight hex digits, all f, so every channel is at its maximum whatever order the channels
        /// use.
        /// </summary>
        public const string WhiteColor = "ffffffff";
        public const string MainScreen = "MainScreen";
        public const string SelectedBootingMode = "SelectedBootingMode";
        public const string Width = "Width";
        public const string Height = "Height";
        public const string Rotation = "Rotation";
        public const string XPos = "XPos";
        public const string YPos = "YPos";
        public const string SelectedPosition = "SelectedPosition";
        public const string Resolution = "Resolution";
        public const string Screens = "Screens";
    }
}
