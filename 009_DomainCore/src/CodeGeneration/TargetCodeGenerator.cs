/*
 * Prepares target-specific files for the generated output: IME resources and OPC UA server
 * certificates and CRLs. GenerateAsync reports progress, fetches the current target (failing if
 * there is none) and resolves a resource provider for the store. It then runs the IME step
 * followed by the certificate step. The IME step first clears the ime folder from every transfer
 * location, then copies a resource folder chosen by target type and OS. The certificate step
 * copies the target's certificate and CRL lists into per-kind temp folders under the project temp
 * path, which then replace the matching pki folders under the output path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared;

using Domain.Core.Common;
using Domain.Core.CommonCodeGeneration;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;

namespace Domain.Core.CodeGeneration
{
    internal class TargetCodeGenerator : IComponentCodeGenerator
    {
        #region Fields

        /// <summary>
        /// Maps the upper-cased concatenation of target type and target OS to a folder name under
        /// Resources/ime; an empty value or a missing key means no IME is copied, and several keys
        /// may share one folder.
        /// </summary>
        private readonly static IDictionary<String, String> ImeDirectoryTable = new Dictionary<String, String>
        {
            { "KANPAILINUX", "Kanpai" },
            { "PUPPYLINUX", "NewPuppy" },
            { "ZENZAILINUX", "Zenzai" },
            { "ZENZAIWINDOW", String.Empty },
            { "IPC", String.Empty },
            { "AURORALINUX", "Aurora" },
            { "AURORA22LINUX", "Aurora22" },
            { "KABUTOLINUX", "Zenzai" },
        };

        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly IAppEnvService _appEnvService;
        private readonly IResourceProviderFactory _resourceProviderFactory;

        private readonly IServiceFactory _serviceFactory;

        #endregion Fields

        #region Constructors

        public TargetCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        {
            _serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            _codeGenerationContext = context ?? throw Exceptions.ArgumentNull(nameof(context));
            // Both services are resolved once here and reused, whereas the target service is
            // resolved afresh in each GenerateAsync call.
            _resourceProviderFactory = _serviceFactory.GetService<IResourceProviderFactory>();
            _appEnvService = _serviceFactory.GetService<IAppEnvService>();
        }

        #endregion Constructors

        #region Public Methods

        public async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            _codeGenerationContext.ProgressReporter.ReportProgress(
                ProgressEventArgs.Create(MessageIds.MsgGenerateTargets));
            // Cancellation is checked once, before any file work starts; the IME and certificate
            // steps below run synchronously to the end.
            cancellationToken.ThrowIfCancellationRequested();
            var target = await _serviceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false) ??
                throw Exceptions.InvalidOperation("Target cannot be null");
            // The provider is picked from the context's StoreInfo and turns each certificate
            // ResourceValue into a file path on disk.
            var resourceProviderService = _resourceProviderFactory.GetProvider(_codeGenerationContext.StoreInfo);

            PrepareForIme(_appEnvService, _codeGenerationContext.GenerationType, target);

            PrepareCertificateAndCrlFiles(_codeGenerationContext.OutputPath, target, resourceProviderService);


            return GenerationOutput.Success;
        }

        private void PrepareCertificateAndCrlFiles(String outputPath, PropertyObject target, IResourceProviderService resourceProviderService)
        {
            // Create certificate folder if not exists
            PathUtils.CreateDirectoryIfNotExists(outputPath);

            // When creating the certificate about TLS
            CopyCertificateFilesToProjectTempPath(target, resourceProviderService);

            // Ready Certificate data for target
            PrepareTrustedAndIssuersCertificate(outputPath);
            // Both read only the temp folders rebuilt just above; since those were cleared first,
            // files dropped from the target do not carry over into the output.
            PrepareTrustedAndIssuersCrl(outputPath);
        }

        private static void PrepareForIme(IAppEnvService appEnvService, GenerationType generationType, Target target)
        {
            // Clearing every location first means a target that turns IME off, or moves it to
            // another data location, leaves no stale copy behind, even when an early return below
            // is taken.
            DeleteImeFromAllDataLocations(appEnvService);

            var isIME = target.GetValue("IMEUsedProject.Japanese");
            // Only a boxed true passes; a missing value, null or a non-Boolean value is treated as
            // IME disabled.
            if (!(isIME is Boolean boolValue) || !boolValue)
            {
                return;
            }

            var imePath = GetImePath(generationType, target);
            if (String.IsNullOrEmpty(imePath))
            {
                return;
            }

            if (!target.TryGetValue("IMEUsedProject.DataLocation", out DataLocation dataLocation))
            {
                return;
            }

            // For example, DataLocation.SDCard gives
            // CurrentBuildFilesPath/Transfer/external/sd/application/ime, the same folder
            // DeleteIme cleared above.
            var destImageDir = Path.Combine(GetExternalTransferPath(dataLocation, appEnvService), "ime");

            PathUtils.CopyDirectory(
                new DirectoryInfo(Path.Combine(appEnvService.BelleRoDataPath, "Resources", "ime", imePath)),
                new DirectoryInfo(destImageDir),
                true);
        }

        private static void DeleteImeFromAllDataLocations(IAppEnvService service)
        {
            DeleteIme(service, DataLocation.Internal);
            DeleteIme(service, DataLocation.USBStorage);
            DeleteIme(service, DataLocation.SDCard);
        }

        private static void DeleteIme(IAppEnvService service, DataLocation dataLocation)
        {
            PathUtils.DeleteDirectoryIfExists(Path.Combine(GetExternalTransferPath(dataLocation, service), "ime"));
        }

        /// <summary>
        /// Unknown locations fall back to the application transfer folder, the same as
        /// DataLocation.Internal.
        /// </summary>
        private static String GetExternalTransferPath(DataLocation dataLocation, IAppEnvService appEnvService)
        {
            // Every result here is one of the three folders DeleteImeFromAllDataLocations clears,
            // so any folder PrepareForIme copies into was emptied beforehand.
            switch (dataLocation)
            {
                case DataLocation.Internal:
                    return Path.Combine(appEnvService.CurrentBuildFilesPath, "Transfer", "application");
                case DataLocation.SDCard:
                    return Path.Combine(appEnvService.CurrentBuildFilesPath, "Transfer", "external", "sd", "application");
                case DataLocation.USBStorage:
                    return Path.Combine(appEnvService.CurrentBuildFilesPath, "Transfer", "external", "usb", "application");
                default:
                    return Path.Combine(appEnvService.CurrentBuildFilesPath, "Transfer", "application");
            }
        }

        private static String GetImePath(GenerationType generationType, Target target)
        {
            // Runtime generation never copies an IME, whatever the target type.
            if (generationType == GenerationType.Runtime)
            {
                return String.Empty;
            }

            var key = PrepareImeDirectoryKey(target);
            if (!ImeDirectoryTable.TryGetValue(key, out String path))
            {
                return String.Empty;
            }

            return path;
        }

        /// <summary>
        /// Example: a TargetType of "Ab" and TargetOS of "Cd" give the key "ABCD"; with no such
        /// entry in ImeDirectoryTable, GetImePath returns an empty string and PrepareForIme stops.
        /// Invariant culture keeps the casing independent of the machine locale.
        /// </summary>
        private static String PrepareImeDirectoryKey(Target target)
            => FormattableString.Invariant($"{target.TargetDeviceInfo.TargetType.ToUpper(CultureInfo.InvariantCulture)}{target.TargetDeviceInfo.TargetOS.ToUpper(CultureInfo.InvariantCulture)}");

        /// <summary>
        /// All four temp folders (trusted and issuers, certificates and CRLs) are rebuilt on every
        /// run before PrepareTrustedAndIssuersCertificate and PrepareTrustedAndIssuersCrl read
        /// them.
        /// </summary>
        private void CopyCertificateFilesToProjectTempPath(PropertyObject target, IResourceProviderService resourceProviderService)
        {
            UpdateTempCertificateFiles(target, CertificateParentPropertyConstants.Trusted, resourceProviderService);
            UpdateTempCertificateFiles(target, CertificateParentPropertyConstants.Issuers, resourceProviderService);
            UpdateTempCrlFiles(target, CertificateParentPropertyConstants.Trusted, resourceProviderService);
            UpdateTempCrlFiles(target, CertificateParentPropertyConstants.Issuers, resourceProviderService);
        }

        /// <summary>
        /// Layout is ProjectTempPath/parent/child; the copy step and the publish step must pass the
        /// same constant pair to meet in one folder.
        /// </summary>
        private String GetTempDestinationFolderPath(String parentFolderName, String childFolderName)
            => Path.Combine(_appEnvService.ProjectTempPath, parentFolderName, childFolderName);

        private void UpdateTempCertificateFiles(PropertyObject target, String parentProperty, IResourceProviderService resourceProviderService)
        {
            var projectCertificateTempFolderPath = GetTempDestinationFolderPath(parentProperty, CertificateParentPropertyConstants.Certificate);
            // The parent constant is spliced into the property path, so a parent of X reads
            // OPCSettings.SecurityPolicy.XCertificates.NoOfCertification.
            CopyTempFilesToDestination(
                target.GetValue($"OPCSettings.SecurityPolicy.{parentProperty}Certificates.NoOfCertification"),
                projectCertificateTempFolderPath,
                resourceProviderService);
        }

        private void UpdateTempCrlFiles(PropertyObject target, String parentProperty, IResourceProviderService resourceProviderService)
        {
            var projectCertificateTempFolderPath = GetTempDestinationFolderPath(parentProperty, CertificateParentPropertyConstants.Crl);
            CopyTempFilesToDestination(
                target.GetValue($"OPCSettings.SecurityPolicy.{parentProperty}Certificates.NoOfCrl"),
                projectCertificateTempFolderPath,
                resourceProviderService);
        }

        private static void CopyTempFilesToDestination(Object filePaths, String projectCertificateTempFolderPath, IResourceProviderService resourceProviderService)
        {
            // The temp folder is deleted up front and recreated only once a listed file actually
            // exists, so an empty or non-list value leaves no folder, and
            // CopyCertificateAndCrlFiles then skips it.
            PathUtils.DeleteDirectoryIfExists(projectCertificateTempFolderPath);
            if (!(filePaths is IListProperty listProperty))
            {
                return;
            }

            foreach (var property in listProperty)
            {
                // Entries whose value is not a ResourceValue, and resources whose resolved file is
                // missing, are skipped without failing generation.
                if (!(property.GetValue() is ResourceValue resourceValue))
                {
                    continue;
                }

                var sourceFilePath = resourceProviderService.GetResourcePath(resourceValue);
                var fileNameWithExtension = resourceValue.DisplayValue;

                if (!File.Exists(sourceFilePath))
                {
                    continue;
                }
                PathUtils.CreateDirectoryIfNotExists(projectCertificateTempFolderPath);

                // Path.GetFileName drops any directory part of DisplayValue, e.g.
                // "certs/server.der" becomes "server.der"; two entries with the same file name
                // overwrite each other, the later one winning.
                var destFilePath = Path.Combine(projectCertificateTempFolderPath, Path.GetFileName(fileNameWithExtension) ?? String.Empty);
                // File.Copy with two arguments does not overwrite, so any existing file is removed
                // first.
                PathUtils.DeleteFileIfExists(destFilePath);
                File.Copy(sourceFilePath, destFilePath);
            }
        }
        private void PrepareTrustedAndIssuersCrl(String outputPath)
        {
            // Copy from temporary destination to target destination.
            var sourceCrlTrustedFilePath = GetTempDestinationFolderPath(CertificateParentPropertyConstants.Trusted, CertificateParentPropertyConstants.Crl);
            var sourceCrlIssuersFilePath = GetTempDestinationFolderPath(CertificateParentPropertyConstants.Issuers, CertificateParentPropertyConstants.Crl);
            // Path.Combine keeps the backslashes inside these segments as they are, giving
            // outputPath\data\SharedBT\OpcUaServer\pki\trusted\crl on Windows.
            var destCrlTrustedPath = Path.Combine(outputPath, "data\\SharedBT", "OpcUaServer\\pki\\trusted\\crl");
            var destCrlIssuersPath = Path.Combine(outputPath, "data\\SharedBT", "OpcUaServer\\pki\\issuers\\crl");
            CopyCertificateAndCrlFiles(sourceCrlTrustedFilePath, destCrlTrustedPath);
            CopyCertificateAndCrlFiles(sourceCrlIssuersFilePath, destCrlIssuersPath);
        }

        private void PrepareTrustedAndIssuersCertificate(String outputPath)
        {
            var sourceCertificateTrustedFilePath = GetTempDestinationFolderPath(CertificateParentPropertyConstants.Trusted, CertificateParentPropertyConstants.Certificate);
            var sourceCertificateIssuersFilePath = GetTempDestinationFolderPath(CertificateParentPropertyConstants.Issuers, CertificateParentPropertyConstants.Certificate);
            var destCertTrustedPath = Path.Combine(outputPath, "data\\SharedBT", "OpcUaServer\\pki\\trusted\\certs");
            var destCertIssuersPath = Path.Combine(outputPath, "data\\SharedBT", "OpcUaServer\\pki\\issuers\\certs");
            CopyCertificateAndCrlFiles(sourceCertificateTrustedFilePath, destCertTrustedPath);
            CopyCertificateAndCrlFiles(sourceCertificateIssuersFilePath, destCertIssuersPath);
        }

        private static void CopyCertificateAndCrlFiles(String certificateSource, String certificateDest)
        {
            // The destination is always removed, so when the temp source is absent the output pki
            // folder ends up missing rather than holding old files.
            PathUtils.DeleteDirectoryIfExists(certificateDest);
            if (Directory.Exists(certificateSource))
            {
                PathUtils.CopyDirectory(new DirectoryInfo(certificateSource), new DirectoryInfo(certificateDest), true);
            }
        }
        #endregion Methods

    }
}
