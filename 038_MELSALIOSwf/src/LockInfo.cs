/*
 * Carries an item's lock state: whether it is locked, by which user, and whether the current
 * working copy holds the lock.
 */
namespace MELSALIO.Swf
{
    public interface ILockInfo
    {
        bool IsLocked { get; }

        IUserInfo UserInfo { get; }

        bool IsLockedByCurrentWorkingCopy { get; }
    }

    public class LockInfo : ILockInfo
    {
        public bool IsLocked { get; set; }
        public IUserInfo UserInfo { get; set; }

        public bool IsLockedByCurrentWorkingCopy { get; set; }
    }
}
