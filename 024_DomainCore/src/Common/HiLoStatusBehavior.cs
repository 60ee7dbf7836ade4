/*
 * ChangeRtn is 0 and KeepActive 1; Persistent and TracksAlarmLogic follow as 2 and 3.
 */
namespace Domain.Core.Common
{
    public enum HiLoStatusBehavior
    {
        ChangeRtn = 0,
        KeepActive = 1,
        Persistent,
        TracksAlarmLogic
    }
}
