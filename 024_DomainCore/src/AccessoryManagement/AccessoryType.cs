/*
 * Enumerates accessory kinds; USBBarcodeReader is zero, so it is the default value.
 */
namespace Domain.Core.AccessoryManagement;

public enum AccessoryType
{
    USBBarcodeReader,
    Invalid,
    UsbBarCode
}
