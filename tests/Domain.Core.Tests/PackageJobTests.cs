/*
 * Drives the package service end to end in the fixture folder. It builds a small source tree
 * (Project.dat plus Sub/Variables.db), packs it with or without a password, and checks package
 * info, integrity checks and unpacking. It also corrupts one encrypted byte, and hand-builds a
 * legacy zip whose entries are encrypted by LegacyEncrypt. Unpack reports failure by returning
 * false, while VerifyPackageIntegrity throws InvalidDataException.
 */
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Domain.Core.PackageManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Packages: create, unpack, package info, integrity (a tampered package refused), legacy packages decrypted.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class PackageJobTests
    {
        private readonly DomainFixture _fixture;
        private readonly IPackageService _packageService;

        public PackageJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            _packageService = fixture.Get<IPackageService>();
        }

        [Fact]
        public void AnEncryptedPackageIsCreatedReadAndUnpackedWithItsPasswordOnly()
        {
            var source = CreateSource("Encrypted");
            var package = Path.Combine(_fixture.Folder, "Encrypted.pkg");
            var target = Path.Combine(_fixture.Folder, "Encrypted.out");

            _packageService.CreatePackage(source, package, new PackageOptions { Password = Secure("pw"), PasswordHint = "hint" });
            var info = _packageService.GetPackageInfo(package);
            // The integrity check with the right password must not throw.
            _packageService.VerifyPackageIntegrity(package, new UnpackOptions { Password = Secure("pw") });

            Assert.True(info.IsEncrypted);
            Assert.Equal("hint", info.PasswordHint);
            // A wrong password returns false and writes nothing, so not even the Sub folder
            // appears in the target.
            Assert.False(_packageService.Unpack(package, target, new UnpackOptions { Password = Secure("other") }));
            Assert.False(Directory.Exists(Path.Combine(target, "Sub")));
            Assert.True(_packageService.Unpack(package, target, new UnpackOptions { Password = Secure("pw") }));
            Assert.Equal("settings", File.ReadAllText(Path.Combine(target, "Project.dat")));
            Assert.Equal("variables", File.ReadAllText(Path.Combine(target, "Sub", "Variables.db")));
        }

        [Fact]
        public void APlainPackageUnpacksWithoutAPasswordThroughItsFilter()
        {
            var source = CreateSource("Plain");
            var package = Path.Combine(_fixture.Folder, "Plain.pkg");
            var target = Path.Combine(_fixture.Folder, "Plain.out");

            // CreateMetadataAlways asks for metadata even though no password is set.
            _packageService.CreatePackage(source, package, new PackageOptions { CreateMetadataAlways = true });
            var info = _packageService.GetPackageInfo(package);

            Assert.False(info.IsEncrypted);
            // The filter gets each entry name, and only names ending in ".dat" are extracted.
            Assert.True(_packageService.Unpack(package, target, new UnpackOptions { Filter = name => name.EndsWith(".dat") }));
            Assert.True(File.Exists(Path.Combine(target, "Project.dat")));
            Assert.False(File.Exists(Path.Combine(target, "Sub", "Variables.db")));
            // The metadata entry is not written to the target.
            Assert.False(File.Exists(Path.Combine(target, "_metadata")));
        }

        [Fact]
        public void ATamperedPackageIsRefused()
        {
            var package = Path.Combine(_fixture.Folder, "Tampered.pkg");
            _packageService.CreatePackage(CreateSource("Tampered"), package, new PackageOptions { Password = Secure("pw") });
            // Update mode lets the entry be changed in place inside the existing archive.
            using (var archive = ZipFile.Open(package, ZipArchiveMode.Update))
            using (var stream = archive.GetEntry("EncryptedPackage").Open())
            {
                var first = stream.ReadByte();
                stream.Position = 0;
                // XOR with 0xFF flips all eight bits, so the written byte always differs from the
                // original: for example, 0x12 becomes 0xED.
                stream.WriteByte((byte)(first ^ 0xFF));
            }

            var integrity = Assert.Throws<InvalidDataException>(
                () => _packageService.VerifyPackageIntegrity(package, new UnpackOptions { Password = Secure("pw") }));
            // The message is the shared PackageErrors constant, whether the signature or the
            // password is at fault.
            Assert.Equal(PackageErrors.InvalidSignatureOrPassword, integrity.Message);
            // Unpack does not throw on the tampered package; it returns false.
            Assert.False(_packageService.Unpack(package, Path.Combine(_fixture.Folder, "Tampered.out"), new UnpackOptions { Password = Secure("pw") }));
        }

        [Fact]
        public void ALegacyPackageIsDecryptedFileByFile()
        {
            var package = Path.Combine(_fixture.Folder, "Legacy.pkg");
            var target = Path.Combine(_fixture.Folder, "Legacy.out");
            // The legacy zip is built by hand: only Project.dat is encrypted, while the
            // content-types part and Notes.txt are stored in plain form.
            using (var archive = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                Write(archive, "Project.dat", LegacyEncrypt(Encoding.UTF8.GetBytes("legacy settings")));
                Write(archive, "[Content_Types].xml", Encoding.UTF8.GetBytes("<Types />"));
                Write(archive, "Notes.txt", Encoding.UTF8.GetBytes("not whitelisted"));
            }

            // Without UnpackIfMetadataPresent, this package is refused.
            Assert.False(_packageService.Unpack(package, target));
            Assert.True(_packageService.Unpack(package, target, new UnpackOptions { UnpackIfMetadataPresent = true }));
            Assert.Equal("legacy settings", File.ReadAllText(Path.Combine(target, "Project.dat")));
            Assert.Equal("<Types />", File.ReadAllText(Path.Combine(target, "[Content_Types].xml")));
            // Notes.txt is not extracted, while Project.dat is decrypted and the content-types
            // file is copied as is.
            Assert.False(File.Exists(Path.Combine(target, "Notes.txt")));
        }

        /// <summary>
        /// A file of a legacy package: the codec header, then the deflated content under Triple DES (the legacy
        /// format's own key and vector).
        /// </summary>
        private static byte[] LegacyEncrypt(byte[] content)
        {
            byte[] header = { 0x5D, 0x33, 0x75, 0x55, 0xBD, 0x4C, 0x58, 0xC8, 0xE7, 0x7F };
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
            byte[] vector = { 0x5F, 0x15, 0x2C, 0xFA, 0x70, 0x49, 0x72, 0x9B };
            // The header goes to output directly, so it stays unencrypted in front of the cipher
            // text.
            using var output = new MemoryStream();
            output.Write(header);
            using (var tripleDes = TripleDES.Create())
            using (var crypto = new CryptoStream(output, tripleDes.CreateEncryptor(key, vector), CryptoStreamMode.Write, true))
            using (var deflate = new DeflateStream(crypto, CompressionMode.Compress))
            {
                // Dispose order matters: disposing the deflate stream flushes the last compressed
                // bytes into the cipher, and disposing the CryptoStream then writes the final
                // padded block.
                deflate.Write(content);
            }

            return output.ToArray();
        }

        private static void Write(ZipArchive archive, string name, byte[] content)
        {
            using var stream = archive.CreateEntry(name).Open();
            stream.Write(content);
        }

        /// <summary>
        /// The source has one file at the root and one in the Sub folder. The tests check both
        /// files, or their absence, after unpacking.
        /// </summary>
        private string CreateSource(string name)
        {
            var source = Path.Combine(_fixture.Folder, name + ".src");
            Directory.CreateDirectory(Path.Combine(source, "Sub"));
            File.WriteAllText(Path.Combine(source, "Project.dat"), "settings");
            File.WriteAllText(Path.Combine(source, "Sub", "Variables.db"), "variables");
            return source;
        }

        /// <summary>
        /// The service takes passwords only as SecureString, so this copies the text one character
        /// at a time.
        /// </summary>
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }

            return secure;
        }
    }
}
