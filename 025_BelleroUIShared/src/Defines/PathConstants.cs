namespace Bellero.UI.Shared.Defines
{
    /// <summary>
    /// Defines the general paths used in app.
    /// </summary>
    public static class PathConstants
    {

        /// <summary>
        /// Docking layout definition file
        /// </summary>
        public static readonly string DockingLayoutFile;

        /// <summary>
        /// Default docking layout definition file
        /// </summary>
        public static readonly string DefaultDockingLayout;

        /// <summary>
        /// multi language file
        /// </summary>
        public static readonly string ApplicationLanguageFile;

        /// <summary>
        /// Screen resource item favorite definition file.
        /// </summary>
        public static readonly string FavoritePropertiesFile;

        /// <summary>
        /// Screen resource item favorite count per type definition file.
        /// </summary>
        public static readonly string FavoriteCountPerTypeFile;

        /// <summary>
        /// Unlike the fields around it, this one is writable and set at run time.
        /// </summary>
        public static string ProjectFilePathOpenedWithApplication;

        public static readonly string ScreenContextMenu;

        public static readonly string CommonContextMenu;

        /// <summary>
        /// Only plain file names are set here, with no folder, so each is relative to wherever the
        /// caller combines it.
        /// </summary>
        static PathConstants()
        {
            DockingLayoutFile = "DockingLayout.xml";
            DefaultDockingLayout = "DefaultDockingLayoutFile.xml";
            ApplicationLanguageFile = "ApplicationLanguage.xml";
            FavoritePropertiesFile = "FavoriteProperties.config";
            FavoriteCountPerTypeFile = "FavoriteCountPerType.config";
            ScreenContextMenu = "ScreenContextMenu.xml";
            CommonContextMenu = "CommonContextMenu.xml";
        }
    }
}
