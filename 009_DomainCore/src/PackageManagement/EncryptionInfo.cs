/*
 * Carries what Encrypt returns and Decrypt needs: Salt and Iv as Base64, SpinCount, BlockSize as
 * key length and KeySize as salt length. Any other EncryptionAlgorithm makes Decrypt throw.
 */
using System.Security.Cryptography;

namespace Domain.Core.PackageManagement
{
    public class EncryptionInfo
    {
        public string EncryptionAlgorithm { get; set; } = "Aes256CbcPkcs7";

        public string Iv { get; set; }

        public string PasswordDerivationFunction { get; set; } = "PBKDF2 ";

        public string Salt { get; set; }

        public int SpinCount { get; set; } = 50000;

        public string HashAlgorithm { get; set; } = "HMAC512";

        public int KeySize { get; set; } = 16;

        public int BlockSize { get; set; } = 16;
    }
}
