namespace JaldeMex.SymbolSharing
{
    internal static class ModuleSign
    {
        /// <summary>
        /// Module signing checks compare against this array, which holds a one-byte placeholder here (an empty
        /// array would equal the empty public key of an unsigned caller).
        /// </summary>
        internal static byte[] ExpectedSignatureKey = new byte[]
        {
            /* public key bytes placeholder */ 0
        };
    }
}
