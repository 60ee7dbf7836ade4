namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Property names of a device's channel attributes; the list indices of Channels start at 1 in
    /// the property definition templates.
    /// </summary>
    internal static class DeviceChannelAttributes
    {
        public const string Channels = nameof(Channels);
    }
}
