/*
 * Transfer media for ConnectionInformation.TransferType, which defaults to Ethernet.
 */
namespace TransferManagerInterface {
    public enum TransferTypes {
        Ethernet,
        USBCable,
        FileSystem,
    }
}
