namespace Domain.Core.WindowsManagement.MainScreen
{
    /// <summary>
    /// Enum values of the main screen window settings as the target stores them.
    /// </summary>
    internal static class EnumConversion
    {
        /// <summary>
        /// WindowSettings.BootingMode: the runtime starts full screen or in a window.
        /// </summary>
        internal enum EnumViewBootingMode
        {
            FullScreen,
            WindowMode
        }
    }
}
