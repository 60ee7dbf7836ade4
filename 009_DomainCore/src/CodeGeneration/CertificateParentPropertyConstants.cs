namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// The two certificate stores of the OPC security policy and the folders their certificates
    /// and CRLs are staged in, named as in DownloadConstants.
    /// </summary>
    internal static class CertificateParentPropertyConstants
    {
        internal const string Trusted = DownloadConstants.TrustedCertificatesFolder;
        internal const string Issuers = DownloadConstants.IssuersCertificatesFolder;
        internal const string Certificate = DownloadConstants.Certificate;
        internal const string Crl = DownloadConstants.Crl;
    }
}
