namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// How a string variable's characters are encoded in the device; stored as an int.
    /// </summary>
    public enum VariableStringEncode
    {
        None = 0,

        /// <summary>
        /// One byte per character; the encoding older projects fall back to.
        /// </summary>
        ASCII8 = 1
    }
}
