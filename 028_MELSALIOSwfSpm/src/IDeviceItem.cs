/*
 * Describes a project item that also carries a settable device name.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IDeviceItem : IProjectItem
    {
        string DeviceName { get; set; }
    }
}
