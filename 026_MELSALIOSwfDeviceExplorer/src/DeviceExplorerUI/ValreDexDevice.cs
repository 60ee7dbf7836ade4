using MELSALIO.Swf.TopologyManagement;

namespace MELSALIO.Swf.DeviceExplorerUI
{
    /// <summary>
    /// The device chosen in the device explorer: the device, the project it belongs to and the path
    /// of its symbol file (empty when there is none).
    /// </summary>
    public interface ValreDexDevice
    {
        Device Device { get; }

        IParticipantProjectReference ParticipantProjectReference { get; }

        string SymbolPath { get; }
    }
}
