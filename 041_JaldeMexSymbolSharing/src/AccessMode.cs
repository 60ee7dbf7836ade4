namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Unknown is 0, the default of an unset field. NotSet is a separate value, 6.
    /// </summary>
    public enum AccessMode
    {
        Unknown = 0,
        NoAccess = 1,
        Constant = 2,
        ReadOnly = 3,
        ReadWrite = 4,
        WriteOnly = 5,
        NotSet = 6,
    }
}
