/*
 * Chooses where the output database file goes under the output path: internal data, SD or USB
 * storage. For the chosen place it deletes any file with the same name at the other two places, so
 * only one copy can remain. For a factory upgrade the internal path is used and nothing is
 * deleted.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.IO;
    using Common;

    internal static class CodeGenerationUtils
    {
        /// <summary>
        /// Generate the full path of the output database 
        /// </summary>
        /// <param name="context">Code generation context</param>
        /// <param name="dataLocation">Target storage location</param>
        /// <param name="outputDbName">Database file name</param>
        /// <returns>Full path</returns>
        internal static string GetOutputDbLocation(CodeGenerationContext context, DataLocation dataLocation , string outputDbName)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // This check runs before the switch, so for a factory upgrade dataLocation is ignored,
            // even if its value is unknown.
            if (context.GenerationType == GenerationType.FactoryUpgrade)
            {
                return Path.Combine(context.OutputPath, "data", "SharedBT", outputDbName);
            }
            switch (dataLocation)
            {
                case DataLocation.SDCard:
                    // Example: with OutputPath "out" and name "app.db", this case deletes
                    // out/data/SharedBT/app.db and out/external/usb/application/app.db, then
                    // returns out/external/sd/application/app.db.
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "data", "SharedBT", outputDbName));
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "external", "usb", "application", outputDbName));
                    var sdDataStorePath = Path.Combine(context.OutputPath, "external", "sd", "application");
                    // The SD and USB folders are created here because they may not exist yet. The
                    // Internal case creates no folder.
                    Directory.CreateDirectory(sdDataStorePath);
                    return Path.Combine(sdDataStorePath, outputDbName);
                case DataLocation.USBStorage:
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "data", "SharedBT", outputDbName));
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "external", "sd", "application", outputDbName));
                    var usbDataStorePath = Path.Combine(context.OutputPath, "external", "usb", "application");
                    Directory.CreateDirectory(usbDataStorePath);
                    return Path.Combine(usbDataStorePath, outputDbName);
                case DataLocation.Internal:
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "external", "sd", "application", outputDbName));
                    RemoveAllExistingDbFile(Path.Combine(context.OutputPath, "external", "usb", "application", outputDbName));
                    return Path.Combine(context.OutputPath, "data", "SharedBT", outputDbName);
                default:
                    // An unknown location throws before any file has been deleted.
                    throw new ArgumentOutOfRangeException(nameof(dataLocation), dataLocation, null);
            }
        }

        /// <summary>
        /// File.Exists returns false for an invalid path or a path it cannot access, and then
        /// nothing is deleted. File.Delete can still throw if the file is in use.
        /// </summary>
        private static void RemoveAllExistingDbFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
