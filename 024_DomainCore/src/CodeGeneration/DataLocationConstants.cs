/*
 * String keys for data location settings. Dotted values such as IMEUsedProject.DataLocation join a
 * section and a property with ProjectCommonConstants.DotSeparator. ImeDataLocation is IME while
 * DownloadConstants.Ime is ime, and the default ordinal comparison of == treats them as different.
 */
namespace Domain.Core.CodeGeneration
{
    public static class DataLocationConstants
    {
        public const string DataLocations = "DataLocations";
        public const string DataLocation = "DataLocation";
        public const string Location = "Location";
        public const string Device = "Device";
        public const string Encryption = "Encryption";
        public const string EncryptDatabase = "EncryptDatabase";
        public const string ImeUsedProjectDataLocation = "IMEUsedProject.DataLocation";
        public const string ImeUsedProjectJapanese = "IMEUsedProject.Japanese";
        public const string PreferencesDestinationFolderSdCard = "Preferences.DestinationFolderSDCard";
        public const string PreferencesDestinationFolderUsbStorage = "Preferences.DestinationFolderUSBStorage";
        public const string ImeDataLocation = "IME";
    }
}
