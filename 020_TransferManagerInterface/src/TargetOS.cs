/*
 * Target operating systems. ConnectionInformation.TargetOSId uses this type and defaults to
 * ZENZAI.
 */
namespace TransferManagerInterface {
    public enum TargetOS {
        KANPAI,
        ZENZAI,
        NPUPPY,
        WIN,
        LT4000,
        AURORA,
        AURORA22,
        FileSystem,
        telrenia_kanpai,
        telrenia_zenzai,
        telrenia_newpuppy,
        telrenia_Windows,
        telrenia_lt4000,
        telrenia_aurora,
        telrenia_aurora22
    }
}
