using System;

namespace JaldeMex.SymbolSharing.AdditionalCommon
{
    /// <summary>
    /// Decryption of the crypted blocks of a variables exchange file (protected function block bodies).
    /// The cipher of those blocks is not part of these sources: a crypted block cannot be read, and the callers
    /// report the block as corrupted or keep it undecrypted.
    /// </summary>
    internal static class Crypto
    {
        internal static string Decrypt(string CryptedText)
        {
            throw new NotImplementedException("The cipher of crypted blocks is not available");
        }
    }
}
