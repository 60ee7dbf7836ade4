/*
 * Per-item choice in Update's action list: keep or overwrite.
 */
namespace TransferManagerInterface {
    public enum TransferAction {
        Keep,
        Overwrite,
    }
}
