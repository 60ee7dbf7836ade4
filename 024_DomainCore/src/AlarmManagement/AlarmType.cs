/*
 * Alarm kinds: the four limit levels are 1 to 4 and carry Description strings, and the members
 * after them continue from 5.
 */
using System.ComponentModel;

namespace Domain.Core.AlarmManagement;

public enum AlarmType
{
    [Description("PI_HIHI")]
    HiHi = 1,

    [Description("PI_HI")]
    Hi = 2,

    [Description("PI_LO")]
    Lo = 3,

    [Description("PI_LOLO")]
    LoLo = 4,
    Bit,
    HiHiThreshold,
    HiThreshold,
    LoLoThreshold,
    LoThreshold,
    Lolo
}
