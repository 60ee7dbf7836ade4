namespace Domain.Core.AlarmManagement;

public enum AlarmRecordType
{
    BoolAlarm = 1,
    LevelAlarm = 2,
    AlarmObject,
    Analog,
    Boolean,
    Change,
    Limit,
    Threshold,
    Discrete,
    // The names the alarm validation gives the two kinds: a digital alarm is a bool alarm, a first-level analog alarm
    // a level alarm.
    Digital = BoolAlarm,
    AnalogLevel1 = LevelAlarm
}
