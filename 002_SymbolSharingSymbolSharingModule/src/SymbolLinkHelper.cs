using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using JaldeMex.SymbolSharing;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Contains Symbol file related methods.
    /// </summary>
    public static class SymbolLinkHelper
    {
        #region Constants

        /// <summary>
        /// String constant for XVM format.
        /// </summary>
        private const string XvmFormatStringConstant = "ES010_1";

        /// <summary>
        /// The unity pro constant
        /// </summary>
        private const string UnityProConstant = "Unity-Pro";

        /// <summary>
        /// The pipe
        /// </summary>
        private const string Pipe = "|";

        /// <summary>
        /// The eco struxure expert constant
        /// </summary>
        private const string EcoStruxureExpertConstant = "EcoStruxure Control Expert";

        /// <summary>
        /// The device type path
        /// </summary>
        private const string DeviceTypePath = "EquipmentConfig.DeviceType";

        /// <summary>
        /// The pac drive equipment constant.
        /// </summary>
        private const string PacDriveEquipment = "PacDriveEquipment";

        /// <summary>
        /// The brand name.
        /// </summary>
        private const string BrandName = "BrandName";

        #endregion

        #region Methods

        /// <summary>
        /// Gets the supported symbol formats.
        /// </summary>
        /// <param name="equipment">The equipment.</param>
        /// <param name="belleRoDataPath">The bellero data path.</param>
        /// <returns>
        /// List of supported formats
        /// </returns>  
        public static IEnumerable<SymbolFileInformation> GetSupportedSymbolFormats(Equipment equipment, string belleRoDataPath)
        {
            // Because this is an iterator, the null check and everything below it run only when
            // the result is enumerated, not when the method is called.
            if (equipment == null)
            {
                yield break;
            }

            // The module folder is set only on the first call; later calls keep whatever path was
            // already set.
            SetModuleFolderPath(Path.Combine(belleRoDataPath, "SymbolBrick"));
            var supportedFilterList = GetSupportedFormatsFromConfig(equipment);

            // A null list yields nothing, the same as an empty one.
            if (supportedFilterList != null)
            {
                if (!supportedFilterList.Any())
                {
                    yield break;
                }

                var filters = Utility.ImagineConfigHelper.GetImagineSupportedSymbolFileInfo();

                foreach (FileSupportInformation supportInfo in filters)
                {
                    // Only formats whose filter text appears in the configured list for this
                    // equipment are offered.
                    if (supportInfo != null && supportedFilterList.Contains(PrimitiveValueConverter.ConvertToString(supportInfo.FileOpenFilterText)))
                    {
                        yield return GetSupportedFileFormat(supportInfo);

                        // The XVM owner yields a second entry that shows the same format under the
                        // newer product name.
                        if (supportInfo.Owner.ID.Equals(XvmFormatStringConstant, StringComparison.OrdinalIgnoreCase))
                        {
                            yield return GetEcostruxureSupportFormat(supportInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the equipment name.
        /// </summary>
        /// <param name="equipment">The equipment.</param>
        /// <returns>
        /// equipment name
        /// </returns>
        public static string GetEquipmentName(Equipment equipment)
        {
            if (equipment == null)
            {
                return null;
            }

            // InternalName must not be null here, since Equals is called on it directly.
            var pacDriveController = equipment.InternalName.Equals(PacDriveEquipment, StringComparison.OrdinalIgnoreCase);

            if (!pacDriveController)
            {
                return equipment.InternalName;
            }

            // PacDrive equipment appends its device type so that each device type can have its own
            // configuration entry; a missing value appends nothing.
            return equipment.InternalName + equipment.Properties.GetValue(DeviceTypePath)?.ToString();
        }

        /// <summary>
        /// Gets the supported formats from configuration.
        /// </summary>
        /// <param name="equipment">The equipment.</param>        
        /// <returns> supported format collection from configuration.</returns>
        public static IList<string> GetSupportedFormatsFromConfig(Equipment equipment)
        {
            var equipmentName = GetEquipmentName(equipment);
            // The configuration is looked up by the BrandName app setting together with the
            // equipment name.
            return Utility.ImagineConfigHelper.GetSupportedFormatsFromConfig(ConfigurationManager.AppSettings[BrandName], equipmentName);
        }

        /// <summary>
        /// Determines whether symbol file is encrypted or not?
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileInformation">The file information.</param>
        /// <returns>
        ///   <c>true</c> if [is symbol file encrypted] [the specified file name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSymbolFileEncrypted(string fileName, SymbolFileInformation fileInformation)
        {
            LinkFactory linkFactory = null;
            bool isEncrypted = false;
            try
            {
                linkFactory = JaldeMex.SymbolSharing.SymbolsSharingManager.GetNewLinkFactory();
                // Turns the file extension into a wildcard pattern, for example "a.xvm" becomes
                // "*.xvm", to compare with the filter extensions.
                string extension = "*" + Path.GetExtension(fileName);
                foreach (FileSupportInformation filter in linkFactory.FormatSelectionOpenFilters)
                {
                    if (string.Compare(filter.FileExtension, extension, StringComparison.OrdinalIgnoreCase) == 0
                        && fileInformation?.FileExtensionIndex == filter.FileExtensionIndex)
                    {
                        break;
                    }
                }

                // With a null fileInformation, a null owner ID is passed on to the factory.
                linkFactory.SelectLinkFormat(fileInformation?.Owner.ID);
                linkFactory.AllowGenericFormats = false;
                // The file is checked for encryption only when the chosen format needs a
                // connection; otherwise the result stays false.
                if (linkFactory.NeedToDefineConnection)
                {
                    linkFactory.Connection.IdentifierName = fileName;
                    isEncrypted = linkFactory.Connection.Status == ConnectionStatus.Encrypted;
                }
            }
            finally
            {
                // The factory is disposed even when a call above throws, and the exception still
                // propagates.
                linkFactory?.Dispose();
            }

            return isEncrypted;
        }

        /// <summary>
        /// called to check for system mode support for the equipment.
        /// </summary>
        /// <param name="equipment">The selected equipment.</param>
        /// <returns>
        ///  returns true when system mode is supported.
        /// </returns>
        public static bool IsSystemModeSupported(Equipment equipment)
        {
            // Support means that a system mode entry exists for this brand and equipment; a null
            // equipment gives a null name for the lookup.
            return Utility.ImagineConfigHelper.GetSupportedSystemModeInfo(ConfigurationManager.AppSettings[BrandName], GetEquipmentName(equipment)) != null;
        }

        /// <summary>
        /// Sets the symbol building block path.
        /// </summary>
        /// <param name="symbolBrickDirectoryPath">The symbol brick directory path.</param>
        public static void SetModuleFolderPath(string symbolBrickDirectoryPath)
        {
            if (string.IsNullOrEmpty(JaldeMex.SymbolSharing.SymbolsSharingManager.ModuleFolder))
            {
                JaldeMex.SymbolSharing.SymbolsSharingManager.ModuleFolder = symbolBrickDirectoryPath;
            }
        }

        private static SymbolFileInformation GetEcostruxureSupportFormat(FileSupportInformation supportInfo)
        {
            // Display text such as "Unity-Pro files" becomes "EcoStruxure Control Expert files";
            // the rest of the text is left as it is.
            string displayName = PrimitiveValueConverter.ConvertToString(supportInfo.FileOpenFilterText).Replace(UnityProConstant, EcoStruxureExpertConstant);
            return new SymbolFileInformation(supportInfo.FileExtension, supportInfo.FileExtensionIndex, displayName, supportInfo.Owner, displayName + Pipe + supportInfo.FileExtension);
        }

        private static SymbolFileInformation GetSupportedFileFormat(FileSupportInformation supportInfo)
        {
            return new SymbolFileInformation(supportInfo.FileExtension, supportInfo.FileExtensionIndex, PrimitiveValueConverter.ConvertToString(supportInfo.FileOpenFilterText), supportInfo.Owner, supportInfo.FileOpenFilterText?.ToString() + Pipe + supportInfo.FileExtension);
        }

        #endregion
    }
}
