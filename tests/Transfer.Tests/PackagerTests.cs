/*
 * Checks what Packager writes to disk. CreateTransferList writes a transfer list and a kheader.xml
 * that describes the kernel files, CopyAndAssembleFiles copies one folder over another, and a
 * project over the target's limit is refused. Each test builds its input under its own temporary
 * folder, and Packager.Init is called before CreateTransferList in both tests that build a list.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using TransferManagerInterface;
using Xunit;

namespace Transfer.Tests
{
    // Packager hashes with one shared MD5, so its users run one at a time.
    [Collection("Packager")]
    public class PackagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder, and Dispose
        /// then deletes it with all its contents.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("packager").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        private string Write(string path, string text)
        {
            string file = Path.Combine(_root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// Lowercase hex of the whole file's MD5 is the form the list lines carry, so entries can
        /// be matched as exact strings.
        /// </summary>
        private static string Md5(string file) => Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file)));

        [Fact]
        public void BuildsTransferListAndKernelHeaderForProjectFolder()
        {
            Packager.Init();
            string main = Write("project/application/main.luac", "print(1)");
            string level = Write("project/application/level.conf", "level=1");
            string recipe = Write("project/data/recipe.csv", "a,b");
            // These 5000 bytes plus the 9 of chrootfs.sh give the header's 5009. In 4096-byte
            // blocks that is two blocks for this file and one for the script, so 3.
            string kernel = Write("kernel/BOOTOS0A.SYS", new string('k', 5000));
            Write("kernel/chrootfs.sh", "#!/bin/sh");

            Assert.Equal(CommunicationStatus.Successful, Packager.CreateTransferList(TargetOS.telrenia_zenzai,
                Path.Combine(_root, "project/application"), Path.Combine(_root, "kernel"), Path.Combine(_root, "out"), Path.Combine(_root, "temp"), out string listFile));

            // kheader.xml: bytes and 4 KiB blocks of the kernel files, and the kernel list they are in.
            XElement header = XDocument.Load(Path.Combine(_root, "temp", "kheader.xml")).Root;
            Assert.Equal("5009", header.Element("byte").Value);
            Assert.Equal("3", header.Element("block").Value);
            string kernelList = header.Element("file").Value;
            string[] kernelLines = File.ReadAllLines(kernelList);
            // A kernel line gives the source path, the path under /tmp on the target, the size and
            // the MD5. The script's line, which comes last, has a different form.
            Assert.Contains($"{kernel},/tmp/BOOTOS0A.SYS,5000,{Md5(kernel)}", kernelLines);
            Assert.Equal("/tmp/chrootfs.sh,KERNEL,240", kernelLines[^1]);

            string[] lines = File.ReadAllLines(listFile);
            // The first four lines are fixed, and the third repeats the header's byte and block
            // counts together with the kernel list's path.
            Assert.Equal(new[] { "15,2,./", "0,0,", $"5009,3,{kernelList}", "./" }, lines[..4]);
            Assert.Contains($"{main},application/main.luac,8,{Md5(main)}", lines);
            Assert.Contains($"{recipe},data/recipe.csv,3,{Md5(recipe)}", lines);
            // level.conf comes after the other project files, then xfile with its own size and MD5.
            string xfile = Path.Combine(_root, "project/application/xfile");
            // Packaging creates xfile itself, so its size is read from disk after the call.
            Assert.Equal(new[] { $"{level},application/level.conf,7,{Md5(level)}", $"{xfile},application/xfile,{new FileInfo(xfile).Length},{Md5(xfile)}" }, lines[^2..]);
            // xfile lists project files too, but with the source path left empty before the first
            // comma.
            Assert.Contains($",application/main.luac,8,{Md5(main)}", File.ReadAllLines(xfile));
        }

        [Fact]
        public void CopyWithOverwriteReplacesOlderFiles()
        {
            Write("source/main.luac", "new");
            string old = Write("dest/main.luac", "old");

            // An empty string means success, and with overwrite on, the existing dest file takes
            // the source's text.
            Assert.Equal(string.Empty, Packager.CopyAndAssembleFiles(Path.Combine(_root, "source"), Path.Combine(_root, "dest"), true, false));
            Assert.Equal("new", File.ReadAllText(old));
        }

        [Fact]
        public void RefusesProjectOverTargetLimit()
        {
            Packager.Init();
            string application = Path.Combine(_root, "project/application");
            Directory.CreateDirectory(application);
            // SetLength makes the file one byte over the kanpai limit without writing any content.
            using (FileStream movie = File.Create(Path.Combine(application, "movie.bin")))
                movie.SetLength(Packager.ProjectMaxTheoricByteSize[TargetOS.telrenia_kanpai] + 1);

            Assert.Equal(CommunicationStatus.ProjectSizeExceedMax, Packager.CreateTransferList(TargetOS.telrenia_kanpai,
                application, null, Path.Combine(_root, "out"), Path.Combine(_root, "temp"), out string listFile));
            Assert.Null(listFile);
            // The project is rejected before the output folder is created, and no list path comes
            // back.
            Assert.False(Directory.Exists(Path.Combine(_root, "out")));
        }
    }
}
