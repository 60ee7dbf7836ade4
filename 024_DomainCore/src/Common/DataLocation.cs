/*
 * Storage locations. Only the first three members carry a DescriptionAttribute, so code that reads
 * descriptions must allow for one being missing. SD and Sd, and USB and Usb, are distinct members
 * that differ only in case.
 */
using System.ComponentModel;

namespace Domain.Core.Common
{
    public enum DataLocation
    {
        [Description("PI_DATALOCATION_INTERNAL")]
        Internal,
        [Description("PI_SAVEIN_SDCARD")]
        SDCard,
        [Description("PI_SAVEIN_USB")]
        USBStorage,
        Application,
        D1,
        DataDir,
        Database,
        Default,
        Embedded,
        ExternalStorage,
        Hmi,
        Local,
        LocalFolder,
        SD,
        Sd,
        USB,
        Usb
    }
}
