namespace Domain.Core.Common
{
    // Please add new tracking types for new features like download, simulation or others
    public enum ChangeTrackingType
    {
        /// <summary>
        /// Each member is a separate channel, so one kind of change can be discarded while the
        /// others are kept.
        /// </summary>
        UnsavedChanges,
        Simulation,
        Download,
        DrvCodeChanges,
        DrvConfigChanges,
        ScreenPropertyChanges,
        ScreenScriptChanges
    }
}
