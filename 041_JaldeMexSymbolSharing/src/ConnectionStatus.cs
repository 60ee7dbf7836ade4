namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// NotConfigured is 0, so an unset status reads as not configured.
    /// </summary>
    public enum ConnectionStatus
    {
        NotConfigured = 0,
        Disconnected = 1,
        ConnectionSystemError = 2,
        BadFormat = 3,
        ConnectionError = 4,
        Connecting = 5,
        AuthenticationRequested = 6,
        Connected = 7,
        // Names the format modules use for these values (one value where two names mean one thing).
        SystemError = ConnectionSystemError,
        PasswordRequired = AuthenticationRequested, Encrypted = AuthenticationRequested,
        ConnectedToSource = Connected,
        DeviceBusy = 8
    }
}
