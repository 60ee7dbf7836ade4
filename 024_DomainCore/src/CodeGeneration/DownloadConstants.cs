/*
 * Names of folders, keys and relative paths grouped under downloading: certificate and CRL
 * entries, OPC UA PKI folders, storage devices and runtime components.
 */
namespace Domain.Core.CodeGeneration
{
    public static class DownloadConstants
    {
        public const string TargetOSWindows = "Windows";
        public const string Puppy = "PUPPY";
        public const string IssuersCertificatesFolder = "Issuers";
        public const string TrustedCertificatesFolder = "Trusted";
        public const string Certificate = "Certificate";
        public const string Certificates = "Certificates";
        public const string NoOfCertification = "NoOfCertification";
        public const string Crl = "Crl";
        public const string NoOfCrl = "NoOfCrl";
        /// <summary>
        /// All four OPC paths share the root OpcUaServer, equal to the OpcUaServer constant below,
        /// and combine trusted or issuers with certs or crl. They are verbatim strings with
        /// backslashes, which Windows treats as separators and Unix treats as ordinary characters.
        /// </summary>
        public const string OpcTrustedCrlPath = @"OpcUaServer\pki\trusted\crl";
        public const string OpcIssuersCrlPath = @"OpcUaServer\pki\issuers\crl";
        public const string OpcTrustedCertsPath = @"OpcUaServer\pki\trusted\certs";
        public const string OpcIssuersCertsPath = @"OpcUaServer\pki\issuers\certs";
        /// <summary>
        /// This lowercase application equals ProjectInfoConstants.ApplicationFolder, not
        /// ProjectInfoConstants.Application.
        /// </summary>
        public const string Application = "application";
        public const string Resources = "Resources";
        public const string External = "external";
        public const string Usb = "usb";
        public const string SdCard = "sd";
        public const string Ime = "ime";
        public const string OpcUaCore = "OpcUaCore";
        public const string OpcUaServer = "OpcUaServer";
        public const string IoManager = "IOManager";
        public const string Ipc = "IPC";
        public const string SharedBtPath = @"data\SharedBT";
        public const string Transfer = "Transfer";
    }
}
