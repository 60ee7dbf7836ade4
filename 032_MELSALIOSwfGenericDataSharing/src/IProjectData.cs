/*
 * Extends a shared entry with a settable internal id for a tool.
 */
namespace MELSALIO.Swf.GenericDataSharing
{
    public interface IProjectData<T> : IEntityData<T>
    {
        string ToolInternalId { get; set; }
    }
}
