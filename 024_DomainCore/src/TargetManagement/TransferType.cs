namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// Medium used to transfer a project to the target. The names match the options of the
    /// "TransferType" enum definition and the values those stored in Transfer.Type.
    /// </summary>
    public enum TransferType
    {
        Ethernet = 0,
        UsbCable = 1
    }
}
