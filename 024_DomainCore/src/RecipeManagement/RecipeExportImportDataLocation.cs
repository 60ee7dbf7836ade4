/*
 * Locations for recipe export and import data; each member carries a Description key.
 */
using System.ComponentModel;

namespace Domain.Core.RecipeManagement
{
    public enum RecipeExportImportDataLocation
    {
        [Description("PI_SAVEIN_SDCARD")]
        SDCard, // IPC

        [Description("PI_SAVEIN_USB")]
        USBStorage, // IPC

        [Description("PI_DATALOCATION_LOCALSTORAGE")]
        LocalStorage // PC
    }
}
