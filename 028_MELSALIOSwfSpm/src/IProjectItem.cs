/*
 * Base shape of project items: an id, group and item names, and a relative path, all settable.
 */
namespace MELSALIO.Swf.Spm
{
    public interface IProjectItem
    {
        ProjectItemId ProjectItemId { get; set; }

        string GroupName { get; set; }

        string ItemName { get; set; }

        string RelativePath { get; set; }
    }
}
