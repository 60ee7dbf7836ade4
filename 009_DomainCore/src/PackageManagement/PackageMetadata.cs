using System.Collections.Generic;

namespace Domain.Core.PackageManagement
{
    /// <summary>
    /// This Metadata file will be stored in the header of the encrypted Global Package file.  It will hold all of the
    /// information needed decrypt the contained package.
    /// </summary>
    public class PackageMetadata
    {
        /// <summary>
        /// Both infos are required to decrypt and validate; the signature also depends on
        /// EncryptionInfo.Iv.
        /// </summary>
        public EncryptionInfo EncryptionInfo { get; set; }

        public SignatureInfo SignatureInfo { get; set; }

        public Dictionary<string, string> AdditionalMetadata { get; set; }

        public string Hint { get; set; }
    }
}
