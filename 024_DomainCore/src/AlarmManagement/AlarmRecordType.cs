namespace Domain.Core.AlarmManagement;

public enum AlarmRecordType
{
    BoolAlarm = 1,
    LevelAlarm = 2,
    AlarmObject,
    Analog,
    AnalogLevel1,
    Boolean,
    Change,
    Digital,
    Limit,
    Threshold,
    Discrete
}
