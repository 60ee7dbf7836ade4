namespace JaldeMex.SymbolSharing
{
    internal static class ModuleSign
    {
        // RSA public key blob in the format used by the CLR, used to check module signatures.
        // Placeholder: replace with the real key blob.
        internal static byte[] ExpectedSignatureKey =

        { 0x00 };

    }
}
