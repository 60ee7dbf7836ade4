/*
 * Describes a project item that also carries a settable file name.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IFileItem : IProjectItem
    {
        string FileName { get; set; }
    }
}
