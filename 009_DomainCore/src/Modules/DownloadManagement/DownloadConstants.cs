/*
 * Collects the string keys used in download management: the target OS name, certificate store
 * names and folders, and property paths for certificate and CRL counts. It also names storage
 * locations, components, a shared path, target models, and the kernel file and transfer folder
 * names.
 */
namespace Domain.Core.Modules.DownloadManagement
{
    internal static class DownloadConstants
    {
        public const string TargetOSWindows = "Windows";
        /// <summary>
        /// nameof yields the identifier itself, so the value is the literal text
        /// IssuersCertificates, and it changes if the field is renamed. TrustedCertificates below
        /// works the same way.
        /// </summary>
        public const string IssuersCertificates = nameof(IssuersCertificates);
        public const string IssuersCertificatesFolder = "Issuers";
        public const string TrustedCertificates = nameof(TrustedCertificates);
        public const string TrustedCertificatesFolder = "Trusted";
        /// <summary>
        /// These four are full property paths that differ only in the store segment, Trusted or
        /// Issuers, and the final count name.
        /// </summary>
        public const string TrustedCertificatesFullName = "OPCSettings.SecurityPolicy.TrustedCertificates.NoOfCertification";
        public const string TrustedCrlFullName = "OPCSettings.SecurityPolicy.TrustedCertificates.NoOfCrl";
        public const string IssuersCertificatesFullName = "OPCSettings.SecurityPolicy.IssuersCertificates.NoOfCertification";
        public const string IssuersCrlFullName = "OPCSettings.SecurityPolicy.IssuersCertificates.NoOfCrl";
        public const string Application = "application";
        public const string External = "external";
        public const string USB = "usb";
        public const string SDCard = "sd";
        public const string Ime = "ime";
        public const string OpcUACore = "OpcUaCore";
        public const string OpcUAServer = "OpcUaServer";
        public const string IOManager = "IOManager";

        /// <summary>
        /// Verbatim string, so the backslash is kept literally and the path reads data\SharedBT.
        /// </summary>
        public const string SharedBT_Path = @"data\SharedBT";
        public const string TargetModelPsP1 = "PS5800W_P1";
        public const string TargetModelPsP2 = "PS5800W_P2";
        public const string KernelFiles = "kernelfiles";
        public const string Transfer = "Transfer";
    }
}
