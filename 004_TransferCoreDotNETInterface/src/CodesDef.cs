/*
 * Unsigned result codes where zero means success, 1 to 8 follow in order, and the DRAM size code
 * is fixed at 153.
 */
namespace TransferCoreDotNETInterface
{
    public enum CodesDef : uint
    {
        CODE_SUCCESS = 0,
        CODE_UNEXPECTED,
        CODE_TIMEOUT,
        CODE_CANNOT_FIND_TARGET,
        CODE_CANNOT_LOGIN,
        CODE_INVALID_USERNAME,
        CODE_INVALID_PASSWORD,
        CODE_INVALID_USBTYPE,
        CODE_INVALID_HWREV,
        CODE_INVALID_DRAMSIZE = 153,
    }
}
