/*
 * Describes a project item that names a file and links to that file's item object.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IFileReferenceItem : IProjectItem
    {
        string FileName { get; set; }

        IFileItem FileItem { get; set; }
    }
}
