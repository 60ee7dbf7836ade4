/*
 * Category of a system error; Driver follows CommunicationPrivate and so equals 5.
 */
namespace Domain.Core.AlarmManagement;

public enum SystemErrorType
{
    Communication = 1,
    Application = 2,
    System = 3,
    CommunicationPrivate = 4,
    Driver
}
