namespace JaldeMex.SymbolSharing
{
    internal static class ModuleSign
    {
        /// <summary>
        /// Module signing checks compare against this array, which is left empty here.
        /// </summary>
        internal static byte[] ExpectedSignatureKey = new byte[]
        {
            /* public key bytes placeholder */
        };
    }
}
