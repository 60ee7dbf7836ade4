/*
 * Alarm-related object kinds numbered implicitly from 0 (Alarm) to 14 (TargetAlarm), so inserting
 * a member shifts every later value.
 */
namespace Domain.Core.Common
{
    public enum AlarmBindObjectType
    {
        Alarm,
        AlarmGroup,
        AlarmGroupObjects,
        AlarmRecord,
        OperationLog,
        All,
        DataAlarm,
        Event,
        EventError,
        EventLog,
        Group,
        Logging,
        Multiple,
        SystemError,
        TargetAlarm
    }
}
