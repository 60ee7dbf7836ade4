/*
 * A system project: its properties plus the reference that locates it.
 */
namespace MELSALIO.Swf.Spm
{
    public interface ValreDexProject : ValreDexProjectProperties
    {
        ValreDexProjectReference SystemProjectReference { get; }
    }
}
