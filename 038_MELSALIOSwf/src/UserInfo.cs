/*
 * Holds a user name, settable on the class, read-only through the interface.
 */
namespace MELSALIO.Swf
{

    public interface IUserInfo
    {
        string UserName { get; }
    }


    public class UserInfo : IUserInfo {
        public string UserName { get; set; }
    }

        
}
