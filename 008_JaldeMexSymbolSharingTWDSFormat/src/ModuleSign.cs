#pragma warning restore 1591

namespace JaldeMex.SymbolSharing
{

    /// <summary>
    /// Holds a one-byte key array.
    /// </summary>
    internal static class ModuleSign
    {
        // Placeholder for the expected public key blob.
        internal static byte[] ExpectedSignatureKey = new byte[] { 0 };
    }
}
