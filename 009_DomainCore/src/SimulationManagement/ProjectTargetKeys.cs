/*
 * Setting keys and option values for target booting mode, window size and display position.
 */
namespace Domain.Core.SimulationManagement
{
    public static class ProjectTargetKeys
    {
        public const string BootingMode = "BootingMode";
        public const string WindowMode = "WindowMode";
        public const string FullScreenMode = "FullScreen";
        public const string WindowSettings = "WindowSettings";
        public const string WindowWidth = "WindowWidth";
        public const string WindowHeight = "WindowHeight";

        /// <summary>
        /// Several values differ from their member names: FullScreenMode is "FullScreen", Position
        /// is "DisplayPosition", PositionPrevious is "PreviousPosition" and PositionX is
        /// "Xposition".
        /// </summary>
        public const string Position = "DisplayPosition";
        public const string PositionLeftTop = "LeftTop";
        public const string PositionCenter = "Center";
        public const string PositionCustom = "Custom";
        public const string PositionPrevious = "PreviousPosition";
        public const string PositionX = "Xposition";
        public const string PositionY = "Yposition";
    }
}
