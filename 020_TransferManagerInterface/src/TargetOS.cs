namespace TransferManagerInterface {
    /// <summary>
    /// Operating system family of the target terminal; ZENZAI is the default.
    /// </summary>
    public enum TargetOS {
        KANPAI,
        ZENZAI,
        NPUPPY,
        WIN,
        LT4000,
        AURORA,
        AURORA22,
    }
}
