/*
 * Read-only record pairing an alarm with its group's name and id, handed in lists to the variable
 * export row builder.
 */
using Domain.Core.AlarmManagement;

namespace Domain.Core.VariableManagement.ImportExport
{
    public class AlarmRowInformation
    {
        public AlarmRowInformation(AlarmObject alarm, string alarmGroupName, long alarmId)
        {
            Alarm = alarm;
            AlarmGroupName = alarmGroupName;
            // The constructor's alarmId argument is stored as AlarmGroupId.
            AlarmGroupId = alarmId;
        }

        public AlarmObject Alarm { get; }
        public string AlarmGroupName { get; }
        public long AlarmGroupId { get; }
    }
}
