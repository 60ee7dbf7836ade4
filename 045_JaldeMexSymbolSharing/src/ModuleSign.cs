namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Holds the key bytes that a module signature is expected to match.
    /// </summary>
    internal static class ModuleSign
    {
        internal static byte[] ExpectedSignatureKey = new byte[] { 0x00 /* public key blob placeholder */ };
    }
}
