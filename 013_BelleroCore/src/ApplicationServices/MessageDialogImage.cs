namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Defines the image shown in a message dialog.
    /// </summary>
    public enum MessageDialogImage
    {
        /// <summary>
        /// Explicit values keep stored numbers stable; Custom is last at 9.
        /// </summary>
        None = 0,
        Information = 1,
        Error = 2,
        Warning = 3,
        SafetyWarning = 4,
        CriticalWarning = 5,
        Hazard = 6,
        HazardShock = 7,
        Question = 8,
        Custom = 9
    }
}
