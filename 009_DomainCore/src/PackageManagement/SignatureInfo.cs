/*
 * Signature settings: KeySize is divided by 8 to get the derived key length in bytes, and SaltSize
 * sets the length of the random salt in bytes.
 */
using System.Security;

namespace Domain.Core.PackageManagement
{
    public class SignatureInfo
    {
        public string HashingAlgorithm { get; set; } = "HMAC512";

        public int KeySize { get; set; } = 32;

        public string Salt { get; set; }

        public int SaltSize { get; set; } = 16;

        public int SpinCount { get; set; } = 50000;

        public string Signature { get; set; }
    }
}
