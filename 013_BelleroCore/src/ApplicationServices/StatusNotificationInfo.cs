
namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Data is pushed to display in the <see cref="StatusNotification"/>.
    /// </summary>
    public class StatusNotificationInfo
    {
        /// <summary>
        /// Gets the status notification message.
        /// </summary>
        /// <value>
        /// The message key for status notification.
        /// </value>
        public string MessageKey {get;}

        /// <summary>
        /// Gets or sets the message parameters.
        /// </summary>
        /// <value>
        /// The message parameters.
        /// </value>
        public object[] MessageParameters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusNotificationInfo"/> class.
        /// </summary>
        /// <param name="messageKey">The message key.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <para>messageKey</para>
        /// </exception>
        public StatusNotificationInfo(string messageKey)
        {
            // Only the key is required; MessageParameters may stay null.
            this.MessageKey = messageKey ?? throw new System.ArgumentNullException(nameof(messageKey));
        }
    }
}
