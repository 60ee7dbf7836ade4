// Stand-in for the native transfer core's Helper: where the build tools keep a target OS's files, the sizes of
// files and folders in bytes and in target blocks, and the totals of a kheader.xml.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using TransferManagerInterface;

public static class Helper
{
    /// <summary>
    /// Folder of the build tools; TransferManager.Initialize sets it.
    /// </summary>
    public static string BuildToolsPath { get; set; } = AppContext.BaseDirectory;

    /// <summary>
    /// The files of one target OS (its "tmlver", its kernel list) sit in a folder named after it.
    /// </summary>
    public static string GetTMLFilesPath(string targetOS)
    {
        return Path.Combine(BuildToolsPath, targetOS);
    }

    public static string GetKernelListfile(TargetOS osType)
    {
        return Path.Combine(GetTMLFilesPath(osType.ToString()), "list");
    }

    /// <summary>
    /// The stand-in gives every target's file system 4 KiB blocks.
    /// </summary>
    public static int GetTargetBlockSize(TargetOS osType)
    {
        return 4096;
    }

    public static int GetFileByteSize(FileInfo file)
    {
        return (int)file.Length;
    }

    /// <summary>
    /// Blocks the file takes: its length rounded up to whole blocks.
    /// </summary>
    public static int GetFileBlockSize(FileInfo file, int blockSize)
    {
        return (int)((file.Length + blockSize - 1) / blockSize);
    }

    /// <summary>
    /// Bytes of every file in the folder and its subfolders.
    /// </summary>
    public static long GetFolderByteSize(string folder)
    {
        long size = 0;
        foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories))
            size += file.Length;
        return size;
    }

    public static long GetFolderBlockSize(string folder, int blockSize)
    {
        long blocks = 0;
        foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories))
            blocks += GetFileBlockSize(file, blockSize);
        return blocks;
    }

    /// <summary>
    /// Where the target mounts its USB and SD storage.
    /// </summary>
    public static void GetExternalStoragePath(TargetOS osType, string sourcePath, out string usbPath, out string sdPath)
    {
        usbPath = "/mnt/usb";
        sdPath = "/mnt/sd";
    }

    /// <summary>
    /// Reads a kheader.xml: returns its list file, with the byte and block totals.
    /// </summary>
    public static string GetHeader(string headerFile, out int byteSize, out int blockSize)
    {
        XmlDocument document = new XmlDocument();
        document.Load(headerFile);
        XmlElement header = document.DocumentElement;
        byteSize = int.Parse(header["byte"].InnerText, CultureInfo.InvariantCulture);
        blockSize = int.Parse(header["block"].InnerText, CultureInfo.InvariantCulture);
        return header["file"].InnerText;
    }
}
