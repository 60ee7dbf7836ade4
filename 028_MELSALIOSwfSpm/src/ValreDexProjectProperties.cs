/*
 * Read-only name and description, shared by system projects and their property objects.
 */
namespace MELSALIO.Swf.Spm
{
    public interface ValreDexProjectProperties
    {
        string Name { get; }

        string Description { get; }
    }
}
