/*
 * Payload carrying a progress message and a numeric progress value, both freely settable.
 */
namespace Bellero.Core.Events
{
    using System.Windows;
    using Domain.Core.Common;

    public class SplashProgressUpdateEventArgs : IEventPayload
    {
        public string ProgressMessage
        {
            get; set;
        }

        public double ProgressValue
        {
            get; set;
        }
    }
}
