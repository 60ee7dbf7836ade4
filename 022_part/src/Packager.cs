/*
 * Builds the comma-separated transfer lists that describe which files go to a target device, with
 * their sizes and MD5 hashes. Init must run first: it creates the shared MD5 hasher and fills the
 * static tables that map kernel file roles to file names per target and give each target's byte
 * limit. CreateTransferList checks the project size against that limit and can have
 * UpdateKernelTransferList write a kernel list and kheader.xml into the temp folder. It then has
 * UpdateProjectTransferList walk the folders beside the project to write the main list and the
 * xfile manifest. CopyAndAssembleFiles is a separate helper that copies the top-level files of one
 * folder into another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;
using TransferManagerInterface;

/// <summary>
/// Holds the file tables and list builders as static members; an instance carries no state, and
/// disposing one only suppresses finalization.
/// </summary>
public class Packager : IDisposable
{
    /// <summary>
    /// Roles a file can play in a kernel package; each table below maps a subset of these roles to
    /// the file name looked for in the kernel folder.
    /// </summary>
    public enum KernelFileTypes
    {
        bootloader,
        bootdata,
        rawdata,
        pivot,
        kernel,
        updater,
        updaterconfig,
        thirdparty,
        driverinstaller,
        ipctype32,
        ipctype64,
        licensemanager,
        vcredist_x86_2017,
    }

    /// <summary>
    /// Maps six roles to the type label written after the file path in install commands, and gives
    /// the KERNEL label used in the pivot command; a lookup of a role not listed here would throw
    /// KeyNotFoundException, and the kernel code makes these lookups only for non-Windows roles.
    /// </summary>
    public static Dictionary<KernelFileTypes, string> KernelFileTypeNames;

    /// <summary>
    /// Kernel files for the kanpai target; the other non-Windows tables below differ from it only
    /// in the bootloader and kernel names, and the updater entry of each is the program that the
    /// install lines run.
    /// </summary>
    public static Dictionary<KernelFileTypes, string> KernelFilesKanpai;

    public static Dictionary<KernelFileTypes, string> KernelFilesZenzai;

    public static Dictionary<KernelFileTypes, string> KernelFilesNewPuppy;

    public static Dictionary<KernelFileTypes, string> KernelFilesLT4000;

    /// <summary>
    /// Windows kernel files; this table has no pivot, kernel or boot entries, so
    /// UpdateKernelTransferList writes only copy lines for them plus one run line for Updater.exe.
    /// </summary>
    public static Dictionary<KernelFileTypes, string> KernelFilesWindows;

    public static Dictionary<KernelFileTypes, string> KernelFilesAurora;

    public static Dictionary<KernelFileTypes, string> KernelFilesAurora22;

    /// <summary>
    /// Largest project folder size in bytes per target, checked in CreateTransferList; a negative
    /// value (Windows) turns the check off, and a target absent from the map is not checked at all.
    /// </summary>
    public static Dictionary<TargetOS, int> ProjectMaxTheoricByteSize;

    /// <summary>
    /// One hasher shared by every list builder and reused for each file hash in turn, so Init must
    /// have run before any of them.
    /// </summary>
    private static MD5 md5hasher;

    public Packager()
    {
    }

    static Packager()
    {
    }

    /// <summary>
    /// Must be called before any list is built, since the tables and the hasher are null until
    /// then; calling it again replaces them with fresh instances.
    /// </summary>
    public static void Init()
    {
        Packager.md5hasher = MD5.Create();
        Packager.KernelFileTypeNames = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "updater" },
            { KernelFileTypes.bootloader, "BOOTLOADER" },
            { KernelFileTypes.bootdata, "BOOT-DATA" },
            { KernelFileTypes.rawdata, "RAW-DATA" },
            { KernelFileTypes.pivot, "pivot" },
            { KernelFileTypes.kernel, "KERNEL" }
        };
        Packager.KernelFilesKanpai = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD06.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS06.SYS" }
        };
        Packager.KernelFilesZenzai = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD0A.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS0A.SYS" }
        };
        Packager.KernelFilesNewPuppy = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD0B.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS0B.SYS" }
        };
        Packager.KernelFilesLT4000 = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS.SYS" }
        };
        Packager.KernelFilesAurora = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD0C.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS0C.SYS" }
        };
        Packager.KernelFilesAurora22 = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.updater, "readme" },
            { KernelFileTypes.bootloader, "BOOTLD0E.SYS" },
            { KernelFileTypes.bootdata, "boot_data.img" },
            { KernelFileTypes.rawdata, "raw_data.img" },
            { KernelFileTypes.pivot, "chrootfs.sh" },
            { KernelFileTypes.kernel, "BOOTOS0E.SYS" }
        };
        Packager.KernelFilesWindows = new Dictionary<KernelFileTypes, string>()
        {
            { KernelFileTypes.thirdparty, "vcredist_x86.exe" },
            { KernelFileTypes.vcredist_x86_2017, "vcredist_x86_2017.exe" },
            { KernelFileTypes.driverinstaller, "DriverInstaller.exe" },
            { KernelFileTypes.ipctype32, "IPCType_Imagine32.sys" },
            { KernelFileTypes.ipctype64, "IPCType_Imagine64.sys" },
            { KernelFileTypes.licensemanager, "LicenseManagerSetup.exe" },
            { KernelFileTypes.updaterconfig, "upgradetarget.lst" },
            { KernelFileTypes.updater, "Updater.exe" }
        };
        Packager.ProjectMaxTheoricByteSize = new Dictionary<TargetOS, int>()
        {
            { TargetOS.telrenia_kanpai, 30408704 },
            { TargetOS.telrenia_zenzai, 268435456 },
            { TargetOS.telrenia_newpuppy, 30408704 },
            { TargetOS.telrenia_Windows, -1 },
            { TargetOS.telrenia_lt4000, 30408704 },
            { TargetOS.telrenia_aurora, 30408704 },
            { TargetOS.telrenia_aurora22, 30408704 }
        };
    }

    /// <summary>
    /// Copies each file directly in sourceFolder, not its subfolders, into destFolder, replacing
    /// existing files only when overwrite is true. Both folders must already exist, otherwise the
    /// error code string is returned and nothing is copied; an empty string means the copy loop
    /// ran.
    /// </summary>
    public static string CopyAndAssembleFiles(string sourceFolder, string destFolder, bool overwrite, bool recursive)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(sourceFolder);
        if (!directoryInfo.Exists)
        {
            return "SYS00015";
        }
        if (!(new DirectoryInfo(destFolder)).Exists)
        {
            return "SYS00015";
        }
        FileInfo[] files = directoryInfo.GetFiles();
        for (int i = 0; i < files.Length; i++)
        {
            FileInfo fileInfo = files[i];
            // A file that fails to copy is skipped and the loop goes on, so the caller gets no
            // report of which files were left out.
            try
            {
                fileInfo.CopyTo(Path.Combine(destFolder, fileInfo.Name), overwrite);
            }
            catch
            {
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds the transfer list of the project in sourcePath into outputPath ("list", with "xfile" in sourcePath)
    /// and gives its path in listFile. When kernelPath is given, the kernel files there are listed first, with their
    /// kheader.xml, in userTempPath. A project over the target's byte limit is refused with ProjectSizeExceedMax and
    /// nothing is written.
    /// </summary>
    public static CommunicationStatus CreateTransferList(TargetOS osType, string sourcePath, string kernelPath, string outputPath, string userTempPath, out string listFile)
    {
        int maxByteSize;
        listFile = null;
        // Example: for kanpai the limit is 30408704, so a source folder of 30408705 bytes is
        // refused before anything is written, while for Windows the stored -1 fails the
        // non-negative test and any size passes.
        if (Packager.ProjectMaxTheoricByteSize.TryGetValue(osType, out maxByteSize) && maxByteSize >= 0 && Helper.GetFolderByteSize(sourcePath) > maxByteSize)
        {
            return CommunicationStatus.ProjectSizeExceedMax;
        }
        string kernelList = string.Empty;
        string kernelHeader = string.Empty;
        // With no kernel folder the kernel list and header stay empty, and
        // UpdateProjectTransferList is told to leave the kernel summary row as its 0,0
        // placeholder.
        if (!string.IsNullOrEmpty(kernelPath))
        {
            kernelList = UpdateKernelTransferList(osType, true, kernelPath, userTempPath, out kernelHeader);
        }
        // The output folder must exist before the list file is appended to it; CreateDirectory
        // does nothing if it is already there.
        Directory.CreateDirectory(outputPath);
        // System parts are left out (false and empty strings), and passing "data" as the
        // replacement for a leading "data" keeps such relative paths unchanged.
        listFile = UpdateProjectTransferList(osType, sourcePath, outputPath, userTempPath, false, !string.IsNullOrEmpty(kernelPath), string.Empty, kernelList, string.Empty, kernelHeader, "data");
        return CommunicationStatus.Successful;
    }

    public static string CreateBackupFile(TargetInfo targetInfo, string tempPath, string appPath, string systemPath, string kernelPath)
    {
        return string.Empty;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void ReleaseManagedResources()
    {
        GC.SuppressFinalize(this);
    }

    private void ReleaseUnmanagedResources()
    {
    }

    /// <summary>
    /// With isBuilt true, writes the kernel list and kheader.xml into userTempPath and returns the
    /// list path; with isBuilt false it writes nothing, leaves headerFile empty and returns the
    /// path Helper.GetKernelListfile gives for the target. Only table entries that exist as files
    /// in sourcePath are listed.
    /// </summary>
    private static string UpdateKernelTransferList(TargetOS osType, bool isBuilt, string sourcePath, string userTempPath, out string headerFile)
    {
        headerFile = string.Empty;
        Dictionary<KernelFileTypes, string> kernelFiles = null;
        FileInfo fileInfo;
        string kernelListfile = Helper.GetKernelListfile(osType);
        XmlDocument xmlDocument = null;
        List<string> lines = new List<string>();
        int totalByteSize = 0;
        int totalBlockSize = 0;
        XmlElement headerElement;
        object[] lineFields;
        XmlElement valueElement;
        string typeName;
        FileStream fileStream;
        string installCommand;
        string updaterFile;
        string remountLine;
        string targetFile;
        string md5;
        string kernelCommandLine;
        string sourceFile;
        // Block size of the target's storage, used to turn each file's size into a block count for
        // the header totals.
        int targetBlockSize = Helper.GetTargetBlockSize(osType);
        // Only the seven targets below choose a table; for any other value kernelFiles stays null.
        switch (osType)
        {
            case TargetOS.telrenia_kanpai:
                {
                    kernelFiles = Packager.KernelFilesKanpai;
                    break;
                }
            case TargetOS.telrenia_zenzai:
                {
                    kernelFiles = Packager.KernelFilesZenzai;
                    break;
                }
            case TargetOS.telrenia_newpuppy:
                {
                    kernelFiles = Packager.KernelFilesNewPuppy;
                    break;
                }
            case TargetOS.telrenia_Windows:
                {
                    kernelFiles = Packager.KernelFilesWindows;
                    break;
                }
            case TargetOS.telrenia_lt4000:
                {
                    kernelFiles = Packager.KernelFilesLT4000;
                    break;
                }
            case TargetOS.telrenia_aurora:
                {
                    kernelFiles = Packager.KernelFilesAurora;
                    break;
                }
            case TargetOS.telrenia_aurora22:
                {
                    kernelFiles = Packager.KernelFilesAurora22;
                    break;
                }
        }
        if (isBuilt)
        {
            // The built list replaces the default path, and any earlier list there is deleted
            // because lines are appended at the end rather than overwritten.
            kernelListfile = Path.Combine(userTempPath, "list").Replace("\\", "/");
            if (File.Exists(kernelListfile))
            {
                File.Delete(kernelListfile);
            }
            // Empty until the pivot entry is met; the kernel entry later writes whatever it holds
            // as its own command line.
            kernelCommandLine = string.Empty;
            foreach (KeyValuePair<KernelFileTypes, string> kernelFile in kernelFiles)
            {
                sourceFile = Path.Combine(sourcePath, kernelFile.Value);
                if (File.Exists(sourceFile))
                {
                    fileInfo = new FileInfo(sourceFile);
                    // Totals count each existing file once, including one that the check below
                    // leaves out of the list.
                    totalByteSize = totalByteSize + Helper.GetFileByteSize(fileInfo);
                    totalBlockSize = totalBlockSize + Helper.GetFileBlockSize(fileInfo, targetBlockSize);
                    // A file whose full path ends with the list path is counted in the totals but
                    // not hashed or listed.
                    if (!fileInfo.FullName.EndsWith(kernelListfile))
                    {
                        fileStream = File.OpenRead(fileInfo.FullName);
                        // Hash bytes become lowercase hex without dashes: bytes AB 01 give "AB-01"
                        // from BitConverter and "ab01" after Replace and ToLower.
                        md5 = BitConverter.ToString(Packager.md5hasher.ComputeHash(fileStream)).Replace("-", string.Empty).ToLower();
                        fileStream.Close();
                        if (kernelFiles != null)
                        {
                            // Each file is copied to /tmp on the target; Path.Combine may join
                            // with a backslash on Windows, which the Replace turns into
                            // "/tmp/name".
                            targetFile = Path.Combine("/tmp", fileInfo.Name).Replace("\\", "/");
                            lineFields = new object[] { fileInfo.FullName.Replace("\\", "/"), targetFile, null, null };
                            lineFields[2] = fileInfo.Length.ToString();
                            lineFields[3] = md5;
                            // Copy line: source path, target path, length in bytes and hash, e.g.
                            // "C:/k/BOOTLD06.SYS,/tmp/BOOTLD06.SYS,1234,ab01".
                            lines.Add(string.Format("{0},{1},{2},{3}", lineFields));
                            KernelFileTypes key = kernelFile.Key;
                            // After the copy line the role picks an extra line: pivot builds the
                            // kernel command, updater gets a run line only on Windows, and other
                            // roles get an install line only off Windows.
                            if (key != Packager.KernelFileTypes.pivot)
                            {
                                if (key != Packager.KernelFileTypes.updater)
                                {
                                    if (osType != TargetOS.telrenia_Windows)
                                    {
                                        typeName = Packager.KernelFileTypeNames[kernelFile.Key];
                                        installCommand = kernelFiles[Packager.KernelFileTypes.updater];
                                        if (kernelFile.Key != Packager.KernelFileTypes.kernel)
                                        {
                                            // Install line runs the table's updater entry from
                                            // /tmp with the file and its label, e.g. for kanpai's
                                            // bootloader "/tmp/readme,/tmp/BOOTLD06.SYS
                                            // BOOTLOADER,".
                                            string[] installLineFields = new string[] { Path.Combine("/tmp", installCommand).Replace("\\", "/"), string.Concat(targetFile, " ", typeName), string.Empty };
                                            lines.Add(string.Format("{0},{1},{2}", installLineFields));
                                        }
                                        else
                                        {
                                            // The kernel's line is the pivot command built
                                            // earlier, e.g. "/tmp/chrootfs.sh,KERNEL,240"; pivot
                                            // is added before kernel in every non-Windows table,
                                            // and if kernel were visited first an empty line would
                                            // be written here.
                                            lines.Add(kernelCommandLine);
                                        }
                                    }
                                }
                                else if (osType == TargetOS.telrenia_Windows)
                                {
                                    updaterFile = kernelFiles[Packager.KernelFileTypes.updater];
                                    // Windows updater is named without a folder and with an empty
                                    // second field, giving "Updater.exe,,150".
                                    string[] updaterLineFields = new string[] { updaterFile.Replace("\\", "/"), string.Empty, "150" };
                                    lines.Add(string.Format("{0},{1},{2}", updaterLineFields));
                                }
                            }
                            else
                            {
                                // Pivot gets no install line; it only sets the kernel command that
                                // names the pivot script in /tmp with the KERNEL label.
                                kernelCommandLine = string.Format("{0},{1},{2}", targetFile, Packager.KernelFileTypeNames[Packager.KernelFileTypes.kernel], "240");
                                if (osType == TargetOS.telrenia_zenzai)
                                {
                                    // Only zenzai gets a remount line, written right after the
                                    // pivot's copy line.
                                    remountLine = string.Format("{0},{1},{2}", targetFile, "remount", "240");
                                    lines.Add(remountLine);
                                }
                            }
                        }
                    }
                }
            }
            xmlDocument = new XmlDocument();
            headerElement = xmlDocument.CreateElement("header");
            valueElement = xmlDocument.CreateElement("byte");
            valueElement.InnerText = totalByteSize.ToString();
            headerElement.AppendChild(valueElement);
            valueElement = xmlDocument.CreateElement("block");
            valueElement.InnerText = totalBlockSize.ToString();
            headerElement.AppendChild(valueElement);
            valueElement = xmlDocument.CreateElement("file");
            valueElement.InnerText = kernelListfile.Replace("\\", "/");
            headerElement.AppendChild(valueElement);
            xmlDocument.AppendChild(headerElement);
            headerFile = Path.Combine(userTempPath, "kheader.xml");
            // An old header is deleted before saving; the temp folder is only created when no old
            // header was found, since an existing header means the folder is there.
            if (File.Exists(headerFile))
            {
                File.Delete(headerFile);
            }
            else if (!Directory.Exists(userTempPath))
            {
                Directory.CreateDirectory(userTempPath);
            }
            xmlDocument.Save(headerFile);
            // Lines are appended after the header is saved; the list was deleted above, so the
            // file holds only this run's lines.
            File.AppendAllLines(kernelListfile, lines);
        }
        return kernelListfile;

    }

    private static string UpdateSystemTransferListWithTML(TargetOS osType, bool isBuilt, string sourcePath, string userTempPath, out string headerFile)
    {
        headerFile = string.Empty;
        return "";
    }

    /// <summary>
    /// Writes the main list into outputPath and the xfile manifest into sourcePath, and returns the
    /// list path. It walks every folder beside sourcePath (all subfolders of its parent, sourcePath
    /// included), hashes each file and puts it in the usb, sd or project group by its path. Both
    /// outputs begin with five summary rows; the list then holds project lines, the xfile entry,
    /// usb lines and sd lines in that order.
    /// </summary>
    private static string UpdateProjectTransferList(TargetOS osType, string sourcePath, string outputPath, string userTempPath, bool includeSystem, bool includeKernel, string systemList, string kernelList, string systemHeader, string kernelHeader, string addedDataPath)
    {
        FileInfo fileInfo;
        string fileLine;
        string listFile;
        string[] xfileSummaryRows;
        object[] xfileLineFields;
        string xfileFullPath;
        List<string> xfileLines;
        string xfileMd5;
        int headerBlockSize;
        int headerByteSize;
        string kernelRow;
        string sdStoragePath;
        string sdFolder;
        string sdRow;
        string usbFolder;
        string usbStoragePath;
        string rootRow;
        string relativePath;
        string[] listSummaryRows;
        string md5;
        string folder;
        string externalLine;
        int blockSize;
        string zeroRow;
        string usbRow;
        string systemRow;
        string xfilePath;
        List<string> sdLines;
        List<string> usbLines;
        List<string> projectLines = new List<string>();
        usbLines = new List<string>();
        sdLines = new List<string>();
        xfileLines = new List<string>();
        listFile = Path.Combine(outputPath, "list").Replace("\\", "/");
        xfilePath = Path.Combine(sourcePath, "xfile");
        blockSize = Helper.GetTargetBlockSize(osType);
        usbStoragePath = string.Empty;
        sdStoragePath = string.Empty;
        usbRow = string.Empty;
        sdRow = string.Empty;
        // Summary rows are "bytes,blocks,path" plus CRLF; system and kernel start as the "0,0,"
        // placeholder and stay so unless included, while usb and sd stay empty strings unless
        // their folders hold something.
        systemRow = zeroRow = kernelRow = "0,0,\r\n";
        Helper.GetExternalStoragePath(osType, sourcePath, out usbStoragePath, out sdStoragePath);
        // Both outputs are deleted first because they are appended to below, and because xfile
        // lies in sourcePath and would otherwise be hashed into the new list.
        if (File.Exists(listFile))
        {
            File.Delete(listFile);
        }
        if (File.Exists(xfilePath))
        {
            File.Delete(xfilePath);
        }
        // The root row counts the whole source folder, e.g. "5000,3,./" followed by CRLF.
        rootRow = string.Concat(string.Format("{0},{1},{2}", Helper.GetFolderByteSize(sourcePath), Helper.GetFolderBlockSize(sourcePath, blockSize), "./"), "\r\n");
        usbFolder = Path.Combine(Directory.GetParent(sourcePath).ToString(), "external\\usb");
        if (Directory.Exists(usbFolder) && (Directory.GetFiles(usbFolder).Length != 0 || Directory.GetDirectories(usbFolder).Length != 0))
        {
            usbRow = string.Concat(string.Format("{0},{1},{2}", Helper.GetFolderByteSize(usbFolder), Helper.GetFolderBlockSize(usbFolder, blockSize), usbStoragePath.Replace("\\", "/")), "\r\n");
            usbLines.Add(usbStoragePath);
        }
        sdFolder = Path.Combine(Directory.GetParent(sourcePath).ToString(), "external\\sd");
        if (Directory.Exists(sdFolder) && (Directory.GetFiles(sdFolder).Length != 0 || Directory.GetDirectories(sdFolder).Length != 0))
        {
            sdRow = string.Concat(string.Format("{0},{1},{2}", Helper.GetFolderByteSize(sdFolder), Helper.GetFolderBlockSize(sdFolder, blockSize), sdStoragePath.Replace("\\", "/")), "\r\n");
            sdLines.Add(sdStoragePath);
        }
        if (includeSystem)
        {
            // Helper.GetHeader is given the header path and supplies the byte and block totals as
            // the first two fields, its returned text becoming the third.
            systemRow = Helper.GetHeader(systemHeader, out headerByteSize, out headerBlockSize);
            systemRow = string.Concat(string.Format("{0},{1},{2}", headerByteSize, headerBlockSize, systemRow), "\r\n");
        }
        if (includeKernel)
        {
            kernelRow = Helper.GetHeader(kernelHeader, out headerByteSize, out headerBlockSize);
            kernelRow = string.Concat(string.Format("{0},{1},{2}", headerByteSize, headerBlockSize, kernelRow), "\r\n");
        }
        // "./" opens the project group, ahead of any file line.
        projectLines.Add("./");
        string levelConfLine = string.Empty;
        var dirs = Directory.GetDirectories(Directory.GetParent(sourcePath).ToString());

        folder = "";
        for (int i = 0; i < dirs.Length; i++)
        {
            folder = dirs[i];
            var files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
            for (int j = 0; j < files.Length; j++)
            {
                fileInfo = new FileInfo(files[j]);
                if (!fileInfo.FullName.EndsWith(listFile))
                {
                    FileStream fileStream = File.OpenRead(fileInfo.FullName);
                    md5 = (BitConverter.ToString(Packager.md5hasher.ComputeHash(fileStream)).Replace("-", string.Empty)).ToLower();
                    fileStream.Close();
                    Uri uri = new Uri(fileInfo.FullName);
                    if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        sourcePath = string.Concat(sourcePath, Path.DirectorySeparatorChar);
                    }
                    // The relative path is taken from the top folder; since that folder has no
                    // trailing separator, Uri treats its last segment as a file name and the
                    // result keeps the folder name, e.g. folder C:\p\data and file
                    // C:\p\data\a\b.txt give "data/a/b.txt". UnescapeDataString turns escapes such
                    // as %20 back into characters.
                    relativePath = Uri.UnescapeDataString((new Uri(folder)).MakeRelativeUri(uri).ToString());
                    if (!fileInfo.FullName.Contains("external\\usb"))
                    {
                        if (!fileInfo.FullName.Contains("external\\sd"))
                        {
                            if (relativePath.StartsWith("data"))
                            {
                                // A leading "data" is swapped for addedDataPath: with "app",
                                // "data/a/b.txt" becomes "app/a/b.txt".
                                relativePath = string.Concat(addedDataPath, relativePath.Substring("data".Length)).Replace("\\", "/");
                            }
                            fileLine = string.Format("{0},{1},{2}", relativePath, fileInfo.Length.ToString(), md5);
                            // xfile lines start with a comma and omit the source path, e.g.
                            // ",data/a/b.txt,120,ab01"; the list line below puts the full local
                            // path in front.
                            xfileLines.Add(string.Concat(",", fileLine));
                            fileLine = string.Concat(fileInfo.FullName.Replace("\\", "/"), ",", fileLine);
                            if (!fileInfo.FullName.EndsWith("level.conf"))
                            {
                                projectLines.Add(fileLine);
                            }
                            else
                            {
                                levelConfLine = fileLine;
                            }
                        }
                        else
                        {
                            string sdSubfolder = "external\\sd";
                            // e.g. "external/sd/pics/x.jpg" becomes "/pics/x.jpg", drops its
                            // leading separator as a rooted path, and ends as sdStoragePath
                            // followed by "/external/pics/x.jpg".
                            relativePath = relativePath.Replace(sdSubfolder.Replace("\\", "/"), string.Empty);
                            if (Path.IsPathRooted(relativePath))
                            {
                                relativePath = relativePath.Substring((Path.GetPathRoot(relativePath)).Length);
                            }
                            relativePath = Path.Combine(sdStoragePath, "external", relativePath).Replace("\\", "/");
                            externalLine = string.Format("{0},{1},{2}", relativePath, fileInfo.Length.ToString(), md5);
                            xfileLines.Add(string.Concat(",", externalLine));
                            externalLine = string.Concat(fileInfo.FullName.Replace("\\", "/"), ",", externalLine);
                            sdLines.Add(externalLine);
                        }
                    }
                    else
                    {
                        string usbSubfolder = "external\\usb";
                        // Same as the sd branch: "external/usb/f.bin" gives "f.bin", then
                        // usbStoragePath followed by "/external/f.bin".
                        relativePath = relativePath.Replace(usbSubfolder.Replace("\\", "/"), string.Empty);
                        if (Path.IsPathRooted(relativePath))
                        {
                            relativePath = relativePath.Substring((Path.GetPathRoot(relativePath)).Length);
                        }
                        relativePath = Path.Combine(usbStoragePath, "external", relativePath).Replace("\\", "/");
                        externalLine = string.Format("{0},{1},{2}", relativePath, fileInfo.Length.ToString(), md5);
                        xfileLines.Add(string.Concat(",", externalLine));
                        externalLine = string.Concat(fileInfo.FullName.Replace("\\", "/"), ",", externalLine);
                        usbLines.Add(externalLine);
                    }
                }
            }
        }
        // The level.conf line goes after every other project file; only the last one found is
        // kept, and with none an empty line is written here.
        projectLines.Add(levelConfLine);
        xfileFullPath = (new DirectoryInfo(xfilePath)).FullName.Replace("\\", "/");
        // The xfile's own summary uses placeholders for the system and kernel rows, unlike the
        // list, and its rows go in as one block ahead of the file lines.
        xfileSummaryRows = new string[] { rootRow, zeroRow, zeroRow, usbRow, sdRow };
        xfileLines.Insert(0, string.Concat(xfileSummaryRows));
        File.WriteAllLines(xfileFullPath, xfileLines);
        // The xfile is hashed only after it is fully written, so its entry in the list matches the
        // file on disk.
        FileStream xfileStream = File.OpenRead(xfileFullPath);
        xfileMd5 = (BitConverter.ToString(Packager.md5hasher.ComputeHash(xfileStream)).Replace("-", string.Empty)).ToLower();
        xfileStream.Close();
        fileInfo = new FileInfo(xfileFullPath);
        // xfile entry: its full path, "application/xfile" as the target, then its length and hash.
        xfileLineFields = new object[] { xfileFullPath, Path.Combine("application", fileInfo.Name).Replace("\\", "/"), null, null };
        xfileLineFields[2] = fileInfo.Length.ToString();
        xfileLineFields[3] = xfileMd5;
        projectLines.Add(string.Format("{0},{1},{2},{3}", xfileLineFields));
        listSummaryRows = new string[] { rootRow, systemRow, kernelRow, usbRow, sdRow };
        // Summary rows are written as one CRLF-separated block; the groups then follow as lines:
        // project, usb (led by usbStoragePath when present), then sd.
        File.AppendAllText(listFile, string.Concat(listSummaryRows));
        File.AppendAllLines(listFile, projectLines);
        File.AppendAllLines(listFile, usbLines);
        File.AppendAllLines(listFile, sdLines);

        return listFile;
    }

    /// <summary>
    /// Only the disposing path acts, and it only suppresses finalization, which Dispose() also does
    /// right after calling it.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            GC.SuppressFinalize(this);
        }
    }
}
