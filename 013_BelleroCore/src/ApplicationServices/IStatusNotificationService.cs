using Bellero.Core.Annotations;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Service provides the capabilities to show and hide the status information to the user interface. For example: <br/>
    ///  <list type="bullet">Searching.</list>
    ///  <list type="bullet">Print.</list>
    ///  <list type="bullet">Export to text.</list>
    /// </summary>
    public interface IStatusNotificationService
    {
        /// <summary>
        /// Shows the  message notification.
        /// </summary>
        /// <param name="notificationInfo">The notification information where <see cref="StatusNotificationInfo.MessageKey"/>
        /// will be use the fetch the corresponding message.</param>
        void ShowNotification([NotNull] StatusNotificationInfo notificationInfo);

        /// <summary>
        /// Shows the  message notification with the provided message key.
        /// </summary>
        /// <param name="messageKey">The message key.</param>
        void ShowNotification(string messageKey);
    }
}
