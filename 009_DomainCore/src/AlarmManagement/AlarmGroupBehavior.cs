namespace Domain.Core.AlarmManagement
{
    /// <summary>
    /// Values of an alarm group's AlarmBehavior (stored as an int; 0 is the default behaviour).
    /// </summary>
    internal enum AlarmGroupBehavior
    {
        /// <summary>
        /// Alarms of the group stay active until acknowledged (mandatory acknowledgement), which
        /// needs the Persistent HiLo status behavior.
        /// </summary>
        KEEPACTIVE = 1
    }
}
