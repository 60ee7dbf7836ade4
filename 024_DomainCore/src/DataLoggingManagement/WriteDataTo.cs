/*
 * Storage targets for written data. Each Description holds the name of a PropertyConstants member,
 * not that member's value.
 */
using System.ComponentModel;

namespace Domain.Core.DataLoggingManagement;

public enum WriteDataTo
{
    [Description(nameof(PropertyConstants.PI_SAVEIN_SDCARD))]
    SDCard = 0,

    [Description(nameof(PropertyConstants.PI_SAVEIN_USB))]
    USBStorage = 1,

    [Description(nameof(PropertyConstants.PI_DATALOCATION_LOCALSTORAGE))]
    LocalStorage = 2
}
