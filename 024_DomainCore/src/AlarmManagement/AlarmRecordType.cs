namespace Domain.Core.AlarmManagement;

public enum AlarmRecordType
{
    BoolAlarm = 1,
    LevelAlarm = 2
}
