/*
 * Classifies a device as PLC, HMI, or anything else via Miscellaneous.
 */
namespace MELSALIO.Swf.TopologyManagement
{
    public enum DeviceType
    {
        PLC,
        HMI,
        Miscellaneous
    }
}
