using Domain.Core.Common;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    ///     Event that is published when MVSE app settings change
    /// </summary>
    public class AppSettingsChangedEventArgs: IEventPayload
    {
    }
}
