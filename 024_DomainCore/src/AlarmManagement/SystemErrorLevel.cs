/*
 * Severity of a system error; values start at 1, so zero matches no member.
 */
namespace Domain.Core.AlarmManagement;

public enum SystemErrorLevel
{
    Error = 1,
    Warning = 2
}
