/*
 * Remote access levels in declared order, with None as the default zero.
 */
namespace Domain.Core.UserManagement
{
	public enum RemoteAccessRight
    {
        None,
        Monitor,
        MonitorOperation,
        ReadWrite
    }
}
