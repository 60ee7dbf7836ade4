/*
 * Builds and reads zip packages of project files. CreatePackage zips a single file or a directory
 * tree into a temporary archive beside the target. With a password, it puts the content into an
 * encrypted inner zip with a signature and a metadata entry, then copies the result over the
 * target. Unpack, VerifyPackageIntegrity and GetPackageInfo open a package read-only and tell what
 * kind it is from whether the metadata and encrypted entries are there; the names of those entries
 * come from the options. An unencrypted package without metadata takes a legacy path that extracts
 * only whitelisted files and decrypts each with LegacyCryptoProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.PackageManagement
{
    /// <summary>
    /// Implementation for <see cref="IPackageService" /> which zips, unzips and
    /// optionally encrypts/signs the files. 
    /// </summary>
    public class PackageService : IPackageService
    {
        /// <summary>
        /// Extensions accepted by the legacy extraction path. They are compared case-insensitively
        /// against FileInfo.Extension, which includes the leading dot.
        /// </summary>
        private readonly IReadOnlyList<string> _whiteListedFileExtensions = new List<string>
        {
            ".dat",
            ".png",
            ".AGlink",
            ".xml",
        }.AsReadOnly();

        /// <summary>
        /// Exact, case-sensitive file names that the legacy path also accepts, in addition to any
        /// file with a whitelisted extension.
        /// </summary>
        private readonly IReadOnlyList<string> _whiteListedFileNames = new List<string>
        {
            "Variables.db",
            "Security.db",
            "Language.db",
            "Alarm.db",
            "DriverConfig.db",
            "Recipe.db",
            "Accessory.db",
            "Alarm.Binding.dat",
            "AllAlarm.dat",
            "AllDataLogging.dat",
            "Validations.dat",
            "Converters.dat",
            "Target.dat",
            "RecipeControls.dat",
            "Recipe.Binding.dat",
            "Target.Binding.dat",
            "Project.dat",
            "Variable.Binding.dat",
            "logging.dat",
            "SystemErrorGroup.dat",
            "OperationLog.dat",
            "SystemKeypad.inf",
            "scripts.inf",
            "hierarchy.inf",
            "contents.inf",
        }.AsReadOnly();

        /// <inheritdoc />
        public void CreatePackage(string sourcePath, string packageFilePath, PackageOptions? options = null)
        {
            if (sourcePath == null) throw ArgumentNull(nameof(sourcePath));
            if (packageFilePath == null) throw ArgumentNull(nameof(packageFilePath));

            // A path naming an existing file is packed alone. The file check runs first, so a path
            // is tried as a directory only when it is not a file.
            if (File.Exists(sourcePath))
            {
                PackageFiles(sourcePath, packageFilePath, options);
                return;
            }

            if (Directory.Exists(sourcePath))
            {
                PackageDirectoryAsync(sourcePath, packageFilePath, options);
                return;
            }

            throw ArgumentInvalid(nameof(sourcePath), PackageErrors.FileSystemEntryNotFound);
        }

        private static void PackageFiles(string sourcePath, string packageFilePath, PackageOptions? options)
        {
            // The file's own directory becomes the root for entry names, so the single file is
            // stored at the archive root under its bare name.
            var sourceDirectory = Path.GetDirectoryName(sourcePath);
            var files = new[] {new FileInfo(sourcePath)};

            PackFiles(sourceDirectory!, files, packageFilePath, options);
        }

        private static void PackageDirectoryAsync(string sourcePath, string packageFilePath, PackageOptions? options)
        {
            var directoryInfo = new DirectoryInfo(sourcePath);
            // Files are gathered recursively from every subdirectory. Only files are enumerated,
            // so empty directories produce no entries.
            IEnumerable<FileInfo> files = directoryInfo.EnumerateFiles("*.*", SearchOption.AllDirectories);

            if (options?.Filter != null)
            {
                // The filter sees only the file name, not the relative path, so a given name is
                // included or excluded the same way in every subdirectory.
                files = files.Where(f => options.Filter(f.Name));
            }

            PackFiles(sourcePath, files, packageFilePath, options);
        }

        private static void PackFiles(
            string sourcePath,
            IEnumerable<FileInfo> files,
            string packageFilePath,
            PackageOptions? options)
        {
            options ??= new PackageOptions();
            // GetDirectoryName returns null for a root path. In that case no folder is created and
            // the temporary file goes to the system temp folder.
            var directoryInfo = Path.GetDirectoryName(packageFilePath);
            if (directoryInfo != null)
            {
                Directory.CreateDirectory(directoryInfo);
            }

            // The archive is built under a unique '.unconfirmed' name and copied over the target
            // only once it is complete, so a failure while zipping leaves an existing package
            // untouched.
            var tempPackageFilePath = Path.Combine(
                directoryInfo ?? Path.GetTempPath(), Guid.NewGuid() + ".unconfirmed");
            try
            {
                // Update mode creates the file when it is missing. Unlike Create mode, it also
                // lets an entry be opened again after writing, which EncryptAndZip needs in order
                // to read back the encrypted entry for signing.
                using (var archive = OpenZipArchiveToWrite(tempPackageFilePath))
                {
                    PackageMetadata? metadata = null;
                    if (options.Password != null)
                    {
                        metadata = EncryptAndZip(archive, sourcePath, files, options);
                    }
                    else
                    {
                        Zip(archive, sourcePath, files);
                    }

                    // Metadata is written when a password was given, because EncryptAndZip always
                    // returns metadata, or when CreateMetadataAlways asks for it on a plain
                    // package. In both cases the hint and the additional metadata are copied in.
                    if (options.CreateMetadataAlways || metadata != null)
                    {
                        metadata = CreateOrUpdateMetadata(metadata, options);
                    }

                    if (metadata != null)
                    {
                        CreateMetaDataFile(archive, options, metadata);
                    }
                }

                // The existing package's FileInfo is captured before the overwrite so that its
                // creation time can be restored on the replaced file.
                var existingFileInfo = File.Exists(packageFilePath)
                    ? new FileInfo(packageFilePath)
                    : null;

                File.Copy(tempPackageFilePath, packageFilePath, true);

                if (existingFileInfo != null)
                {
                    UpdateFileInfo(existingFileInfo, packageFilePath);
                }
            }
            finally
            {
                // Runs on success and on failure; after a successful copy the temporary file is
                // only a duplicate.
                DeleteFile(tempPackageFilePath);
            }
        }

        private static void UpdateFileInfo(FileInfo existingFileInfo, string newFile)
        {
            File.SetCreationTime(newFile, existingFileInfo.CreationTime);
        }

        private static void DeleteFile(string file)
        {
            // Errors are swallowed so that a failed cleanup in the finally block cannot replace an
            // exception thrown while the package was being built.
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch
            {
                // ignored
            }
        }

        private static PackageMetadata CreateOrUpdateMetadata(
            PackageMetadata? metadata,
            PackageOptions options)
        {
            if (metadata == null)
            {
                metadata = new PackageMetadata();
            }

            metadata.Hint = options.PasswordHint;
            metadata.AdditionalMetadata = options.AdditionalMetadata;
            return metadata;
        }

        private static void CreateMetaDataFile(
            ZipArchive zipArchive,
            PackageOptions options,
            PackageMetadata metadata)
        {
            // The metadata entry is stored without compression, under the name taken from the
            // options.
            using (var metadataStream = zipArchive
                .CreateEntry(options.MetadataFileName, CompressionLevel.NoCompression)
                .Open())
            {
                Serializer.Serialize(metadata, metadataStream, false);
            }
        }

        private static PackageMetadata EncryptAndZip(
            ZipArchive zipArchive,
            string sourcePath,
            IEnumerable<FileInfo> files,
            PackageOptions options)
        {
            // The whole content is first zipped into an in-memory archive, then encrypted into
            // this one outer entry, so memory use grows with the total size of the packed files.
            var packageFileZipArchiveEntry = zipArchive.CreateEntry(options.EncryptedPackageFileName);

            var packageMetadata = new PackageMetadata();
            var cryptoProvider = new CryptoProvider();

            using (var packageFileStream = packageFileZipArchiveEntry.Open())
            {
                using (var zipContentMemoryStream = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the inner archive writes its central
                    // directory into the memory stream without closing it, and the stream stays
                    // readable for encryption.
                    using (var contentZipArchive = new ZipArchive(zipContentMemoryStream, ZipArchiveMode.Create, true))
                    {
                        Zip(contentZipArchive, sourcePath, files);
                    }

                    // The encryption info returned here is kept in the metadata because decryption
                    // and signature checks need it later.
                    packageMetadata.EncryptionInfo = cryptoProvider.Encrypt(
                        zipContentMemoryStream,
                        packageFileStream,
                        options.Password!);
                }
            }

            // The encrypted entry is reopened after its write stream has closed, and the stored
            // ciphertext is read back to compute the signature together with the encryption info
            // and the password.
            using (var stream = packageFileZipArchiveEntry.Open())
            {
                packageMetadata.SignatureInfo = cryptoProvider.GenerateSignature(
                    stream,
                    packageMetadata.EncryptionInfo,
                    options.Password!);
            }

            return packageMetadata;
        }

        private static ZipArchive OpenZipArchiveToWrite(string packageFilePath)
        {
            return ZipFile.Open(packageFilePath, ZipArchiveMode.Update);
        }

        private static void Zip(
            ZipArchive archive,
            string sourcePath,
            IEnumerable<FileInfo> files)
        {
            files.ForEach(fileInfo =>
            {
                archive.CreateEntryFromFile(
                    fileInfo.FullName,
                    GetRelativePath(fileInfo.FullName, sourcePath));
            });
        }

        /// <summary>
        /// Example: folder C:\src and file C:\src\sub\a.dat. The full path of C:\src\. is C:\src,
        /// six characters long; the substring is \sub\a.dat, and trimming gives sub\a.dat. A folder
        /// with a trailing separator gives the same result.
        /// </summary>
        private static string GetRelativePath(string file, string folder)
        {
            return file
                .Substring(Path.GetFullPath(Path.Combine(folder, ".")).Length)
                .Trim(Path.DirectorySeparatorChar);
        }

        /// <inheritdoc />
        public bool Unpack(string packageFilePath, string targetDirectory, UnpackOptions? options = null)
        {
            if (packageFilePath == null) throw ArgumentNull(nameof(packageFilePath));
            if (targetDirectory == null) throw ArgumentNull(nameof(targetDirectory));
            if (!File.Exists(packageFilePath))
                throw ArgumentInvalid(nameof(packageFilePath), PackageErrors.FileSystemEntryNotFound);

            options ??= new UnpackOptions();
            return UnpackCore(packageFilePath, targetDirectory, options);
        }

        private bool UnpackCore(string packageFilePath, string targetDirectory,
            UnpackOptions options)
        {
            using (var zipArchive = OpenZipArchiveToRead(packageFilePath))
            {
                // Returns false without extracting when the metadata entry is missing and
                // UnpackIfMetadataPresent is false. Otherwise the presence of the encrypted entry
                // decides between plain and encrypted extraction.
                var hasMetaDataFileExist = HasMetaDataFileExist(zipArchive, options);
                if (!hasMetaDataFileExist && !options.UnpackIfMetadataPresent)
                {
                    return false;
                }
                if (!IsEncrypted(zipArchive, options))
                {
                    // A plain package without a metadata entry is treated as the legacy format.
                    if (!hasMetaDataFileExist)
                    {
                        ExtractLegacyFileToDirectory(zipArchive, targetDirectory);
                    }
                    else
                    {
                        ExtractToDirectory(zipArchive, targetDirectory, options);
                    }
                }
                else if (options.Password == null)
                {
                    // An encrypted package needs a password; without one this throws rather than
                    // returning false.
                    throw ArgumentInvalid(nameof(options), PackageErrors.PasswordCannotBeEmpty);
                }
                else
                {
                    try
                    {
                        // A wrong password or altered content surfaces as the signature error and
                        // becomes a false result. Other InvalidDataException messages, such as a
                        // missing metadata file or an entry escaping the target, still propagate.
                        DecryptAndExtract(zipArchive, targetDirectory, options);
                    }
                    catch (InvalidDataException ex) when (ex.Message == PackageErrors.InvalidSignatureOrPassword)
                    {
                        return false;
                    }
                }

                return true;
            }
        }        
        
        private void ExtractLegacyFileToDirectory(ZipArchive zipArchive, string targetDir)
        {
            var targetDirFullName = Directory.CreateDirectory(targetDir).FullName;
            // The trailing separator keeps a sibling such as C:\out2\x from passing the prefix
            // check against C:\out\.
            var targetRoot = targetDirFullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var contentFile in zipArchive.Entries)
            {
                // Example: an entry named ..\x.dat under C:\out resolves to C:\x.dat. That path
                // does not start with C:\out\, so the whole extraction stops with an exception.
                var contentFilePath = Path.GetFullPath(Path.Combine(targetDirFullName, contentFile.FullName));
                if (!contentFilePath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw InvalidData(PackageErrors.CorruptedPackageZipSlip);
                }
                // Entries matching neither a whitelisted name nor a whitelisted extension are
                // skipped silently. The test uses the resolved target file, so only its name and
                // extension count, not its folder.
                if (ValidateLegacyFile(new FileInfo(contentFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(contentFilePath) ?? throw new InvalidOperationException());
                    ExtractLegacyFile(contentFile,  contentFilePath);
                }
            }
        }

        private static void ExtractLegacyFile(
            ZipArchiveEntry contentFile,
            string contentFilePath)
        {
            // The entry is buffered completely in memory before anything is written to the target
            // file.
            using (var fileStream = new FileStream(contentFilePath, FileMode.Create, FileAccess.ReadWrite))
            using (var memoryStream = new MemoryStream())
            {
                using (var stream = contentFile.Open())
                {
                    stream.CopyTo(memoryStream);
                }

                memoryStream.Seek(0, SeekOrigin.Begin);
                // The content-types entry is copied unchanged; every other legacy file is
                // decrypted into the target.
                if (contentFilePath.EndsWith("[Content_Types].xml", StringComparison.OrdinalIgnoreCase))
                {
                    memoryStream.CopyTo(fileStream);
                    return;
                }

                LegacyCryptoProvider.DecryptStream(memoryStream, fileStream);
            }
        }

        private bool ValidateLegacyFile(FileInfo file)
        {
            // True when the file name equals any whitelisted name or the extension equals any
            // whitelisted extension. The extension test is nested in the name loop, so it relies
            // on the name list being non-empty.
            return _whiteListedFileNames.Any(f =>
                file.Name == f ||
                _whiteListedFileExtensions.Any(e => e.Equals(file.Extension, StringComparison.OrdinalIgnoreCase)));
        }

        private static ZipArchive OpenZipArchiveToRead(string packageFilePath)
        {
            return ZipFile.Open(packageFilePath, ZipArchiveMode.Read);
        }

        private static bool HasMetaDataFileExist(ZipArchive zipArchive, PackageOptionsBase options)
        {
            // Checks only that the entry exists; its contents are not read here.
            var zipArchiveEntry = zipArchive.GetEntry(options.MetadataFileName);
            return zipArchiveEntry != null;
        }

        private static bool IsEncrypted(ZipArchive zipArchive, PackageOptionsBase options)
        {
            var zipArchiveEntry = zipArchive.GetEntry(options.EncryptedPackageFileName);
            return zipArchiveEntry != null;
        }

        private static void ExtractToDirectory(
            ZipArchive zipArchive,
            string targetDir,
            UnpackOptions options)
        {
            var targetDirFullName = Directory.CreateDirectory(targetDir).FullName;
            var targetRoot = targetDirFullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var contentFile in zipArchive.Entries)
            {
                // The metadata entry belongs to the package itself and is never written to the
                // target.
                if (contentFile.FullName == options.MetadataFileName)
                {
                    continue;
                }

                var contentFilePath = Path.GetFullPath(
                    Path.Combine(targetDirFullName, contentFile.FullName));
                if (!contentFilePath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw InvalidData(PackageErrors.CorruptedPackageZipSlip);
                }

                var directoryName = Path.GetDirectoryName(contentFilePath);
                if (directoryName == null)
                {
                    continue;
                }

                // The directory is created before the filter runs, so an entry the filter excludes
                // can still leave an empty folder behind.
                Directory.CreateDirectory(directoryName);
                // Unpack filters receive the entry's full archive path, while pack filters receive
                // only the file name.
                if (options.Filter != null && !options.Filter(contentFile.FullName))
                {
                    continue;
                }

                ExtractToFile(contentFile, contentFilePath);
            }
        }

        private static void ExtractToFile(
            ZipArchiveEntry source,
            string targetPath)
        {
            // An existing file at the target path is overwritten.
            source.ExtractToFile(targetPath, true);
        }

        private static void DecryptAndExtract(
            ZipArchive zipArchive,
            string targetDir,
            UnpackOptions options)
        {
            // Metadata is read and the signature checked before anything is decrypted or written,
            // so a wrong password fails before the target directory is touched. UnpackCore has
            // already confirmed that the encrypted entry exists.
            var metadata = ReadMetadata(zipArchive, options);
            var zipArchiveEntry = zipArchive.GetEntry(options.EncryptedPackageFileName);
            VerifySignature(zipArchiveEntry, metadata, options);
            DecryptAndExtract(zipArchiveEntry, metadata, targetDir, options);
        }

        private static PackageMetadata ReadMetadata(ZipArchive zipArchive, UnpackOptions options)
        {
            var metadataFile = zipArchive.GetEntry(options.MetadataFileName);
            if (metadataFile == null)
            {
                throw InvalidData(PackageErrors.MetadataFileMissing);
            }

            using (var metadataStream = metadataFile.Open())
            {
                var metadata = Serializer.Deserialize<PackageMetadata>(metadataStream);
                // Both EncryptionInfo and SignatureInfo are required. Metadata that lacks either
                // one, or that deserializes to null, is rejected as empty.
                if (metadata?.EncryptionInfo == null || metadata.SignatureInfo == null)
                {
                    throw InvalidData(PackageErrors.MetadataEmpty);
                }

                return metadata;
            }
        }

        private static void VerifySignature(
            ZipArchiveEntry entry,
            PackageMetadata metadata,
            UnpackOptions options)
        {
            using (var entryStream = entry.Open())
            {
                var cryptoProvider = new CryptoProvider();
                if (!cryptoProvider.ValidateSignature(
                    entryStream,
                    options.Password!,
                    metadata.EncryptionInfo,
                    metadata.SignatureInfo))
                {
                    // This exact message is what UnpackCore catches and turns into a false result.
                    throw InvalidData(PackageErrors.InvalidSignatureOrPassword);
                }
            }
        }

        private static void DecryptAndExtract(
            ZipArchiveEntry entry,
            PackageMetadata metadata,
            string targetDir,
            UnpackOptions options)
        {
            using (entry.Open())
            {
                var cryptoProvider = new CryptoProvider();
                // The decrypted inner zip is held entirely in memory. It is then extracted with
                // the same path check and filter as a plain package.
                using (var decryptedStream = new MemoryStream())
                {
                    using (var stream = entry.Open())
                    {
                        cryptoProvider.Decrypt(
                            stream,
                            decryptedStream,
                            metadata.EncryptionInfo,
                            options.Password!);
                    }

                    using (var zipArchive = new ZipArchive(decryptedStream, ZipArchiveMode.Read, true))
                    {
                        ExtractToDirectory(zipArchive, targetDir, options);
                    }
                }
            }
        }

        private static Exception InvalidData(string error)
        {
            return new InvalidDataException(error);
        }

        /// <inheritdoc />
        public void VerifyPackageIntegrity(string filePath, UnpackOptions? options = null)
        {
            if (filePath == null) throw ArgumentNull(nameof(filePath));
            if (!File.Exists(filePath))
                throw ArgumentInvalid(nameof(filePath), PackageErrors.FileSystemEntryNotFound);

            options ??= new UnpackOptions();

            using (var zipArchive = OpenZipArchiveToRead(filePath))
            {
                // Metadata is read before the encrypted entry is looked up, so a package without
                // metadata reports MetadataFileMissing rather than PackageNotEncrypted.
                var metadata = ReadMetadata(zipArchive, options);
                var zipArchiveEntry = zipArchive.GetEntry(options.EncryptedPackageFileName);

                if (zipArchiveEntry == null)
                {
                    throw InvalidData(PackageErrors.PackageNotEncrypted);
                }

                // Only the signature is checked; nothing is decrypted or extracted, and a failure
                // throws instead of returning false.
                VerifySignature(zipArchiveEntry, metadata, options);
            }
        }

        /// <inheritdoc />
        public PackageInfo GetPackageInfo(string packageFilePath, UnpackOptions? options = null)
        {
            if (packageFilePath == null) throw ArgumentNull(nameof(packageFilePath));
            if (!File.Exists(packageFilePath))
                throw ArgumentInvalid(nameof(packageFilePath), PackageErrors.FileSystemEntryNotFound);

            // These defaults describe an unencrypted package with an empty hint. They are returned
            // when either the metadata entry or the encrypted entry is missing.
            var packageInfo = new PackageInfo
            {
                PasswordHint = string.Empty,
            };

            options ??= new UnpackOptions();
            using (var zipArchive = OpenZipArchiveToRead(packageFilePath))
            {
                if (!HasMetaDataFileExist(zipArchive, options) ||
                    !IsEncrypted(zipArchive, options))
                {
                    return packageInfo;
                }

                var metadata = ReadMetadata(zipArchive, options);
                // The stored hint is copied unchanged, so a package created without a hint can
                // yield null despite the empty default.
                packageInfo.PasswordHint = metadata.Hint!;
                packageInfo.IsEncrypted = true;
                return packageInfo;
            }
        }
    }
}
